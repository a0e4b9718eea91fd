using System;
using System.Collections;
using System.Globalization;
using System.Resources;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.EventLogDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers.SafetyDomain;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.ConfigurationDomain;
using DRAVEVIO.Robotics.Tps.Taf;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using TextBox = System.Windows.Forms.TextBox;
using View = System.Windows.Forms.View;

namespace DRAVEVIO.Robotics.Processes.Spot
{
    /// <summary>
    /// 'SPOT Main Panel and Manual Actions' window (main Panel Part).
    /// </summary>
	public class SpotViewManualAction : SpotMasterDialog
	{
		private static string _selectedTask;
		private SpotSystem _spotSystem;
		private TpsResourceManager _resourceManager;

		//subpanels
		private ServoGunPanel _spotServoGunPanel;
		private PneumaticGunPanel _spotPneumaticGunPanel; 

		//main panel controls
		private TpsLabel _lblTask = null;
		private TpsLabel _lblTaskValue = null;
		
		//menu
		private MainMenu _mainMenu = null;
		private MenuItem _miView = null;
		private MenuItem _miSpotTask1 = null;
		private MenuItem _miSpotTask2 = null;
		private MenuItem _miSpotTask3 = null;
		private MenuItem _miSpotTask4 = null;

		private bool _isSubscribing;

		/// <summary>
		/// For internal use only.
		/// </summary>
		public static string SelectedTask 
		{
			get {
				return _selectedTask;
			}
		}

		private GunTypes _gunType;
		private static bool _autoAppearance;
 
		/// <summary>
		/// Constructor
		/// </summary>
        public SpotViewManualAction(SpotSystem spotSys, TpsResourceManager resourceManager, string selectedTaskName)
		{
			_spotSystem = spotSys;
			_resourceManager = resourceManager;
			_selectedTask = selectedTaskName;

			if (SelectedTask == null)
			{
				// With no task name passed in, the first spot task is used; SpotTasks must then
				// hold at least one entry or this throws.
				_selectedTask = ((SpotTask)_spotSystem.SpotTasks[0]).TaskName;
			}
			if (_spotSystem.SystemType == SpotSystemType.Pneu)
			{
				_gunType = GunTypes.Pneumatic;
			}
			else if (_spotSystem.SystemType == SpotSystemType.Servo)
			{
				_gunType = GunTypes.Servo;
			}
			else
			{
				_gunType = GunTypes.All;
			}

			// The flag is static, so it is set here from the current mode and execution state; a
			// value left by an earlier instance does not carry over.
			_autoAppearance = !_spotSystem.GlobalState.OperatingMode.Equals(CtrlOperatingMode.Auto) && !_spotSystem.GlobalState.IsExecuting;  //BugzId: 36770

			// Controls must exist before UpdateCheckedTask writes the task label and menu checks.
			InitializeComponent();
			UpdateCheckedTask(SelectedTask);
			Subscribe();
		}

