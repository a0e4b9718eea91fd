/*
 * Shows the input, output and group I/O signals of one spot welding equipment in three list panels
 * and lets the operator pick the equipment (gun) and the signal view from menus. Two command bar
 * items write digital or group output values. The selected view, equipment index and task live in
 * static fields, so a new instance reopens the last choice. The constructor starts the controller
 * subscription for the current equipment, builds the controls, and then attaches to every
 * equipment's signal change events and to global state events. Each change event is passed through
 * Invoke to a handler that updates only rows whose caption equals the view shown in the view
 * label, and Dispose calls Unsubscribe before it disposes the panels.
 */
namespace DRAVEVIO.Robotics.Processes.Spot
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Globalization;
    using DRAVEVIO.Robotics;
    using DRAVEVIO.Robotics.Controllers.Common;
    using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
    using DRAVEVIO.Robotics.Tps;
    using DRAVEVIO.Robotics.Tps.Taf;
    using DRAVEVIO.Robotics.Tps.Resources;
    using DRAVEVIO.Robotics.Tps.Controls;
    using DRAVEVIO.Robotics.Tps.Math;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;
    using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
    using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;

    public class SpotViewProcess : SpotMasterDialog
    {
        #region Private member data
        /// <summary>
        /// Caption of the signal view being shown; it is empty until the first constructor picks
        /// the equipment's first caption, and it outlives each instance because Dispose never
        /// clears it.
        /// </summary>
        private static string _selectedView = string.Empty;     // static to cope with the dialogs problem
        /// <summary>
        /// Index into SpotSystem.Equipments and also into the gun menu, whose items are added in
        /// the same order; only _miEq_Click changes it.
        /// </summary>
        private static int _selectedEqIndex = 0;                // static to cope with the dialogs problem
        /// <summary>
        /// Cached Equipments[_selectedEqIndex]; it is replaced only after its controller
        /// subscription is dropped, so the old equipment is not left subscribed.
        /// </summary>
        private static Equipment _curEquipment = null;          // static to cope with the dialogs problem
        /// <summary>
        /// True only when the controller is not in Auto mode, no program is executing and
        /// SpotSystem.WriteIOGrant holds; it enables the two command bar items and the numpad.
        /// </summary>
        private static bool _autoAppearance;                    // static to cope with the dialogs problem

        private SpotSystem _spotSystem;
        private TpsResourceManager _resourceManager;

        private InputPanel _spotInputSignals;
        private OutputPanel _spotOutputSignals;
        private GroupPanel _spotGroupSignals;
        private TpsLabel _lblViewName;
        private TpsLabel _lblActiveGun;
        private TpsLabel _lblActiveGunValue;
        private MainMenu _mainMenu;
        private MenuItem _miGun;
        private MenuItem _miView;
        private MenuItem _miView1;
        private MenuItem _miView2;
        private MenuItem _miView3;
        private TpsCtrlNumPadWrapper _numPad;

        /// <summary>
        /// Delegates currently attached to command bar items 0 and 1, kept so
        /// SetCmdBarItemClickHandler can detach the previous one before adding another; the length
        /// of 2 matches those two items.
        /// </summary>
        private EventHandler[] _curCmdBarItemHandlers;

        /// <summary>
        /// Guards Subscribe and Unsubscribe so repeated calls neither attach handlers twice nor
        /// detach ones that are not attached.
        /// </summary>
        private bool _isSubscribing;

        /// <summary>
        /// Name of the task whose SpotTask is looked up in each constructor; matching by name lets
        /// the choice carry over to a new instance.
        /// </summary>
        private static string _selectedTask;
        /// <summary>
        /// Cleared by Dispose and found again by name in the next constructor.
        /// </summary>
        private static SpotTask _selectedSpotTask;

        #endregion Private member data

        /// <summary>
        /// Also passed to each panel's UpdateView, and compared against menu item texts in
        /// UpdateSelectedView.
        /// </summary>
        public static string SelectedView
        {
            get { return _selectedView; }
        }

        public static SpotTask SelectedSpotTask
        {
            get { return _selectedSpotTask; }
        }

        /// <summary>
        /// Null after Dispose until the next constructor reads it again from the stored index.
        /// </summary>
        public static Equipment CurrentEquipment
        {
            get { return _curEquipment; }
        }

        /// <summary>
        /// Recomputed only in the constructor and UpdateModeAppearance, so a change of WriteIOGrant
        /// alone is picked up only when one of those runs.
        /// </summary>
        public static bool AutoAppearance
        {
            get { return _autoAppearance; }
        }

        #region Constructor
        public SpotViewProcess(SpotSystem spotSys, TpsResourceManager resourceManager)
        {
            _spotSystem = spotSys;
            _resourceManager = resourceManager;

            // Example: in manual mode with no program running and the write grant present this is
            // true; switching the controller to Auto makes it false.
            _autoAppearance = (!_spotSystem.GlobalState.OperatingMode.Equals(CtrlOperatingMode.Auto) &&
                               !_spotSystem.GlobalState.IsExecuting && SpotSystem.WriteIOGrant);

            // A null task name means no instance has run yet; with no tasks the indexing at [0]
            // fails.
            if(_selectedTask == null)
            {
                // Use the first task as default.
                _selectedTask = ((SpotTask)_spotSystem.SpotTasks[0]).TaskName;
            }
            // The loop keeps the last task with a matching name; if none matches,
            // _selectedSpotTask keeps whatever an earlier instance set.
            foreach(SpotTask t in _spotSystem.SpotTasks)
            {
                if(t.TaskName == _selectedTask)
                {
                    _selectedSpotTask = t;
                }
            }

            // Indexing with the static index reopens the equipment picked on the previous screen;
            // an index beyond the list fails here.
            _curEquipment = (Equipment)_spotSystem.Equipments[_selectedEqIndex]; // Remember the selected equipment

            // Only the first instance seeds the view; later instances keep the caption chosen
            // earlier.
            if(string.IsNullOrEmpty(SelectedView))
            {
                _selectedView = (string)CurrentEquipment.ProcessSignalsCaptions[0];
            }

            // Both slots stay null until _adjustCommandBar first sets a handler.
            _curCmdBarItemHandlers = new EventHandler[2];

            // InitializeComponent reads SelectedView and CurrentEquipment, so both must be set
            // before this call. Subscribing the equipment first marks its signals not updated, so
            // the lists read the controller's values instead of those cached by an earlier screen.
            ActivateEquipmentsSubscriptionsInController();
            InitializeComponent();
            // Attaches the change events of all equipments, not only the current one; the update
            // handlers filter by view caption.
            Subscribe();
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Initialize components
        /// </summary>
        private void InitializeComponent()
        {
            //
            // Form properties
            //
            this.Text = _resourceManager.GetString("SPOT_COMMON_TXT_EQUIPMENT");
            this.Size = new Size(640, 390);

            //
            // View panel
            //
            _lblViewName = new TpsLabel();
            _lblViewName.Font = TpsFont.Font11b;
            _lblViewName.Location = new Point(20, 2);
            _lblViewName.Size = new Size(202, 24);
            _lblViewName.TextAlignment = ContentAlignment.TopLeft;

            //
            // Gun panel
            //
            _lblActiveGun = new TpsLabel();
            _lblActiveGun.Font = TpsFont.Font11b;
            _lblActiveGun.Location = new Point(360, 5);
            _lblActiveGun.Size = new Size(160, 20);
            _lblActiveGun.Text = _resourceManager.GetString("SPOT_COMMON_TXT_GUN:");
            _lblActiveGun.TextAlignment = ContentAlignment.TopRight;
            _lblActiveGun.Visible = false;

            _lblActiveGunValue = new TpsLabel();
            _lblActiveGunValue.Font = TpsFont.Font11b;
            _lblActiveGunValue.Location = new Point(540, 5);
            _lblActiveGunValue.Size = new Size(100, 20);
            _lblActiveGunValue.TextAlignment = ContentAlignment.TopLeft;
            _lblActiveGunValue.Visible = false;

            //
            // Input signals
            //
            _spotInputSignals = new InputPanel(_resourceManager, SelectedView, CurrentEquipment.GunNumber, 290, 170);
            _spotInputSignals.Location = new Point(20, 35);

            //
            // Output signals
            //
            _spotOutputSignals = new OutputPanel(_resourceManager, SelectedView, CurrentEquipment.GunNumber, 290, 280);
            _spotOutputSignals.Location = new Point(330, 35);
            _spotOutputSignals.OnListViewItemClick += new EventHandler(_spotOutputSignals_OnListViewItemClick);

            //
            // Group signals
            //
            _spotGroupSignals = new GroupPanel(_resourceManager, SelectedView, CurrentEquipment.GunNumber, 290, 100);
            _spotGroupSignals.Location = new Point(20, 215);
            _spotGroupSignals.OnListViewItemClick += new EventHandler(_spotGroupSignals_OnListViewItemClick);
            _spotGroupSignals.OnShowNumpad += new EventHandler(_spotGroupSignals_OnShowNumpad);

            //
            // MENU system
            //
            _mainMenu = new MainMenu();
            _mainMenu.MenuItems.Add(new MenuItem()); // at position 0 = "123..." menu item
            _mainMenu.MenuItems.Add(new MenuItem()); // at position 1 = "set 1" menu item

            // View menu & items
            _miView = new MenuItem();
            _miView.Text = _resourceManager.GetString("SPOT_COMMON_TXT_VIEW");
            _miView.DockToRight = true;
            _mainMenu.MenuItems.Add(_miView);

            if (CurrentEquipment.ProcessSignalsCaptions.Count > 0)
            {
                _miView1 = new MenuItem();
                _miView1.Text = (string)CurrentEquipment.ProcessSignalsCaptions[0];
                _miView1.Click += new EventHandler(_miView1To3_Click);
                _miView.MenuItems.Add(_miView1);
            }
            if (CurrentEquipment.ProcessSignalsCaptions.Count > 1)
            {
                _miView2 = new MenuItem();
                _miView2.Text = (string)CurrentEquipment.ProcessSignalsCaptions[1];
                _miView2.Click += new EventHandler(_miView1To3_Click);
                _miView.MenuItems.Add(_miView2);
            }
            if (CurrentEquipment.ProcessSignalsCaptions.Count > 2)
            {
                _miView3 = new MenuItem();
                _miView3.Text = (string)CurrentEquipment.ProcessSignalsCaptions[2];
                _miView3.Click += new EventHandler(_miView1To3_Click);
                _miView.MenuItems.Add(_miView3);
            }
            UpdateSelectedView(SelectedView);

            //Gun selection menu
            _miGun = new MenuItem();
            _miGun.Text = _resourceManager.GetString("SPOT_COMMON_TXT_GUN");
            _miGun.DockToRight = true;
            _mainMenu.MenuItems.Add(_miGun);

            foreach (Equipment eq in _spotSystem.Equipments)
            {
                MenuItem gunItem = new MenuItem();
                gunItem.Text = eq.GunName;
                gunItem.Click += new EventHandler(_miEq_Click);
                _miGun.MenuItems.Add(gunItem);
            }
            UpdateSelectedGun(CurrentEquipment.GunName);

            //
            // Base panel
            //
            this.Menu = _mainMenu;

            // Cancel button
            CancelItemEnabled = true;               // Enable process cancel button
            CancelItem.Text = _resourceManager.GetString("SPOT_COMMON_TXT_RETURN");

            // Add panels
            MainPanel.Controls.Add(_spotGroupSignals);
            MainPanel.Controls.Add(_spotOutputSignals);
            MainPanel.Controls.Add(_spotInputSignals);
            MainPanel.Controls.Add(_lblViewName);
            MainPanel.Controls.Add(_lblActiveGun);
            MainPanel.Controls.Add(_lblActiveGunValue);
        }

        /// <summary>
        /// Maps the gun with this number in the selected task to a localized servo or pneumatic
        /// label; an unknown type, a missing gun or any exception from FindGun yields an empty
        /// string.
        /// </summary>
        private string GetGunTypeName(int gunNumber)
        {
            try
            {
                Gun g = SelectedSpotTask.FindGun(gunNumber);
                if(g != null)
                {
                    switch(g.GunType)
                    {
                    case GunTypes.Servo:
                        return _resourceManager.GetString("SPOT_TXT_SERVO");
                    case GunTypes.Pneumatic:
                        return _resourceManager.GetString("SPOT_TXT_PNEU");
                    default:
                        break;
                    }
                }
            }
            catch { }   // for unused gun resources

            return string.Empty;
        }

        /// <summary>
        /// Replaces the click handler of command bar item <paramref name="index"/>.
        /// </summary>
        private void SetCmdBarItemClickHandler(EventHandler handler, int index)
        {
            // Index must be 0 or 1, the command bar items; any other value is out of range of the
            // handler array.
            MenuItem item = Menu.MenuItems[index];
            // Removing the stored delegate first means a handler set twice, for example the
            // digital one on two consecutive digital rows, still runs only once per click.
            if (_curCmdBarItemHandlers[index] != null)
            {
                item.Click -= _curCmdBarItemHandlers[index];
            }
            if (handler != null)
            {
                item.Click += handler;
            }
            // Null is stored too, so a later call has nothing to detach.
            _curCmdBarItemHandlers[index] = handler;
        }

        /// <summary>
        /// Adjust the contents of the Command Bar
        /// </summary>
        /// <param name="e">Holds whether the selected signal is digital and its signal type</param>
        private void _adjustCommandBar(SpotEventArgs e)
        {
            try
            {
                // Both items start from the write permission; the branches below then override
                // their text and, for group inputs, force them off.
                Menu.MenuItems[0].Enabled = AutoAppearance;
                Menu.MenuItems[1].Enabled = AutoAppearance;

                // e.Value is true for a digital signal; both items then write through one handler
                // that tells them apart by sender.
                if (e.Value)
                {
                    // Selected item is digital
                    Menu.MenuItems[0].Text = "0";
                    Menu.MenuItems[1].Text = "1";
                    SetCmdBarItemClickHandler(new EventHandler(_onSetDigitalValueClick), 0);
                    SetCmdBarItemClickHandler(new EventHandler(_onSetDigitalValueClick), 1);
                    // Clearing the group list's selection leaves only one list with a selected
                    // row, the one the command bar now acts on.
                    _spotGroupSignals.SelectedIndex = -1;
                }
                else
                {
                    // Selected item is not a digital signal
                    if (e.SignalType == DRAVEVIO.Robotics.Controllers.IOSystemDomain.SignalType.GroupInput)
                    {
                        // Selected item is a group signal
                        Menu.MenuItems[0].Text = string.Empty;
                        // Group inputs get no writable action: both items are blanked and disabled
                        // whatever AutoAppearance says.
                        Menu.MenuItems[0].Enabled = false;
                        Menu.MenuItems[1].Text = string.Empty;
                        Menu.MenuItems[1].Enabled = false;

                    }
                    else
                    {
                        // Selected item is any other signal type
                        Menu.MenuItems[0].Text = "123...";
                        // Item 1 has no text and, below, no handler; only item 0 opens the numpad.
                        Menu.MenuItems[1].Text = string.Empty;

                        Menu.MenuItems[0].Enabled = AutoAppearance;
                        Menu.MenuItems[1].Enabled = AutoAppearance;
                        
                    }
                    // Item 0 is wired to the numpad path in both non-digital branches; for a group
                    // input it is disabled just above.
                    SetCmdBarItemClickHandler(new EventHandler(_onSetGroupDigitalValueClick), 0);
                    SetCmdBarItemClickHandler(null, 1);
                    // Mirrors the digital branch: here the output list loses its selection.
                    _spotOutputSignals.SelectedIndex = -1;
                }
                Invalidate();
            }
            catch (Exception)
            {
                ;   // Something wrong with the selected list view item (probably tried to get data from an empty list view object)
            }
        }

        private void UpdateSelectedView(string selectedView)
        {
            // The label text is also the filter every signal update handler compares captions
            // against, so it must equal the caption exactly.
            _lblViewName.Text = selectedView;
            // View items exist only for the captions the equipment had when the menu was built, at
            // most three; the one whose text equals the view is checked, the others cleared.
            if (_miView1 != null)
                _miView1.Checked = (selectedView == _miView1.Text);

            if (_miView2 != null)
                _miView2.Checked = (selectedView == _miView2.Text);

            if (_miView3 != null)
                _miView3.Checked = (selectedView == _miView3.Text);
        }

        private void UpdateSelectedGun(string selectedGunName)
        {
            // Matches by gun name, so two equipments with the same name would both be checked; the
            // value label changes only on a match.
            foreach (MenuItem mi in _miGun.MenuItems)
            {
                if (mi.Text == selectedGunName)
                {
                    _lblActiveGunValue.Text = selectedGunName;
                    mi.Checked = true;
                }
                else
                {
                    mi.Checked = false;
                }
            }
        }

        private static void ActivateEquipmentsSubscriptionsInController()
        {
            // Static and tied to CurrentEquipment: call it after _curEquipment holds the equipment
            // to subscribe.
            CurrentEquipment.SubscribeEquipmentSignals();
        }

        private static void DeActivateEquipmentsSubscriptionsInController()
        {
            // Must run before _curEquipment is replaced, otherwise the old equipment keeps its
            // controller subscription.
            CurrentEquipment.UnsubscribeEquipmentSignals();
        }

        /// <summary>
        /// See if the appearance should change (i.e. the user has right grant to change to auto or goes from auto to 
        /// manual mode) and update controls accordingly
        /// </summary>
        private void UpdateModeAppearance()
        {
            try
            {
                // Same rule as in the constructor, reevaluated on every operating mode or
                // execution status change.
                _autoAppearance = (!_spotSystem.GlobalState.OperatingMode.Equals(CtrlOperatingMode.Auto) &&
                                   !_spotSystem.GlobalState.IsExecuting && SpotSystem.WriteIOGrant);

                // Both command bar items follow the permission again, regardless of the type of
                // the selected row.
                Menu.MenuItems[0].Enabled = AutoAppearance;
                Menu.MenuItems[1].Enabled = AutoAppearance;

                // The numpad is hidden when writes are no longer allowed, even if it is open at
                // that moment, and shown again only while it is open (ShowDataNumpad locks the gun
                // menu until numPad_Closed).
                if (_numPad != null)
                    _numPad.Visible = AutoAppearance && !_miGun.Enabled;

                // The group and output panels adjust their own controls to the new mode; the input
                // panel is not told.
                _spotGroupSignals.ShiftModeAppearance();
                _spotOutputSignals.ShiftModeAppearance();
                Invalidate();
            }
            catch (Exception)
            {
                // The error box appears only when writes are not allowed; with write permission
                // the failure passes silently.
                if(!AutoAppearance)
                {
                    GTPUMessageBox.Show(this, null, _resourceManager.GetString("SPOT_MSGBOX_TXT_MODECHANGEERROR"), _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                }
                // something went wrong. The user might be in e.g. program edit mode
            }
        }
        #endregion

        #region Callback / "Get numeric data"

        private void _spotGroupSignals_OnShowNumpad(object sender, EventArgs e)
        {
            // Invoke runs ShowDataNumpad synchronously on the thread that owns the form, whatever
            // thread raised OnShowNumpad.
            Invoke(new EventHandler(ShowDataNumpad), new Object[] { sender, e });
        }

        private void ShowDataNumpad(object sender, EventArgs e)
        {
            try
            {
                // Disable menus and buttons
                _miGun.Enabled = false;
                // While the numpad is open the gun and view menus, Return and item 0 stay off and
                // both lists ignore clicks, so the target row cannot change under the edit;
                // numPad_Closed undoes each step.
                _miView.Enabled = false;
                CancelItem.Enabled = false;
                Menu.MenuItems[0].Enabled = false;
                _spotOutputSignals.EnableListView = false;
                _spotGroupSignals.EnableListView = false;

                // Create a new numpad if needed
                if (_numPad == null)
                {
                    // Created once and reused on later opens; Dispose releases it.
                    _numPad = new TpsCtrlNumPadWrapper();
                    // Starts from the wrapper's own default location and only shifts it 50 pixels
                    // up.
                    _numPad.Location = new Point(_numPad.Location.X, _numPad.Location.Y - 50); // move up 50 pixels
                    Controls.Add(_numPad);
                    _numPad.SendToBack();
                }
                
                // Typed digits go to the group panel's text box, whose text numPad_Closed later
                // hands to UpdateGroupValue.
                _numPad.Target = _spotGroupSignals.TextBox;

                // Connect the numpad closed event
                _numPad.Closed += new EventHandler(numPad_Closed);

                // Set up the numpad range, etc.
                _numPad.DisplayLimits = true;
                _numPad.LimitFont = TpsFont.Font10b;
                // Range 0 to the panel's MaxValue with no sign or decimal point, so only
                // non-negative whole numbers can be entered.
                _numPad.Min = 0;
                _numPad.Max = _spotGroupSignals.MaxValue;
                _numPad.EnableSign = false;
                _numPad.EnablePoint = false;

                // Show the numpad
                _numPad.BringToFront();
                // The text box is raised above the numpad so it stays visible and focused for
                // typing.
                _spotGroupSignals.TextBox.BringToFront();
                _spotGroupSignals.TextBox.SelectAll();
                _spotGroupSignals.TextBox.Focus();
                _spotGroupSignals.TextBox.Visible = true;
                // UpdateModeAppearance treats a disabled gun menu as an open numpad, which holds
                // here because _miGun was disabled first.
                _numPad.Visible = true;
            }
            catch (Exception)
            {
            }
        }

        private void numPad_Closed(object sender, EventArgs e)
        {
            try
            {
                // Enable menus and buttons
                _miGun.Enabled = true;
                // Restores what ShowDataNumpad turned off; re-enabling _miGun also tells
                // UpdateModeAppearance the numpad is closed.
                _miView.Enabled = true;
                CancelItem.Enabled = true;
                Menu.MenuItems[0].Enabled = true;
                _spotOutputSignals.EnableListView = true;
                _spotGroupSignals.EnableListView = true;

                // Disconnect the closed method.
                _numPad.Closed -= new EventHandler(numPad_Closed);

                // Hide the numpad and the edit textbox
                _numPad.SendToBack();
                // The Closed handler was removed just above and ShowDataNumpad adds it again on
                // the next open, so each open gets one close callback.
                _numPad.Visible = false;
                // The second argument is true only when the numpad closed with OK, so
                // UpdateGroupValue can tell a confirmed value from a cancel.
                _spotGroupSignals.UpdateGroupValue(_numPad.Target.Text, _numPad.DialogResult == DialogResult.OK);
            }
            catch (Exception)
            {
                // Any failure to write the value shows the failed-to-set-signal warning.
                GTPUMessageBox.Show(this, null, string.Format(CultureInfo.InvariantCulture.NumberFormat, _resourceManager.GetString("SPOT_MSGBOX_TXT_FAILTOSETSIGNAL")), _resourceManager.GetString("SPOT_MSGBOX_TXT_IOERROR"), MessageBoxIcon.Warning, MessageBoxButtons.OK);
            }
        }
        #endregion

        #region Event handlers
        private void _spotGroupSignals_OnListViewItemClick(object sender, EventArgs e)
        {
            // Both list clicks share AdjustCommandBar; Invoke moves the call onto the form's
            // thread.
            Invoke(new EventHandler(AdjustCommandBar), new Object[] { sender, e });
        }

        private void _spotOutputSignals_OnListViewItemClick(object sender, EventArgs e)
        {
            Invoke(new EventHandler(AdjustCommandBar), new Object[] { sender, e });
        }

        private void AdjustCommandBar(object sender, EventArgs e)
        {
            try
            {
                // The cast throws for any arguments other than SpotEventArgs, and that lands in
                // the catch below.
                _adjustCommandBar((SpotEventArgs)e);
            }
            catch (Exception)
            {
                // may happen in manual mode that a signal is attempted to be done from the view even though the signal is not subscribed
                // or handled in auto mode
                if(!AutoAppearance)
                {
                    GTPUMessageBox.Show(this, null, _resourceManager.GetString("SPOT_MSGBOX_TXT_COMMANDBARERROR"), _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                }
            }
        }

        private void on_ExecutionStatusChanged(object sender, EventArgs e)
        {
            // Execution status and operating mode changes lead to the same recomputation of
            // AutoAppearance.
            Invoke(new EventHandler(UpdateModeAppearance), new Object[] {sender, e});
        }

        private void on_OperatingModeChanged(object sender, EventArgs e)
        {
            Invoke(new EventHandler(UpdateModeAppearance), new Object[] { sender, e });
        }

        /// <summary>
        /// Invokes UpdateModeAppearance
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateModeAppearance(object sender, EventArgs e)
        {
            // Adapter so UpdateModeAppearance fits the EventHandler signature that Invoke needs.
            UpdateModeAppearance();
        }

        private void on_SimulatedChanged(object sender, EventArgs e)
        {
            Invoke(new EventHandler(_invoke_SimulatedChanged), new Object[] { sender, e });
        }

        private void _invoke_SimulatedChanged(object sender, EventArgs e)
        {
            // Reads the flag from the global state rather than from the event arguments.
            SetIconSimulated(_spotSystem.GlobalState.IsSimulated);
        }

        #region Command bar
        /// <summary>
        /// This method updates a digital signal value (either 0 or 1)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _onSetDigitalValueClick(object sender, EventArgs e)
        {
            try
            {
                // Item 0 writes 0 and item 1 writes 1 to the selected output row; a sender that is
                // neither item does nothing.
                if (sender.Equals(Menu.MenuItems[0]))
                {
                    _spotOutputSignals.SetSelectedItem(0);
                }
                else if (sender.Equals(Menu.MenuItems[1]))
                {
                    _spotOutputSignals.SetSelectedItem(1);
                }

            }
            catch (GeneralException)
            {
                // Any controller failure to write the output shows the failed-to-set-signal
                // warning. Other exceptions, such as a press with no row selected, are ignored.
                GTPUMessageBox.Show(this, null, string.Format(CultureInfo.InvariantCulture.NumberFormat, _resourceManager.GetString("SPOT_MSGBOX_TXT_FAILTOSETSIGNAL")), _resourceManager.GetString("SPOT_MSGBOX_TXT_IOERROR"), MessageBoxIcon.Warning, MessageBoxButtons.OK);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This method displays the numpad
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _onSetGroupDigitalValueClick(object sender, EventArgs e)
        {
            try
            {
                // Shows the numpad for the selected group row; any exception is ignored without a
                // message.
                _spotGroupSignals.SetSelectedItem();
            }
            catch (Exception)
            {
            }
        }
        #endregion Command bar
        #endregion

        #region Menu Handling
        private void _miView1To3_Click(object sender, EventArgs e)
        {
            try
            {
                // Clear command bar
                string oldView = SelectedView;
                // The view name is the clicked item's text, which was set from the equipment's
                // caption list.
                _selectedView = ((MenuItem) sender).Text;
                // Reselecting the shown view does nothing; a new view blanks the command bar,
                // since the old row selection no longer applies, and reloads the three panels.
                if (oldView != SelectedView)
                {
                    Menu.MenuItems[0].Text = string.Empty;
                    Menu.MenuItems[1].Text = string.Empty;
                    Invalidate();
                    UpdateSelectedView(SelectedView);
                    UpdateAppearance();
                }
            }
            catch (Exception x)
            {
                GTPUMessageBox.Show(this, null, string.Format(CultureInfo.InvariantCulture.NumberFormat, _resourceManager.GetString("SPOT_MSGBOX_TXT_EQUIPMENTSIGNALCHANGEERROR"), x.ToString()), _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
        }

        private void _miEq_Click(object sender, EventArgs e)
        {
            try
            {
                int oldEq = _selectedEqIndex;
                // The gun menu was filled from Equipments in order, so the clicked item's position
                // is the equipment index; clicking the third gun item sets index 2. If no item
                // matches, the index stays and nothing changes.
                for (int i = 0; i < _miGun.MenuItems.Count; i++)
                {
                    if ((MenuItem)sender == _miGun.MenuItems[i])
                    {
                        _selectedEqIndex = i;
                    }
                }

                // Clear command bar
                if (oldEq != _selectedEqIndex)
                {
                    Menu.MenuItems[0].Text = string.Empty;
                    Menu.MenuItems[1].Text = string.Empty;
                    Invalidate();

                    // Order matters: the old equipment's subscription is dropped while it is still
                    // CurrentEquipment, then the new one is subscribed.
                    DeActivateEquipmentsSubscriptionsInController();
                    _curEquipment = (Equipment)_spotSystem.Equipments[_selectedEqIndex];
                    ActivateEquipmentsSubscriptionsInController();

                    UpdateSelectedGun(CurrentEquipment.GunName);

                    // Reloads all three panels with the new gun number and reapplies the mode
                    // appearance.
                    UpdateAppearance();
                }
            }
            catch (Exception x)
            {
                GTPUMessageBox.Show(this, null, string.Format(CultureInfo.InvariantCulture.NumberFormat, _resourceManager.GetString("SPOT_MSGBOX_TXT_GUNSIGNALCHANGEERROR"), x.ToString()), _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
        }
        #endregion Menu Handling

        #region WaterAndAirSignalChanged
        private void w_WaterAndAirSignalChanged(object sender, EventArgs e)
        {
            try
            {
                // Invoke blocks until the update has run on the form's thread; a failure there or
                // in the marshalling shows the error box.
                Invoke(new EventHandler(_WaterAndAirSignalUpdate), new Object[] { sender, e });
            }
            catch (Exception)
            {
                GTPUMessageBox.Show(this, null, _resourceManager.GetString("SPOT_MSGBOX_TXT_WATERANDAIRSIGNALCHANGEERROR"), _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
        }

        private void _WaterAndAirSignalUpdate(object sender, EventArgs e)
        {
            WaterAndAirSignal s = (WaterAndAirSignal)sender;
            // Only signals whose caption equals the shown view are applied, compared
            // case-sensitively; events for other views are dropped.
            if (String.Compare(s.Caption, _lblViewName.Text, StringComparison.Ordinal) == 0)  // only update if it is the current view
            {
                // The type string selects the panel; any value other than "output" or "input" is
                // ignored.
                if (String.Compare(s.SignalType, "output", StringComparison.Ordinal) == 0)
                {
                    // Rows are found by RealName, and the value comes with its signal quality.
                    _spotOutputSignals.UpdateListViewItem(s.RealName, s.Value, s.SignalQuality);
                }
                else if (String.Compare(s.SignalType, "input", StringComparison.Ordinal) == 0)
                {
                    _spotInputSignals.UpdateListViewItem(s.RealName, s.Value, s.SignalQuality);
                }
            }
        }
        #endregion WaterAndAirSignalChanged

        #region GroupSignalChanged
        private void g_GroupSignalChanged(object sender, EventArgs e)
        {
            try
            {
                Invoke(new EventHandler(_GroupSignalUpdate), new Object[] { sender, e });
            }
            catch (Exception)
            {
                GTPUMessageBox.Show(this, null, _resourceManager.GetString("SPOT_MSGBOX_TXT_GROUPSIGNALCHANGEERROR"), _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
        }

        private void _GroupSignalUpdate(object sender, EventArgs e)
        {
            SpotGroupSignal s = (SpotGroupSignal)sender;
            if (String.Compare(s.Caption, _lblViewName.Text, StringComparison.Ordinal) == 0)  // only update if it is the current view
            {
                // Group signals carry GValue and no quality, and always go to the group panel.
                _spotGroupSignals.UpdateListViewItem(s.RealName, s.GValue);
            }
        }
        #endregion GroupSignalChanged

        #region GunSignalChanged
        private void g_GunSignalChanged(object sender, EventArgs e)
        {
            try
            {
                Invoke(new EventHandler(_GunSignalUpdate), new Object[] { sender, e });
            }
            catch (Exception)
            {
                GTPUMessageBox.Show(this, null, _resourceManager.GetString("SPOT_MSGBOX_TXT_GUNSIGNALCHANGEERROR"), _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
        }

        private void _GunSignalUpdate(object sender, EventArgs e)
        {
            GunSignal s = (GunSignal)sender;
            // Same routing as for water and air signals: first the caption filter, then "output"
            // or "input" picks the panel.
            if (String.Compare(s.Caption, _lblViewName.Text, StringComparison.Ordinal) == 0)  // only update if it is the current view
            {
                if (String.Compare(s.SignalType, "output", StringComparison.Ordinal) == 0)
                {
                    _spotOutputSignals.UpdateListViewItem(s.RealName, s.Value, s.SignalQuality);
                }
                else if (String.Compare(s.SignalType, "input", StringComparison.Ordinal) == 0)
                {
                    _spotInputSignals.UpdateListViewItem(s.RealName, s.Value, s.SignalQuality);
                }
            }
        }
        #endregion GunSignalChanged

        #region ProcessSignalChanged
        private void p_ProcessCabinetSignalChanged(object sender, EventArgs e)
        {
            try
            {
                Invoke(new EventHandler(_ProcessCabinetSignalUpdate), new Object[] { sender, e });
            }
            catch (Exception)
            {
                GTPUMessageBox.Show(this, null, _resourceManager.GetString("SPOT_MSGBOX_TXT_PROCESSSIGNALCHANGEERROR"), _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
        }

        private void _ProcessCabinetSignalUpdate(object sender, EventArgs e)
        {
            ProcessCabinetSignal s = (ProcessCabinetSignal)sender;
            // Same caption filter and input/output routing as for gun and water and air signals.
            if (String.Compare(s.Caption, _lblViewName.Text, StringComparison.Ordinal) == 0)  // only update if it is the current view
            {
                if (String.Compare(s.SignalType, "output", StringComparison.Ordinal) == 0)
                {
                    _spotOutputSignals.UpdateListViewItem(s.RealName, s.Value, s.SignalQuality);
                }
                else if (String.Compare(s.SignalType, "input", StringComparison.Ordinal) == 0)
                {
                    _spotInputSignals.UpdateListViewItem(s.RealName, s.Value, s.SignalQuality);
                }
            }
        }
        #endregion ProcessSignalChanged

        #region Public methods
        public void Subscribe()
        {
            if (!_isSubscribing)
            {
                // Only the current equipment's signals are activated in the controller; the rest
                // just get event handlers.
                ActivateEquipmentsSubscriptionsInController();

                // Handlers go onto every equipment's signals, so switching guns needs no
                // re-subscription.
                foreach (Equipment eq in _spotSystem.Equipments)
                {
                    #region subscribe to signal changed
                    foreach (WaterAndAirSignal s in eq.WaterAndAirSignals)
                    {
                        s.WaterAndAirSignalChanged += new EventHandler(w_WaterAndAirSignalChanged);
                    }

                    foreach (GunSignal s in eq.GunSignals)
                    {
                        s.GunSignalChanged += new EventHandler(g_GunSignalChanged);
                    }

                    foreach (ProcessCabinetSignal s in eq.ProcessCabinetSignals)
                    {
                        s.ProcessCabinetSignalChanged += new EventHandler(p_ProcessCabinetSignalChanged);
                    }

                    foreach (SpotGroupSignal s in eq.GroupSignals)
                    {
                        s.GroupSignalChanged += new EventHandler(g_GroupSignalChanged);
                    }
                    #endregion subscribe to signal changed
                }

                if(_spotSystem != null)
                {
                    _spotSystem.GlobalState.OperatingModeChanged += new EventHandler(on_OperatingModeChanged);
                    _spotSystem.GlobalState.ExecutionStatusChanged += new EventHandler(on_ExecutionStatusChanged);
                    _spotSystem.GlobalState.SimulatedChanged += new EventHandler(on_SimulatedChanged);
                }
                // Sets the simulated icon once now; later changes arrive through SimulatedChanged.
                SetIconSimulated(_spotSystem.GlobalState.IsSimulated);

                _isSubscribing = true;
            }
        }

        public void Unsubscribe()
        {
            if (_isSubscribing)
            {
                if(_spotSystem != null)
                {
                    // Removing a new EventHandler works because delegates compare equal by target
                    // and method.
                    _spotSystem.GlobalState.OperatingModeChanged -= new EventHandler(on_OperatingModeChanged);
                    _spotSystem.GlobalState.ExecutionStatusChanged -= new EventHandler(on_ExecutionStatusChanged);
                    _spotSystem.GlobalState.SimulatedChanged -= new EventHandler(on_SimulatedChanged);
                }

                foreach (Equipment eq in _spotSystem.Equipments)
                {
                    #region unsubscribe from signal changed
                    foreach (WaterAndAirSignal s in eq.WaterAndAirSignals)
                    {
                        s.WaterAndAirSignalChanged -= new EventHandler(w_WaterAndAirSignalChanged);
                    }

                    foreach (GunSignal s in eq.GunSignals)
                    {
                        s.GunSignalChanged -= new EventHandler(g_GunSignalChanged);
                    }

                    foreach (ProcessCabinetSignal s in eq.ProcessCabinetSignals)
                    {
                        s.ProcessCabinetSignalChanged -= new EventHandler(p_ProcessCabinetSignalChanged);
                    }

                    foreach (SpotGroupSignal s in eq.GroupSignals)
                    {
                        s.GroupSignalChanged -= new EventHandler(g_GroupSignalChanged);
                    }
                    #endregion unsubscribe from signal changed
                }

                // Drops the controller subscription of whichever equipment is current now, which
                // _miEq_Click may have changed since Subscribe.
                DeActivateEquipmentsSubscriptionsInController();

                _isSubscribing = false;
            }
        }

        /// <summary>
        /// To update all controls according to selected view and modes. Used by the external SpotEquipment dialog.
        /// </summary>
        public void UpdateAppearance()
        {
            // Each panel rebuilds its list for the view caption and the gun number.
            _spotOutputSignals.UpdateView(SelectedView, CurrentEquipment.GunNumber);
            _spotInputSignals.UpdateView(SelectedView, CurrentEquipment.GunNumber);
            _spotGroupSignals.UpdateView(SelectedView, CurrentEquipment.GunNumber);
            UpdateModeAppearance();
        }
        #endregion Public methods

        #region IDisposable Members
        protected override void Dispose(bool disposing)
        {
            if(!IsDisposed)
            {
                if(disposing)
                {
                    // Unsubscribe comes first so no signal or mode event reaches a panel that is
                    // already disposed.
                    Unsubscribe();

                    if(_numPad != null)
                    {
                        _numPad.Dispose();
                        _numPad = null;
                    }

                    // Command bar handlers are detached before _mainMenu is disposed; passing null
                    // leaves both slots empty.
                    SetCmdBarItemClickHandler(null, 0);
                    SetCmdBarItemClickHandler(null, 1);

                    if(_spotInputSignals != null)
                    {
                        _spotInputSignals.Dispose();
                        _spotInputSignals = null;
                    }

                    if(_spotOutputSignals != null)
                    {
                        _spotOutputSignals.OnListViewItemClick -= new EventHandler(_spotOutputSignals_OnListViewItemClick);
                        _spotOutputSignals.Dispose();
                        _spotOutputSignals = null;
                    }

                    if(_spotGroupSignals != null)
                    {
                        _spotGroupSignals.OnShowNumpad -= new EventHandler(_spotGroupSignals_OnShowNumpad);
                        _spotGroupSignals.Dispose();
                        _spotGroupSignals = null;
                    }

                    if(_lblActiveGun != null)
                    {
                        _lblActiveGun.Dispose();
                        _lblActiveGun = null;
                    }

                    if(_lblActiveGunValue != null)
                    {
                        _lblActiveGunValue.Dispose();
                        _lblActiveGunValue = null;
                    }

                    if(_lblViewName != null)
                    {
                        _lblViewName.Dispose();
                        _lblViewName = null;
                    }

                    if(_miView1 != null)
                    {
                        _miView1.Click -= new EventHandler(_miView1To3_Click);
                        _miView1.Dispose();
                        _miView1 = null;
                    }

                    if(_miView2 != null)
                    {
                        _miView2.Click -= new EventHandler(_miView1To3_Click);
                        _miView2.Dispose();
                        _miView2 = null;
                    }

                    if(_miView3 != null)
                    {
                        _miView3.Click -= new EventHandler(_miView1To3_Click);
                        _miView3.Dispose();
                        _miView3 = null;
                    }

                    if(_miView != null)
                    {
                        _miView.Dispose();
                        _miView = null;
                    }

                    if(_miGun != null)
                    {
                        _miGun.Dispose();
                        _miGun = null;
                    }

                    if(_mainMenu != null)
                    {
                        _mainMenu.Dispose();
                        _mainMenu = null;
                    }

                    // Of the static fields only _curEquipment and _selectedSpotTask are cleared;
                    // the view, equipment index, task name and AutoAppearance survive for the next
                    // instance, which rebuilds the other two from them.
                    _curEquipment = null;
                    _spotSystem = null;
                    _resourceManager = null;
                    _selectedSpotTask = null;
                }

                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
