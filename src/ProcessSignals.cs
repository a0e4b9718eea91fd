/*
 * Shows process signals for up to two guns as icons that switch between on, off and error images,
 * each with a label. UpdateSignals drives a refresh: UpdateStatusValues maps the first two active
 * gun numbers to Equipment objects, subscribing and reading their status signals when a slot's gun
 * changes, then UpdateGui passes each changed slot's signals to UpdateGunValue, which routes them
 * by default-name suffix to an icon and label. Per-slot changed flags are set by the status step
 * and cleared by UpdateGui. Event handlers redraw one signal or the changed slots, and second-gun
 * controls show only while a second gun is present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Globalization;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using GroupBox = DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox;
using PictureBox = DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox;

namespace DRAVEVIO.Robotics.Processes.Spot
{
    internal class ProcessSignals : TpsControl
    {
        /// <summary>
        /// Width per icon used only to budget ArrangeSignals' horizontal gaps; each icon is then
        /// placed using its own image width.
        /// </summary>
        private const int _iconWidth = 33;
        /// <summary>
        /// Left margin added before the first icon of each row.
        /// </summary>
        private const int side_space = 12;

        /// <summary>
        /// Gun number currently bound to each slot, with -1 meaning no gun; compared with the
        /// active gun list to detect a change.
        /// </summary>
        private int _eq1No = -1;
        private int _eq2No = -1;
        private SpotSystem _spotSystem;
        private TpsResourceManager _resourceManager;
        
        GroupBox _groupBox;

        PictureBox _imageAirOk;
        PictureBox _imageFlow1;
        PictureBox _imageFlow2;
        PictureBox _imageTempOk;
        PictureBox _imageTimerReady;
        PictureBox _imageWeldCont;
        
        TpsLabel _lblAirOk;
        TpsLabel _lblFlow1;
        TpsLabel _lblFlow2;
        TpsLabel _lblTempOk;
        TpsLabel _lblTimerReady;
        TpsLabel _lblWeldCont;

        PictureBox _imageAirOk_2;
        PictureBox _imageFlow1_2;
        PictureBox _imageFlow2_2;
        PictureBox _imageTempOk_2;
        PictureBox _imageTimerReady_2;
        PictureBox _imageWeldCont_2;
        
        TpsLabel _lblAirOk_2;
        TpsLabel _lblFlow1_2;
        TpsLabel _lblFlow2_2;
        TpsLabel _lblTempOk_2;
        TpsLabel _lblTimerReady_2;
        TpsLabel _lblWeldCont_2;

        /// <summary>
        /// Equipment bound to slot 1 and slot 2, null while that slot has no active gun.
        /// </summary>
        private Equipment _eq1;
        private Equipment _eq2;
        /// <summary>
        /// Set when a slot's gun number changes and cleared by UpdateGui once that slot has been
        /// redrawn, so a slot is repainted once per change.
        /// </summary>
        private bool _eq1Changed;
        private bool _eq2Changed;

        /// <summary>
        /// Parallel lists read by ArrangeSignals: entry i of the icon list is laid out together
        /// with entry i of the label list.
        /// </summary>
        private ArrayList _picBoxArray;
        private ArrayList _lblArray;

        /// <summary>
        /// Whether the second gun's controls are visible; UpdateSignalVisibility compares against
        /// it so visibility is only touched on a change.
        /// </summary>
        private bool _multiGun;

        private int _xSpacing;
        /// <summary>
        /// Top of the icon row; ArrangeSignals sets it to 71 when it places a second row.
        /// </summary>
        private int _ySpacing = 18;

        public ProcessSignals(SpotSystem spotSys, TpsResourceManager manager)
        {
            _spotSystem = spotSys;
            _resourceManager = manager;
            // Second-gun controls start visible only if at least two guns are active at
            // construction.
            _multiGun = SpotViewStatus.ActiveGunNumbers.Count >= 2;
            InitializeComponent();
            // Must run after InitializeComponent, because it adds its controls to the group box
            // created there.
            InitializeSecondGun();
        }

        private void InitializeComponent()
        {
            _groupBox = new GroupBox();
            _groupBox.Title = _resourceManager.GetString("SPOTSTAT_TXT_PROCESSSIG");
            _groupBox.Size = new Size(265, 88);
    
            _picBoxArray = new ArrayList();
            _lblArray = new ArrayList();

            _imageAirOk = new PictureBox();
            _imageFlow1 = new PictureBox();
            _imageFlow2 = new PictureBox();
            _imageTempOk = new PictureBox();
            _imageTimerReady = new PictureBox();
            _imageWeldCont = new PictureBox();

            _lblAirOk = new TpsLabel();
            _lblFlow1 = new TpsLabel();
            _lblFlow2 = new TpsLabel();
            _lblTempOk = new TpsLabel();
            _lblTimerReady = new TpsLabel();
            _lblWeldCont = new TpsLabel();

            _groupBox.Controls.Add(_imageTimerReady);
            _groupBox.Controls.Add(_lblTimerReady);

            _lblTimerReady.Font = TpsFont.Font10b;
            _lblTimerReady.ForeColor = Color.Black;
            _lblTimerReady.Size = new Size(160, 30);
            _lblTimerReady.TextAlignment = ContentAlignment.TopCenter;
     
            _lblTimerReady.Location = new Point(25, 35);
            _imageTimerReady.Size = _resourceManager.GetImage("SWdigital_0.gif").Size;
            _imageTimerReady.Image = _resourceManager.GetImage("SWdigital_0.gif");

            _imageTimerReady.Location = new Point(20, 35);
            this.Size = new Size(265, 88);

            this.Controls.Add(_groupBox);
        }

        /// <summary>
        /// Spreads the icons evenly across the group box, six per row at most, and centres each
        /// label under its icon. Example with a 265-wide box and six 33-wide icons: 265 - 198 - 24
        /// = 43, 43 / 6 = 7 by integer division, so icon 0 sits at x = 12 + 3 = 15 and icon 1 at 15
        /// + 7 + 33 = 55.
        /// </summary>
        private void ArrangeSignals()
        {
            try
            {    
                int w = 0;

                // More than six icons: the gap is computed as if for six, since the row holds no
                // more than that.
                if (_picBoxArray.Count > 6)
                {
                    w = _groupBox.Width - (_iconWidth*6) - 24;
                    _xSpacing = w / 6;
                }
                else
                {
                    w = _groupBox.Width - (_iconWidth*_picBoxArray.Count) - 24;
                    _xSpacing = w / _picBoxArray.Count;
                }

                for (int i = 0; i <= _picBoxArray.Count-1; i++)
                {
                    int rowStart = 0;
                    // Indexes six and up form a second row at y = 71, counting columns from zero
                    // again.
                    if (i >= 6)
                    {
                        _ySpacing = 71;
                        rowStart = 6;
                    }
                    PictureBox p = (PictureBox)_picBoxArray[i];
                    TpsLabel l = (TpsLabel)_lblArray[i];

                    p.Location = new Point(side_space + (_xSpacing/2) + (i - rowStart)*(_xSpacing + p.Size.Width), _ySpacing);
                    // Label is centred horizontally on the icon and starts one pixel below it.
                    l.Location = new Point(p.Location.X + p.Size.Width/2 - l.Size.Width/2, p.Location.Y + p.Size.Height+1);
                }
            }
            catch (Exception)
            {
                // Any layout failure shows a message box instead of reaching the caller.
                GTPUMessageBox.Show(this, null, _resourceManager.GetString("SPOT_MSGBOX_TXT_ARRANGESIGNALS"),
                                            _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
                                            MessageBoxIcon.Hand, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Builds the second gun's icons and labels like the first set; only its timer-ready pair
        /// joins the group box, hidden unless _multiGun is set.
        /// </summary>
        private void InitializeSecondGun()
        {
            _imageAirOk_2 = new PictureBox();
            _imageFlow1_2 = new PictureBox();
            _imageFlow2_2 = new PictureBox();
            _imageTempOk_2 = new PictureBox();
            _imageTimerReady_2 = new PictureBox();
            _imageWeldCont_2 = new PictureBox();

            _lblAirOk_2 = new TpsLabel();
            _lblFlow1_2 = new TpsLabel();
            _lblFlow2_2 = new TpsLabel();
            _lblTempOk_2 = new TpsLabel();
            _lblTimerReady_2 = new TpsLabel();
            _lblWeldCont_2 = new TpsLabel();

            _groupBox.Controls.Add(_imageTimerReady_2);
            _groupBox.Controls.Add(_lblTimerReady_2);

            _lblTimerReady_2.Font = TpsFont.Font10b;
            _lblTimerReady_2.ForeColor = Color.Black;
            _lblTimerReady_2.Size = new Size(160, 30);
            _lblTimerReady_2.TextAlignment = ContentAlignment.TopCenter;
            _lblTimerReady_2.Visible = (_multiGun);

            _imageTimerReady_2.Size = _resourceManager.GetImage("SWdigital_0.gif").Size;
            _imageTimerReady_2.Image = _resourceManager.GetImage("SWdigital_0.gif");
            _imageTimerReady_2.Visible = (_multiGun);
        }

        /// <summary>
        /// Picks the on image for value 1, off for 0 and error for any quality other than Ok. With
        /// Ok quality and another value, such as 0.5, Tag is updated but the image stays as it was.
        /// </summary>
        private void AddImage(float newVal, PictureBox pic, SignalQuality sigQ)
        {
            try
            {
                // The last value drawn with good quality is cached in Tag so the image is only
                // swapped when the value or the quality changes; any other quality clears it. The
                // culture-invariant format matches how the float Tag stringifies here.
                if ((pic.Tag == null) || (sigQ != SignalQuality.Ok) || (pic.Tag.ToString() != newVal.ToString(CultureInfo.InvariantCulture.NumberFormat)))
                {
                    // A non-Ok quality leaves Tag null, so the next Ok reading is always redrawn
                    // even if its value matches the one shown before the error.
                    pic.Tag = sigQ == SignalQuality.Ok ? (object)newVal : null;
                    if (newVal == 1 && sigQ == SignalQuality.Ok)
                    {
                        pic.Image = _resourceManager.GetImage("SWdigital_1.gif");
                    }
                    else if (newVal == 0 && sigQ == SignalQuality.Ok)
                    {
                        pic.Image = _resourceManager.GetImage("SWdigital_0.gif");
                    }
                    else if (sigQ != SignalQuality.Ok)
                    {
                        pic.Image = _resourceManager.GetImage("SWdigital_error.gif");
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads a signal's value from its source only when it is not already marked updated;
        /// exceptions go to the caller.
        /// </summary>
        internal static void UpdateStatusValue(StatusSignal s)
        {
            try
            {
                if (!s.Updated)
                {
                    s.UpdateValue();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Equipment bound to the first slot, or null when no first gun is active.
        /// </summary>
        public Equipment Eq1
        {
            get
            {
                return (_eq1);
            }
        }

        /// <summary>
        /// Equipment bound to the second slot, or null when fewer than two guns are active.
        /// </summary>
        public Equipment Eq2
        {
            get
            {
                return (_eq2);
            }
        }

        /// <summary>
        /// Redraws only the slots whose changed flag is set, then syncs second-gun visibility:
        /// shown after a changed second gun is drawn, hidden when there is no second gun, untouched
        /// when the second gun is unchanged. Exceptions are swallowed.
        /// </summary>
        private void UpdateGui()
        {
            try
            {
                if (_eq1 != null && _eq1Changed)
                {
                    // Flag is cleared before the loop, so a failure part-way still counts the
                    // change as handled.
                    _eq1Changed = false;
                    foreach (StatusSignal s in _eq1.StatusSignals)
                    {
                        UpdateGunValue(s.RealName, s.DefaultName, s.Value, 1, s.SignalQuality);
                    }          
                }

                if (_eq2 != null && _eq2Changed)
                {
                    _eq2Changed = false;
                    foreach (StatusSignal s in _eq2.StatusSignals)
                    {
                        UpdateGunValue(s.RealName, s.DefaultName, s.Value, 2, s.SignalQuality);
                    }

                    UpdateSignalVisibility(true);
                }
                else if (_eq2 == null)
                {
                    UpdateSignalVisibility(false);
                }
            }
            catch (Exception)
            {
            }
        }

        internal void UpdateSignalVisibility(bool multiGun)
        {

            try
            {   
                // Visibility is only written when the requested state differs from the cached one.
                if (_multiGun != multiGun)
                {
                    _multiGun = multiGun;
                    _imageTimerReady_2.Visible = multiGun;
                    _lblTimerReady_2.Visible = multiGun;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Routes one signal to its icon and label by the ending of its default name, compared
        /// ordinally; choice 1 selects the first gun's controls and any other value the second's. A
        /// name matching none of the six endings is ignored, and the first matching test wins.
        /// </summary>
        internal void UpdateGunValue(string realName, string defaultName, float newVal, int choice, SignalQuality sigQ)
        {
            try
            {
                if (choice == 1)
                {
                    if (defaultName.EndsWith("air_ok", StringComparison.Ordinal))
                    {
                        AddImage(newVal, _imageAirOk, sigQ);
                        SpotViewStatus.AddLabelText(_lblAirOk, realName);
                    }
                    else if (defaultName.EndsWith("flow1_ok", StringComparison.Ordinal))
                    {
                        AddImage(newVal, _imageFlow1, sigQ);
                        SpotViewStatus.AddLabelText(_lblFlow1, realName);
                    }
                    else if (defaultName.EndsWith("flow2_ok", StringComparison.Ordinal))
                    {
                        AddImage(newVal, _imageFlow2, sigQ);
                        SpotViewStatus.AddLabelText(_lblFlow2, realName);
                    }
                    else if (defaultName.EndsWith("temp_ok", StringComparison.Ordinal))
                    {
                        AddImage(newVal, _imageTempOk, sigQ);
                        SpotViewStatus.AddLabelText(_lblTempOk, realName);
                    }
                    else if (defaultName.EndsWith("timer_ready", StringComparison.Ordinal))
                    {
                        AddImage(newVal, _imageTimerReady, sigQ);
                        SpotViewStatus.AddLabelText(_lblTimerReady, realName);
                    }
                    else if (defaultName.EndsWith("weld_contact", StringComparison.Ordinal))
                    {
                        AddImage(newVal, _imageWeldCont, sigQ);
                        SpotViewStatus.AddLabelText(_lblWeldCont, realName);
                    }
                }
                else
                {
                    if (defaultName.EndsWith("air_ok", StringComparison.Ordinal))
                    {
                        AddImage(newVal, _imageAirOk_2, sigQ);
                        SpotViewStatus.AddLabelText(_lblAirOk_2, realName);
                    }
                    else if (defaultName.EndsWith("flow1_ok", StringComparison.Ordinal))
                    {
                        AddImage(newVal, _imageFlow1_2, sigQ);
                        SpotViewStatus.AddLabelText(_lblFlow1_2, realName);
                    }
                    else if (defaultName.EndsWith("flow2_ok", StringComparison.Ordinal))
                    {
                        AddImage(newVal, _imageFlow2_2, sigQ);
                        SpotViewStatus.AddLabelText(_lblFlow2_2, realName);
                    }
                    else if (defaultName.EndsWith("temp_ok", StringComparison.Ordinal))
                    {
                        AddImage(newVal, _imageTempOk_2, sigQ);
                        SpotViewStatus.AddLabelText(_lblTempOk_2, realName);
                    }
                    else if (defaultName.EndsWith("timer_ready", StringComparison.Ordinal))
                    {
                        AddImage(newVal, _imageTimerReady_2, sigQ);
                        SpotViewStatus.AddLabelText(_lblTimerReady_2, realName);
                    }
                    else if (defaultName.EndsWith("weld_contact", StringComparison.Ordinal))
                    {
                        AddImage(newVal, _imageWeldCont_2, sigQ);
                        SpotViewStatus.AddLabelText(_lblWeldCont_2, realName);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Full refresh: reads values for the active guns, then redraws. Exceptions are swallowed.
        /// </summary>
        internal void UpdateSignals()
        {
            try
            {
                //Forces an update when a processSignals instance is created
                _eq1No = -1;
                // With both slots at -1, any active gun differs from its previous number. Example:
                // active guns [3] gives slot 1 a change from -1 to 3 and leaves slot 2 at -1 with
                // no Equipment.
                _eq2No = -1;
    
                //First step is to update the status signal values from the controller 
                UpdateStatusValues();
                
                //Update the GUI with the new values
                UpdateGui();
            }
            catch (Exception)
            {
            }
        }

        internal void UpdateStatusValues()
        {
            // Slot 1 takes the first active gun and slot 2 the second; a missing entry or a null
            // list gives -1.
            List<int> activeGunNumbers = SpotViewStatus.ActiveGunNumbers;
            // The current number is passed by value as the previous one before the ref parameter
            // can overwrite it.
            UpdateStatusValues(activeGunNumbers!=null && activeGunNumbers.Count>=1 ? activeGunNumbers[0] : -1, _eq1No, ref _eq1No, ref _eq1Changed, ref _eq1);
            UpdateStatusValues(activeGunNumbers!=null && activeGunNumbers.Count>=2 ? activeGunNumbers[1] : -1, _eq2No, ref _eq2No, ref _eq2Changed, ref _eq2);
        }

        /// <summary>
        /// Updates one slot: records a new gun number, binds the matching Equipment and reads its
        /// signal values. Exceptions go to the caller.
        /// </summary>
        private void UpdateStatusValues(int newGunNumber, int previousGunNumber, ref int gunNumber, ref bool gunChanged, ref Equipment equipment)
        {
            try
            {
                if (newGunNumber != previousGunNumber)
                {
                    // The flag is only set here; it stays true until UpdateGui clears it, even if
                    // a later call sees no change.
                    gunChanged = true;
                    gunNumber = newGunNumber;
                }

                //Update the equip. object with new status signals
                if (newGunNumber != -1)
                {
                    if (gunChanged)
                    {
                        // The first Equipment with the same gun number is bound; if none matches,
                        // the slot keeps its previous Equipment.
                        foreach (Equipment tmpEq in _spotSystem.Equipments)
                        {
                            if (tmpEq.GunNumber == newGunNumber)
                            {
                                equipment = tmpEq;
                                // Subscribing happens only when the slot's gun changes, not on
                                // every refresh.
                                equipment.SubscribeStatusSignals();
                                break;
                            }
                        }
                    }
                }
                else if (gunChanged || newGunNumber == -1)
                {
                    // A slot with no active gun loses its Equipment, so UpdateGui treats it as
                    // absent.
                    equipment = null;
                }

                //Update the status signal values
                if (equipment != null)
                {
                    if (gunChanged)
                    {
                        // Values are read only after a change; otherwise the signals' own change
                        // events keep the display current.
                        foreach (StatusSignal s in equipment.StatusSignals)
                        {
                            UpdateStatusValue(s);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Handler for a single signal change: the sender is taken to be the StatusSignal and the
        /// event's value chooses which gun's controls to update. Exceptions are swallowed.
        /// </summary>
        internal void UpdateGuiWhenStatusSignalChange(object sender, DataEventArgs e)
        {
            try
            {
                StatusSignal s = (StatusSignal)sender;
                UpdateGunValue(s.RealName, s.DefaultName, s.Value, e.Value, s.SignalQuality);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handler for a gun change: redraws whichever slots have their changed flag set.
        /// </summary>
        internal void UpdateGuiWhenGunChanged(object sender, EventArgs e)
        {
            try
            {
                UpdateGui();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Disposes the group box's children and the box itself, then drops all held references.
        /// The IsDisposed guard makes a second call do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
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

                    // Dropping these references lets the Equipment, the resource manager and the
                    // controls be collected even if this control is still referenced.
                    _eq1 = null;
                    _eq2 = null;
                    _imageAirOk = null;
                    _imageFlow1 = null;
                    _imageFlow2 = null;
                    _imageTempOk = null;
                    _imageTimerReady = null;
                    _imageWeldCont = null;
                    _lblAirOk = null;
                    _lblFlow1 = null;
                    _lblFlow2 = null;
                    _lblTempOk = null;
                    _lblTimerReady = null;
                    _lblWeldCont = null;
                    _imageAirOk_2 = null;
                    _imageFlow1_2 = null;
                    _imageFlow2_2 = null;
                    _imageTempOk_2 = null;
                    _imageTimerReady_2 = null;
                    _imageWeldCont_2 = null;
                    _lblAirOk_2 = null;
                    _lblFlow1_2 = null;
                    _lblFlow2_2 = null;
                    _lblTempOk_2 = null;
                    _lblTimerReady_2 = null;
                    _lblWeldCont_2 = null;

                    _spotSystem = null;
                    _resourceManager = null;
                }
                base.Dispose(disposing);
            }
        }
    }
}
