/*
 * Builds a panel with four picture buttons and their labels for manual gun actions, arranged in a
 * two-column grid inside a group box. ShiftModeAppearance reads
 * SpotViewManualAction.AutoAppearance into the mode flag. When the flag is true it enables the
 * buttons with their enabled images and black text; otherwise it disables them with one disabled
 * image and gray text. A click reads the selected task, creates a ServiceRoutine, starts the
 * routine name tied to that button and disposes the routine again. Dispose unhooks the click
 * handlers, disposes the group box and its children and clears every reference.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using System.Collections;
using System.Drawing;
using System.Diagnostics;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using Dcl.Data;
using Dcl.Base;
using Dcl.Errors;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Processes.Spot
{
    /// <summary>
    /// This is a spotwelding specific version of the View for the pneumatic gun panel.
    /// The panel will change layout depending on if manual or auto more is activated 
    /// </summary>
    internal class PneumaticGunPanel : TpsControl
    {

        #region Local Instance Variables
        private TpsResourceManager _resourceManager;
        private DRAVEVIO.Robotics.Tps.Controls.TpsCtrlGroupBox _groupBox;
        private ServiceRoutine _spotServiceRoutine;
        private DRAVEVIO.Robotics.Tps.Controls.TpsCtrlPicButtonEx _btnOpenCloseGun;
        private DRAVEVIO.Robotics.Tps.Controls.TpsCtrlPicButtonEx _btnWeld;
        private DRAVEVIO.Robotics.Tps.Controls.TpsCtrlPicButtonEx _btnSetForce;
        private DRAVEVIO.Robotics.Tps.Controls.TpsCtrlPicButtonEx _btnOpenCloseHilift;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel _lblCloseGun;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel _lblWeld;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel _lblSetForce;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel _lblOpenCloseHilift;
        /// <summary>
        /// These two lists run in parallel, so button i belongs with label i. Both the layout loop
        /// and Dispose depend on the order in which they are filled.
        /// </summary>
        private ArrayList _picBoxArray;
        private ArrayList _lblArray;
        /// <summary>
        /// Set from the constructor argument, but each click overwrites it with
        /// SpotViewManualAction.SelectedTask before any routine starts.
        /// </summary>
        private String _selectedTask;
        /// <summary>
        /// Only ShiftModeAppearance writes this field, which is why the panel keeps the state from
        /// its last appearance change.
        /// </summary>
        private bool _manualMode;
        private bool ManualMode
        {
            get { return _manualMode; }
        }
        private Color TextColor
        {
            // ShiftModeAppearance applies this color to all four labels, so label text tracks the
            // buttons' enabled state.
            get { return ManualMode ? Color.Black : Color.Gray; }
        }

        #endregion Local Instance Variables


        #region Constructors

        public PneumaticGunPanel(TpsResourceManager manager, String selectedTask)
        {
            Debug.Assert(manager != null);
            _resourceManager = manager;
            // The buttons and labels must exist before ShiftModeAppearance assigns their images
            // and colors. Otherwise the call would throw, and its catch would show the mode-change
            // error.
            InitializeComponent();
            ShiftModeAppearance();
            _selectedTask = selectedTask;

        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Each button takes its size from its enabled down image. Each label is 20 high and as
        /// wide as the up image plus 130. The loop puts index i in column i % 2 and row i / 2, so
        /// items 0 and 1 share a row, and items 2 and 3 sit one button height plus 32 lower. A
        /// right-column button starts at 30 plus the button width, the label width and 10. Each
        /// label sits 10 right of its button and is centered on it vertically. The LightCyan given
        /// to the hilift label is replaced by TextColor once the constructor calls
        /// ShiftModeAppearance.
        /// </summary>
        private void InitializeComponent()
        {
            _groupBox = new TpsCtrlGroupBox();
            _groupBox.Text = _resourceManager.GetString("SPOTMAN_TXT_COMMACT");
            _groupBox.Size = new System.Drawing.Size(520, 270);
            _groupBox.Location = new System.Drawing.Point(60, 30);

            _btnWeld = new TpsCtrlPicButtonEx();
            _btnSetForce = new TpsCtrlPicButtonEx();
            _btnOpenCloseGun = new TpsCtrlPicButtonEx();
            _btnOpenCloseHilift = new TpsCtrlPicButtonEx();
            _lblWeld = new TpsLabel();
            _lblSetForce = new TpsLabel();
            _lblCloseGun = new TpsLabel();
            _lblOpenCloseHilift = new TpsLabel();

            _groupBox.Controls.Add(_btnWeld);
            _groupBox.Controls.Add(_btnSetForce);
            _groupBox.Controls.Add(_btnOpenCloseGun);
            _groupBox.Controls.Add(_btnOpenCloseHilift);
            _groupBox.Controls.Add(_lblWeld);
            _groupBox.Controls.Add(_lblSetForce);
            _groupBox.Controls.Add(_lblCloseGun);
            _groupBox.Controls.Add(_lblOpenCloseHilift);

            _picBoxArray = new ArrayList();
            _lblArray = new ArrayList();
            _picBoxArray.Add(_btnWeld);
            _lblArray.Add(_lblWeld);
            _picBoxArray.Add(_btnSetForce);
            _lblArray.Add(_lblSetForce);
            _picBoxArray.Add(_btnOpenCloseGun);
            _lblArray.Add(_lblCloseGun);
            _picBoxArray.Add(_btnOpenCloseHilift);
            _lblArray.Add(_lblOpenCloseHilift);

            _btnWeld.Size = _resourceManager.GetImage("spotPerformWeldEnabled48down.png").Size;
            _btnWeld.Click += new EventHandler(ManualActionClicked);
            _lblWeld.Font = TpsFont.Font10b;
            _lblWeld.Size = new Size(_resourceManager.GetImage("spotPerformWeldEnabled48up.png").Size.Width + 130, 20);
            _lblWeld.Text = _resourceManager.GetString("SPOTMAN_TXT_WELDSPOT");
            _lblWeld.TextAlignment = ContentAlignment.TopLeft;

            _btnSetForce.Size = _resourceManager.GetImage("spotSetForceEnabled48down.png").Size;
            _btnSetForce.Click += new EventHandler(ManualActionClicked);
            _lblSetForce.Font = TpsFont.Font10b;
            _lblSetForce.Size = new Size(_resourceManager.GetImage("spotSetForceEnabled48up.png").Size.Width + 130, 20);
            _lblSetForce.Text = _resourceManager.GetString("SPOTMAN_TXT_SETFORCE");
            _lblSetForce.TextAlignment = ContentAlignment.TopLeft;

            _btnOpenCloseGun.Size = _resourceManager.GetImage("spotGunClosedEnabled48down.png").Size;
            _btnOpenCloseGun.Click += new EventHandler(ManualActionClicked);
            _lblCloseGun.Font = TpsFont.Font10b;
            _lblCloseGun.Size = new Size(_resourceManager.GetImage("spotGunClosedEnabled48up.png").Size.Width + 130, 20);
            _lblCloseGun.Text = _resourceManager.GetString("SPOTMAN_COMMON_TXT_CLOSEGUN");
            _lblCloseGun.TextAlignment = ContentAlignment.TopLeft;

            _btnOpenCloseHilift.Size = _resourceManager.GetImage("spotOpenHiliftEnabled48down.png").Size;
            _btnOpenCloseHilift.Click += new EventHandler(ManualActionClicked);
            _lblOpenCloseHilift.Font = TpsFont.Font10b;
            _lblOpenCloseHilift.Size = new Size(_resourceManager.GetImage("spotOpenHiliftEnabled48up.png").Size.Width + 130, 20);
            _lblOpenCloseHilift.Text = _resourceManager.GetString("SPOTMAN_TXT_OPENHILIFT");
            _lblOpenCloseHilift.TextAlignment = ContentAlignment.TopLeft;
            _lblOpenCloseHilift.ForeColor = Color.LightCyan;

            for (int i = 0; i <= _picBoxArray.Count - 1; i++)
            {
                Control ctrl = (Control)_picBoxArray[i];
                Control lbl = (Control)_lblArray[i];
                ctrl.Location = new Point(30 + (i % 2) * (ctrl.Size.Width + lbl.Size.Width + 10), 30 + ((i - i % 2) / 2) * (ctrl.Size.Height + 32));
                lbl.Location = new Point(ctrl.Location.X + ctrl.Size.Width + 10, ctrl.Location.Y + ctrl.Size.Height / 2 - lbl.Size.Height / 2);
            }

            this.Size = new Size(520, 270);
            this.Controls.Add(_groupBox);
        }

        /// <summary>
        /// Internal so the owner can call it again whenever the mode changes. Each call sets
        /// enabled state, images and label colors for all four buttons.
        /// </summary>
        internal void ShiftModeAppearance()
        {
            // If any image or string lookup fails, the remaining buttons are left as they were,
            // and a single mode-change error box is shown.
            try
            {
                _manualMode = SpotViewManualAction.AutoAppearance;

                _btnWeld.Enabled = ManualMode;
                if (ManualMode)
                {
                    _btnWeld.UpImage = _resourceManager.GetImage("spotPerformWeldEnabled48up.png");
                    _btnWeld.DownImage = _resourceManager.GetImage("spotPerformWeldEnabled48down.png");
                }
                else
                {
                    _btnWeld.UpImage = _resourceManager.GetImage("spotPerformWeldDisabled48.png");
                    // In the disabled state up and down share one image, so pressing the button
                    // shows no visual change.
                    _btnWeld.DownImage = _btnWeld.UpImage;
                }
                _lblWeld.ForeColor = TextColor;

                _btnSetForce.Enabled = ManualMode;
                if (ManualMode)
                {
                    _btnSetForce.UpImage = _resourceManager.GetImage("spotSetForceEnabled48up.png");
                    _btnSetForce.DownImage = _resourceManager.GetImage("spotSetForceEnabled48down.png");
                }
                else
                {
                    _btnSetForce.UpImage = _resourceManager.GetImage("spotSetForceDisabled48.png");
                    _btnSetForce.DownImage = _btnSetForce.UpImage;
                }
                _lblSetForce.ForeColor = TextColor;

                _btnOpenCloseGun.Enabled = ManualMode;
                if (ManualMode)
                {
                    _btnOpenCloseGun.UpImage = _resourceManager.GetImage("spotGunClosedEnabled48up.png");
                    _btnOpenCloseGun.DownImage = _resourceManager.GetImage("spotGunClosedEnabled48down.png");
                }
                else
                {
                    _btnOpenCloseGun.UpImage = _resourceManager.GetImage("spotGunClosedDisabled48.png");
                    _btnOpenCloseGun.DownImage = _btnOpenCloseGun.UpImage;
                }
                _lblCloseGun.ForeColor = TextColor;

                _btnOpenCloseHilift.Enabled = ManualMode;
                if (ManualMode)
                {
                    _btnOpenCloseHilift.UpImage = _resourceManager.GetImage("spotOpenHiliftEnabled48up.png");
                    _btnOpenCloseHilift.DownImage = _resourceManager.GetImage("spotOpenHiliftEnabled48down.png");
                }
                else
                {
                    _btnOpenCloseHilift.UpImage = _resourceManager.GetImage("spotOpenHiliftDisabled48.png");
                    _btnOpenCloseHilift.DownImage = _btnOpenCloseHilift.UpImage;
                }
                _lblOpenCloseHilift.ForeColor = TextColor;

                // Repaints at once so the new images and colors show without waiting for another
                // invalidation.
                this.Refresh();
            }
            catch (Exception)
            {
                // The panel itself is the owner: the constructor calls this before the panel has
                // a parent.
                GTPUMessageBox.Show(this, null, _resourceManager.GetString("SPOT_MSGBOX_TXT_MODECHANGEERROR"), _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
        }
        /// <summary>
        /// This operation is executed on an action from any manual action button.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// <see cref="System.EventArgs"/> that contains the event data.
        /// </param>
        private void ManualActionClicked(object sender, EventArgs e)
        {
            try
            {
                // The wait cursor is restored in the finally block whether the start succeeds or
                // throws.
                Cursor.Current = Cursors.WaitCursor;
                // Re-read on every click, so a task chosen after the panel was built is the one
                // used.
                _selectedTask = SpotViewManualAction.SelectedTask;
                if (_spotServiceRoutine == null)
                {
                    // A fresh routine is created per click because the finally block disposes it
                    // and sets it to null each time.
                    _spotServiceRoutine = new ServiceRoutine(_resourceManager);
                }
                if (_spotServiceRoutine != null)
                {
                    // Buttons are matched by reference. A sender that matches none of the four
                    // starts nothing, but the routine is still created and disposed.
                    if (sender == _btnWeld)
                    {
                        _spotServiceRoutine.Start(_selectedTask, "ManualSpot");
                    }
                    else if (sender == _btnSetForce)
                    {
                        _spotServiceRoutine.Start(_selectedTask, "ManualSetForce");
                    }
                    else if (sender == _btnOpenCloseGun)
                    {
                        _spotServiceRoutine.Start(_selectedTask, "ManualGunControl");
                    }
                    else if (sender == _btnOpenCloseHilift)
                    {
                        _spotServiceRoutine.Start(_selectedTask, "ManualGunPosition");
                    }
                }
            }
            catch (Exception ex)
            {
                String caption = String.Empty;
                caption = _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED");
                // The resource string is a format pattern that receives the full exception text,
                // including its stack trace, as its argument.
                GTPUMessageBox.Show(this, null, String.Format(CultureInfo.InvariantCulture.NumberFormat, _resourceManager.GetString("SPOT_MSGBOX_TXT_STARTSERVICEROUTINE"), ex.ToString()), caption, MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
                // Disposing here means no routine is kept between clicks.
                if (_spotServiceRoutine != null)
                {
                    _spotServiceRoutine.Dispose();
                    _spotServiceRoutine = null;
                }
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="PneumaticGunPanel"/>
        /// and optionally releases the managed resources.
        /// </summary> 
        /// <param name="disposing">
        /// <em>true</em> to release both managed and unmanaged resources;
        /// <em>false</em> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // This guard turns a second Dispose call into a no-op, including the base call.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    // After any click this field is normally already null, because the click's
                    // finally block clears it.
                    if (_spotServiceRoutine != null)
                    {
                        _spotServiceRoutine.Dispose();
                        _spotServiceRoutine = null;
                    }
                    // Removing with a new delegate works because delegates compare equal on their
                    // target and method, so each button loses the handler added in
                    // InitializeComponent.
                    if (_picBoxArray != null)
                    {
                        for (int i = 0; i < _picBoxArray.Count; i++)
                        {
                            ((TpsCtrlPicButtonEx)_picBoxArray[i]).Click -= new EventHandler(ManualActionClicked);
                        }
                    }

                    // The group box holds all eight buttons and labels, so they are disposed here
                    // through it rather than through the lists.
                    if (_groupBox != null)
                    {
                        for (int j = 0; j < _groupBox.Controls.Count; j++)
                        {
                            if (_groupBox.Controls[j] != null)
                            {
                                _groupBox.Controls[j].Dispose();
                            }
                        }
                        _groupBox.Dispose();
                        _groupBox = null;
                    }
                    if (_lblArray != null)
                    {
                        _lblArray.Clear();
                        _lblArray = null;
                    }
                    if (_picBoxArray != null)
                    {
                        _picBoxArray.Clear();
                        _picBoxArray = null;
                    }
                    // Dropping these references after the controls are disposed keeps later code
                    // from touching disposed controls through the fields.
                    _lblCloseGun = null;
                    _lblOpenCloseHilift = null;
                    _lblWeld = null;
                    _lblSetForce = null;
                    _btnWeld = null;
                    _btnSetForce = null;
                    _btnOpenCloseGun = null;
                    _btnOpenCloseHilift = null;
                    _resourceManager = null;
                }
                base.Dispose(disposing);
            }
        }
        #endregion Methods
    }
}
