/*
 * Shows, in a fixed-size group box, the target, spot data name(s) and gun name(s) most recently
 * used by the selected spot task, read through SpotViewStatus.SelectedSpotTask. The constructor
 * builds the controls and fills the three value labels: each Update…Data step refreshes the task
 * data when it is not marked Updated and caches a string, and the matching Update…Gui step then
 * writes that string into its label. After that, the constructor warns if no target was found.
 * Clicking the blue spot or gun value label opens a SpotViewData view on "spotdata" or "gundata".
 * Only one such view is held at a time, and a flag tracks whether its Closing event is hooked so
 * that OnSpotDialogClosing can close and dispose it. Resolving guns also pushes the active gun
 * count and gun numbers into SpotViewStatus.
 */
using System;
using System.Globalization;
using System.Data;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.Discover;
using DRAVEVIO.Robotics.Controllers.FileSystemDomain;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Taf;

using GroupBox = DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox;
using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;

namespace DRAVEVIO.Robotics.Processes.Spot {
    /// <summary>
    /// Data views and error boxes are shown on Parent.Parent, so this control has to sit two levels
    /// deep in its parent chain when a value label is clicked.
    /// </summary>
    class SpotInstruction: TpsControl {
        #region TpsSpotWelcome elements
        private TpsResourceManager _resourceManager;
        private SpotSystem _spotSystem;
        /// <summary>
        /// The data view opened from a value label, kept so the previous one can be unhooked and
        /// disposed before a new one opens, and again in Dispose.
        /// </summary>
        private SpotViewData _dataShortcut;

        private GroupBox _groupBox;
        private TpsLabel _lblTarget;
        private TpsLabel _lblTargetValue;
        private TpsLabel _lblSpotName;
        private TpsLabel _lblSpotNameValue;
        private TpsLabel _lblGunName;
        private TpsLabel _lblGunNameValue;
        private Button _btnSpotName;
        private Button _btnGunName;
        #endregion

        /// <summary>
        /// Cached strings from the last Update…Data call; the Update…Gui methods and the
        /// event-handler UpdateGui overload only copy these into the labels.
        /// </summary>
        private string _currTarget = System.String.Empty;
        private string _currSpot   = System.String.Empty;
        private string _currGun    = System.String.Empty;
        /// <summary>
        /// True while OnSpotDialogClosing is attached to _dataShortcut.Closing; keeps Subscribe and
        /// Unsubscribe from adding or removing the handler twice.
        /// </summary>
        private bool _isSubscribingDialogClosing;

        public SpotInstruction(SpotSystem spotSys, TpsResourceManager resourceManager) {
            _spotSystem = spotSys;
            _resourceManager = resourceManager;
            InitializeComponent();

            // Order matters: UpdateGui fills the target label that CheckCurrentValue then tests.
            UpdateGui();
            ShiftModeAppearance();
            CheckCurrentValue();
        }

        private void InitializeComponent() {
            _groupBox = new GroupBox();
            _lblTarget = new TpsLabel();
            _lblTargetValue = new TpsLabel();
            _lblSpotName = new TpsLabel();
            _lblSpotNameValue = new TpsLabel();
            _lblGunName = new TpsLabel();
            _lblGunNameValue = new TpsLabel();
            _btnSpotName = new Button();
            _btnGunName = new Button();

            // 
            // _groupBox
            // 
            _groupBox.Size = new System.Drawing.Size(340, 124);
            _groupBox.Title = _resourceManager.GetString("SPOTSTAT_TXT_LATESPOTINST");
            _groupBox.Controls.Add(_lblTarget);
            _groupBox.Controls.Add(_lblSpotName);
            _groupBox.Controls.Add(_lblGunName);
            _groupBox.Controls.Add(_lblTargetValue);
            _groupBox.Controls.Add(_lblSpotNameValue);
            _groupBox.Controls.Add(_lblGunNameValue);
            // 
            // _lblTarget
            //
            _lblTarget.Font = TpsFont.Font10b;
            _lblTarget.Location = new System.Drawing.Point(20, 25);
            _lblTarget.Size = new System.Drawing.Size(120, 20);
            _lblTarget.Text = _resourceManager.GetString("SPOTSTAT_TXT_TARGET");

            // 
            // _lblTargetValue
            // 
            _lblTargetValue.Font = TpsFont.Font10b;
            _lblTargetValue.Location = new System.Drawing.Point(145, 25);
            _lblTargetValue.Size = new System.Drawing.Size(180, 20);
            _lblTargetValue.ForeColor = Color.Black;

            // 
            // _lblSpotName
            // 
            _lblSpotName.Font = TpsFont.Font10b;
            _lblSpotName.Location = new Point(20, 55);
            _lblSpotName.Size = new Size(120, 20);
            _lblSpotName.Text = _resourceManager.GetString("SPOTSTAT_COMMON_TXT_SPOTDATA");

            // 
            // _lblSpotNameValue
            // 
            _lblSpotNameValue.Font = TpsFont.Font10b;
            _lblSpotNameValue.Location = new Point(145, 55);
            _lblSpotNameValue.Size = new Size(180, 20);
            _lblSpotNameValue.Click += new EventHandler(btnSpot_Clicked); 
            // text colour
            _lblSpotNameValue.ForeColor = Color.Blue;

            // 
            // _lblGunName
            // 
            _lblGunName.Font = TpsFont.Font10b;
            _lblGunName.Location = new System.Drawing.Point(20, 90);
            _lblGunName.Size = new System.Drawing.Size(120, 20);
            _lblGunName.Text = _resourceManager.GetString("SPOT_COMMON_TXT_GUN:");

            // 
            // _lblGunNameValue
            // 
            _lblGunNameValue.Font = TpsFont.Font10b;
            _lblGunNameValue.Location = new System.Drawing.Point(145, 90);
            _lblGunNameValue.Size = new System.Drawing.Size(180, 20);
            _lblGunNameValue.Click += new System.EventHandler(btnGun_Clicked); 
            // text colour
            _lblGunNameValue.ForeColor = Color.Blue;

            this.Controls.Add(_groupBox);

            //
            // base control
            //
            this.BackColor = Color.White;
            this.Size = new System.Drawing.Size(340, 124);
        }


