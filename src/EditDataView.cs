/*
 * Shows one RAPID record value as a list with one row per field, and lets the user edit fields and
 * write the result back to the controller. The constructor copies the record text from
 * SpotData.TagInfo, checks whether the module may be written, builds the controls, fills the list
 * and subscribes to controller state events. Activating a field row picks an editor from that
 * field's type: the TRUE/FALSE menu items, a number pad with bounds read from the controller, or
 * an alpha pad. Each accepted edit rebuilds the record text kept in CurrentRapidData and shown in
 * the top row. OK or Save module writes that text with SetValue, and Save module then saves the
 * module to a file, while mode, execution and grant changes block or allow editing through
 * UpdateModeAppearance.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;

namespace DRAVEVIO.Robotics.Processes.Spot
{
    /// <summary>
    /// Edits one instance per dialog: the instance name, task, module and array index given to the
    /// constructor stay fixed, and only the record text changes.
    /// </summary>
    internal class EditDataView : SpotMasterDialog
    {


        #region Fields

        // Resources
        private TpsResourceManager _resourceManager;

        // Misc
        private SpotSystem _spotSystem;

        // GUI elements
        private MainMenu _mainMenu;
        /// <summary>
        /// TRUE and FALSE are always in the menu, but UpdateCmdBar gives them text and enables them
        /// only in SetBoolMode.
        /// </summary>
        private MenuItem _miTrue;
        private MenuItem _miFalse;
        /// <summary>
        /// Added to the menu only when the module is writable, so it may never appear.
        /// </summary>
        private MenuItem _miUndo;
        /// <summary>
        /// Its enabled state follows _autoAppearance; it writes the value and then saves the whole
        /// module.
        /// </summary>
        private MenuItem _miSaveModule;

        /// <summary>
        /// Holds the tap-to-edit hint, which UpdateDataGui clears whenever editing is blocked.
        /// </summary>
        private TpsLabel _lblEditValue;
        private TpsLabel _lblModule;
        /// <summary>
        /// Shows the instance name and is set each time ShowListViewItem fills the list.
        /// </summary>
        private TpsLabel _lblModuleValue;
        /// <summary>
        /// Row 0 holds the whole record and rows 1..n hold its fields in record order, so a row
        /// index minus one is a field index.
        /// </summary>
        private ListView _lvData;
        /// <summary>
        /// The row last activated; ShowNumpad uses its bounds to place the number textbox, and
        /// _numPad_Closed resets it to row 0.
        /// </summary>
        private ListViewItem _active_listitem;
        /// <summary>
        /// Set by any accepted edit. SetValue writes only when it is set, and Undo reloads only
        /// when it is set.
        /// </summary>
        private bool _valueChanged;
        private ColumnHeader _clmData;
        private ColumnHeader _clmCurrent;
        private ColumnHeader _clmUnit;
        /// <summary>
        /// Created by InitNumPad on the first number edit and then reused, only hidden between
        /// edits.
        /// </summary>
        private TpsCtrlNumPadWrapper _numPad;
        /// <summary>
        /// Created for each string edit and disposed again when the mode leaves SetStringMode.
        /// </summary>
        private AlphaPad _alphapad;
        /// <summary>
        /// The number pad's Target; while editing it is laid over the value cell of the active row.
        /// </summary>
        private System.Windows.Forms.TextBox _numpadTextbox;

        // SDK Parameters
        private GuiMode _mode;
        /// <summary>
        /// This is static, so its value is shared by every EditDataView. The constructor sets it
        /// from the current mode, execution state and grant.
        /// </summary>
        private static bool _autoAppearance;
        /// <summary>
        /// Guards Subscribe and Unsubscribe so each state handler is attached at most once.
        /// </summary>
        private bool _isSubscribing;
        /// <summary>
        /// Task and module that hold the instance; writeAccess, SetValue and SaveModule look the
        /// module up from these two names.
        /// </summary>
        private string _selectedTask;
        private string _moduleName;
        /// <summary>
        /// Backing store of CurrentRapidData: the full record text, in brackets and separated by
        /// commas.
        /// </summary>
        private string _changedRapidValues;
        /// <summary>
        /// Picks the unit table in ShowListViewItem and is shown as the type in row 0.
        /// </summary>
        private string _rapidDataTypeName;
        /// <summary>
        /// Field names in record order; row i shows entry i-1 followed by " :=", the exact text
        /// that DisablePoint, CheckLimits and MinMaxValues match on.
        /// </summary>
        private ArrayList _recordDataName;
        /// <summary>
        /// The caller's list item. Only its Text is read, as the instance name, and it is disposed
        /// together with this dialog.
        /// </summary>
        private ListViewItem _selectedItem;
        private string _instanceName;
        /// <summary>
        /// One type name per field, in the same order as _recordDataName; _lvData_ItemActivate
        /// matches "Bool", "Num", "Dnum" and "String" to pick an editor.
        /// </summary>
        private ArrayList _editDataType;
        /// <summary>
        /// Element index that SetValue uses when the instance is an array; it is not read
        /// otherwise.
        /// </summary>
        private int _index;
        /// <summary>
        /// Result of writeAccess, fixed at construction; it decides whether field rows are enabled
        /// and whether Undo and OK exist.
        /// </summary>
        private bool _writeAccess;

        /// <summary>
        /// UpdateDataGui shows the editor for the mode: SetNumMode opens the number pad,
        /// SetStringMode the alpha pad, SetBoolMode enables TRUE/FALSE, and NormalMode hides both
        /// pads.
        /// </summary>
        private enum GuiMode
        {
            NormalMode = 0,
            SetNumMode = 1,
            SetStringMode = 2,
            SetBoolMode = 3
        }
        #endregion


        /// <summary>
        /// The caller passes the field names and field types as parallel lists, plus the task,
        /// module and index that locate the instance; the record text itself comes from the shared
        /// SpotData.TagInfo, not from a parameter.
        /// </summary>
        public EditDataView(SpotSystem spotSys, TpsResourceManager resourceManager, ListViewItem listViewItem, string instanceName, ArrayList recordDataName, string rapidDataTypeName, ArrayList editDataType, string selectedTask, string selectedModule, int dataIndex)
        {
            _resourceManager = resourceManager;
            _spotSystem = spotSys;
            // Editing is only offered outside Auto mode while the program is not running and
            // ModRapdidDataValueGrant is held, the same rule as UpdateDataGui.
            _autoAppearance = !_spotSystem.GlobalState.OperatingMode.Equals(CtrlOperatingMode.Auto) && !_spotSystem.GlobalState.IsExecuting && SpotSystem.ModRapdidDataValueGrant;
            _selectedTask = selectedTask;
            _moduleName = selectedModule;
            _index = dataIndex;
            // There exists no Rapid data callback, so always work on a local copy of the GundataValue
            CurrentRapidData = SpotData.TagInfo;
            // Supporttype
            _editDataType = editDataType;
            _selectedItem = new ListViewItem();
            _selectedItem = listViewItem;
            // RapiddataName
            _instanceName = instanceName;
            _recordDataName = recordDataName;
            //Recordname for CheckUnit && Classname for Check Value
            _rapidDataTypeName = rapidDataTypeName;

            //Check for write access to rapid
            _writeAccess = writeAccess();
            
            // InitializeComponent reads _writeAccess to decide on Undo and OK, so writeAccess runs
            // first, and writeAccess in turn needs _selectedTask and _moduleName, which are set
            // above.
            InitializeComponent();
            // _mode still has its default NormalMode here, so no pad opens; this call only sets
            // the hint text and the menu state.
            UpdateDataGui();
            // Fills every row from CurrentRapidData, which was copied from SpotData.TagInfo above.
            ShowListViewItem(_selectedItem.Text, _recordDataName, _rapidDataTypeName);
            // Subscribing last means state events arrive only once all controls exist.
            Subscribe();

        }

        /// <summary>
        /// Every edit replaces this whole string through UpdateListView. SetValue writes it to the
        /// controller, and Undo resets it from SpotData.TagInfo.
        /// </summary>
        private string CurrentRapidData
        {
            get
            {
                return _changedRapidValues;
            }
            set
            {
                _changedRapidValues = value;
            }
        }

        /// <summary>
        /// The three column widths 214 + 213 + 213 add up to 640, the full list width. The menu is
        /// built in the order Save module, TRUE, FALSE, then Undo when added, so these are the
        /// first four items that UpdateCmdBar walks.
        /// </summary>
        private void InitializeComponent()
        {
            //
            // headers for listview
            //
            _clmData = new ColumnHeader();
            _clmData.Text = _resourceManager.GetString("SPOT_COMMON_TXT_NAME");
            _clmData.Width = 214;

            _clmCurrent = new ColumnHeader();
            _clmCurrent.Text = _resourceManager.GetString("SPOT_COMMON_TXT_VALUE");
            _clmCurrent.Width = 213;

            _clmUnit = new ColumnHeader();
            _clmUnit.Text = _resourceManager.GetString("SPOT_COMMON_TXT_UNIT");
            _clmUnit.Width = 213;

            // _lvData
            _lvData = new ListView();
            _lvData.Columns.Add(_clmData);
            _lvData.Columns.Add(_clmCurrent);
            _lvData.Columns.Add(_clmUnit);
            _lvData.SelectionEnabledOverScrollbuttons = true;
            _lvData.ShowSelection = true;
            _lvData.ShowNumberOfItems = true;
            this._lvData.ForeColor = Color.Green;
            this._lvData.Location = new System.Drawing.Point(0, 100);
            this._lvData.Size = new System.Drawing.Size(640, 222);
            this._lvData.View = System.Windows.Forms.View.Details;
            this._lvData.Sorting = DRAVEVIO.Robotics.Tps.Windows.Forms.SortOrder.Descending;
            _lvData.ItemActivate += new System.EventHandler(_lvData_ItemActivate);

            // _lblEditValue
            _lblEditValue = new TpsLabel();
            _lblEditValue.Font = TpsFont.Font11b;
            _lblEditValue.Location = new System.Drawing.Point(10, 80);
            _lblEditValue.Size = new System.Drawing.Size(640, 20);
            _lblEditValue.Text = _resourceManager.GetString("SPOTDAT_TXT_TAPTOEDITVAL");

            // _lblModule
            _lblModule = new TpsLabel();
            _lblModule.Font = TpsFont.Font11b;
            _lblModule.Location = new System.Drawing.Point(10, 20);
            _lblModule.Size = new System.Drawing.Size(160, 20);
            _lblModule.Text = _resourceManager.GetString("SPOTDAT_TXT_INSTANCENAME");

            // _lblModuleValue
            _lblModuleValue = new TpsLabel();
            _lblModuleValue.Font = TpsFont.Font11b;
            _lblModuleValue.Location = new System.Drawing.Point(170, 20);
            _lblModuleValue.Size = new System.Drawing.Size(220, 20);
            _lblModuleValue.Text = string.Empty;
            _lblModuleValue.TextAlignment = System.Drawing.ContentAlignment.TopLeft;

            // _mainMenu
            _mainMenu = new MainMenu();

            _miTrue = new MenuItem();
            _miTrue.DockToRight = true;
            _miTrue.Click += new System.EventHandler(this.OnTrueClicked);

            _miFalse = new MenuItem();
            _miFalse.DockToRight = true;
            _miFalse.Click += new System.EventHandler(this.OnFalseClicked);

            _miUndo = new MenuItem();
            _miUndo.DockToRight = true;
            _miUndo.Enabled = true;
            _miUndo.Text = _resourceManager.GetString("SPOT_COMMON_TXT_UNDO");
            _miUndo.Click += new System.EventHandler(this.OnUndoClick);

            _miSaveModule = new MenuItem();
            _miSaveModule.DockToRight = false;
            _miSaveModule.Enabled = _autoAppearance;
            _miSaveModule.Text = _resourceManager.GetString("SPOT_MSGBOX_CAPTION_SAVEMODULE");
            _miSaveModule.Click += new System.EventHandler(this._miSaveModule_Click);

            _mainMenu.MenuItems.Add(_miSaveModule);
            _mainMenu.MenuItems.Add(_miTrue);
            _mainMenu.MenuItems.Add(_miFalse);
            if (_writeAccess)
            {
                _mainMenu.MenuItems.Add(_miUndo);
            }

            Menu = _mainMenu;

            // EditDataView
            this.Text = _resourceManager.GetString("SPOT_COMMON_TXT_PROGRAMDATA");
            this.MainPanel.Controls.Add(_lblEditValue);
            this.MainPanel.Controls.Add(_lblModule);
            this.MainPanel.Controls.Add(_lblModuleValue);
            this.MainPanel.Controls.Add(_lvData);

            this.CancelItemEnabled = true;
            this.CancelItem.Text = _resourceManager.GetString("SPOT_COMMON_TXT_CANCEL");
            if (_writeAccess && SpotSystem.ModRapdidDataValueGrant)
            {
                this.ActionItemEnabled = true;
                this.ActionItem.Text = _resourceManager.GetString("SPOT_COMMON_TXT_OK");
            }
        }

        internal static void ShiftModeAppearance()
        {
        }

        /// <summary>
        /// Sets the simulated icon at once, so the icon is right before any SimulatedChanged event
        /// arrives.
        /// </summary>
        public void Subscribe()
        {
            if (!_isSubscribing)
            {
                // Subscribe to events from spot system
                _spotSystem.GlobalState.OperatingModeChanged += new System.EventHandler(this.on_OperatingModeChanged);
                _spotSystem.GlobalState.ExecutionStatusChanged += new System.EventHandler(this.on_ExecutionStatusChanged);
                _spotSystem.GlobalState.SimulatedChanged += new System.EventHandler(this.on_SimulatedChanged);

                //Check if we are simulating
                SetIconSimulated(_spotSystem.GlobalState.IsSimulated);

                _isSubscribing = true;
            }
        }

        /// <summary>
        /// Removing a handler with a new delegate works because .NET delegates compare equal when
        /// their target and method match. Dispose calls this so state events stop reaching this
        /// view.
        /// </summary>
        public void Unsubscribe()
        {
            if (_isSubscribing)
            {
                _spotSystem.GlobalState.OperatingModeChanged -= new System.EventHandler(this.on_OperatingModeChanged);
                _spotSystem.GlobalState.ExecutionStatusChanged -= new System.EventHandler(this.on_ExecutionStatusChanged);
                _spotSystem.GlobalState.SimulatedChanged -= new System.EventHandler(this.on_SimulatedChanged);
                _isSubscribing = false;
            }
        }

        /// <param name="sender">
        ///     The source of the event
        /// </param>
        /// <param name="e">
        /// 	An object that contains the event data
        /// </param>
        private void on_ExecutionStatusChanged(object sender, System.EventArgs e)
        {
            //For some reason can't make function call without event parameters, this
            //is why the double Trigger of the event
            Invoke(new System.EventHandler(this.UpdateModeAppearance), new object[] { sender, e });
        }

        /// <summary>
        /// Event handler
        /// </summary>
        /// <param name="sender">
        ///     The source of the event
        /// </param>
        /// <param name="e">
        /// 	An object that contains the event data
        /// </param>
        private void on_OperatingModeChanged(object sender, System.EventArgs e)
        {
            //For some reason can't make function call without event parameters, this
            //is why the double Trigger of the event
            Invoke(new System.EventHandler(this.UpdateModeAppearance), new object[] { sender, e });
        }


        /// <param name="sender">
        ///     The source of the event
        /// </param>
        /// <param name="e">
        /// 	An object that contains the event data
        /// </param>
        private void UpdateModeAppearance(object sender, System.EventArgs e)
        {
            // Assigns the static _autoAppearance, so a change seen by one open EditDataView also
            // changes the value that any other instance reads.
            try
            {
                // The same rule as the constructor and UpdateDataGui, so the rule is kept in three
                // places that must be kept in step.
                if (_spotSystem.GlobalState.OperatingMode.Equals(CtrlOperatingMode.Auto) ||
                    _spotSystem.GlobalState.IsExecuting || !SpotSystem.ModRapdidDataValueGrant)
                {
                    // Save module and the static flag change together; with the flag false,
                    // _lvData_ItemActivate opens no editor.
                    _miSaveModule.Enabled = _autoAppearance = false;
                    // When editing is blocked, returning to NormalMode makes UpdateDataGui clear
                    // the label and hide an open pad.
                    _mode = GuiMode.NormalMode;
                    UpdateDataGui();
                }
                else
                {
                    // Editing is allowed again; the current mode is kept, and UpdateDataGui is run
                    // with it.
                    _miSaveModule.Enabled = _autoAppearance = true;
                    UpdateDataGui();
                }

                Invalidate();
            }
            catch (Exception)
            {
                // The error box appears only when the flag is true at that point, so a failure
                // while editing is blocked shows nothing.
                if (_autoAppearance)
                {
                    GTPUMessageBox.Show(this, null,
                        _resourceManager.GetString("SPOT_MSGBOX_TXT_MODECHANGEERROR"),
                        _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
                        MessageBoxIcon.Hand,
                        MessageBoxButtons.OK);
                }
            }
        }

        /// <param name="sender">
        ///     The source of the event
        /// </param>
        /// <param name="e">
        /// 	An object that contains the event data
        /// </param>
        private void on_SimulatedChanged(object sender, System.EventArgs e)
        {
            // Runs the icon update on the thread that owns this control, and Invoke waits until it
            // finishes.
            Invoke(new EventHandler(this._invoke_SimulatedChanged), new object[] { sender, e });
        }

        /// <summary> 
        /// Invoked method from on_SimulatedChanged.
        /// </summary>
        private void _invoke_SimulatedChanged(object sender, System.EventArgs e)
        {
            //Set left button simulation on if it's simulated
            SetIconSimulated(_spotSystem.GlobalState.IsSimulated);
        }

        /// <param name="sender">
        ///     The source of the event
        /// </param>
        /// <param name="e">
        /// 	An object that contains the event data
        /// </param>
        private void _numPad_Closed(object sender, System.EventArgs e)
        {
            // Acts only in SetNumMode, so a Closed event that arrives in another mode does
            // nothing.
            if (_mode == GuiMode.SetNumMode)
            {
                // Cancel, or an unchanged text, leaves _valueChanged and the record alone:
                // reopening a field that shows 250 and closing with OK on 250 is not an edit.
                if (_numPad.DialogResult == DialogResult.OK && _lvData.SelectedItem.SubItems[1].Text != _numPad.Target.Text)
                {
                    _valueChanged = true;
                    _lvData.SelectedItem.SubItems[1].Text = _numPad.Target.Text;
                    UpdateListView(_lvData.SelectedItem);
                    _lvData.Refresh();
                }
                // Returning to NormalMode makes ShowNumpad hide the pad and detach this handler.
                _active_listitem = _lvData.Items[0];
                _mode = GuiMode.NormalMode;
                UpdateDataGui();
            }
        }

        /// <param name="sender">
        ///     The source of the event
        /// </param>
        /// <param name="e">
        /// 	An object that contains the event data
        /// </param>
        private void _alPad_Closed(object sender, System.EventArgs e)
        {
            string s = null;

            if (_mode == GuiMode.SetStringMode)
            {
                // The pad text is wrapped in double quotes to match the list's string form: abc
                // becomes "abc", and the comparison below checks that quoted form.
                s = string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}{1}{0}", '"', _alphapad.SelectedText);

                if (_alphapad.DialogResult == DialogResult.OK && _lvData.SelectedItem.SubItems[1].Text != s)
                {
                    _valueChanged = true;
                    _lvData.SelectedItem.SubItems[1].Text = s;
                    UpdateListView(_lvData.SelectedItem);
                    _lvData.Refresh();
                }

                s = null;
                // NormalMode makes ShowAlphapad dispose this pad, so the next string edit gets a
                // new one.
                _mode = GuiMode.NormalMode;
                UpdateDataGui();
            }
        }

        /// <param name="sender">
        ///     The source of the event
        /// </param>
        /// <param name="e">
        /// 	An object that contains the event data
        /// </param>
        private void _lvData_ItemActivate(object sender, System.EventArgs e)
        {
            // Stored first, so ShowNumpad can place its textbox over this row.
            _active_listitem = _lvData.SelectedItem;
            // With editing blocked, activating a row only returns to NormalMode, which closes any
            // open pad.
            if (!_autoAppearance)
            {
                _mode = GuiMode.NormalMode;
                UpdateDataGui();
            }
            else
            {
                ActionItemEnabled = CancelItemEnabled = true;
                int i = _lvData.SelectedIndex;
                // Row 0 is the whole record, so field rows start at 1: activating row 3 reads
                // _editDataType[2].
                i--;
                // TRUE and FALSE are disabled before any non-bool editor opens; for Bool,
                // UpdateCmdBar enables them.
                if (_editDataType[i].ToString() != "Bool")
                {
                    EnableBoolean(false);
                }
                switch (_editDataType[i].ToString())
                {
                    case "Bool":
                        _mode = GuiMode.SetBoolMode;
                        UpdateDataGui();
                        break;
                    case "Num":
                        _mode = GuiMode.SetNumMode;
                        UpdateDataGui();
                        break;
                    case "Dnum":
                        _mode = GuiMode.SetNumMode;
                        UpdateDataGui();
                        break;
                    case "String":
                        _mode = GuiMode.SetStringMode;
                        UpdateDataGui();
                        break;
                    default:
                        // Any other type only sets NormalMode and does not call UpdateDataGui, so
                        // the rest of the GUI stays as it was.
                        _mode = GuiMode.NormalMode;
                        break;
                }
            }
        }


        /// <param name="sender">
        ///     The source of the event
        /// </param>
        /// <param name="e">
        /// 	An object that contains the event data
        /// </param>
        private void OnUndoClick(object sender, System.EventArgs e)
        {
            try
            {
                // Nothing to undo when no edit was accepted since the last reload.
                if (_valueChanged)
                {
                    // Reloads from SpotData.TagInfo, which SetValue updates after a write, and
                    // then rebuilds every row from it.
                    CurrentRapidData = SpotData.TagInfo;
                    ShowListViewItem(_selectedItem.Text, this._recordDataName, _rapidDataTypeName);
                    _valueChanged = false;
                    _lvData.Refresh();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <param name="sender">
        ///     The source of the event
        /// </param>
        /// <param name="e">
        /// 	An object that contains the event data
        /// </param>
        private void OnTrueClicked(object sender, System.EventArgs e)
        {
            // The record text is rebuilt at once; the controller is not touched until SetValue
            // runs from OK or Save module.
            _valueChanged = true;
            _lvData.SelectedItem.SubItems[1].Text = "TRUE";
            UpdateListView(_lvData.SelectedItem);
            _lvData.Refresh();
        }

        /// <param name="sender">
        ///     The source of the event
        /// </param>
        /// <param name="e">
        /// 	An object that contains the event data
        /// </param>
        private void OnFalseClicked(object sender, System.EventArgs e)
        {
            // Same path as OnTrueClicked, with the text FALSE.
            _valueChanged = true;
            _lvData.SelectedItem.SubItems[1].Text = "FALSE";
            UpdateListView(_lvData.SelectedItem);
            _lvData.Refresh();
        }

        /// <param name="sender">
        ///     The source of the event
        /// </param>
        /// <param name="e">
        /// 	An object that contains the event data
        /// </param>
        private void _miSaveModule_Click(object sender, System.EventArgs e)
        {
            // The confirmation does not block; callbackSaveModule acts on the answer. The module
            // name is passed to the message text as its first format argument.
            GTPUMessageBox.Show(this,
                new MessageBoxEventHandler(this.callbackSaveModule),string.Format(CultureInfo.InvariantCulture.NumberFormat, _resourceManager.GetString("SPOT_MSGBOX_TXT_SAVEMODULE"),this._moduleName),
                _resourceManager.GetString("SPOT_MSGBOX_CAPTION_SAVEMODULE"),
                null,
                MessageBoxButtons.YesNo,
                null);
        }

        /// <summary>
        /// Matched on the row text, the field name plus " :=". Fields in this list get no decimal
        /// point key on the number pad.
        /// </summary>
        private bool DisablePoint()
        {
            switch (_lvData.SelectedItem.Text)
            {
                case "max_nof_welds :=":
                case "prog_no :=":
                case "program_number :=":
                case "sim_type :=":
                case "tip_wear_ratio :=":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Fields listed here get bounds from MinMaxValues, shown on the pad; any other number
        /// field is edited with no bounds and with the sign key on.
        /// </summary>
        private bool CheckLimits()
        {
            switch (_lvData.SelectedItem.Text)
            {
                case "tip_force :=":        // Gundata
                case "pre_close_time :=":
                case "pre_equ_time :=":
                case "prog_no :=":
                case "program_number :=":
                case "plate_thickness :=":
                case "plate_tolerance :=":
                case "weld_timeout :=":
                case "force_time :=":       // Forcedata
                case "sim_time :=":         // Simdata
                case "release_dist :=":
                case "deflection_dist :=":
                case "deflection_force :=":
                case "deflection_time :=":
                case "tip_wear_ratio :=":
                case "sim_type :=":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Finds the bounds by field name. Most fields read only the maximum from a controller
        /// variable and fix the minimum at -1 or 0. If a read or conversion throws, the exception
        /// is swallowed and the pad keeps whatever bounds it had.
        /// </summary>
        private void MinMaxValues()
        {
            RapidData rd = null;
            try
            {
                if (string.Compare(_lvData.SelectedItem.Text, "tip_force :=", StringComparison.Ordinal) == 0)
                {
                    rd = SpotSystem.Controller.Rapid.GetRapidData("GUI_MAX_TIP_FORCE");
                    _numPad.Min = -1;
                    // Parsed with the invariant culture, so a point is read as the decimal
                    // separator whatever the local culture.
                    _numPad.Max = Convert.ToDouble(rd.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (string.Compare(_lvData.SelectedItem.Text, "pre_close_time :=", StringComparison.Ordinal) == 0)
                {
                    rd = SpotSystem.Controller.Rapid.GetRapidData("GUI_MAX_PRE_CLOSE_T");
                    _numPad.Min = 0;
                    _numPad.Max = Convert.ToDouble(rd.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (string.Compare(_lvData.SelectedItem.Text, "pre_equ_time :=", StringComparison.Ordinal) == 0)
                {
                    rd = SpotSystem.Controller.Rapid.GetRapidData("GUI_MAX_PRE_EQU_T");
                    _numPad.Min = 0;
                    _numPad.Max = Convert.ToDouble(rd.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (string.Compare(_lvData.SelectedItem.Text, "prog_no :=", StringComparison.Ordinal) == 0)
                {
                    rd = SpotSystem.Controller.Rapid.GetRapidData("GUI_MAX_PROGRAM_NUMBER");
                    _numPad.Min = 0;
                    // Math.Abs keeps the upper bound non-negative: a stored -255 gives a maximum
                    // of 255.
                    _numPad.Max = Math.Abs(Convert.ToDouble(rd.Value.ToString(), CultureInfo.InvariantCulture));
                }
                else if (string.Compare(_lvData.SelectedItem.Text, "program_number :=", StringComparison.Ordinal) == 0)
                {
                    rd = SpotSystem.Controller.Rapid.GetRapidData("GUI_MAX_PROGRAM_NUMBER");
                    _numPad.Min = 0;
                    _numPad.Max = Math.Abs(Convert.ToDouble(rd.Value.ToString(), CultureInfo.InvariantCulture));
                    // ShowNumpad sets EnablePoint again from DisablePoint after this call, and
                    // that also gives false for this field.
                    _numPad.EnablePoint = false;
                }
                else if (string.Compare(_lvData.SelectedItem.Text, "plate_thickness :=", StringComparison.Ordinal) == 0)
                {
                    rd = SpotSystem.Controller.Rapid.GetRapidData("GUI_MAX_PLATE_THICK");
                    _numPad.Min = -1;
                    _numPad.Max = Convert.ToDouble(rd.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (string.Compare(_lvData.SelectedItem.Text, "plate_tolerance :=", StringComparison.Ordinal) == 0)
                {
                    rd = SpotSystem.Controller.Rapid.GetRapidData("GUI_MAX_PLATE_TOLER");
                    _numPad.Min = -1;
                    _numPad.Max = Convert.ToDouble(rd.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (string.Compare(_lvData.SelectedItem.Text, "weld_timeout :=", StringComparison.Ordinal) == 0)
                {
                    // weld_timeout and force_time read both bounds from the controller. The first
                    // read is disposed before the second replaces rd; finally disposes the last.
                    rd = SpotSystem.Controller.Rapid.GetRapidData("GUI_MIN_WELD_TOUT");
                    _numPad.Min = Convert.ToDouble(rd.Value.ToString(), CultureInfo.InvariantCulture);
                    rd.Dispose();

                    rd = SpotSystem.Controller.Rapid.GetRapidData("GUI_MAX_WELD_TOUT");
                    _numPad.Max = Convert.ToDouble(rd.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (string.Compare(_lvData.SelectedItem.Text, "force_time :=", StringComparison.Ordinal) == 0)
                {
                    rd = SpotSystem.Controller.Rapid.GetRapidData("GUI_MIN_FORCE_T");
                    _numPad.Min = Convert.ToDouble(rd.Value.ToString(), CultureInfo.InvariantCulture);
                    rd.Dispose();

                    rd = SpotSystem.Controller.Rapid.GetRapidData("GUI_MAX_FORCE_T");
                    _numPad.Max = Convert.ToDouble(rd.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (string.Compare(_lvData.SelectedItem.Text, "sim_time :=", StringComparison.Ordinal) == 0)
                {
                    rd = SpotSystem.Controller.Rapid.GetRapidData("GUI_MAX_SIM_T");
                    _numPad.Min = 0;
                    _numPad.Max = Convert.ToDouble(rd.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (string.Compare(_lvData.SelectedItem.Text, "sim_type :=", StringComparison.Ordinal) == 0)
                {
                    rd = SpotSystem.Controller.Rapid.GetRapidData("MAX_SIM_TYPE");
                    _numPad.Min = 0;
                    _numPad.Max = Convert.ToDouble(rd.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (string.Compare(_lvData.SelectedItem.Text, "release_dist :=", StringComparison.Ordinal) == 0)
                {
                    rd = SpotSystem.Controller.Rapid.GetRapidData("GUI_MAX_REL_DIST");
                    _numPad.Min = 0;
                    _numPad.Max = Convert.ToDouble(rd.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (string.Compare(_lvData.SelectedItem.Text, "deflection_dist :=", StringComparison.Ordinal) == 0)
                {
                    rd = SpotSystem.Controller.Rapid.GetRapidData("GUI_MAX_DEFLECTION");
                    _numPad.Min = 0;
                    _numPad.Max = Convert.ToDouble(rd.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (string.Compare(_lvData.SelectedItem.Text, "deflection_time :=", StringComparison.Ordinal) == 0)
                {
                    rd = SpotSystem.Controller.Rapid.GetRapidData("GUI_MAX_DEFLECTION_TIME");
                    _numPad.Min = 0;
                    _numPad.Max = Convert.ToDouble(rd.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (string.Compare(_lvData.SelectedItem.Text, "deflection_force :=", StringComparison.Ordinal) == 0)
                {
                    // Shares its upper bound with tip_force, but its minimum is 0 where tip_force
                    // has -1.
                    rd = SpotSystem.Controller.Rapid.GetRapidData("GUI_MAX_TIP_FORCE");
                    _numPad.Min = 0;
                    _numPad.Max = Convert.ToDouble(rd.Value.ToString(), CultureInfo.InvariantCulture);
                }
                else if (string.Compare(_lvData.SelectedItem.Text, "tip_wear_ratio :=", StringComparison.Ordinal) == 0)
                {
                    // The only fixed range, with no controller read, so rd stays null on this
                    // path.
                    _numPad.Min = -1;
                    _numPad.Max = 100;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Disposes the last RapidData read on every path, including a failed conversion.
                if (rd != null)
                {
                    rd.Dispose();
                    rd = null;
                }
            }
        }

        /// <summary>
        /// Rebuilds the record text with one field replaced. Example: CurrentRapidData
        /// [10,2.5,TRUE] with row 2 set to 3 gives fieldIndex 1, the values 10, 3, TRUE, and the
        /// result [10,3,TRUE].
        /// </summary>
        private void UpdateListView(ListViewItem selectedListViewItem)
        {
            try
            {
                int fieldIndex = selectedListViewItem.Index - 1;
                // The record is split at its top-level commas; a comma inside a string value
                // stays part of that field.
                string[] values = SpotData.MakeItems(CurrentRapidData);
                // An index beyond the field count throws here; the catch leaves CurrentRapidData
                // and row 0 as they were.
                values.SetValue(selectedListViewItem.SubItems[1].Text, fieldIndex);
                StringBuilder sb = new StringBuilder();
                bool first = true;

                // The first field gets a '[' before it and each later field a ','; the closing ']'
                // is added after the loop.
                for (int i = 0; i < values.GetLength(0); i++)
                {
                    if (!first)
                    {
                        sb.Append(',');
                    }
                    if (first)
                    {
                        sb.Append('[');
                        sb.Append(values[i]);
                        first = false;
                    }
                    else
                    {
                        sb.Append(values[i]);
                    }
                }
                sb.Append(']');

                // Row 0 and CurrentRapidData get the same text, so the shown record is the one
                // SetValue writes.
                _lvData.Items[0].SubItems[1].Text = sb.ToString();
                CurrentRapidData = sb.ToString();
                sb = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rebuilds all rows from CurrentRapidData; Undo calls it again after resetting that
        /// string. Row 0 shows the instance name, the whole record and the type name, and is
        /// disabled so it cannot be activated.
        /// </summary>
        private void ShowListViewItem(string instanceName, ArrayList recordDataName, string rapidDataTypeName)
        {
            try
            {
                // Empty list
                _lvData.Items.Clear();

                // Populate listview
                _lvData.SuspendLayout();
                _lblModuleValue.Text = instanceName;
                ListViewItem listItem = new ListViewItem();
                listItem.Text = instanceName + ":";
                string rapidData = CurrentRapidData;
                listItem.SubItems.Add(rapidData);
                listItem.SubItems.Add(rapidDataTypeName);
                listItem.Enabled = false;
                _lvData.Items.Add(listItem);

                // Field values are matched to recordDataName by position. recordDataName must have
                // at least as many entries as the record has fields, or the
                // exception is swallowed and the list stops part way.
                string[] values = SpotData.MakeItems(rapidData);
                for (int i = 0; i < values.Length; i++)
                {
                    ListViewItem listItemToAdd = new ListViewItem();
                    // Field rows can be activated only when the module was found writable.
                    listItemToAdd.Enabled = _writeAccess;
                    listItemToAdd.Text = recordDataName[i].ToString() + " :=";
                    listItemToAdd.SubItems.Add(values[i]);

                    // The unit table is picked by exact lowercase type name; any type other than
                    // gundata, simdata or spotdata uses the force data units.
                    if (string.Compare(rapidDataTypeName, "gundata", StringComparison.Ordinal) == 0)
                    {
                        listItemToAdd.SubItems.Add(DataTypeDefinition.GetGunDataUnit(recordDataName[i].ToString()));
                    }
                    else if (string.Compare(rapidDataTypeName, "simdata", StringComparison.Ordinal) == 0)
                    {
                        listItemToAdd.SubItems.Add(DataTypeDefinition.GetSimulatedDataUnit(recordDataName[i].ToString()));
                    }
                    else if (string.Compare(rapidDataTypeName, "spotdata", StringComparison.Ordinal) == 0)
                    {
                        listItemToAdd.SubItems.Add(DataTypeDefinition.GetSpotDataUnit(recordDataName[i].ToString()));
                    }
                    else
                    {
                        listItemToAdd.SubItems.Add(DataTypeDefinition.GetForceDataUnit(recordDataName[i].ToString()));
                    }

                    _lvData.Items.Add(listItemToAdd);
                }

                _lvData.Refresh();
                _lvData.ResumeLayout();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the number pad for the selected row in SetNumMode and hides it in any other mode.
        /// Each open attaches _numPad_Closed, and each hide detaches it.
        /// </summary>
        private void ShowNumpad()
        {
            if (_mode == GuiMode.SetNumMode)
            {
                if (_numPad == null)
                {
                    InitNumPad();
                }

                _numpadTextbox.Font = _lvData.Font;
                _numpadTextbox.Size = new System.Drawing.Size(_lvData.Columns[1].Width, _active_listitem.Bounds.Height);
                // The textbox sits over the value column of the active row: x is column 0's width
                // plus one, 215 with the widths from InitializeComponent, and y adds 125 to the
                // row's top.
                _numpadTextbox.Location = new System.Drawing.Point(_lvData.Columns[0].Width + 1, _active_listitem.Bounds.Top + 125);
                _numpadTextbox.Text = _lvData.SelectedItem.SubItems[1].Text;
                _numPad.Target = _numpadTextbox;
                _numPad.Closed += new System.EventHandler(this._numPad_Closed);
                // Defaults for fields without bounds: no limits shown and the sign key on.
                _numPad.DisplayLimits = false;
                _numPad.EnableSign = true;

                if (CheckLimits())
                {
                    MinMaxValues();
                    // The sign key follows the lower bound: tip_force with minimum -1 keeps it,
                    // pre_close_time with minimum 0 loses it.
                    _numPad.EnableSign = _numPad.Min < 0;
                    _numPad.DisplayLimits = true;
                    _numPad.LimitFont = TpsFont.Font8b;
                }
                _numPad.EnablePoint = (!DisablePoint());
            
                //Bring it to front and focus
                _numPad.BringToFront();
                _numpadTextbox.BringToFront();
                _numpadTextbox.SelectAll();
                _numpadTextbox.Focus();

                //Show the control
                _numPad.Visible = _numpadTextbox.Visible = true;
                // The list is disabled while the pad is open, so no other row can be activated
                // during an edit.
                _lvData.Enabled = false;
            }
            else
            {
                if (_numPad != null)
                {
                    _numPad.Closed -= new System.EventHandler(this._numPad_Closed);
                    _numpadTextbox.SendToBack();
                    _numPad.Visible = _numpadTextbox.Visible = false;
                    _lvData.Enabled = true;
                }
            }
        }

        private void ShowAlphapad()
        {
            if (_mode == GuiMode.SetStringMode)
            {
                if (_alphapad == null)
                {
                    _alphapad = new AlphaPad();
                    _alphapad.Closed += new System.EventHandler(this._alPad_Closed);
                }
                
                //Set the name
                _alphapad.SelectedText = _lvData.SelectedItem.SubItems[1].Text.Trim('"');

                _alphapad.ShowMe(this);
            }
            else
            {
                if (_alphapad != null)
                {
                    // Leaving SetStringMode detaches the handler and disposes the pad, so a pad
                    // never outlives its edit.
                    _alphapad.Closed -= new System.EventHandler(this._alPad_Closed);
                    _alphapad.Dispose();
                    _alphapad = null;
                }
            }
        }

        /// <summary>
        /// Both controls are added to this form and sent to the back of the z-order until
        /// ShowNumpad brings them to the front. If creation throws, the exception is swallowed
        /// here.
        /// </summary>
        private void InitNumPad()
        {
            try
            {
                _numPad = new TpsCtrlNumPadWrapper();
                _numpadTextbox = new System.Windows.Forms.TextBox();
                _numpadTextbox.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
                Controls.Add(_numPad);
                Controls.Add(_numpadTextbox);
                _numPad.SendToBack();
                _numpadTextbox.SendToBack();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets menu text and enabled states from _mode; it runs at the end of every UpdateDataGui.
        /// </summary>
        private void UpdateCmdBar()
        {
            // Outside SetBoolMode the two items get empty text, so they appear blank.
            if (_mode == GuiMode.SetBoolMode)
            {
                _miTrue.Text = "TRUE";
                _miFalse.Text = "FALSE";
            }
            else
            {
                _miTrue.Text = string.Empty;
                _miFalse.Text = string.Empty;
            }

            // Only the first four menu items are touched. While the number pad is open they are
            // all disabled except Save module; TRUE and FALSE only serve a bool field.
            for (int i = 0; i < Math.Min(Menu.MenuItems.Count, 4); i++)
            {
                if (Menu.MenuItems[i] != _miSaveModule)
                {
                    Menu.MenuItems[i].Enabled = _mode != GuiMode.SetNumMode;
                }
            }
            // Runs after the loop and overrides it for TRUE and FALSE: in SetStringMode the loop
            // enables them and this line disables them again.
            EnableBoolean(_mode == GuiMode.SetBoolMode);
            this.Refresh();
        }

        private void EnableBoolean(bool enable)
        {
            _miTrue.Enabled = enable;
            _miFalse.Enabled = enable;
        }

        /// <summary>
        /// The refresh run after every mode change: hint text first, then the number pad, then the
        /// alpha pad, then the menu. An exception in any step is swallowed, and the steps after it
        /// are skipped.
        /// </summary>
        private void UpdateDataGui()
        {
            try
            {
                // In Auto mode, while the program runs, or without the grant, the hint text is
                // cleared. The pads follow the mode, so NormalMode hides an open pad.
                if (_spotSystem.GlobalState.OperatingMode == CtrlOperatingMode.Auto ||
                    _spotSystem.GlobalState.IsExecuting || !SpotSystem.ModRapdidDataValueGrant)
                {
                    _lblEditValue.Text = string.Empty;
                }
                else
                {
                    _lblEditValue.Text = _resourceManager.GetString("SPOTDAT_TXT_TAPTOEDITVAL");
                }
                ShowNumpad();
                ShowAlphapad();
                UpdateCmdBar();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A module that is read-only, hidden or a system module counts as not writable. If the
        /// task or module lookup throws, the result is true, so edits are offered and a failure
        /// would show only when SetValue writes.
        /// </summary>
        private bool writeAccess()
        {
            DRAVEVIO.Robotics.Controllers.RapidDomain.Task task = null;
            Module mod = null;
            try
            {
                task = SpotSystem.Controller.Rapid.GetTask(_selectedTask);
                mod = task.GetModule(_moduleName);
                ModuleAttributes attributes = mod.Attributes;
                if (((attributes & ModuleAttributes.ReadOnly) == ModuleAttributes.ReadOnly)
                    || ((attributes & ModuleAttributes.Hidden) == ModuleAttributes.Hidden)
                    || ((attributes & ModuleAttributes.SystemModule) == ModuleAttributes.SystemModule))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return true;
            }
            finally
            {
                // The module is disposed before the task it came from.
                if (mod != null)
                {
                    mod.Dispose();
                    mod = null;
                }
                if (task != null)
                {
                    task.Dispose();
                    task = null;
                }
            }
        }

        /// <param name="sender">
        ///     The source of the event
        /// </param>
        /// <param name="e">
        /// 	An object that contains the event data
        /// </param>
        private void callbackSaveModule(object sender, MessageBoxEventArgs e)
        {
            // The answer is matched on the localized button text, so it must equal the resource
            // string COMMON_TXT_YES.
            if (e.ButtonText == _resourceManager.GetString("COMMON_TXT_YES"))
            {
                // The value is written to the controller before the module is saved, so the saved
                // file holds the edit. The dialog closes only when both succeed.
                if (SetValue() && SaveModule())
                {
                    // Calls the base implementation directly, skipping this class's
                    // ActionItem_Click override, so SetValue does not run a second time.
                    base.ActionItem_Click(sender, e);
                }
            }
        }


        /// <summary>
        /// Saves under HOME, with the module name lowercased and a .sys suffix: module MyMod goes
        /// to HOME/Spot/mymod.sys if that file exists, otherwise to HOME/mymod.sys. The using
        /// blocks dispose task and module even when saving fails.
        /// </summary>
        private bool SaveModule()
        {
            try
            {
                using (DRAVEVIO.Robotics.Controllers.RapidDomain.Task task = SpotSystem.Controller.Rapid.GetTask(_selectedTask))
                using (Module mod = task.GetModule(_moduleName))
                {
                    string filepath = "";
                    bool spotFileExists = SpotSystem.Controller.FileSystem.Exists(SpotSystem.Controller.FileSystem.GetEnvironmentVariableValue("HOME") + "/Spot/" + _moduleName.ToLower() + ".sys");
                    // Only the path in the Spot subfolder is checked for existence; the fallback
                    // path in HOME is used without a check.
                    if (spotFileExists)
                    {
                        filepath = SpotSystem.Controller.FileSystem.GetEnvironmentVariableValue("HOME") + "/Spot/" + _moduleName.ToLower() + ".sys";
                    }
                    else
                    {
                        filepath = SpotSystem.Controller.FileSystem.GetEnvironmentVariableValue("HOME") + "/" + _moduleName.ToLower() + ".sys";
                    }
                    mod.SaveToFile(filepath);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Shows the error and returns false, so callbackSaveModule keeps the dialog open.
                GTPUMessageBox.Show(this, null,
                    string.Format(CultureInfo.InvariantCulture.NumberFormat, _resourceManager.GetString("SPOT_MSGBOX_COMMON_UNEXPECTED"), ex.Message),
                    _resourceManager.GetString("SPOT_MSGBOX_CAPTION_SAVEMODULE"),
                    MessageBoxIcon.Hand,
                    MessageBoxButtons.OK);
                return false;
            }
        }

        /// <param name="sender">
        ///     The source of the event
        /// </param>
        /// <param name="e">
        /// 	An object that contains the event data
        /// </param>
        protected override void CancelItem_Click(System.Object sender, System.EventArgs e)
        {
            base.CancelItem_Click(sender, e);
        }

        /// <param name="sender">
        ///     The source of the event
        /// </param>
        /// <param name="e">
        /// 	An object that contains the event data
        /// </param>
        protected override void ActionItem_Click(System.Object sender, System.EventArgs e)
        {
            // Calls the base implementation only when SetValue reports success; with no edit,
            // SetValue returns true at once.
            if (SetValue())
            {
                base.ActionItem_Click(sender, e);
            }
        }

        /// <summary>
        /// Writes CurrentRapidData to the controller instance. With _valueChanged unset, nothing is
        /// read or written and the result is true.
        /// </summary>
        private bool SetValue()
        {
            Controller selectedController = SpotSystem.Controller;
            RapidData rapidDataValue = null;
            bool written = true;

            try
            {
                // Only update if data was really changed
                if (_valueChanged)
                {
                    // The instance is looked up again by task, module and name on every call.
                    rapidDataValue = selectedController.Rapid.GetRapidData(_selectedTask, _moduleName, _instanceName);
                    IRapidData rd;
                    rd = rapidDataValue.Value;


                    //array
                    if (rapidDataValue.IsArray)
                    {
                        // For an array only element _index is read, filled from the record text
                        // and written back; the other elements are not written.
                        rd = rapidDataValue.ReadItem(_index);
                        rd.FillFromString(CurrentRapidData);
                        rapidDataValue.WriteItem(rd, _index);
                    }
                    else
                    {
                        // FillFromString parses the RAPID text into the value object, and the new
                        // value reaches the controller when it is assigned back to Value.
                        rd.FillFromString(CurrentRapidData);
                        rapidDataValue.Value = rd;
                    }
                    // The shared SpotData.TagInfo follows only a written value, so a later Undo
                    // starts from what the controller holds.
                    SpotData.TagInfo = CurrentRapidData;
                }
            }
            catch (Exception ex)
            {
                // The dialog stays open with the edit, so the user can retry or cancel.
                written = false;
                GTPUMessageBox.Show(this, null,
                    string.Format(CultureInfo.InvariantCulture.NumberFormat, _resourceManager.GetString("SPOT_MSGBOX_COMMON_UNEXPECTED"), ex.Message),
                    _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
                    MessageBoxIcon.Hand,
                    MessageBoxButtons.OK);
            }
            finally
            {
                if (rapidDataValue != null)
                {
                    rapidDataValue.Dispose();
                    rapidDataValue = null;
                }

                selectedController = null;
            }

            // Runs whether the write succeeded or not, so any open pad is closed either way.
            _mode = GuiMode.NormalMode;
            UpdateDataGui();
            _lvData.Refresh();
            return written;
        }

        // OnClosing
        protected override void OnClosing(CancelEventArgs ce)
        {
            // Exceptions thrown by the base class while closing are swallowed here.
            try
            {
                base.OnClosing(ce);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Unsubscribes first, so no controller state event reaches controls that are being
            // disposed. Each event handler is detached before its owner is disposed. The column
            // headers are disposed through the list before the list itself, and their fields are
            // cleared only afterwards.
            try
            {
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        Unsubscribe();

                        if (_lblEditValue != null)
                        {
                            _lblEditValue.Dispose();
                            _lblEditValue = null;
                        }

                        if (_lblModule != null)
                        {
                            _lblModule.Dispose();
                            _lblModule = null;
                        }

                        if (_lblModuleValue != null)
                        {
                            _lblModuleValue.Dispose();
                            _lblModuleValue = null;
                        }

                        if (_numPad != null)
                        {
                            _numPad.Closed -= new System.EventHandler(this._numPad_Closed);
                            _numPad.Dispose();
                            _numPad = null;
                        }

                        if (_alphapad != null)
                        {
                            _alphapad.Closed -= new System.EventHandler(this._alPad_Closed);
                            _alphapad.Dispose();
                            _alphapad = null;
                        }

                        if (_numpadTextbox != null)
                        {
                            _numpadTextbox.Dispose();
                            _numpadTextbox = null;
                        }

                        if (_lvData != null)
                        {
                            _lvData.ItemActivate -= new System.EventHandler(this._lvData_ItemActivate);
                            for (int i = 0; i < _lvData.Columns.Count; i++)
                            {
                                if (_lvData.Columns[i] != null)
                                    _lvData.Columns[i].Dispose();
                            }
                            _lvData.Dispose();
                            _lvData = null;
                        }

                        _clmData = null;
                        _clmCurrent = null;
                        _clmUnit = null;

                        if (_selectedItem != null)
                        {
                            // This is the item passed in by the caller, so disposing the dialog
                            // disposes it too.
                            _selectedItem.Dispose();
                            _selectedItem = null;
                        }

                        if (_miTrue != null)
                        {
                            _miTrue.Click -= new System.EventHandler(this.OnTrueClicked);
                            _miTrue.Dispose();
                            _miTrue = null;
                        }

                        if (_miFalse != null)
                        {
                            _miFalse.Click -= new System.EventHandler(this.OnFalseClicked);
                            _miFalse.Dispose();
                            _miFalse = null;
                        }

                        if (_miUndo != null)
                        {
                            _miUndo.Click -= new System.EventHandler(this.OnUndoClick);
                            _miUndo.Dispose();
                            _miUndo = null;
                        }

                        if (_mainMenu != null)
                        {
                            _mainMenu.Dispose();
                            _mainMenu = null;
                        }

                        _selectedTask = null;
                        _moduleName = null;
                        _changedRapidValues = null;
                        _rapidDataTypeName = null;
                        _instanceName = null;

                        if (_recordDataName != null)
                        {
                            // Both lists came from the caller, so clearing them here also empties
                            // the caller's lists.
                            _recordDataName.Clear();
                            _recordDataName = null;
                        }

                        if (_editDataType != null)
                        {
                            _editDataType.Clear();
                            _editDataType = null;
                        }
                        
                        _spotSystem = null;
                        _resourceManager = null;
                    }

                    // Releases resources
                    base.Dispose(disposing);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
