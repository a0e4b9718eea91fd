/*
 * A teach-pendant dialog lists one spot-welding data type (gun, sim, spot or force data) for one
 * spot task and opens an EditDataView for the chosen record. The constructor works out the task
 * and data type from its arguments and from static fields that persist between openings, builds
 * menus and labels, and subscribes to controller mode, execution and simulation events. Choosing a
 * task or data type, clicking Refresh, or closing the editor reloads the SpotData list through
 * UpdateView with the current task and type. Dispose unsubscribes and removes event handlers
 * before it releases the child controls.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Drawing;
using System.Windows.Forms;
using System.Text;


using System.Runtime.CompilerServices;

using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.ProgramDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;

using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Windows;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Taf;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Resources;
using System.ComponentModel;

using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;


namespace DRAVEVIO.Robotics.Processes.Spot
{
	/// <summary>
	/// Summary description for SpotViewData.
	/// </summary>
	public class SpotViewData : SpotMasterDialog
	{
		//====================================
		// Private Fields
		//====================================

		private SpotSystem _spotSystem = null;
		private TpsResourceManager _resourceManager = null;
		/// <summary>
		/// The list control that shows records for _selectedTask and _selectedDataType; the other
		/// code reads the selected record's details from it.
		/// </summary>
		private SpotData _spotDataListView = null;
		/// <summary>
		/// At most one editor is held at a time; each open path disposes the previous one before it
		/// creates a new one.
		/// </summary>
		private EditDataView _spotEditDataView = null;
		private TpsLabel _lblDataType = null;
		private TpsLabel _lblDataTypeValue = null;
		private TpsLabel _lblTask = null;
		private TpsLabel _lblTaskValue = null;
		private TpsLabel _lblEditVal = null;
		
		private MainMenu _mainMenu = null;
		//MenuItems
		private MenuItem _miView = null;			
		private MenuItem _miSpotTask1 = null;		
		private MenuItem _miSpotTask2 = null;		
		private MenuItem _miSpotTask3 = null;		
		private MenuItem _miSpotTask4 = null;		
		private MenuItem _miRefresh = null;			
		private MenuItem _miDataType = null;		
		private MenuItem _miSimData = null;			
		private MenuItem _miGunData = null;			
		private MenuItem _miForceData = null;		
		private MenuItem _miSpotData = null;		

		/// <summary>
		/// These static fields are shared by every instance and keep their values after the dialog
		/// is disposed, so a later opening starts from the last task and mode.
		/// </summary>
		private static string _selectedTask;
		private static SpotTask _selectedSpotTask;
		private static bool _autoAppearance;

		/// <summary>
		/// Guards Subscribe and Unsubscribe so that controller handlers are attached or detached
		/// only once.
		/// </summary>
		private bool _isSubscribing = false;
		/// <summary>
		/// Set while OnSpotDialogClosing is attached to the editor's Closing event; Dispose reads
		/// it to decide whether to detach.
		/// </summary>
		private bool _isSubscribingDialogClosing = false;

		/// <summary>
		/// Holds the constructor's selectedData argument; InitializeComponent uses it to choose
		/// between a single fixed data-type menu and the full Data Type submenu.
		/// </summary>
		private string _selectedDataTypeName = string.Empty;

		/// <summary>
		/// Becomes true after the first opening with a non-empty selectedData and is never reset,
		/// so _previousDataType is captured only once from that path.
		/// </summary>
		private static bool _alreadyDone;	// flag to always display data type that user last Accessed
		private static string _selectedDataType;
		private static string _previousDataType;

		/// <summary>
		/// Shown in the data type label when the dialog opens with a fixed data type.
		/// </summary>
		private string _selectedData;

		/// <summary>
		/// Holds the number read from the GUIDataTypeSelect variable: 1 gun, 2 sim, 3 spot, 4
		/// force; any other value leaves the data type unchanged.
		/// </summary>
		private static int _currDataSelection;        // flag to display correct data that added/reduced
		//====================================
		// Public Properties
		//====================================
		//##ModelId=3A005A5B005D
		public static string SelectedTask
		{
			get
			{
				return _selectedTask;
			}
		}

		//##ModelId=3A005A5C001A
		public static SpotTask SelectedSpotTask
		{
			get
			{
				return _selectedSpotTask;
			}
		}

		//##ModelId=3A005A5C0042
		public static bool AutoAppearance
		{
			get
			{
				return _autoAppearance;
			}
		}
		
		//====================================
		// Constructors
		//====================================
		//##ModelId=3A005A5C0069
		public SpotViewData(SpotSystem spotSys, TpsResourceManager resourceManager, string selectedTaskName, string selectedData)
			: this(spotSys, resourceManager, string.Empty, selectedTaskName, selectedData)
		{
		}

		//##ModelId=3A005A5C00B2
		public SpotViewData(SpotSystem spotSys, TpsResourceManager resourceManager, string selectedDataType, string selectedTaskName, string selectedData)		
		{
			this._spotSystem = spotSys;
			this._resourceManager = resourceManager;
			// The selectedData argument feeds both this field and _selectedData, so a value such
			// as "gundata" fixes the data-type menu as well as the label text.
			this._selectedDataTypeName = selectedData;

			// get current user data type
			if (!string.IsNullOrEmpty(selectedData))				// if user clicked on tpu icon, show selected persdata
			{														// to be shown when persdata windows opens
				// always accept what user last requested
				this._selectedData = selectedData;

				// Issue 01-00245	: spot data selector is showing gun data again.
				// track what data user last requested so that it is always 
				// displayed when data screen is opened
				if (!_alreadyDone)
				{
					// Saves the type in use before the first explicit request so the other branch
					// can fall back to it.
					_previousDataType = _selectedDataType;
					_alreadyDone = true;  
				}
				_selectedDataType = selectedData;
			}
			else
			{
				// if user doesn't access tpu icon, don't track the last requested
				// data type as it is not a user driven request
				if ((_selectedDataType != "simdata") && (selectedDataType != "simdata"))
				{
					_previousDataType = _selectedDataType;
				}
				// Trace: current "simdata", previous "gundata", both arguments empty: the guard
				// fails, so the type reverts to "gundata". With current "spotdata" it copies
				// "spotdata" to previous and then back, so the type stays "spotdata".
				_selectedDataType   = _previousDataType;	// this data type will be used in SpotData()
			}
			
			// An explicit selectedDataType overrides whatever the static tracking above chose.
			if (!string.IsNullOrEmpty(selectedDataType))
			{
				_selectedDataType = selectedDataType;
			}

			// An empty task name keeps the last selected task from an earlier opening.
			_selectedTask     = string.IsNullOrEmpty(selectedTaskName) ? _selectedTask : selectedTaskName;
			if (string.IsNullOrEmpty(_selectedTask))
			{
				// Relies on SpotTasks having at least one entry when no task has been chosen yet.
				_selectedTask = ((SpotTask)this._spotSystem.SpotTasks[0]).TaskName;
			}

			// If no task matches the name, _selectedSpotTask keeps its old value, which may be
			// null.
			foreach (SpotTask tempSpotTask in this._spotSystem.SpotTasks)
			{
				if (tempSpotTask.TaskName == _selectedTask)
				{
					_selectedSpotTask = tempSpotTask;
				}
			}

			//===================
			// Check ModeStatus and UkcStatus
			if ( !this._spotSystem.GlobalState.OperatingMode.Equals(CtrlOperatingMode.Auto) && !this._spotSystem.GlobalState.IsExecuting )
			{
				// True only when the controller is not in Auto mode and no program is executing;
				// UpdateModeAppearance recomputes the same condition when either state changes.
				_autoAppearance = true;
			}		
			else
			{
				_autoAppearance = false;
			}		

			// Builds the layout. A data type name of "simdata", "gundata", "spotdata" or
			// "forcedata" adds one menu item that opens the editor; an empty name builds the Data
			// Type submenu from CheckVisibleData and ticks it with UpdateCheckedType. The Task
			// menu is added only for more than one task, holds up to four items, and the list is
			// created for the current task and type.
			InitializeComponent();

			// Runs after InitializeComponent, because it writes to the task label and menu items
			// created there.
			UpdateCheckedTask(_selectedTask);
			// Subscribes last, so controller events cannot reach UpdateModeAppearance before the
			// list view exists.
			Subscribe();
		
		}

		//====================================
		// Private methods
		//====================================
		//##ModelId=3A005A5C0164
		private void InitializeComponent()
		{

			this.Size = new System.Drawing.Size(640, 390);

			//Main lables
			_lblEditVal = new TpsLabel();
			_lblEditVal.Font = TpsFont.Font11b;
			_lblEditVal.Location = new Point(10, 80);
			_lblEditVal.Size = new Size(640, 20);
			_lblEditVal.Text = _resourceManager.GetString("SPOTPROGDAT_TXT_SELECTDATA");
			_lblEditVal.TextAlignment = ContentAlignment.TopLeft;

			_lblDataType = new TpsLabel();
			_lblDataType.Font = TpsFont.Font11b;
			_lblDataType.Location = new Point(10, 20);
			_lblDataType.Size = new Size(160, 20);
			_lblDataType.Text = _resourceManager.GetString("SPOTPROGDAT_COMMON_TXT_DATATYPE");
			_lblDataType.TextAlignment = ContentAlignment.TopLeft;

			_lblDataTypeValue = new TpsLabel();
			_lblDataTypeValue.Font = TpsFont.Font11b;
			_lblDataTypeValue.Location = new Point(170, 20);
			_lblDataTypeValue.Size = new Size(120, 20);
			_lblDataTypeValue.TextAlignment = ContentAlignment.TopLeft;

			_lblTask = new TpsLabel();
			_lblTask.Font = TpsFont.Font11b;
			_lblTask.Location = new Point(400, 20);
			_lblTask.Size = new Size(100, 20);
			_lblTask.Text = _resourceManager.GetString("SPOTPROGDAT_COMMON_TXT_TASK");
			_lblTask.TextAlignment = ContentAlignment.TopRight;

			_lblTaskValue = new TpsLabel();
			_lblTaskValue.Font = TpsFont.Font11b;
			_lblTaskValue.Location = new Point(520, 20);
			_lblTaskValue.Size = new Size(100, 20);
			_lblTaskValue.TextAlignment = ContentAlignment.TopLeft;

			_mainMenu = new MainMenu();
			int noOfSpotTasks = this._spotSystem.NoOfSpotTasks;
			ArrayList spotTasks = this._spotSystem.SpotTasks;

			//To Display any one of the Data Type
			if( _selectedDataTypeName == "simdata")
			{
				_miSimData = new MenuItem();
				_miSimData.Text = "SimData";
				_miSimData.Click += new EventHandler(Value_Click);
				_mainMenu.MenuItems.Add(_miSimData);
				_lblDataTypeValue.Text = _selectedData;
			}
			else if( _selectedDataTypeName == "gundata")
			{
				_miGunData = new MenuItem();
				_miGunData.Text = "GunData";
				_miGunData.Click += new EventHandler(Value_Click);
				_mainMenu.MenuItems.Add(_miGunData);
				_lblDataTypeValue.Text = _selectedData;
			}
			else if( _selectedDataTypeName == "spotdata")
			{
				_miSpotData = new MenuItem();
				_miSpotData.Text = "SpotData";
				_miSpotData.Click += new EventHandler(Value_Click);
				_mainMenu.MenuItems.Add(_miSpotData);
				_lblDataTypeValue.Text = _selectedData;

			}
			else if( _selectedDataTypeName == "forcedata")
			{
				_miForceData = new MenuItem();
				_miForceData.Text = "ForceData";
				_miForceData.Click += new EventHandler(Value_Click);
				_mainMenu.MenuItems.Add(_miForceData);
				_lblDataTypeValue.Text = _selectedData;

			}
			else if(string.IsNullOrEmpty(_selectedDataTypeName))
			{
				//Data Type MenuItem
				_miDataType = new MenuItem();
				_miDataType.Text = _resourceManager.GetString("SPOT_COMMON_TXT_DATATYPES");
				_miDataType.DockToRight = true;
				_mainMenu.MenuItems.Add(_miDataType);

				_miGunData = new MenuItem();
				_miGunData.Text = "GunData";
				_miGunData.Click += new EventHandler(_dataType_SubItemClick);
				
				if( CheckVisibleData("GunData"))
				{
					_miDataType.MenuItems.Add(_miGunData);
				}


				_miSimData = new MenuItem();
				_miSimData.Text = "SimData";
				_miSimData.Click += new EventHandler(_dataType_SubItemClick);
				
				if( CheckVisibleData("SimData"))
				{
					_miDataType.MenuItems.Add(_miSimData);

				}

				_miSpotData = new MenuItem();
				_miSpotData.Text = "SpotData";
				_miSpotData.Click += new EventHandler(_dataType_SubItemClick);

				if( CheckVisibleData("SpotData"))
				{
					_miDataType.MenuItems.Add(_miSpotData);
				}

				_miForceData = new MenuItem();
				_miForceData.Text = "ForceData";
				_miForceData.Click += new EventHandler(_dataType_SubItemClick);

				if( CheckVisibleData("ForceData"))
				{
					_miDataType.MenuItems.Add(_miForceData);
				}
				UpdateCheckedType(_selectedDataType);
			}

			// Refresh MenuItem
			_miRefresh = new MenuItem();
			_miRefresh.Text = _resourceManager.GetString("SPOT_COMMON_TXT_REFRESH");
			_miRefresh.DockToRight = true;
			_miRefresh.Click += new EventHandler(Refresh_Click);
			_mainMenu.MenuItems.Add(_miRefresh);


			//==========================
			// Tasks
			if (noOfSpotTasks > 1)
			{
				_miView = new MenuItem();
				_miView.Text = _resourceManager.GetString("SPOT_COMMON_TXT_TASK");
				_miView.DockToRight = true;
				_mainMenu.MenuItems.Add(_miView);
				
				_miSpotTask1 = new MenuItem();
				_miSpotTask1.Text = ((SpotTask)spotTasks[0]).TaskName;
				_miSpotTask1.Click += new EventHandler(_miSpotTask1To4_Click);
				_miView.MenuItems.Add(_miSpotTask1);

				_miSpotTask2 = new MenuItem();
				_miSpotTask2.Text = ((SpotTask)spotTasks[1]).TaskName;
				_miSpotTask2.Click += new EventHandler(_miSpotTask1To4_Click);
				_miView.MenuItems.Add(_miSpotTask2);
			}

			if (noOfSpotTasks > 2)
			{
				_miSpotTask3 = new MenuItem();
				_miSpotTask3.Text = ((SpotTask)spotTasks[2]).TaskName;
				_miSpotTask3.Click += new EventHandler(_miSpotTask1To4_Click);
				_miView.MenuItems.Add(_miSpotTask3);
			}
        
			if (noOfSpotTasks > 3)
			{
				_miSpotTask4 = new MenuItem();
				_miSpotTask4.Text = ((SpotTask)spotTasks[3]).TaskName;;
				_miSpotTask4.Click += new EventHandler(_miSpotTask1To4_Click);
				_miView.MenuItems.Add(_miSpotTask4);
			}

			//==========================
			_spotDataListView = new SpotData(this._resourceManager, _selectedTask, _selectedDataType, 640, 222);

			_spotDataListView.Location = new Point(0, 100);	
			_spotDataListView.ListViewItemDoubleClick += new System.EventHandler(this._spotDataListView_DoubleClick);
			_spotDataListView.ItemActivate += new System.EventHandler(this._spotDataListView_ItemActivate);
        
			Menu = _mainMenu;

			this.Text = this._resourceManager.GetString("SPOT_COMMON_TXT_PROGRAMDATA");
			//Add controls to dialog			
			this.MainPanel.Controls.Add(_spotDataListView);
			this.MainPanel.Controls.Add(_lblEditVal);
			this.MainPanel.Controls.Add(_lblDataType);
			this.MainPanel.Controls.Add(_lblDataTypeValue);
			this.MainPanel.Controls.Add(_lblTask);
			this.MainPanel.Controls.Add(_lblTaskValue);

			this.CancelItemEnabled = true;
			this.CancelItem.Text = this._resourceManager.GetString("SPOT_COMMON_TXT_RETURN");
			Invalidate();

		}//InitializeComponent


		private void Value_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The earlier editor is released before a new one replaces it in the field.
				if (_spotEditDataView != null)
				{
					_spotEditDataView.Dispose();
					_spotEditDataView = null;
				}

				// The list reports no selection as null; the error is then shown over Parent
				// rather than over this dialog.
				if (_spotDataListView.SelectedItem != null)
				{

					_spotEditDataView = new EditDataView(_spotSystem, _resourceManager, _spotDataListView.SelectedItem,
						_spotDataListView.InstanceName, _spotDataListView.RecordDataName, _spotDataListView.DataTypeName, 
						_spotDataListView.RecordDataType, _selectedTask, _spotDataListView.ModuleName, _spotDataListView.DataIndex);
					
					// Closing is handled here so the editor is disposed and the list reloads with
					// any values that changed.
					_spotEditDataView.Closing += new CancelEventHandler(this.OnSpotDialogClosing);
					_isSubscribingDialogClosing = true;

					_spotEditDataView.ShowMe(this);
				}
				else
				{
					GTPUMessageBox.Show(Parent, null, _resourceManager.GetString("SPOT_MSGBOX_TXT_NOVALIDDATAEERROR"),
											_resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
											MessageBoxIcon.Error, MessageBoxButtons.OK);
				}

			}
			catch(Exception ex)
			{
				// Any exception thrown while building or showing the editor is shown to the user
				// with its message.
				ShowOpenEditorError(ex);
			}
		}

		// Tells the user that the record editor could not be opened; both ways to open it use this.
		private void ShowOpenEditorError(Exception ex)
		{
			// The resource string is used as a format pattern, and the exception message fills its
			// first placeholder.
			GTPUMessageBox.Show(this, null,
				string.Format(CultureInfo.InvariantCulture.NumberFormat, _resourceManager.GetString("SPOT_MSGBOX_TXT_OPENDATAVIEW"), ex.Message),
				_resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
				MessageBoxIcon.Error, MessageBoxButtons.OK);
		}

		//##ModelId=3A005A5C023C
		private void Refresh_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Reloads the list for the current task and type; exceptions are ignored, so a
				// failed refresh leaves the old rows in place.
				_spotDataListView.UpdateView(_selectedTask, _selectedDataType);
			}
			catch(Exception)
			{
			}
		}

		//##ModelId=3A005A5C0249
		private void _dataType_SubItemClick(object sender, System.EventArgs e)
		{
			try
			{	
				string previousSelection = _selectedDataType;
				// Menu text is lowercased to match the stored keys, for example "ForceData"
				// becomes "forcedata".
				_selectedDataType = ((MenuItem)sender).Text.ToLower(CultureInfo.InvariantCulture);
				// Choosing the type already shown does nothing, so the controller is not read
				// again.
				if(_selectedDataType != previousSelection)
				{
					UpdateCheckedType(_selectedDataType);
					_spotDataListView.UpdateView(_selectedTask, _selectedDataType);
				}
			}
			catch(Exception)
			{
			}
		}
		//##ModelId=3A005A5C0276
		private void OnSpotDialogClosing(object sender, CancelEventArgs args)
		{
			try
			{
				// The sender is the editor whose Closing event fired; the handler is detached
				// first so CloseMe cannot call it again.
				GTPUMasterDialog dialog = (GTPUMasterDialog)sender;
				if (dialog != null)
				{
					dialog.Closing -= new CancelEventHandler(this.OnSpotDialogClosing);
					_isSubscribingDialogClosing = false;
					dialog.CloseMe();

					if (dialog != null)
					{
						dialog.Dispose();
						dialog = null;
					}
					// The list reloads after the editor is disposed so edited record values show
					// at once.
					_spotDataListView.UpdateView(_selectedTask, _selectedDataType);
				}
			}
			catch(Exception)
			{	
			}
		}

		//##ModelId=3A005A5C0294
		private void on_ExecutionStatusChanged(object sender, EventArgs e)
		{
			// Controller events can arrive on another thread; Invoke runs the update on the thread
			// that owns this dialog and waits for it to finish.
			base.Invoke(new EventHandler(UpdateModeAppearance), new object[] { sender, e});
		}

		//##ModelId=3A005A5C02C8
		private void on_OperatingModeChanged(object sender, EventArgs e)
		{
			base.Invoke(new EventHandler(UpdateModeAppearance), new object[] { sender, e});
		}

		//##ModelId=3A005A5C02FB
		private void UpdateModeAppearance(object sender, EventArgs e)
		{
			try
			{
				//===================
				// Check ModeStatus and UkcStatus
				if ( this._spotSystem.GlobalState.OperatingMode.Equals(CtrlOperatingMode.Auto) || this._spotSystem.GlobalState.IsExecuting )
				{
					// This is the negation of the constructor's test: Auto mode or a running
					// program sets the flag false.
					_autoAppearance = false;
				}		
				else
				{
					_autoAppearance = true;
				}
				// The static flag is updated first, then SpotData and EditDataView are asked to
				// shift their appearance.
				SpotData.ShiftModeAppearance();
				EditDataView.ShiftModeAppearance();
				Invalidate();
			}
			catch (Exception)
			{
				if (!_autoAppearance)
				{
					// The error box is shown only when the flag reads false at the moment of
					// failure.
					GTPUMessageBox.Show(this, null,
						_resourceManager.GetString("SPOT_MSGBOX_TXT_MODECHANGEERROR"),
						_resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
						MessageBoxIcon.Error, MessageBoxButtons.OK);
				}
			}
		}

		//##ModelId=3A005A5C0400
		private void on_SimulatedChanged(object sender, EventArgs e)
		{
			// Marshalled to the UI thread because SetIconSimulated changes the dialog.
			base.Invoke(new EventHandler(_invoke_SimulatedChanged), new object[] { sender, e});

		}
		//##ModelId=3A005A5C045A
		private void _invoke_SimulatedChanged(object sender, EventArgs e)
		{
			// Reads the simulation state again rather than relying on the event arguments.
			SetIconSimulated(this._spotSystem.GlobalState.IsSimulated);

		}

		//##ModelId=3A005A5D0016
		private void _spotDataListView_ItemActivate(object sender, System.EventArgs e)
		{
		}

		// the following method is automatically called when u double-click on a data...
		//##ModelId=3A005A5D0024
		private void _spotDataListView_DoubleClick(object sender, System.EventArgs e)
		{
			try
			{
				if (_spotEditDataView != null)
				{
					_spotEditDataView.Dispose();
					_spotEditDataView = null;
				}

				// Unlike Value_Click, this path does not check SelectedItem for null. Any failure
				// is shown in a message box.
				_spotEditDataView = new EditDataView(_spotSystem, _resourceManager, _spotDataListView.SelectedItem, 
					_spotDataListView.InstanceName, _spotDataListView.RecordDataName, _spotDataListView.DataTypeName, 
					_spotDataListView.RecordDataType, _selectedTask, _spotDataListView.ModuleName, _spotDataListView.DataIndex);
				// The editor takes the same Closing subscription as in Value_Click so that closing
				// it reloads the list.
				_spotEditDataView.Closing += new CancelEventHandler(this.OnSpotDialogClosing);
				_isSubscribingDialogClosing = true;
				_spotEditDataView.ShowMe(this);
			}
			catch(Exception ex)
			{
				ShowOpenEditorError(ex);
			}
		}	

		//##ModelId=3A005A5D0088
		private void _miSpotTask1To4_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The task menu item's text is the task name itself, so comparing texts detects a
				// real change.
				string previousSelection = _selectedTask;
				_selectedTask = ((MenuItem)sender).Text;

				if ( _selectedTask != previousSelection )
				{
					// The tasks' controller subscriptions belong to the status screen, which shares
					// these SpotTask objects: only the selection moves.
					foreach (SpotTask tempSpotTask in _spotSystem.SpotTasks)
					{
						if (tempSpotTask != null)
						{
							if (tempSpotTask.TaskName == _selectedTask)
							{
								// If several tasks share a name, the last match wins.
								_selectedSpotTask = tempSpotTask;
							}
						}
					}
					// The tick and the label are updated before the list reloads, so they match
					// the new task even if the reload fails.
					UpdateCheckedTask(_selectedTask);
					_spotDataListView.UpdateView(_selectedTask, _selectedDataType);
				}
			}
			catch (Exception exc)
			{
				// Unlike the editor errors, this shows the whole exception text, stack trace
				// included.
				GTPUMessageBox.Show(this, null,
					string.Format(CultureInfo.InvariantCulture.NumberFormat, _resourceManager.GetString("SPOT_MSGBOX_TXT_TASKCHANGEERROR"), exc.ToString()),
					_resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
					MessageBoxIcon.Error, MessageBoxButtons.OK);
			}
		}

		//====================================
		// Public methods
		//====================================	

		//##ModelId=3A005A5D0091
		public void Subscribe()
		{
			// Calling it again without Unsubscribe does nothing, so handlers are never added
			// twice.
			if (_isSubscribing == false)
			{
				if (_spotSystem != null)
				{
					// Subscribe to changes
					_spotSystem.GlobalState.OperatingModeChanged += new EventHandler(this.on_OperatingModeChanged);
					_spotSystem.GlobalState.ExecutionStatusChanged += new EventHandler(this.on_ExecutionStatusChanged);
					_spotSystem.GlobalState.SimulatedChanged += new EventHandler(this.on_SimulatedChanged);
				}
				
				// Sets the simulated icon right away so it is correct before any SimulatedChanged
				// event arrives.
				SetIconSimulated(this._spotSystem.GlobalState.IsSimulated);

				_isSubscribing = true;
			}
		}

		//##ModelId=3A005A5D00E0
		public void Unsubscribe()
		{
			// Only detaches when Subscribe has run, and clears the flag so Subscribe can attach
			// again.
			if (_isSubscribing == true)
			{
				if (_spotSystem != null)
				{
					// Unsubscribe to changes
					_spotSystem.GlobalState.OperatingModeChanged -= new EventHandler(this.on_OperatingModeChanged);
					_spotSystem.GlobalState.ExecutionStatusChanged -= new EventHandler(this.on_ExecutionStatusChanged);
					_spotSystem.GlobalState.SimulatedChanged -= new EventHandler(this.on_SimulatedChanged);
				}

				_isSubscribing = false;
			}
		}

		//##ModelId=3A005A5D0107
		private bool CheckVisibleData(string dataType)
		{
			// Defaults to hidden, so an unknown type name or a failed read leaves the menu item
			// out.
			bool bVisible = false;
			RapidData rapidDataToCheck = null;
    
			try
			{
				// Each data type has its own RAPID variable; for example GunData reads
				// GUIShowGunData.
				if( dataType == "GunData" )
				{
					rapidDataToCheck = SpotSystem.Controller.Rapid.GetRapidData("GUIShowGunData");
					// The test matches only the exact text "TRUE"; any other value hides the item.
					if (rapidDataToCheck.Value.ToString() == "TRUE")
					{
						bVisible = true;
					}
				}
				else if( dataType == "SimData" )
				{
					rapidDataToCheck = SpotSystem.Controller.Rapid.GetRapidData("GUIShowSimData");
					if (rapidDataToCheck.Value.ToString() == "TRUE")
					{
						bVisible = true;
					}
				}
				else if( dataType == "SpotData" )
				{
					rapidDataToCheck = SpotSystem.Controller.Rapid.GetRapidData("GUIShowSpotData");
					if (rapidDataToCheck.Value.ToString() == "TRUE")
					{
						bVisible = true;
					}	
				}
				else if( dataType == "ForceData" )
				{
					rapidDataToCheck = SpotSystem.Controller.Rapid.GetRapidData("GUIShowForceData");
					if (rapidDataToCheck.Value.ToString() == "TRUE")
					{
						bVisible = true;
					}
				}
			}	
			catch (Exception)
			{
				// Any read failure is reported in a message box and the method returns false.
				GTPUMessageBox.Show(this, null, _resourceManager.GetString("SpotViewData.CheckVisibleData: Unable to access rapid data."),
									_resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
									MessageBoxIcon.Error, MessageBoxButtons.OK);
			}
			finally
			{
				// The RapidData handle is disposed in every case, including after a failed read.
				if (rapidDataToCheck != null)
				{
					rapidDataToCheck.Dispose();
				}
				rapidDataToCheck = null;
			}

			return bVisible;
		}

		/// <summary>
		/// Opens the editor for the list's current selection in the same way as Value_Click, but
		/// errors are swallowed with no message.
		/// </summary>
		private void ShowSelectedData(string selectedDataName)
		{
			try
			{
				if (_spotEditDataView != null)
				{
					_spotEditDataView.Dispose();
					_spotEditDataView = null;
				}

				// No selection shows an error over Parent instead of an editor.
				if (_spotDataListView.SelectedItem != null)
				{
					_spotEditDataView = new EditDataView(_spotSystem, _resourceManager, _spotDataListView.SelectedItem, 
						_spotDataListView.InstanceName, _spotDataListView.RecordDataName, _spotDataListView.DataTypeName, 
						_spotDataListView.RecordDataType, _selectedTask, _spotDataListView.ModuleName, _spotDataListView.DataIndex);

					_spotEditDataView.Closing += new CancelEventHandler(this.OnSpotDialogClosing);
					_isSubscribingDialogClosing = true;

					_spotEditDataView.ShowMe(this);
				}
				else
				{
					GTPUMessageBox.Show(Parent, null, _resourceManager.GetString("SPOT_MSGBOX_TXT_NOVALIDDATAEERROR"),
											_resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
											MessageBoxIcon.Error, MessageBoxButtons.OK);
				}

			}
			catch(Exception)
			{
			}
		}

		//##ModelId=3A005A5D0160
		private void UpdateCheckedTask(string selectedTaskName)
		{
			// The label shows the _selectedTask field, not the argument; every caller passes that
			// field.
			_lblTaskValue.Text = _selectedTask;

			// Task items not created for this number of tasks are null and are skipped, so exactly
			// the item whose text equals the name gets ticked.
			if (_miSpotTask1 != null)
			{
				_miSpotTask1.Checked = (selectedTaskName == _miSpotTask1.Text);
			}
			if (_miSpotTask2 != null)
			{
				_miSpotTask2.Checked = (selectedTaskName == _miSpotTask2.Text);
			}
			if (_miSpotTask3 != null)
			{
				_miSpotTask3.Checked = (selectedTaskName == _miSpotTask3.Text);
			}
			if (_miSpotTask4 != null)
			{
				_miSpotTask4.Checked = (selectedTaskName == _miSpotTask4.Text);
			}
		}
		
		//##ModelId=3A005A5D017F
		private void UpdateCheckedType(string selectedDataTypeName)
		{
			// for the first time this screen is opened
			// check Rapid variable to know which data to show
			if (string.IsNullOrEmpty(selectedDataTypeName))
			{
				RapidData rapidDataToCheck = null;
				try
				{
					// Gun data stays the default when the variable cannot be read or converted.
					_currDataSelection = 1;			// set default to Gun data

					rapidDataToCheck = SpotSystem.Controller.Rapid.GetRapidData("GUIDataTypeSelect");
					// Convert.ToInt16 parses the variable's text; for example "3" gives 3, which
					// selects spot data below.
					_currDataSelection = Convert.ToInt16(rapidDataToCheck.Value.ToString(), CultureInfo.InvariantCulture);
				}
				catch(Exception)
				{}
				finally
				{
					if (rapidDataToCheck != null)
					{
						rapidDataToCheck.Dispose();
					}
					rapidDataToCheck = null;
				}

				// to check on value in rapid variable
				if (_currDataSelection == 1)
				{
					// Needs all four data menu items; they exist because this method is called
					// only from the branch that builds the Data Type submenu.
					_selectedDataType = _miGunData.Text.ToLower(CultureInfo.InvariantCulture);;	
				}
				else if (_currDataSelection == 2)
				{
					_selectedDataType = _miSimData.Text.ToLower(CultureInfo.InvariantCulture);;	
				}
				else if (_currDataSelection == 3)
				{
					_selectedDataType = _miSpotData.Text.ToLower(CultureInfo.InvariantCulture);;	
				}
				else if (_currDataSelection == 4)
				{
					_selectedDataType = _miForceData.Text.ToLower(CultureInfo.InvariantCulture);;	
				}
				// The chosen type is copied back so the label and ticks below use it.
				selectedDataTypeName = _selectedDataType;
			}

			// to tick the data type
			_lblDataTypeValue.Text = selectedDataTypeName;

			// Each item is ticked by comparing its lowercased text, for example "simdata", so
			// exactly the matching item is checked.
			_miSimData.Checked = (selectedDataTypeName == _miSimData.Text.ToLower(CultureInfo.InvariantCulture));
			_miGunData.Checked = (selectedDataTypeName == _miGunData.Text.ToLower(CultureInfo.InvariantCulture));
			_miSpotData.Checked = (selectedDataTypeName == _miSpotData.Text.ToLower(CultureInfo.InvariantCulture));
			_miForceData.Checked = (selectedDataTypeName == _miForceData.Text.ToLower(CultureInfo.InvariantCulture));

		}

		//##ModelId=3A005A5D0195
		protected override void Dispose(bool disposing)
		{	
			// The IsDisposed guard makes a second Dispose call do nothing.
			if (!IsDisposed)
			{
				if (disposing)
				{
					// Controller handlers are removed first so that mode or simulation events
					// cannot reach a dialog being torn down.
					Unsubscribe();

					if (_spotDataListView != null)
					{
						// The list's handlers are detached before it is disposed, so it holds no
						// reference back to this dialog.
						_spotDataListView.ListViewItemDoubleClick -= new System.EventHandler(this._spotDataListView_DoubleClick);
						_spotDataListView.ItemActivate -= new System.EventHandler(this._spotDataListView_ItemActivate);
						_spotDataListView.Dispose();
						_spotDataListView = null;
					}
					if (_spotEditDataView != null)
					{
						// Closing is detached only when the flag shows it is still attached;
						// OnSpotDialogClosing clears the flag when it detaches.
						if (_isSubscribingDialogClosing)
						{
							_spotEditDataView.Closing -= new CancelEventHandler(this.OnSpotDialogClosing);
						}
						_spotEditDataView.Dispose();
						_spotEditDataView = null;
					}
					
					if (_lblEditVal != null)
					{
						_lblEditVal.Dispose();
						_lblEditVal = null;
					}
					if (_lblDataType != null)
					{
						_lblDataType.Dispose();
						_lblDataType = null;
					}
					if (_lblDataTypeValue != null)
					{
						_lblDataTypeValue.Dispose();
						_lblDataTypeValue = null;
					}
					if (_lblTaskValue != null)
					{
						_lblTaskValue.Dispose();
						_lblTaskValue = null;
					}
					if (_lblTask != null)
					{
						_lblTask.Dispose();
						_lblTask = null;
					}
					if (_miSimData != null)
					{
						_miSimData.Click -= new System.EventHandler(this.Value_Click);
						_miSimData.Dispose();
						_miSimData = null;
					}
					if (_miRefresh != null)
					{
						_miRefresh.Click -= new System.EventHandler(this.Refresh_Click);
						_miRefresh.Dispose();
						_miRefresh = null;
					}
					if (_miSpotTask1 != null)
					{
						_miSpotTask1.Click -= new System.EventHandler(this._miSpotTask1To4_Click);
						_miSpotTask1.Dispose();
						_miSpotTask1 = null;
					}
					if (_miSpotTask2 != null)
					{
						_miSpotTask2.Click -= new System.EventHandler(this._miSpotTask1To4_Click);
						_miSpotTask2.Dispose();
						_miSpotTask2 = null;
					}
					if (_miSpotTask3 != null)
					{
						_miSpotTask3.Click -= new System.EventHandler(this._miSpotTask1To4_Click);
						_miSpotTask3.Dispose();
						_miSpotTask3 = null;
					}
					if (_miSpotTask4 != null)
					{
						_miSpotTask4.Click -= new System.EventHandler(this._miSpotTask1To4_Click);
						_miSpotTask4.Dispose();
						_miSpotTask4 = null;
					}
					if (_miView != null)
					{
						_miView.Dispose();
						_miView = null;
					}
					if (_miSimData != null)
					{
						_miSimData.Click -= new System.EventHandler(this._dataType_SubItemClick);
						_miSimData.Dispose();
						_miSimData = null;
					}
					if (_miSpotData != null)
					{
						_miSpotData.Click -= new System.EventHandler(this._dataType_SubItemClick);
						_miSpotData.Dispose();
						_miSpotData = null;
					}
					if (_miForceData != null)
					{
						_miForceData.Click -= new System.EventHandler(this._dataType_SubItemClick);
						_miForceData.Dispose();
						_miForceData = null;
					}
					if (_miGunData != null)
					{
						_miGunData.Click -= new System.EventHandler(this._dataType_SubItemClick);
						_miGunData.Dispose();
						_miGunData = null;
					}
					if (_miDataType != null)
					{
						_miDataType.Dispose();
						_miDataType = null;
					}
					if (_mainMenu != null)
					{
						_mainMenu.Dispose();
						_mainMenu = null;
					}

					// The static _selectedSpotTask is cleared, but _selectedTask and the data type
					// statics keep their values for the next opening.
					_spotSystem = null;
					_selectedSpotTask = null;
					_resourceManager = null;
				}
		
				// The base class is always disposed, even when disposing is false and only the
				// managed cleanup above is skipped.
				base.Dispose(disposing);
			}
		}
	}
}