        /// <summary>
        /// Screen layout initializer
        /// </summary>
        private void InitializeComponent()
        {
			this.Size = new Size(640, 390);  //this is the size between the two horizontal lines in the procedure panel

            //task label ("Task")
			_lblTask= new TpsLabel();
			_lblTask.Font = TpsFont.Font11b;
			_lblTask.Location = new Point(200, 5);   
			_lblTask.Size = new Size(100, 25);       
 			_lblTask.Text = _resourceManager.GetString("SPOTPROGDAT_COMMON_TXT_TASK");
			_lblTask.TextAlignment = ContentAlignment.TopRight; 

            //task label value
			_lblTaskValue = new TpsLabel();
			_lblTaskValue.Font = TpsFont.Font11b;
			_lblTaskValue.Location = new Point(320, 5);  
			_lblTaskValue.Size = new Size(100, 25);      
			_lblTaskValue.TextAlignment = ContentAlignment.TopLeft;

			if (_gunType == GunTypes.Servo || _gunType == GunTypes.All)
			{
				// Servo Gun panel.
				_spotServoGunPanel = new ServoGunPanel(_resourceManager, SelectedTask, _spotSystem);
				_spotServoGunPanel.Size = new Size(640, 390);     //this is the size between the two horizontal lines in the procedure panel
				_spotServoGunPanel.Location = new Point(0, 0);     //this is the position between the two horizontal lines in the procedure panel
			}
			else
			{
				// Pneumatic Gun panel.
				_spotPneumaticGunPanel = new PneumaticGunPanel(_resourceManager, SelectedTask);
				_spotPneumaticGunPanel.Size = new Size(640, 390);     //this is the size between the two horizontal lines in the procedure panel
				_spotPneumaticGunPanel.Location = new Point(0, 0);     //this is the position between the two horizontal lines in the procedure panel
			}

            //define the menu
			_mainMenu = new MainMenu();

			int i_nbrOfTasks = _spotSystem.NoOfSpotTasks;
            ArrayList tasks = _spotSystem.SpotTasks;
			// add the task menu only if the number of spot tasks is more than one
			if (i_nbrOfTasks > 1)
			{
				// Task menu
				_miView = new MenuItem();
				_miView.Text = _resourceManager.GetString("SPOT_COMMON_TXT_TASK");
				_miView.DockToRight = true;
				_mainMenu.MenuItems.Add(_miView);

				// Task 1
				_miSpotTask1 = new MenuItem();
                _miSpotTask1.Text = ((SpotTask)tasks[0]).TaskName;
                _miSpotTask1.Click += new EventHandler(this._miSpotTask1To4_Click);
				_miView.MenuItems.Add(_miSpotTask1);

				// Task 2
				_miSpotTask2 = new MenuItem();
                _miSpotTask2.Text = ((SpotTask)tasks[1]).TaskName;
                _miSpotTask2.Click += new EventHandler(this._miSpotTask1To4_Click);
				_miView.MenuItems.Add(_miSpotTask2);
			}
			if (i_nbrOfTasks > 2)
			{
				// Task 3
				_miSpotTask3 = new MenuItem();
                _miSpotTask3.Text = ((SpotTask)tasks[2]).TaskName;
                _miSpotTask3.Click += new EventHandler(this._miSpotTask1To4_Click);
				_miView.MenuItems.Add(_miSpotTask3);
			}
			if (i_nbrOfTasks > 3)
			{
				// Task 4
				_miSpotTask4 = new MenuItem();
                _miSpotTask4.Text = ((SpotTask)tasks[3]).TaskName;
                _miSpotTask4.Click += new EventHandler(this._miSpotTask1To4_Click);
				_miView.MenuItems.Add(_miSpotTask4);
			}
 
			Menu = _mainMenu;

			this.Text = _resourceManager.GetString("SPOTMAN__COMMON_TXT_MANACTIONS");

			if (_gunType == GunTypes.Servo || _gunType == GunTypes.All)
			{
				// main panel of SPOT master dialog belonging to the passed ServoGunPanel.
				MainPanel.Controls.Add(_spotServoGunPanel);
			}
			else
			{
				// main panel of SPOT master dialog belonging to the passed PneumaticGunPanel.
				MainPanel.Controls.Add(_spotPneumaticGunPanel); 
			}

			MainPanel.Controls.Add(_lblTask);
			MainPanel.Controls.Add(_lblTaskValue);

			_lblTask.BringToFront();
			_lblTaskValue.BringToFront();  

			// Modify the Cancel softkey with the new text from resources named return
			CancelItemEnabled = true;
			CancelItem.Text = _resourceManager.GetString("SPOT_COMMON_TXT_RETURN");//"Return".
        }

        /// <summary>
        /// Handles the rapid script execution status changed event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void on_ExecutionStatusChanged(object sender, System.EventArgs e)
		{
			// Controller events arrive off the UI thread; Invoke marshals the refresh onto the
			// thread that owns the controls, and blocks until it has run.
			Invoke(new EventHandler(this.UpdateModeAppearance), new object[] { sender, e });
		}

		/// <summary>
		/// Called when the operating mode is changed for the monitored controller.
		/// </summary>
		/// <param name="sender">The source of the event, i.e. the Controller object that detected a change in operating mode.</param>
		/// <param name="e">An EventArgs that contains no event data.</param>
		private void on_OperatingModeChanged(object sender, EventArgs e)
		{ 
			Invoke(new EventHandler(UpdateModeAppearance), new object[] { sender, e });
		}

		/// <summary>
		/// Refresh the UI look if the window is resumed
		/// </summary>
		/// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
		private void UpdateModeAppearance(object sender, System.EventArgs e)
		{
				UpdateModeAppearance();
		}

