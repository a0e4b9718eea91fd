/*
 * Builds a panel of two group boxes, each with four picture buttons and a label beside each
 * button, that starts a named service routine on the selected task when a button or its label is
 * clicked. The constructor stores the resource manager and spot system, then calls
 * InitializeComponent to create and lay out the controls, then ShiftModeAppearance, which needs
 * those controls to exist. ShiftModeAppearance reads a mode flag from SpotViewManualAction and
 * enables or greys out every action. ManualActionClicked creates a ServiceRoutine for one click
 * and disposes it in its finally block. Dispose unhooks the button handlers, disposes controls and
 * clears the fields.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Globalization;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Controllers;

namespace DRAVEVIO.Robotics.Processes.Spot
{
    using DRAVEVIO.Robotics.Taf.Base;
    
    #region  members
    /// <summary>
    /// Every one of the eight actions is a button plus a label, and both are wired to the same
    /// ManualActionClicked handler.
    /// </summary>
    internal class ServoGunPanel : Tps.Windows.Forms.TpsControl
    {
        /// <summary>
        /// Supplies every caption, message text and button image; nulled in Dispose, so nothing
        /// here may run after disposal.
        /// </summary>
        private Tps.Resources.TpsResourceManager _resourceManager;

        private Tps.Windows.Forms.GroupBox _groupBox;
        private Tps.Windows.Forms.GroupBox _groupBox2;
        /// <summary>
        /// Non-null only while a click is being handled: ManualActionClicked creates it and its
        /// finally block disposes and clears it.
        /// </summary>
        private ServiceRoutine _spotServiceRoutine;
        private TpsCtrlPicButtonEx _btnWeld;
        private TpsCtrlPicButtonEx _btnSetForce;
        private TpsCtrlPicButtonEx _btnCloseAndOpenGun;
        private TpsCtrlPicButtonEx _btnOpenCloseHilift;
        private TpsCtrlPicButtonEx _btnServCalibrate;
        private TpsCtrlPicButtonEx _btnCalibrate;
        private TpsCtrlPicButtonEx _btnAddGunName;
        private TpsCtrlPicButtonEx _btnForceCalibrate;

        private Tps.Windows.Forms.TpsLabel _lblWeld;
        private Tps.Windows.Forms.TpsLabel _lblSetForce;
        private Tps.Windows.Forms.TpsLabel _lblCloseAndOpenGun;
        private Tps.Windows.Forms.TpsLabel _lblOpenCloseHilift;
        private Tps.Windows.Forms.TpsLabel _lblServCalibrate;
        private Tps.Windows.Forms.TpsLabel _lblCalibrate;
        private Tps.Windows.Forms.TpsLabel _lblAddGunName;
        private Tps.Windows.Forms.TpsLabel _lblForceCalibrate;

        /// <summary>
        /// Parallel lists filled in the same order, so the label at index i belongs to the button
        /// at index i. Dispose uses the button list to unhook handlers, and ShiftModeAppearance
        /// uses the label list to enable the labels.
        /// </summary>
        private ArrayList _picBoxArray;
        private ArrayList _lblArray;
        /// <summary>
        /// Overwritten from SpotViewManualAction.SelectedTask at the start of each click, before it
        /// is passed to ServiceRoutine.Start.
        /// </summary>
        string _selectedTask;

        /// <summary>
        /// Copied from SpotViewManualAction.AutoAppearance by ShiftModeAppearance; true enables all
        /// eight actions.
        /// </summary>
        private bool _manualMode;
        private bool ManualMode { get { return _manualMode; } }
        /// <summary>
        /// Labels take black text when the actions are enabled and gray when they are not, matching
        /// the enabled and disabled button images.
        /// </summary>
        private Color TextColor
        {
            get 
            {
                if (!ManualMode)
                    return Color.Gray;
                return Color.Black;
            }
        }

        /// <summary>
        /// Read in InitializeComponent to decide whether the hilift row is shown, so it must be set
        /// before that call.
        /// </summary>
        SpotSystem _spotSystem;
        #endregion
        #region constructor
        /// <summary>
        /// Create the ServoGunPanel.
        /// </summary>
        public ServoGunPanel(Tps.Resources.TpsResourceManager manager, string selectedTask, SpotSystem spotSys)
        {
            // Both fields are assigned before InitializeComponent because it reads them for
            // strings, images and the system type.
            _resourceManager = manager;
            _spotSystem = spotSys;
            InitializeComponent();
            // Runs after InitializeComponent because it sets properties on the controls created
            // there.
            ShiftModeAppearance();

            _selectedTask = selectedTask;
        }

        /// <summary>
        /// Each row places a button at X 20 and a label to its right, vertically centred on it. For
        /// example, with a 48 px square image at (20, 32), the label sits at X 20 + 10 + 48 = 78
        /// and Y 32 + 24 - 10 = 46. Rows sit at Y 32, 95, 158 and 221, 63 px apart, in both boxes.
        /// Button size comes from the down image; label width is the up image width plus 135.
        /// </summary>
        private void InitializeComponent()
        {
            _groupBox = new Tps.Windows.Forms.GroupBox();
            _groupBox.Title = _resourceManager.GetString("SPOTMAN_TXT_COMMACT");
            _groupBox.Size = new Size(270, 285);
            _groupBox.Location = new Point(40, 30);

            _groupBox2 = new Tps.Windows.Forms.GroupBox();
            _groupBox2.Title = _resourceManager.GetString("SPOTMAN_TXT_ADVSERVACT");
            _groupBox2.Size = new Size(270, 285);
            _groupBox2.Location = new Point(330, 30);

            _btnWeld = new TpsCtrlPicButtonEx();
            _btnSetForce = new TpsCtrlPicButtonEx();
            _btnCloseAndOpenGun = new TpsCtrlPicButtonEx();
            _btnOpenCloseHilift = new TpsCtrlPicButtonEx();
            _btnCalibrate = new TpsCtrlPicButtonEx();
            _btnAddGunName = new TpsCtrlPicButtonEx();
            _btnServCalibrate = new TpsCtrlPicButtonEx();
            _btnForceCalibrate = new TpsCtrlPicButtonEx();

            _lblWeld = new Tps.Windows.Forms.TpsLabel();
            _lblSetForce = new Tps.Windows.Forms.TpsLabel();
            _lblCloseAndOpenGun = new Tps.Windows.Forms.TpsLabel();
            _lblOpenCloseHilift = new Tps.Windows.Forms.TpsLabel();
            _lblCalibrate = new Tps.Windows.Forms.TpsLabel();
            _lblAddGunName = new Tps.Windows.Forms.TpsLabel();
            _lblServCalibrate = new Tps.Windows.Forms.TpsLabel();
            _lblForceCalibrate = new Tps.Windows.Forms.TpsLabel();

            _groupBox.Controls.Add(_btnWeld);
            _groupBox.Controls.Add(_btnSetForce);
            _groupBox.Controls.Add(_btnCloseAndOpenGun);
            _groupBox.Controls.Add(_btnOpenCloseHilift);

            _groupBox2.Controls.Add(_btnCalibrate);
            _groupBox2.Controls.Add(_btnAddGunName);
            _groupBox2.Controls.Add(_btnServCalibrate);
            _groupBox2.Controls.Add(_btnForceCalibrate);

            _groupBox.Controls.Add(_lblWeld);
            _groupBox.Controls.Add(_lblSetForce);
            _groupBox.Controls.Add(_lblCloseAndOpenGun);
            _groupBox.Controls.Add(_lblOpenCloseHilift);

            _groupBox2.Controls.Add(_lblCalibrate);
            _groupBox2.Controls.Add(_lblAddGunName);
            _groupBox2.Controls.Add(_lblServCalibrate);
            _groupBox2.Controls.Add(_lblForceCalibrate);



            _picBoxArray = new ArrayList();
            _lblArray = new ArrayList();

            _picBoxArray.Add(_btnWeld);
            _lblArray.Add(_lblWeld);
            _picBoxArray.Add(_btnSetForce);
            _lblArray.Add(_lblSetForce);
            _picBoxArray.Add(_btnCloseAndOpenGun);
            _lblArray.Add(_lblCloseAndOpenGun);
            _picBoxArray.Add(_btnOpenCloseHilift);
            _lblArray.Add(_lblOpenCloseHilift);

            _picBoxArray.Add(_btnCalibrate);
            _lblArray.Add(_lblCalibrate);
            _picBoxArray.Add(_btnAddGunName);
            _lblArray.Add(_lblAddGunName);
            _picBoxArray.Add(_btnServCalibrate);
            _lblArray.Add(_lblServCalibrate);
            _picBoxArray.Add(_btnForceCalibrate);
            _lblArray.Add(_lblForceCalibrate);


            _btnWeld.Size = _resourceManager.GetImage("spotPerformWeldEnabled48down.png").Size;
            _btnWeld.Click += new EventHandler(ManualActionClicked);
            _btnWeld.Location = new Point(20, 32);

            _lblWeld.Font = Tps.Windows.Forms.TpsFont.Font10b;            
            _lblWeld.Size = new Size(_resourceManager.GetImage("spotPerformWeldEnabled48up.png").Size.Width + 135, 20);
            _lblWeld.Text = _resourceManager.GetString("SPOTMAN_TXT_WELDSPOT");
            _lblWeld.TextAlignment = ContentAlignment.TopLeft;
            _lblWeld.Location = new Point(_btnWeld.Location.X + 10 + _btnWeld.Size.Width, _btnWeld.Location.Y + _btnWeld.Size.Height / 2 - _lblWeld.Size.Height / 2);
			_lblWeld.Click += new EventHandler(ManualActionClicked);


            _btnSetForce.Size = _resourceManager.GetImage("spotSetForceEnabled48down.png").Size;
            _btnSetForce.Click += new EventHandler(ManualActionClicked);
            _btnSetForce.Location = new Point(20, 95);

            _lblSetForce.Font = Tps.Windows.Forms.TpsFont.Font10b;            
            _lblSetForce.Size = new Size(_resourceManager.GetImage("spotSetForceEnabled48up.png").Size.Width + 135, 20);
            _lblSetForce.Text = _resourceManager.GetString("SPOTMAN_TXT_SETFORCE");
            _lblSetForce.TextAlignment = ContentAlignment.TopLeft;
            _lblSetForce.Location = new Point(_btnSetForce.Location.X + 10 + _btnSetForce.Size.Width, _btnSetForce.Location.Y + _btnSetForce.Size.Height / 2 - _lblSetForce.Size.Height / 2);
			_lblSetForce.Click += new EventHandler(ManualActionClicked);

            _btnCloseAndOpenGun.Size = _resourceManager.GetImage("spotGunClosedEnabled48down.png").Size;
            _btnCloseAndOpenGun.Click += new EventHandler(ManualActionClicked);
            _btnCloseAndOpenGun.Location = new Point(20, 158);

            _lblCloseAndOpenGun.Font = Tps.Windows.Forms.TpsFont.Font10b;
            _lblCloseAndOpenGun.Size = new Size(_resourceManager.GetImage("spotGunClosedEnabled48up.png").Size.Width + 135, 20);
            _lblCloseAndOpenGun.Text = _resourceManager.GetString("SPOTMAN_COMMON_TXT_CLOSEGUN");
            _lblCloseAndOpenGun.TextAlignment = ContentAlignment.TopLeft;
            _lblCloseAndOpenGun.Location = new Point(_btnCloseAndOpenGun.Location.X + 10 + _btnCloseAndOpenGun.Size.Width, _btnCloseAndOpenGun.Location.Y + _btnCloseAndOpenGun.Size.Height / 2 - _lblCloseAndOpenGun.Size.Height / 2);
            _lblCloseAndOpenGun.Click += new EventHandler(ManualActionClicked);

            _btnOpenCloseHilift.Size = _resourceManager.GetImage("spotOpenHiliftEnabled48down.png").Size;
            _btnOpenCloseHilift.Click += new EventHandler(ManualActionClicked);
            _btnOpenCloseHilift.Location = new Point(20, 221);
            _btnOpenCloseHilift.Visible = ((_spotSystem.SystemType == SpotSystemType.Combi) || (_spotSystem.SystemType == SpotSystemType.Pneu));

            _lblOpenCloseHilift.Font = Tps.Windows.Forms.TpsFont.Font10b;
            _lblOpenCloseHilift.Size = new Size(_resourceManager.GetImage("spotOpenHiliftEnabled48up.png").Size.Width + 135, 20);
            _lblOpenCloseHilift.Text = _resourceManager.GetString("SPOTMAN_TXT_OPENHILIFT");
            _lblOpenCloseHilift.TextAlignment = ContentAlignment.TopLeft;
            _lblOpenCloseHilift.Location = new Point(_btnOpenCloseHilift.Location.X + 10 + _btnOpenCloseHilift.Size.Width, _btnOpenCloseHilift.Location.Y + _btnOpenCloseHilift.Size.Height / 2 - _lblOpenCloseHilift.Size.Height / 2);
            _lblOpenCloseHilift.Visible = ((_spotSystem.SystemType == SpotSystemType.Combi) || (_spotSystem.SystemType == SpotSystemType.Pneu));
            _lblOpenCloseHilift.Click += new EventHandler(ManualActionClicked);

           

            _btnServCalibrate.Size = _resourceManager.GetImage("spotServiceCalibrationEnabled48down.png").Size;
            _btnServCalibrate.Click += new EventHandler(ManualActionClicked);
            _btnServCalibrate.Location = new Point(20, 32);


            _lblServCalibrate.Font = Tps.Windows.Forms.TpsFont.Font10b;
            _lblServCalibrate.Size = new Size(_resourceManager.GetImage("spotServiceCalibrationEnabled48up.png").Size.Width + 135, 20);
            _lblServCalibrate.Text = _resourceManager.GetString("SPOTMAN_TXT_SERVCALIB");
            _lblServCalibrate.TextAlignment = ContentAlignment.TopLeft;
            _lblServCalibrate.Location = new Point(_btnServCalibrate.Location.X + 10 + _btnServCalibrate.Size.Width, _btnServCalibrate.Location.Y + _btnServCalibrate.Size.Height / 2 - _lblServCalibrate.Size.Height / 2);
            _lblServCalibrate.Click += new EventHandler(ManualActionClicked);


            _btnCalibrate.Size = _resourceManager.GetImage("spotCalibrationEnabled48down.png").Size;
            _btnCalibrate.Click += new EventHandler(ManualActionClicked);
            _btnCalibrate.Location = new Point(20, 95);


            _lblCalibrate.Font = Tps.Windows.Forms.TpsFont.Font10b;
            _lblCalibrate.Size = new Size(_resourceManager.GetImage("spotCalibrationEnabled48up.png").Size.Width + 135, 20);
            _lblCalibrate.Text = _resourceManager.GetString("SPOTMAN_TXT_CALIB");
            _lblCalibrate.TextAlignment = ContentAlignment.TopLeft;
            _lblCalibrate.Location = new Point(_btnCalibrate.Location.X + 10 + _btnCalibrate.Size.Width, _btnCalibrate.Location.Y + _btnCalibrate.Size.Height / 2 - _lblCalibrate.Size.Height / 2);
            _lblCalibrate.Click += new EventHandler(ManualActionClicked);


            _btnAddGunName.Size = _resourceManager.GetImage("spotAddGunNameEnabled48down.png").Size;
            _btnAddGunName.Click += new EventHandler(ManualActionClicked);
            _btnAddGunName.Location = new Point(20, 158);


            _lblAddGunName.Font = Tps.Windows.Forms.TpsFont.Font10b;
            _lblAddGunName.Size = new Size(_resourceManager.GetImage("spotAddGunNameEnabled48up.png").Size.Width + 135, 20);
            _lblAddGunName.Text = _resourceManager.GetString("SPOTMAN_TXT_ADDGUNNAME");
            _lblAddGunName.TextAlignment = ContentAlignment.TopLeft;
            _lblAddGunName.Location = new Point(_btnAddGunName.Location.X + 10 + _btnAddGunName.Size.Width, _btnAddGunName.Location.Y + _btnAddGunName.Size.Height / 2 - _lblAddGunName.Size.Height / 2);
            _lblAddGunName.Click += new EventHandler(ManualActionClicked);

            _btnForceCalibrate.Size = _resourceManager.GetImage("spotForceCalibrationEnabled48down.png").Size;
            _btnForceCalibrate.Click += new EventHandler(ManualActionClicked);
            _btnForceCalibrate.Location = new Point(20, 221);
            _lblForceCalibrate.Font = Tps.Windows.Forms.TpsFont.Font10b;
            _lblForceCalibrate.Size = new Size(_resourceManager.GetImage("spotForceCalibrationEnabled48up.png").Size.Width + 135, 20);
            _lblForceCalibrate.Text = _resourceManager.GetString("SPOTMAN_TXT_FORCECALIB");
            _lblForceCalibrate.TextAlignment = ContentAlignment.TopLeft;
            _lblForceCalibrate.Location = new Point(_btnForceCalibrate.Location.X + 10 + _btnForceCalibrate.Size.Width, _btnForceCalibrate.Location.Y + _btnForceCalibrate.Size.Height / 2 - _lblForceCalibrate.Size.Height / 2);
            _lblForceCalibrate.Click += new EventHandler(ManualActionClicked);

            Size = new Size(270, 300);
            Controls.Add(_groupBox);
            Controls.Add(_groupBox2);

        }



        /// <summary>
        /// Can be called again after construction to follow a change of mode. An enabled button
        /// gets separate up and down images; a disabled button gets the same image for both, so
        /// pressing it shows no change.
        /// </summary>
        internal void ShiftModeAppearance()
        {
            // Any failure while loading images or setting properties is reported in one message
            // box rather than thrown to the caller.
            try
            {
                // Every enabled state and colour below is read from this single copy, so all eight
                // rows switch together.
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

                _btnCloseAndOpenGun.Enabled = ManualMode;
                if (ManualMode)
                {
                    _btnCloseAndOpenGun.UpImage = _resourceManager.GetImage("spotGunClosedEnabled48up.png");
                    _btnCloseAndOpenGun.DownImage = _resourceManager.GetImage("spotGunClosedEnabled48down.png");
                }
                else
                {
                    _btnCloseAndOpenGun.UpImage = _resourceManager.GetImage("spotGunClosedDisabled48.png");
                    _btnCloseAndOpenGun.DownImage = _btnCloseAndOpenGun.UpImage;
                }
                _lblCloseAndOpenGun.ForeColor = TextColor;

                // The hilift button is enabled by mode alone; whether it is visible was decided
                // once from the system type in InitializeComponent.
                _btnOpenCloseHilift.Enabled = ManualMode;
                if (ManualMode)
                {
                    _btnOpenCloseHilift.UpImage = _resourceManager.GetImage("spotGunOpenEnabled48up.png");
                    _btnOpenCloseHilift.DownImage = _resourceManager.GetImage("spotGunOpenEnabled48down.png");
                }
                else
                {
                    _btnOpenCloseHilift.UpImage = _resourceManager.GetImage("spotGunOpenDisabled48.png");
                    _btnOpenCloseHilift.DownImage = _btnOpenCloseHilift.UpImage;
                }
                _lblOpenCloseHilift.ForeColor = TextColor;

                
                _btnServCalibrate.Enabled = ManualMode;
                if (ManualMode)
                {
                    _btnServCalibrate.UpImage = _resourceManager.GetImage("spotServiceCalibrationEnabled48up.png");
                    _btnServCalibrate.DownImage = _resourceManager.GetImage("spotServiceCalibrationEnabled48down.png");
                }
                else
                {
                    _btnServCalibrate.UpImage = _resourceManager.GetImage("spotServiceCalibrationDisabled48.png");
                    _btnServCalibrate.DownImage = _btnServCalibrate.UpImage;                              
                }
                _lblServCalibrate.ForeColor = TextColor;

                _btnAddGunName.Enabled = ManualMode;
                if (ManualMode)
                {
                    _btnAddGunName.UpImage = _resourceManager.GetImage("spotAddGunNameEnabled48up.png");
                    _btnAddGunName.DownImage = _resourceManager.GetImage("spotAddGunNameEnabled48down.png");
                }
                else
                {
                    _btnAddGunName.UpImage = _resourceManager.GetImage("spotAddGunNameDisabled48.png");
                    _btnAddGunName.DownImage = _btnAddGunName.UpImage; 
                }
                _lblAddGunName.ForeColor = TextColor;

                _btnCalibrate.Enabled = ManualMode;
                if (ManualMode)
                {
                    _btnCalibrate.UpImage = _resourceManager.GetImage("spotCalibrationEnabled48up.png");
                    _btnCalibrate.DownImage = _resourceManager.GetImage("spotCalibrationEnabled48down.png");
                }
                else
                {
                    _btnCalibrate.UpImage = _resourceManager.GetImage("spotCalibrationDisabled48.png");
                    _btnCalibrate.DownImage = _btnCalibrate.UpImage;
                }
                _lblCalibrate.ForeColor = TextColor;

                _btnForceCalibrate.Enabled = ManualMode;
                if (ManualMode)
                {
                    _btnForceCalibrate.UpImage = _resourceManager.GetImage("spotForceCalibrationEnabled48up.png");
                    _btnForceCalibrate.DownImage = _resourceManager.GetImage("spotForceCalibrationEnabled48down.png");
                }
                else
                {
                    _btnForceCalibrate.UpImage = _resourceManager.GetImage("spotForceCalibrationDisabled48.png");
                    _btnForceCalibrate.DownImage = _btnForceCalibrate.UpImage; 
                }
                _lblForceCalibrate.ForeColor = TextColor;

                // The labels share their buttons' click handler, so they follow the buttons'
                // enabled state too.
                foreach (Control label in _lblArray)
                    label.Enabled = ManualMode;
                
                // Forces a repaint so the swapped images and label colours show at once.
                Refresh();
            }
            catch (Exception)
            {
                // The panel itself is the owner: the constructor calls this before the panel has
                // a parent.
                Tps.Windows.Forms.GTPUMessageBox.Show(this, null, _resourceManager.GetString("SPOT_MSGBOX_TXT_manualModeCHANGEERROR"), _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
        }
		
		

        #endregion

        /// <summary>
        /// Maps the sender, which may be either a button or its label, to a routine name and starts
        /// it on the selected task. A sender that matches none of the eight pairs starts nothing,
        /// and the routine is still created and disposed.
        /// </summary>
        private void ManualActionClicked(Object sender, EventArgs e)
        {
            try
            {
                // The wait cursor stays on until the finally block, including while Start runs.
                Cursor.Current = Cursors.WaitCursor;
                _selectedTask = SpotViewManualAction.SelectedTask;
                // The routine is created per click because the finally block always disposes and
                // clears it.
                if (_spotServiceRoutine == null)
                {
                    _spotServiceRoutine = new ServiceRoutine(_resourceManager);
                }
                if (_spotServiceRoutine != null)
                {
                    // Comparisons are by reference, so only these exact control instances select a
                    // routine.
                    if (sender == _btnOpenCloseHilift || sender == _lblOpenCloseHilift)
                    {
                        _spotServiceRoutine.Start(_selectedTask, "ManualGunPosition");
                    }
                    else if (sender == _btnCloseAndOpenGun || sender == _lblCloseAndOpenGun)
                    {
                        _spotServiceRoutine.Start(_selectedTask, "ManualGunControl");
                    }
                    else if (sender == _btnWeld || sender == _lblWeld)
                    {
                        _spotServiceRoutine.Start(_selectedTask, "ManualSpot");
                    }
                    else if (sender == _btnSetForce || sender == _lblSetForce)
                    {
                        _spotServiceRoutine.Start(_selectedTask, "ManualSetForce");
                    }
                    else if ((sender == _btnServCalibrate) || (sender == _lblServCalibrate))
                    {
                        _spotServiceRoutine.Start(_selectedTask, "ManualServiceCalib");
                    }
                    else if ((sender == _btnForceCalibrate) || (sender == _lblForceCalibrate))
                    {
                        _spotServiceRoutine.Start(_selectedTask, "ManualForceCalib");
                    }
                    else if ((sender == _btnCalibrate) || (sender == _lblCalibrate))
                    {
                        _spotServiceRoutine.Start(_selectedTask, "ManualCalib");
                    }
                    else if ((sender == _btnAddGunName) || (sender == _lblAddGunName))
                    {
                        _spotServiceRoutine.Start(_selectedTask, "ManualGunSearch");
                    }
                }
            }
            catch (Exception ex)
            {
                string caption = string.Empty;
                caption = _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED");
                // The message box owner is the panel's grandparent, so the panel must be nested
                // two levels deep when a start fails. The localized string is a format string that
                // receives ex.ToString() as its argument.
                Tps.Windows.Forms.GTPUMessageBox.Show(Parent.Parent, null, string.Format(CultureInfo.InvariantCulture.NumberFormat, _resourceManager.GetString("SPOT_MSGBOX_TXT_STARTSERVICEROUTINE"),
                    ex.ToString()), caption, MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
            finally
            {
                // Runs after success and after failure alike, so a routine that throws in Start is
                // still disposed and the next click starts with a new instance.
                Cursor.Current = Cursors.Default;
                if (_spotServiceRoutine != null)
                {
                    _spotServiceRoutine.Dispose();
                    _spotServiceRoutine = null;
                }
            }

        }

        #region dispose
        /// <summary>
        /// The IsDisposed guard makes a repeated call do nothing, including the call to
        /// base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    #region dispose objects


                        // Normally already null, because each click clears it; this covers
                        // disposal while a routine is still held.
                        if (_spotServiceRoutine != null)
                        {
                            _spotServiceRoutine.Dispose();
                            _spotServiceRoutine = null;
                        }

                        // Removing with a new delegate works because delegates compare equal when
                        // their target and method match. This runs before the lists are cleared,
                        // since it walks the button list.
                        if (_picBoxArray != null)
                        {
                            for (int i = 0; i < _picBoxArray.Count; i++)
                            {
                                ((TpsCtrlPicButtonEx)_picBoxArray[i]).Click -= new EventHandler(ManualActionClicked);
                            }
                        }

                        // Disposes the child controls of the first group box, then the box itself.
                        if (_groupBox != null)
                        {
                            for (int i = 0; i < _groupBox.Controls.Count; i++)
                            {
                                if (_groupBox.Controls[i] != null)
                                {
                                    _groupBox.Controls[i].Dispose();
                                }
                            }
                            _groupBox.Dispose();
                            _groupBox = null;
                        }

                        // The lists are cleared only after the handler loop above has used the
                        // button list.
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

                        // These fields are nulled so the panel no longer holds the control
                        // instances after disposal.
                        _lblOpenCloseHilift = null;                        
                        _lblCloseAndOpenGun = null;
                        _lblServCalibrate = null;
                        _lblWeld = null;
                        _lblCalibrate = null;
                        _lblForceCalibrate = null;
                        _lblSetForce = null;
                        _lblAddGunName = null;

                        _btnOpenCloseHilift = null;
                        _btnCloseAndOpenGun = null;
                        _btnServCalibrate = null;
                        _btnWeld = null;
                        _btnCalibrate = null;
                        _btnForceCalibrate = null;
                        _btnSetForce = null;
                        _btnAddGunName = null;

                        #region Resource Manager,SpotSystem
                        // Any later use of these fields will find null.
                        _resourceManager = null;
                        _spotSystem = null;
                        #endregion

                        #endregion
                     
                }

                // Lets the base control release its own resources; skipped entirely when the panel
                // was already disposed.
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