        /// <summary>
        /// Tests the label text rather than _currTarget, so it reflects the last Update…Gui call;
        /// an empty target gives only an information box, and nothing else changes.
        /// </summary>
        public void CheckCurrentValue() {
            if (string.IsNullOrEmpty(_lblTargetValue.Text)) {
                GTPUMessageBox.Show(this.Parent, null,
                    _resourceManager.GetString("SPOTSTAT_TXT_ERR_NOLATESTSPOTINSTR"),
                    _resourceManager.GetString("SPOT_TXT_INFO"),
                    MessageBoxIcon.Information,
                    MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Does nothing when the spot label is empty. Any previous view is unhooked and disposed
        /// first, so only one view with one Closing handler exists; an exception is reported with
        /// its full text, and the cursor is reset in finally on every path.
        /// </summary>
        private void btnSpot_Clicked(object sender, EventArgs e) {
            try {
                if (!string.IsNullOrEmpty(_lblSpotNameValue.Text)) {
                    Cursor.Current = Cursors.WaitCursor;

                    if (_dataShortcut != null) {
                        this.UnsubscribeDialogClosing();
                        _dataShortcut.Dispose();
                        _dataShortcut = null;
                    }
                    _dataShortcut = new SpotViewData(_spotSystem, _resourceManager, "spotdata", SpotViewStatus.SelectedTask, null);
                    this.SubscribeDialogClosing();
                    _dataShortcut.ShowMe(this.Parent.Parent);
                }
            } catch(System.Exception ex) {
                GTPUMessageBox.Show(this.Parent.Parent, null,
                    string.Format(CultureInfo.InvariantCulture.NumberFormat, _resourceManager.GetString("SPOT_MSGBOX_TXT_OPENDATAVIEW"), ex.ToString()),
                    _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
                    MessageBoxIcon.Error,
                    MessageBoxButtons.OK);
            } finally {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Same sequence as btnSpot_Clicked, but gated on the gun label and opening the "gundata"
        /// view.
        /// </summary>
        private void btnGun_Clicked(object sender, EventArgs e) {
            try {
                if (!string.IsNullOrEmpty(_lblGunNameValue.Text)) {
                    Cursor.Current = Cursors.WaitCursor;

                    if (_dataShortcut != null) {
                        this.UnsubscribeDialogClosing();
                        _dataShortcut.Dispose();
                        _dataShortcut = null;
                    }
                    _dataShortcut = new SpotViewData(_spotSystem, _resourceManager, "gundata", SpotViewStatus.SelectedTask, null);
                    this.SubscribeDialogClosing();
                    _dataShortcut.ShowMe(this.Parent.Parent);
                }
            } catch(System.Exception ex) {
                GTPUMessageBox.Show(this.Parent.Parent, null,
                    string.Format(CultureInfo.InvariantCulture.NumberFormat, _resourceManager.GetString("SPOT_MSGBOX_TXT_OPENDATAVIEW"), ex.ToString()),
                    _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
                    MessageBoxIcon.Error,
                    MessageBoxButtons.OK);
            } finally {
                Cursor.Current = Cursors.Default;
            }
        }

        private void OnSpotDialogClosing(object sender, CancelEventArgs args) {
            // Hard cast: a sender of any other type throws InvalidCastException here, and the null
            // check below only filters out a null sender.
            GTPUMasterDialog dialog = (GTPUMasterDialog)sender;

            if (dialog != null) {
                // The handler removes itself and clears the flag, so a later
                // UnsubscribeDialogClosing does not try to remove it a second time.
                dialog.Closing -= OnSpotDialogClosing;
                _isSubscribingDialogClosing = false;
                dialog.CloseMe();

                if (dialog != null) {
                    dialog.Dispose();
                    dialog = null;
                }
            }
        }

        /// <summary>
        /// Enables both buttons when SpotViewStatus.AutoAppearance is true; any exception is
        /// swallowed and leaves them unchanged.
        /// </summary>
        internal void ShiftModeAppearance() {
            try {
                bool isAutoOn = SpotViewStatus.AutoAppearance;

                _btnGunName.Enabled = isAutoOn;
                _btnSpotName.Enabled = isAutoOn;

            } catch(System.Exception) {
            }
        }

        /// <summary>
        /// The data steps rethrow, so the first failure skips every later step and is swallowed
        /// here, leaving the later labels with their old text.
        /// </summary>
        internal void UpdateGui() {
            try {
                //
                // Current Target is the latest referred target.
                //
                this.UpdateTargetData();
                this.UpdateTargetGui();

                this.UpdateSpotData();
                this.UpdateSpotGui();

                //
                // Current Gun is the latest referred gun equipment.
                //
                this.UpdateGunData();
                this.UpdateGunGui();

            } catch(System.Exception) {
            }
        }
        /// <summary>
        /// Refreshes task data only when the task reports it is not Updated, then caches its
        /// current target; errors go back to the caller.
        /// </summary>
        internal void UpdateTargetData() {
            try {
                if (!SpotViewStatus.SelectedSpotTask.Updated) {
                    SpotViewStatus.SelectedSpotTask.UpdateTaskData();
                }
                _currTarget = SpotViewStatus.SelectedSpotTask.CurrentTarget;
            } catch(System.Exception) {
                throw;
            }
        }
        internal void UpdateTargetGui() {
            SpotViewStatus.AddLabelText(_lblTargetValue, _currTarget);
        }
        /// <summary>
        /// Joins the non-null, non-empty spot names with ", "; a null array gives an empty string.
        /// </summary>
        internal void UpdateSpotData() {
            try {
                if (!SpotViewStatus.SelectedSpotTask.Updated) {
                    SpotViewStatus.SelectedSpotTask.UpdateTaskData();
                }
                
                string[] spots = SpotViewStatus.SelectedSpotTask.CurrentSpotName;
                StringBuilder sb = new StringBuilder();
                bool isFirstOccurance = true;
                
                if (spots != null) {
                    for (int i=0; i<spots.GetLength(0); i++) {
                        if (spots[i] != null && spots[i].Length > 0) {
                            if (!isFirstOccurance) {
                                sb.Append(", ");
                            }
                            // An entry equal to "curr_spotdata" discards every name collected
                            // before it and is not itself shown; the next name starts the list
                            // again, with no separator before it.
                            if (spots[i] == "curr_spotdata") {
                                sb.Remove(0, sb.Length);
                            } else {
                                sb.Append(spots[i]);
                            }
                            // Example: {"S1","curr_spotdata","S2","S3"} gives "S1", then ", " is
                            // appended and cleared at the marker, then "S2" with no separator
                            // because the buffer is empty, and finally "S2, S3".
                            isFirstOccurance = sb.Length == 0;
                        }
                    }
                }
                
                _currSpot = sb.ToString();
                sb = null;
                
            } catch(System.Exception) {
                throw;
            }
        }
        internal void UpdateSpotGui() {
            SpotViewStatus.AddLabelText(_lblSpotNameValue, _currSpot);
        }
        /// <summary>
        /// Builds the gun label text and, alongside it, the active gun count and gun numbers in
        /// SpotViewStatus.
        /// </summary>
        internal void UpdateGunData() {

            Gun gun = null;
            // Called with -1 before the try, so it runs even if the refresh below throws; each
            // resolved gun then passes its own GunNumber.
            SpotViewStatus.UpdateNumberOfActiveGuns(-1);

            try {
                if (!SpotViewStatus.SelectedSpotTask.Updated) {
                    SpotViewStatus.SelectedSpotTask.UpdateTaskData();
                }

                string[] guns = SpotViewStatus.SelectedSpotTask.CurrentGunName;
                // Reset after the refresh, so the count covers only guns resolved in this call.
                SpotViewStatus.ActiveGuns = 0;
                StringBuilder sb = new StringBuilder();
                bool isFirstOccurance = true;
                
                if (guns != null) {

                    for (int i=0; i<guns.GetLength(0); i++) {
                        if (!string.IsNullOrEmpty(guns[i])) {

                            gun = SpotViewStatus.SelectedSpotTask.FindGun(guns[i]);

                            //
                            // try to fetch gun representation from "GN" (in case RAPID alias name is different from module variable name)
                            //
                            if (gun == null) {
                                // Matches exactly "G" plus one digit, e.g. "G2", whose digit 2 is
                                // then looked up as a gun index; names such as "G12" or "gun1" do
                                // not match, and a failed parse or lookup leaves gun null.
                                System.Text.RegularExpressions.Regex test = new System.Text.RegularExpressions.Regex(@"(^G[0-9]{1}$){1}", System.Text.RegularExpressions.RegexOptions.Compiled);
                                if (test.Match(guns[i]).Success) {
                                    try {
                                        int gunStrIntIndex = -1;
                                        gunStrIntIndex = int.Parse(guns[i].Substring(1, 1), CultureInfo.InvariantCulture.NumberFormat);
                                        gun = SpotViewStatus.SelectedSpotTask.FindGun(gunStrIntIndex);

                                    } catch {
                                        gun = null;
                                    }                            
                                }
                            }

                            if (gun != null) {

                                if (!isFirstOccurance) {
                                    sb.Append(", ");
                                }
                                isFirstOccurance = false;
                                // The label shows the gun's RapidName, not the name held by the
                                // task, so "G2" can appear under a different name.
                                sb.Append(gun.RapidName);
                                SpotViewStatus.ActiveGuns++;
                                SpotViewStatus.UpdateNumberOfActiveGuns(gun.GunNumber);
                            }
                        }
                    }
                }
                // No gun resolved: the count falls back to 1 with the gun number of the first
                // equipment in _spotSystem, while the label text stays empty.
                if (sb.Length == 0) {
                    SpotViewStatus.ActiveGuns = 1;
                    SpotViewStatus.UpdateNumberOfActiveGuns(((Equipment)_spotSystem.Equipments[0]).GunNumber);
                }

                _currGun = sb.ToString();
                sb = null;
                gun = null;
                
            } catch(System.Exception) {
                throw;
            }
        }
        internal void UpdateGunGui() {
            SpotViewStatus.AddLabelText(_lblGunNameValue, _currGun);
        }

        //
        // allow for designer to manipulate child dialog member data w.o regenerating the whole dialog
        //
        internal void UpdateGui(object sender, EventArgs e) {
            // Repaints the three labels from the cached strings only, without reading task data;
            // any exception is swallowed.
            try {
                this.UpdateTargetGui();
                this.UpdateSpotGui();
                this.UpdateGunGui();
                
            } catch(System.Exception) {
                
            }
        }

        /// <summary>
        /// Needs _dataShortcut to be non-null; thanks to the flag, repeated calls attach the
        /// handler only once.
        /// </summary>
        private void SubscribeDialogClosing() {
            if (!_isSubscribingDialogClosing) {
                _dataShortcut.Closing += OnSpotDialogClosing;
                _isSubscribingDialogClosing = true;
            }
        }

        /// <summary>
        /// Needs _dataShortcut to be non-null; detaches only if the flag shows the handler is
        /// attached.
        /// </summary>
        private void UnsubscribeDialogClosing() {
            if (_isSubscribingDialogClosing) {
                _dataShortcut.Closing -= OnSpotDialogClosing;
                _isSubscribingDialogClosing = false;
            }
        }

        /// <summary>
        /// The body runs only while IsDisposed is false; with disposing it releases the children,
        /// the open data view and held references, and then calls base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (!base.IsDisposed) {
                if (disposing) {

                    if (_btnGunName != null) {
                        _btnGunName.Click -= new EventHandler(btnGun_Clicked);
                    }
                    if (_btnSpotName != null) {
                        _btnSpotName.Click -= new EventHandler(btnSpot_Clicked);
                    }
                    if (_groupBox != null) {
                        for (int i = 0; i < _groupBox.Controls.Count; i++) {
                            if (_groupBox.Controls[i] != null) {
                                _groupBox.Controls[i].Dispose();
                            }
                        }
                        _groupBox.Dispose();
                        _groupBox = null;
                    }
                    _lblTarget = null;
                    _lblTargetValue = null;
                    _lblSpotName = null;
                    _lblSpotNameValue = null;
                    _lblGunName = null;
                    _lblGunNameValue = null;
                    _btnSpotName = null;
                    _btnGunName = null;
                    // The view is unhooked first, as on each click, so no handler on it still
                    // refers to this control.
                    if (_dataShortcut != null) {
                        this.UnsubscribeDialogClosing();
                        _dataShortcut.Dispose();
                        _dataShortcut = null;
                    }
                    _spotSystem = null;
                    _resourceManager = null;
                }
                base.Dispose(disposing);
            }
        }
    }
}