        /// <summary>
        /// Handles the simulated changed event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void on_SimulatedChanged(object sender, EventArgs e)
		{ 
			Invoke(new EventHandler(this._invoke_SimulatedChanged), new object[] { sender, e });
		}

		private void _invoke_SimulatedChanged(object sender, System.EventArgs e)
		{
			this.SetIconSimulated(this._spotSystem.GlobalState.IsSimulated); 
		}

		/// <summary>
		/// Called when the menu option task is clicked.
		/// </summary>
		private void _miSpotTask1To4_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The clicked item's text is the task name, so menu texts must match task names
				// exactly for the check marks to follow.
				string prevSelected = SelectedTask;
				_selectedTask = ((MenuItem)sender).Text;				

				//only update UI if the user selected a new different task
				if (SelectedTask != prevSelected)
				{
					UpdateCheckedTask(SelectedTask);
				}
			}
			catch (Exception ex)
			{
				string sMessage = string.Empty;
				string sDetail = string.Empty;

                sMessage = _resourceManager.GetString("SPOTSTAT_TXT_ERR_NOVALIDDATA");
				sDetail = ex.ToString();

				GTPUMessageBox.Show(this, null, sMessage, sDetail, MessageBoxIcon.Hand,MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// Subscribes for events.
		/// </summary>
		public void Subscribe()
		{
            // The guard keeps a second call from attaching the handlers twice, which would run
            // each refresh twice per event.
            if (!_isSubscribing)
            {
                _spotSystem.GlobalState.OperatingModeChanged += new EventHandler(this.on_OperatingModeChanged);
                _spotSystem.GlobalState.ExecutionStatusChanged += new EventHandler(this.on_ExecutionStatusChanged);
                _spotSystem.GlobalState.SimulatedChanged += new EventHandler(this.on_SimulatedChanged);

                // The icon is set once here because SimulatedChanged only reports later changes.
                SetIconSimulated(_spotSystem.GlobalState.IsSimulated);

                _isSubscribing = true;
            }
		}

		/// <summary>
		/// Unsubscribes for events.
		/// </summary>
		public void Unsubscribe()
		{
            if (_isSubscribing)
            {
                _spotSystem.GlobalState.OperatingModeChanged -=
                    new EventHandler(this.on_OperatingModeChanged);
                _spotSystem.GlobalState.ExecutionStatusChanged -=
                    new EventHandler(this.on_ExecutionStatusChanged);
                _spotSystem.GlobalState.SimulatedChanged -=
                    new EventHandler(this.on_SimulatedChanged);

                _isSubscribing = false;
            }
		}

		/// <summary>
		/// Possibility to refresh the UI if auto mode changed.
		/// </summary>
		public void UpdateModeAppearance()
		{
			try
			{
                // BugzId: 36791 - Do not set the mode color unless there is a status change.
                if (AutoAppearance != (!_spotSystem.GlobalState.OperatingMode.Equals(CtrlOperatingMode.Auto) && !_spotSystem.GlobalState.IsExecuting)) //BugzId: 36770
                {
                    // The flag is static, so its value is shared by every instance and by the gun
                    // panels that read it; it only changes here and in the constructor.
                    _autoAppearance = !_spotSystem.GlobalState.OperatingMode.Equals(CtrlOperatingMode.Auto) && !_spotSystem.GlobalState.IsExecuting; //BugzId: 36770
                    
                    if (_spotPneumaticGunPanel != null)
                    {
                        _spotPneumaticGunPanel.ShiftModeAppearance();
                    }
                    else if (_spotServoGunPanel != null)
                    {
                        _spotServoGunPanel.ShiftModeAppearance();
                    }
                }
			}
			catch (Exception)
			{
				// The message box is only shown while the auto look is off, and it is parented two
				// levels up from this control.
				if (!AutoAppearance)
				{
					GTPUMessageBox.Show(this.Parent.Parent, null,
						_resourceManager.GetString("SPOT_MSGBOX_TXT_MODECHANGEERROR"),
						_resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
						MessageBoxIcon.Hand,MessageBoxButtons.OK);
				}
			}
		}

		/// <summary>
		/// Updates checked task in the menu and defines the header UI.
		/// </summary>
		/// <param name="selectedTaskName">Name of the selected task.</param>
		private void UpdateCheckedTask(string selectedTaskName)
		{
			//update header
			_lblTaskValue.Text = selectedTaskName;  

			//update checked task in menu
			if (_miSpotTask1 != null)
			{
				if (selectedTaskName == _miSpotTask1.Text)
				{
					_miSpotTask1.Checked = true;
				}
				else
				{
					_miSpotTask1.Checked = false;
				}
			}

			if (_miSpotTask2 != null)
			{
				if (selectedTaskName == _miSpotTask2.Text)
				{
					_miSpotTask2.Checked = true;
				}
				else
				{
					_miSpotTask2.Checked = false;
				}
			}

			if (_miSpotTask3 != null)
			{
				if (selectedTaskName == _miSpotTask3.Text)
				{
					_miSpotTask3.Checked = true;
				}
				else
				{
					_miSpotTask3.Checked = false;
				}
			}

			if (_miSpotTask4 != null)
			{
				if (selectedTaskName == _miSpotTask4.Text)
				{
					_miSpotTask4.Checked = true;
				}
				else
				{
					_miSpotTask4.Checked = false;
				}
			}
		}


        public static bool AutoAppearance
        {
            get { return SpotViewManualAction._autoAppearance; }
        }


        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    // Unsubscribe first so no controller event can Invoke onto this form while its
                    // controls are being disposed.
                    Unsubscribe();

                    if (_spotServoGunPanel != null) { _spotServoGunPanel.Dispose(); _spotServoGunPanel = null; }
                    if (_spotPneumaticGunPanel != null) { _spotPneumaticGunPanel.Dispose(); _spotPneumaticGunPanel = null; }
                    if (_lblTaskValue != null) { _lblTaskValue.Dispose(); _lblTaskValue = null; }
                    if (_lblTask != null) { _lblTask.Dispose(); _lblTask = null; }
                    // Detach the click handler before disposing so the item no longer holds a
                    // reference to this form.
                    if (_miSpotTask1 != null) { _miSpotTask1.Click -= new EventHandler(_miSpotTask1To4_Click); _miSpotTask1.Dispose(); _miSpotTask1 = null; }
                    if (_miSpotTask2 != null) { _miSpotTask2.Click -= new EventHandler(_miSpotTask1To4_Click); _miSpotTask2.Dispose(); _miSpotTask2 = null; }
                    if (_miSpotTask3 != null) { _miSpotTask3.Click -= new EventHandler(_miSpotTask1To4_Click); _miSpotTask3.Dispose(); _miSpotTask3 = null; }
                    if (_miSpotTask4 != null) { _miSpotTask4.Click -= new EventHandler(_miSpotTask1To4_Click); _miSpotTask4.Dispose(); _miSpotTask4 = null; }
                    if (_miView != null) { _miView.Dispose(); _miView = null; }
                    if (_mainMenu != null) { _mainMenu.Dispose(); _mainMenu = null; }
                    _spotSystem = null;
                    _resourceManager = null;
                }

                // Call base after your cleanup so the form is still alive
                // for currently disposing objects that may be parented under it.
                // Also note the Form's Dispose() internally will call Dispose on all
                // controls within the Form's Controls collection.
                base.Dispose(disposing);
            }
        }
	}


    /// <summary>
    /// Class provides information about event. Used because XML files cannot be passed as event arguments.
    /// </summary>
    public class SpotEventArgs : EventArgs
    {
        /// <summary>
        /// Carries a flag and the signal type through an EventHandler, since EventArgs itself holds
        /// no data.
        /// </summary>
        bool _choice;

        public bool Value { get { return _choice; } }

        SignalType _signalType;

        public SignalType SignalType { get { return _signalType; } }

        public SpotEventArgs(bool ch, SignalType signalType)
        {
            _choice = ch;
            _signalType = signalType;
        }
    }


	internal class GroupPanel : TpsControl
	{
		/// <summary>
		/// Shown in place of a value when signal quality is not Good; ShowNumpad compares against
		/// it to refuse editing such rows.
		/// </summary>
		private const string _notValidSignal = "X";
        private TpsResourceManager _resourceManager;

		//outputs or errors
		private ListView _listViewGroupSignals;
		private ColumnHeader _clmNameGroup;
		private ColumnHeader _clmValue;

		private ListViewItem _active_listitem;
		private TextBox _numpadTextbox;
		private bool _numPadmode;
		private bool _numPadOk;
		private uint _maxValue;

		private string _selectedView = string.Empty;
		private int _selectedEq;
		//BugzId: 36809
		private int _height = 100;
		private int _width = 290;

        public TextBox TextBox { get { return _numpadTextbox; } }
        public bool EnableListView { set { _listViewGroupSignals.Enabled = value; } }
        public uint MaxValue { get { return _maxValue; } }

		public int SelectedIndex
		{
			set 
			{ 
				// The index is only assigned when it differs, so an unchanged selection does not
				// trigger a selection change.
				if (_listViewGroupSignals.SelectedIndex != value) 
				{ 
					_listViewGroupSignals.SelectedIndex = value; 
				} 
			}
		}

		//BugzId: 36809
		public GroupPanel(TpsResourceManager manager, string selView, int gunNumber, int width, int height)
		{
			this._resourceManager = manager;
			this._width = width;
			this._height = height;
			this.InitializeComponent();
			// Update all outputs.
			this.UpdateGroupValues(selView, gunNumber);		
			ShiftModeAppearance();

		}

        /// <summary>
        /// Screen layout initializer
        /// </summary>
		private void InitializeComponent()
		{
			//this is the size of this control
			this.Size = new Size(_width,_height);  
      
			// Creating objects for the outputs group

			//clmnNameGroup
			_clmNameGroup = new ColumnHeader();
			_clmNameGroup.Width = 150;
			_clmNameGroup.Text = _resourceManager.GetString("SPOT_TXT_GROUPSIG");
			_clmNameGroup.TextAlign = HorizontalAlignment.Left;

			//clmValue
			_clmValue = new ColumnHeader();
			_clmValue.Width = _width - _clmNameGroup.Width;
			_clmValue.Text = _resourceManager.GetString("SPOT_TXT_VALUE");
			_clmValue.TextAlign = HorizontalAlignment.Center;


			//listViewDigSignals
			_listViewGroupSignals = new ListView();
			_listViewGroupSignals.Location = new Point(0, 0);
			_listViewGroupSignals.Size = this.Size;
			_listViewGroupSignals.View = View.Details;
			_listViewGroupSignals.Font = TpsFont.Font11b;
			_listViewGroupSignals.ShowSelection = true;
			_listViewGroupSignals.Scrollable = true;
			_listViewGroupSignals.Columns.Add(_clmNameGroup);
			_listViewGroupSignals.Columns.Add(_clmValue);
			_listViewGroupSignals.Enabled = true;
			_listViewGroupSignals.ItemActivate += new EventHandler(_onGroupSignalItemClick); 

			Controls.Add(_listViewGroupSignals);
		}

		/// <summary>
		/// Adds a group signal item to the list view.
		/// </summary>
        private void AddListViewItems(EquipmentSignal s, string realName, uint newVal, SignalQuality sigQ)
		{
			try
			{
				// Each item is added inside its own SuspendLayout/ResumeLayout pair.
				_listViewGroupSignals.SuspendLayout();
				ListViewItem li = new ListViewItem(realName);
				if(sigQ == DRAVEVIO.Robotics.Controllers.IOSystemDomain.SignalQuality.Good)
					li.SubItems.Add(newVal.ToString(CultureInfo.InvariantCulture.NumberFormat));
				else
					li.SubItems.Add(_notValidSignal);
				li.Tag = s;
			
				_listViewGroupSignals.Items.Add(li);
                
                _listViewGroupSignals.ResumeLayout();
			}
			catch (Exception)
			{
			}
		}

        /// <summary>
		/// Update all outputs in the outputs group of the controls panel.
		/// </summary>
		private void UpdateGroupValues(string selectedView, int gunNumber)
		{
			//save selected index
			int saveIndex = _listViewGroupSignals.SelectedIndex;

			// The list is rebuilt from scratch, so the saved index is only valid if the same gun
			// and view are shown again.
			_listViewGroupSignals.Items.Clear();

			foreach (SpotGroupSignal s in SpotViewProcess.CurrentEquipment.GroupSignals)
			{
                if (s.SignalType == "group"
                    && s.Caption == selectedView
                    && s.GunNumber == gunNumber)
				{
					// Make sure the output's value has been read.
					if (!s.Updated)
					{
						s.UpdateValue();
					}
					// Update the list.
					UpdateOutputValue(s, s.RealName, s.GValue, s.SignalQuality);
				}
			}

			//select the previously selected item if equipment was previously selected
			//if equipment value was zero then, group signals were not created for them
			if (_selectedEq == gunNumber && _selectedView == selectedView)
				_listViewGroupSignals.SelectedIndex = saveIndex;

			_selectedEq = gunNumber;
			_selectedView = selectedView;
		}
		

		/// <summary>
		/// This method creates the NumPad.
		/// </summary>
		private void InitNumPad()
		{
			try
			{				
				this._numpadTextbox = new TextBox();
				this._numpadTextbox.TextAlign=HorizontalAlignment.Left;
				this._numpadTextbox.Width=140;
				Controls.Add(this._numpadTextbox);
				this._numpadTextbox.SendToBack();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// This method is used to show or hide (depending on numPadmode) the NumPad.
		/// In case that the numPadmode is false,then this is used to pop up a NumPad 
		/// whithin the position xy.
		/// </summary>
		/// <param name="numpadText">The value which will be entered.</param>
        private void ShowNumpad(string numpadText)
		{
			// Rows marked as not valid never open the numpad; SelectedItem must not be null here.
			if (_listViewGroupSignals.SelectedItem.SubItems[1].Text.Equals(_notValidSignal))
			{
				return;
			}

			// True means open; false means close and, if confirmed, write the value. An empty text
			// on close does nothing, so the box stays as it was.
			if (_numPadmode)
			{
				if (_numpadTextbox == null)
				{
					InitNumPad();
				}

				_numpadTextbox.Font = _listViewGroupSignals.Font;
				// The text box is laid over the value cell: it starts one pixel past the name
				// column and is two pixels narrower than the value column.
				_numpadTextbox.Size = new System.Drawing.Size(_listViewGroupSignals.Columns[1].Width-2, _active_listitem.Bounds.Height);						
				_numpadTextbox.Location = new System.Drawing.Point(_listViewGroupSignals.Columns[0].Width+1, _active_listitem.Bounds.Top);
				_numpadTextbox.Text = _listViewGroupSignals.SelectedItem.SubItems[1].Text;

				// Get max value of group signal.
				EquipmentSignal s = _listViewGroupSignals.SelectedItem.Tag as EquipmentSignal;
			
				// MaxValue is exposed so the numpad owner can limit the entry to this signal's
				// range.
				_maxValue = s.MaxValue;

				if (OnShowNumpad != null)
				{
					OnShowNumpad(this, EventArgs.Empty);
				}
			}
			else if(numpadText != string.Empty) //Hide Numpad
			{
				_numpadTextbox.SendToBack();
				_numpadTextbox.Visible=false;
                
				// The controller is only written when the entry was confirmed and differs from the
				// shown value, which avoids a redundant write.
				if (_numPadOk && _listViewGroupSignals.SelectedItem.SubItems[1].Text != numpadText)
				{
					// Write the new value to the controller.
					EquipmentSignal s = (EquipmentSignal)_listViewGroupSignals.SelectedItem.Tag;
					// The text is parsed with the invariant culture as an unsigned value; a
					// negative or non-numeric entry throws here.
					s.WriteGroupToController(Convert.ToUInt32(numpadText, CultureInfo.InvariantCulture.NumberFormat));
					_listViewGroupSignals.SelectedItem.SubItems[1].Text = numpadText;
				}

				_listViewGroupSignals.Refresh();
				_listViewGroupSignals.Enabled = true;
			}
		}

		/// <summary>
		/// Refresh the UI look if the window is changed
		/// </summary>
		internal void ShiftModeAppearance()
		{
			try
			{
                // The look is read from SpotViewProcess, not from SpotViewManualAction, so the two
                // static flags must agree.
                bool isAuto = SpotViewProcess.AutoAppearance; 
				_listViewGroupSignals.ShowSelection = isAuto;

				if (_numpadTextbox != null)
				{
					_numpadTextbox.Visible = isAuto;
				}
			}
			catch (Exception)
			{ 
			}
		}

		/// <summary>
		/// Update all outputs in the group signals panel.
		/// </summary>
        internal void UpdateOutputValue(EquipmentSignal s, string realName, uint newVal, SignalQuality sigQ)
		{
			AddListViewItems(s, realName, newVal, sigQ);
		}

		/// <summary>
		/// This method is called through the event delegate OnNumpadEnterDigit.
		/// </summary>
		/// <param name="numpadText">The output which has to be set, as string.</param>
		/// <param name="resultOK">True if the entry was confirmed.</param>
		public void UpdateGroupValue(string numpadText,bool resultOK)
		{
			// Clearing the mode first makes ShowNumpad take the close path.
			_numPadmode = false; 
			_numPadOk = resultOK;
			ShowNumpad(numpadText);
		}

		/// <summary>
		/// Opens the numpad for the selected list view item.
		/// </summary>		
		public void SetSelectedItem()
		{
			try
			{
                // The active item is remembered so the text box is placed over this row's bounds.
                _active_listitem	= _listViewGroupSignals.SelectedItem;
				_numPadmode = true;
				ShowNumpad(string.Empty);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Called when a different view (maniplator) is selected.
		/// Displays the outputs of the selected manipulator. Reads all output values from
		/// the controller.
		/// </summary>
		/// <param name="selectedView">Caption for gun view.</param>
		/// <param name="gunNumber">Gun number (1-2).</param>
		public void UpdateView(string selectedView, int gunNumber)
		{
			//update group values
			UpdateGroupValues(selectedView, gunNumber);
		}

		/// <summary>
		/// Updates the list view item signal value.
		/// </summary>
		/// <param name="realName">Name of the signal.</param>
		/// <param name="newVal">New value of the signal.</param>
		public void UpdateListViewItem(string realName, uint newVal)
		{
			try
			{
				foreach (ListViewItem lvi in _listViewGroupSignals.Items)
				{
					// Ordinal comparison: signal names must match exactly, including case.
					if(String.Compare(lvi.Text, realName, StringComparison.Ordinal) == 0)
					{
						lvi.SubItems[1].Text = newVal.ToString(CultureInfo.InvariantCulture.NumberFormat);       
						_listViewGroupSignals.Refresh();
						break;
					}
				}
			}
			catch(Exception)
			{
                // Exception may occur if item no longer exists.
                // This exception will not cause any harm and can be ignored 
			}
		}

        public event EventHandler OnListViewItemClick;
        public event EventHandler OnShowNumpad;

		private void _onGroupSignalItemClick(object sender, System.EventArgs e)
		{
			try
			{
                // Clicks are ignored while the auto look is off, matching the hidden selection and
                // numpad.
                if (!SpotViewProcess.AutoAppearance)
				{
					return;
				}

				EquipmentSignal s = _listViewGroupSignals.SelectedItem.Tag as EquipmentSignal;
                SpotEventArgs spotEvent = new SpotEventArgs(false, s.IOSys.GetSignal(s.RealName).Type);

				// Only rows with Good quality raise OnListViewItemClick; others are silently
				// skipped.
				if (s.SignalQuality == SignalQuality.Good)
				{
					if (OnListViewItemClick != null)
						OnListViewItemClick (this, spotEvent); 
				}
			}
			catch(Exception){}
		}

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    // Detach before disposing so a late activation cannot reach a disposed list.
                    _listViewGroupSignals.ItemActivate -= new System.EventHandler(this._onGroupSignalItemClick);

                    if (_numpadTextbox != null) { _numpadTextbox.Dispose(); _numpadTextbox = null; }
                    if (_active_listitem != null) { _active_listitem.Dispose(); _active_listitem = null; }
                    if (this._listViewGroupSignals != null && _listViewGroupSignals.Columns != null)
                    {
                        for (int x = 0; x < _listViewGroupSignals.Columns.Count; x++)
                        {
                            if (_listViewGroupSignals.Columns[x] != null)
                            {
                                _listViewGroupSignals.Columns[x].Dispose();
                            }
                        }
                    }

                    this._clmNameGroup = null;
                    this._clmValue = null;
                    
                    if (Controls != null)
                    {
                        for (int x = 0; x < this.Controls.Count; x++)
                        {
                            if (Controls[x] != null)
                            {
                                Controls[x].Dispose();
                            }
                        }
                    }

                    this._listViewGroupSignals = null;
                    this._resourceManager = null;
                }

                // Call base after your cleanup so the form is still alive
                // for currently disposing objects that may be parented under it.
                // Also note the Form's Dispose() internally will call Dispose on all
                // controls within the Form's Controls collection.
                base.Dispose(disposing);
            }
        }
	}
}
