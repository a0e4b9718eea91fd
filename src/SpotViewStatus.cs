/*
 * Shows a spot-welding status dialog for one selected task. The constructor picks the task, builds
 * child status panels and a menu, sets the mode appearance and then subscribes, in that order.
 * Controller events from the selected task, the global operating state and each equipment's status
 * signals make the child panels read new data, then post their GUI refresh to the UI thread with
 * BeginInvoke. The task menu moves every task subscription from the old task to the new one, and
 * Unsubscribe, called first in Dispose, detaches what Subscribe attached. Static fields hold the
 * selected task, the active gun list and the appearance flag, so all instances share them and the
 * last writer wins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.EventLogDomain;
using DRAVEVIO.Robotics.Controllers.DiscSettingVarDomain;
using Dcl;
using Dcl.Data;
using Dcl.Base;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using GroupBox = DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox;

namespace DRAVEVIO.Robotics.Processes.Spot
{
	/// <summary>
	/// Overview dialog with status of SpotWelding process.
	/// </summary>
	public class SpotViewStatus : SpotMasterDialog
	{
        /// <summary>
        /// Static gun count shared by all instances, starting at 1 and set from outside through
        /// ActiveGuns.
        /// </summary>
        private static int _activeGuns = 1;
        private TpsResourceManager _resourceManager;
		private SpotSystem _spotSystem; 
		/// <summary>
		/// Holds the open process data dialog, so the next click on the data menu item can dispose
		/// it before creating a new one.
		/// </summary>
		private SpotViewData _spotViewProcessData;
		/// <summary>
		/// Holds the open manual actions dialog, so the next click on the manual actions button can
		/// dispose it before creating a new one.
		/// </summary>
		private SpotViewManualAction _spotViewManualActions;
		private MainMenu _mainMenu;
		private MenuItem _miView;
		private MenuItem _miProcData;
		private MenuItem _miSpotInfo;
        /// <summary>
        /// The task menu items are created only when the system has at least two, two, three and
        /// four tasks. Otherwise they stay null, which is why every use checks for null first.
        /// </summary>
        private MenuItem _miSpotTask1;
		private MenuItem _miSpotTask2;
		private MenuItem _miSpotTask3;
		private MenuItem _miSpotTask4;
		private ProcessIOStatus _spotSignals;
		private SpotInstruction _spotInstruction;
		private Program _spotProgram;
		/// <summary>
		/// Subscribe and Unsubscribe use this panel's SimSettingsControl, so it must be created in
		/// InitializeComponent before Subscribe runs.
		/// </summary>
		private WeldingProcess _weldProgress;
		/// <summary>
		/// Assigned only in SimulationStateClicked in this class, so it stays null until that
		/// handler runs and every use checks for null.
		/// </summary>
		private SimulationState _simulationState;
		private FaultStatus _weldFaultState;
		private SpotInfo _spotInfo;
		private TpsCtrlPicButtonEx _btnManAction;
		private GroupBox _groupBoxManAction;

        /// <summary>
        /// Static list replaced by each constructor and cleared and set to null when that
        /// instance is disposed, so every reader through ActiveGunNumbers sees the newest
        /// instance's list, or null after that instance is disposed.
        /// </summary>
        private static List<int> _activeGunNumbers;
        /// <summary>
        /// This instance's own gun list and subscribed task: another instance may have replaced
        /// the statics since, and this one's Unsubscribe and Dispose leave that one's alone.
        /// </summary>
        private List<int> _ownActiveGunNumbers;
        private SpotTask _subscribedTask;
		/// <summary>
		/// Guards Subscribe and Unsubscribe so handlers are attached at most once and detached only
		/// when attached. A second attach would make each event run its handler twice.
		/// </summary>
		private bool _isSubscribing = false;
        /// <summary>
        /// True while OnSpotDialogClosing is attached to the manual actions dialog's Closing event
        /// through SubscribeDialogClosing. OnSpotDialogClosing resets it.
        /// </summary>
        private bool _isSubscribingDialogClosing = false;
		private bool _showCloseButton;

        private static bool _autoAppearance = false;

        /// <summary>
        /// Task name and task shared across instances. The constructor and the task menu overwrite
        /// them, and Dispose clears the task only when this instance still owns the gun list.
        /// </summary>
        private static string _selectedTask = null;
        private static SpotTask _selectedSpotTask = null;

        public static string SelectedTask
        {
             // Holds the value written by the last constructor run or task menu click of any
             // instance.
             get { return _selectedTask; }
        }

        public static SpotTask SelectedSpotTask
        {
            get { return _selectedSpotTask; }
        }

        public static int ActiveGuns
        {
            // Plain static pass-through. Setting it affects every instance.
            get { return SpotViewStatus._activeGuns; }
            set { SpotViewStatus._activeGuns = value; }
        }

        public static List<int> ActiveGunNumbers
        {
            // Returns null after the owning instance is disposed and before the next instance is
            // constructed, so callers must handle null.
            get { return SpotViewStatus._activeGunNumbers; }
        }

        /// <summary>
        /// Returns the AutoAppearance property value, indicating wether view should show
        /// auto or caution volors in window and group box headers. 
        /// </summary>
        public static bool AutoAppearance
        {
            // True when the controller was found neither in Auto nor executing, false otherwise.
            // It is kept in step by UpdateModeAppearance.
            get { return SpotViewStatus._autoAppearance; }
        }

		/// <summary>
		/// Constructor
		/// </summary>
		public SpotViewStatus(SpotSystem spotSys, TpsResourceManager resourceManager, 
            string selectedTaskName, bool showCloseButton) 
		{
			_resourceManager = resourceManager;
			_spotSystem = spotSys;
			_showCloseButton = showCloseButton;
            // Both fields point at one new list. Dispose compares them later: if instance A is
            // built and then B, disposing A finds the static list is B's and leaves it alone.
            _activeGunNumbers = _ownActiveGunNumbers = new List<int>();

            // If this is the first welcome window shown (selected task
            // from the property window is null).
            _selectedTask = selectedTaskName;
            if (_selectedTask == null)
		    {
                // Needs at least one task in SpotTasks; an empty list makes the indexer throw
                // here.
                _selectedTask = (_spotSystem.SpotTasks[0] as SpotTask).TaskName;
		    }

            // If no task name matches, _selectedSpotTask keeps the value an earlier instance left,
            // which can be null. With duplicate names, the last match wins.
            foreach (SpotTask item in _spotSystem.SpotTasks)
            {
                if (item.TaskName == _selectedTask)
                {
                    _selectedSpotTask = item;
                }
            }

            // Only sets the flag to true, when the controller is neither in Auto nor executing.
            // Otherwise the static value left by an earlier instance stays until
            // UpdateModeAppearance runs below.
            if (_spotSystem.GlobalState.OperatingMode != CtrlOperatingMode.Auto && 
                !_spotSystem.GlobalState.IsExecuting)
            {
                _autoAppearance = true;
            }

			// The order matters. The menu items must exist before UpdateCheckedTask can check one
			// of them, UpdateModeAppearance sets the flag and the manual actions button for the
			// current mode, and Subscribe uses _weldProgress and _selectedSpotTask, which need to
			// be set by this point.
			InitializeComponent();
            // With fewer than two tasks no task menu items exist, and this call changes nothing.
            UpdateCheckedTask(_selectedTask);
			UpdateModeAppearance();
			Subscribe();
		}


        protected override void Dispose(bool disposing)
        {
            try
            {
                // Makes a second Dispose call do nothing.
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        // Unsubscribe runs first, while _spotSystem is still set. It is set to
                        // null further down.
                        Unsubscribe();
                        if (_spotProgram != null)
                        {
                            _spotProgram.Dispose();
                            _spotProgram = null;
                        }
                        if (_spotInstruction != null)
                        {
                            _spotInstruction.Dispose();
                            _spotInstruction = null;
                        }
                        if (_weldProgress != null)
                        {
                            _weldProgress.Dispose();
                            _weldProgress = null;
                        }
                        if (_simulationState != null)
                        {
                            _simulationState.Dispose();
                            _simulationState = null;
                        }
                        if (_weldFaultState != null)
                        {
                            _weldFaultState.Dispose();
                            _weldFaultState = null;
                        }
                        if (_spotSignals != null)
                        {
                            _spotSignals.Dispose();
                            _spotSignals = null;
                        }
                        if (_miSpotTask1 != null)
                        {
                            // Each menu item's Click handler is removed before the item is
                            // disposed, mirroring the += in InitializeComponent.
                            _miSpotTask1.Click -= new EventHandler(_miSpotTask1To4_Click);
                            _miSpotTask1.Dispose();
                            _miSpotTask1 = null;
                        }
                        if (_miSpotTask2 != null)
                        {
                            _miSpotTask2.Click -= new EventHandler(_miSpotTask1To4_Click);
                            _miSpotTask2.Dispose();
                            _miSpotTask2 = null;
                        }
                        if (_miSpotTask3 != null)
                        {
                            _miSpotTask3.Click -= new EventHandler(_miSpotTask1To4_Click);
                            _miSpotTask3.Dispose();
                            _miSpotTask3 = null;
                        }
                        if (_miSpotTask4 != null)
                        {
                            _miSpotTask4.Click -= new EventHandler(_miSpotTask1To4_Click);
                            _miSpotTask4.Dispose();
                            _miSpotTask4 = null;
                        }
                        if (_miView != null)
                        {
                            _miView.Dispose();
                            _miView = null;
                        }
                        if (_miProcData != null)
                        {
                            _miProcData.Click -= new EventHandler(ProcessDataClicked);
                            _miProcData.Dispose();
                            _miProcData = null;
                        }
                        if (_miSpotInfo != null)
                        {
                            _miSpotInfo.Click -= new EventHandler(SpotInfoClicked);
                            _miSpotInfo.Dispose();
                            _miSpotInfo = null;
                        }
                        if (_btnManAction != null)
                        {
                            _btnManAction.Click -= new EventHandler(ManualActionClicked);
                            _btnManAction.Dispose();
                            _btnManAction = null;
                        }
                        if (_mainMenu != null)
                        {
                            _mainMenu.Dispose();
                            _mainMenu = null;
                        }
                        // This clears the static list and task that other views read through
                        // ActiveGunNumbers and SelectedSpotTask, unless a newer instance has
                        // replaced them. After this they stay null until a new instance is
                        // constructed.
                        if (_activeGunNumbers == _ownActiveGunNumbers)
                        {
                            _activeGunNumbers.Clear();
                            _activeGunNumbers = null;
                            _selectedSpotTask = null;
                        }
                        // Cleared only after Unsubscribe above, which still reads _spotSystem's
                        // global state and equipments.
                        _spotSystem = null;
                        _resourceManager = null;
                        _spotInfo = null;
                    }

                    base.Dispose(disposing);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }


		/// <summary>
		/// Initialize GUI.
		/// </summary>
		private void InitializeComponent() 
		{
			this.Text = _resourceManager.GetString("SPOTSTAT_TXT_STATUS");

			_spotProgram = new Program(_resourceManager);
			_spotProgram.Size = new Size(340,90);
			_spotProgram.Location = new Point(12,6);

			_spotInstruction = new SpotInstruction(_spotSystem, _resourceManager);
			_spotInstruction.Size = new Size(340,124);
			_spotInstruction.Location = new Point(12,100);

            _weldProgress = new WeldingProcess(_spotSystem, _resourceManager);
            _weldProgress.Size = new Size(265,218);
			_weldProgress.Location = new Point(365,6);
				
			_spotSignals = new ProcessIOStatus(_spotSystem, _resourceManager);
			_spotSignals.Size = new Size(197,88);
			_spotSignals.Location = new Point(155,228);			

			_btnManAction = new TpsCtrlPicButtonEx();
  			_btnManAction.Location = new Point(42,28);
			_btnManAction.Size = new Size(48,48);
            _btnManAction.UpImage = _resourceManager.GetImage("Manual_up48.png");
			_btnManAction.BorderStyle = BorderStyle.None;
            _btnManAction.Click += new EventHandler(ManualActionClicked);

			_groupBoxManAction = new GroupBox();
			_groupBoxManAction.Size = new Size(130,88);
			_groupBoxManAction.Location = new Point(12,228);
			_groupBoxManAction.Title = _resourceManager.GetString("SPOTDSK_TXT_MANACTIONS");
			_groupBoxManAction.BringToFront();
			_groupBoxManAction.Controls.Add(_btnManAction);

			_weldFaultState = new FaultStatus(_spotSystem, _resourceManager);
			_weldFaultState.Size = new Size(265,88);
			_weldFaultState.Location = new Point(365,228);

  			// Create Menu helper pages
  			_mainMenu = new MainMenu();
  			int taskCount = _spotSystem.NoOfSpotTasks;
   			ArrayList spotTasks = _spotSystem.SpotTasks;

  			_miProcData = new MenuItem();
  			_miProcData.Text = _resourceManager.GetString("SPOTDSK_TXT_DATA");
 			_miProcData.DockToRight = false;
  			_miProcData.Click += new EventHandler(ProcessDataClicked);
  			_mainMenu.MenuItems.Add(_miProcData);

   			_miSpotInfo = new MenuItem();
  			_miSpotInfo.Text = "Info";
 			_miSpotInfo.DockToRight = true;
  			_miSpotInfo.Click += new EventHandler(SpotInfoClicked);
  			_mainMenu.MenuItems.Add(_miSpotInfo);

            if(taskCount > 1)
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

			if (taskCount > 2)
			{
				_miSpotTask3 = new MenuItem();
				_miSpotTask3.Text = ((SpotTask)spotTasks[2]).TaskName;
				_miSpotTask3.Click += new EventHandler(_miSpotTask1To4_Click);
				_miView.MenuItems.Add(_miSpotTask3);
			}

			if (taskCount > 3)
			{
				_miSpotTask4 = new MenuItem();
				_miSpotTask4.Text = ((SpotTask)spotTasks[3]).TaskName;
				_miSpotTask4.Click += new EventHandler(_miSpotTask1To4_Click);
				_miView.MenuItems.Add(_miSpotTask4);
			}

			Menu = _mainMenu;

            this.CancelItemEnabled = true;
            if (_showCloseButton)
            {
                this.CancelItemEnabled = true;
                this.CancelItem.Text = _resourceManager.GetString("SPOT_COMMON_TXT_CLOSE");
            }
            else
            {
                this.CancelItemEnabled = false;
            }

			MainPanel.Controls.Add(this._spotSignals);
			MainPanel.Controls.Add(this._spotInstruction);
			MainPanel.Controls.Add(this._spotProgram);
			MainPanel.Controls.Add(this._weldProgress);
			MainPanel.Controls.Add(this._weldFaultState);
			MainPanel.Controls.Add(this._groupBoxManAction);
			this.Size = new Size(640,390);

		}
        

		/// <summary>
		/// Event handler.
		/// </summary>
		private void on_ExecutionStatusChanged(object sender, EventArgs e)
		{
			// Controller events arrive off the UI thread, so the appearance update is posted to
			// the window's thread. BeginInvoke returns without waiting for it.
			BeginInvoke(new EventHandler(UpdateModeAppearance),new object[] {sender,e});
		}

        
		/// <summary>
		/// Event handler.
		/// </summary>
		private void on_OperatingModeChanged(object sender, EventArgs e)
		{
			BeginInvoke(new EventHandler(UpdateModeAppearance),new object[] {sender,e});
		}


		/// <summary>
		/// Event handler.
		/// </summary>
		private void UpdateModeAppearance(object sender, EventArgs e)
		{
			// Adapter with EventHandler's signature, so the parameterless UpdateModeAppearance can
			// be posted through BeginInvoke.
			UpdateModeAppearance();	
		}


		/// <summary>
		/// Event handler.
		/// </summary>
		private void _miSpotTask1To4_Click(object sender, EventArgs e)
		{
			// Any failure while switching, including a sender that is not a MenuItem, ends in the
			// error box below instead of escaping the click.
			try
			{
				string prevTask = _selectedTask;
				// The clicked item's text is a task name, because InitializeComponent set each
				// item's Text from SpotTasks.
				_selectedTask = (sender as MenuItem).Text;
                UpdateCheckedTask(_selectedTask);

                // Clicking the task already shown only refreshes the check marks. Nothing is
                // resubscribed.
                if (_selectedTask != prevTask)
				{
                    foreach (SpotTask task in _spotSystem.SpotTasks)
                    {
                        if (task != null)
                        {
                            // The old task loses all seven handlers, matching the seven Subscribe
                            // adds, and then its controller-side subscription is deactivated.
                            if (task.TaskName == prevTask)
                            {
                                task.CurrentSpotChanged -= new EventHandler(on_CurrentSpotChanged);
                                task.CurrentTargetChanged -= new EventHandler(on_CurrentTargetChanged);
                                task.CurrentGunChanged -= new EventHandler(on_CurrentGunChanged);
                                task.WeldingStateChanged -= new EventHandler(on_WeldingStateChanged);
                                task.CurrentFaultChanged -= new EventHandler(on_CurrentFaultChanged);
                                task.CurrentFaultTypeChanged -= new EventHandler(on_CurrentFaultChanged);
                                task.CurrentProcHookChanged -= new EventHandler(on_CurrentProcHookChanged);

                                DeActivateTaskSubscriptionsInController(task);
                            }

                            // The new task gets the same seven handlers and is activated.
                            // _subscribedTask is updated too, so a later Unsubscribe detaches from
                            // this task, not the old one.
                            if (task.TaskName == _selectedTask)
                            {
                                task.CurrentSpotChanged += new EventHandler(on_CurrentSpotChanged);
                                task.CurrentTargetChanged += new EventHandler(on_CurrentTargetChanged);
                                task.CurrentGunChanged += new EventHandler(on_CurrentGunChanged);
                                task.WeldingStateChanged += new EventHandler(on_WeldingStateChanged);
                                task.CurrentFaultChanged += new EventHandler(on_CurrentFaultChanged);
                                task.CurrentFaultTypeChanged += new EventHandler(on_CurrentFaultChanged);
                                task.CurrentProcHookChanged += new EventHandler(on_CurrentProcHookChanged);

                                ActivateTaskSubscriptionsInController(task);

                                _selectedSpotTask = task;
                                _subscribedTask = task;
                            }
                        }
                    }
					prevTask = null;

					// Refreshes every child panel, so they show the new task's data without
					// waiting for its next event.
					UpdateAppearance();	
				}
			}
			catch (Exception excep)
			{
				GTPUMessageBox.Show(this, null, String.Format(
					CultureInfo.InvariantCulture.NumberFormat,
					_resourceManager.GetString("SPOT_MSGBOX_TXT_TASKCHANGEERROR"),
					excep.ToString()),
					_resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
					MessageBoxIcon.Error,
					MessageBoxButtons.OK);
			}
		}


		/// <summary>
		/// Event handler.
		/// </summary>
		private void on_CurrentSpotChanged(object sender, EventArgs e)
		{
			try
			{
				// AbortInit stops updates while the spot system aborts initialisation.
				if (_spotInstruction != null && !SpotSystem.AbortInit)
				{
					// The data is read here on the event thread. Only the GUI refresh is posted to
					// the UI thread, and it shows that data.
					_spotInstruction.UpdateSpotData();
					BeginInvoke(new EventHandler(_spotInstruction.UpdateGui),new object[] {sender,e});
				}
			}
			catch (Exception)
			{
				// Exceptions are swallowed here, so a failure in one update never reaches the
				// controller's event thread.
				if (SpotSystem.AbortInit)
					return;
			}
		}


		/// <summary>
		/// Event handler.
		/// </summary>
        private void on_CurrentFaultChanged(object sender, EventArgs e)
        {
            try
            {
                if (_weldFaultState != null && !SpotSystem.AbortInit)
                {
                    // CurrentFaultChanged and CurrentFaultTypeChanged both land here, so either
                    // change rereads the fault data.
                    _weldFaultState.UpdateFaultData();
                    BeginInvoke(new EventHandler(_weldFaultState.UpdateGui), new object[] { sender, e });
                }
            }
            catch (Exception)
            {
                if (SpotSystem.AbortInit)
                    return;
            }
        }

		/// <summary>
		/// Event handler.
		/// </summary>
        private void on_CurrentTargetChanged(object sender, EventArgs e)
        {
            try
            {
                if (_spotInstruction != null && !SpotSystem.AbortInit)
                {
                    // A target change rereads only target data, but the whole instruction panel
                    // GUI is refreshed.
                    _spotInstruction.UpdateTargetData();
                    BeginInvoke(new EventHandler(_spotInstruction.UpdateGui), new object[] { sender, e });
                }
            }
            catch (Exception)
            {
                if (SpotSystem.AbortInit)
                    return;
            }
        }


		/// <summary>
		/// Event handler.
		/// </summary>
		private void on_CurrentGunChanged(object sender, EventArgs e)
		{
			try
			{
				if (_spotInstruction != null && !SpotSystem.AbortInit)
				{
					// A gun change refreshes two panels: the instruction panel's gun data and the
					// IO signal values for the new gun.
					_spotInstruction.UpdateGunData();
					BeginInvoke(new EventHandler(_spotInstruction.UpdateGui),new object[] {sender,e});
				}

				if (_spotSignals != null && !SpotSystem.AbortInit) 
				{
					_spotSignals.UpdateStatusValues(); 
					BeginInvoke(new EventHandler(_spotSignals.UpdateGuiWhenGunChanged),new object[] {sender,e});
				}
			}
			catch (Exception)
			{
				if (SpotSystem.AbortInit)
					return;
			}
		}


		/// <summary>
		/// Event handler.
		/// </summary>
		private void on_SimulatedChanged(object sender, EventArgs e)
		{
			// Posted to the UI thread because SimulationChanged touches the window icon and the
			// simulation panel.
			BeginInvoke(new EventHandler(SimulationChanged),new object[] {sender,e});
		}

        
		/// <summary>
		/// Event handler.
		/// </summary>
		private void SimulationChanged(object sender, EventArgs e)
		{
			// Passes this, not the original sender, to UpdateSimMode.
			SetIconSimulated(_spotSystem.GlobalState.IsSimulated);
			if (_simulationState != null)
			{
				_simulationState.UpdateSimMode(this, e);
			}
		}


		/// <summary>
		/// Event handler.
		/// </summary>
		private void on_WeldingStateChanged(object sender, EventArgs e)
		{
			try
			{
				// No data is read here. The welding panel's UpdateState runs entirely on the UI
				// thread.
				if (_weldProgress != null && !SpotSystem.AbortInit)
					BeginInvoke(new EventHandler(_weldProgress.UpdateState),new object[] {sender,e});
			}
			catch (Exception)
			{
				if (SpotSystem.AbortInit)
					return;
			}
		}


		/// <summary>
		/// Event on changed status signal.
		/// </summary>
		private void on_StatusSignalChanged(object sender, EventArgs e)
		{
			try
			{	
                // A sender that is not a StatusSignal throws here, and the catch below reports it
                // unless AbortInit is set.
                StatusSignal signal = (StatusSignal)sender;
                
                if (_spotSignals != null && signal != null && !SpotSystem.AbortInit) 
                {
                    // Equipments are checked in order Eq1 to Eq4, and the first one holding the
                    // signal wins. Its number goes to the GUI update as DataEventArgs: a signal
                    // only in Eq2 posts DataEventArgs(2). A signal in none of them changes
                    // nothing.
                    if (_spotSignals.Eq1 != null && _spotSignals.Eq1.StatusSignals.Contains(signal))
                    {
                        _spotSignals.UpdateStatusValue(signal);
                        BeginInvoke(new DataEventHandler(_spotSignals.UpdateGuiWhenStatusSignalChange), new object[] { sender, new DataEventArgs(1) });

                    }
                    else if (_spotSignals.Eq2 != null && _spotSignals.Eq2.StatusSignals.Contains(signal))
                    {
                        _spotSignals.UpdateStatusValue(signal);
                        BeginInvoke(new DataEventHandler(_spotSignals.UpdateGuiWhenStatusSignalChange), new object[] { sender, new DataEventArgs(2) });

                    }
                    else if (_spotSignals.Eq3 != null && _spotSignals.Eq3.StatusSignals.Contains(signal))
                    {
                        _spotSignals.UpdateStatusValue(signal);
                        BeginInvoke(new DataEventHandler(_spotSignals.UpdateGuiWhenStatusSignalChange), new object[] { sender, new DataEventArgs(3) });

                    }
                    else if (_spotSignals.Eq4 != null && _spotSignals.Eq4.StatusSignals.Contains(signal))
                    {
                        _spotSignals.UpdateStatusValue(signal);
                        BeginInvoke(new DataEventHandler(_spotSignals.UpdateGuiWhenStatusSignalChange), new object[] { sender, new DataEventArgs(4) });

                    }
                }

                signal = null;
			}
			catch (Exception exc)
			{
				if (SpotSystem.AbortInit)
					return;

				// This handler runs on the controller's event thread: the box is shown on the UI
				// thread, with its texts read now.
				string text = String.Format(
						CultureInfo.InvariantCulture.NumberFormat,
						_resourceManager.GetString("SPOT_MSGBOX_TXT_STATUSSIGNALCHANGEERROR"),
					exc.ToString());
				string caption = _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED");
				BeginInvoke(new EventHandler((s, a) => GTPUMessageBox.Show(this, null, text, caption,
					MessageBoxIcon.Error,
					MessageBoxButtons.OK)));
			}
		}


		/// <summary>
		/// Event handler.
		/// </summary>
		private void on_CurrentProcHookChanged(object sender, EventArgs e)
		{
			try
			{
				// Like on_WeldingStateChanged, only posts the welding panel's update of the
				// process hook name.
				if (_weldProgress != null && !SpotSystem.AbortInit)
					BeginInvoke(new EventHandler(_weldProgress.UpdateCurrProcHookName),new object[] {sender,e});
			}
			catch (Exception)
			{
				if (SpotSystem.AbortInit)
					return;
			}
		}


		/// <summary>
		/// Eventhandler, Opens spot info view..
		/// </summary>
		private void SpotInfoClicked(object sender, EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				// A new SpotInfo is created on every click and replaces the reference in
				// _spotInfo.
				_spotInfo = new SpotInfo(_spotSystem, _resourceManager);			
				_spotInfo.ShowMe(this);
				((ITacActivation)_spotInfo).Activate();
			}
			catch (Exception ex)
			{
				GTPUMessageBox.Show(this.Parent.Parent, null, String.Format(
					CultureInfo.InvariantCulture.NumberFormat,
					_resourceManager.GetString("SPOT_MSGBOX_TXT_OPENDATAVIEW"),
					ex.Message),
					_resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
					MessageBoxIcon.Error,
					MessageBoxButtons.OK);
			}
			finally
			{
				// Runs on success and on failure, so the wait cursor never stays on.
				Cursor.Current = Cursors.Default;
			}
		}


		/// <summary>
		/// Eventhandler, Opens Process Data view.
		/// </summary>
		private void ProcessDataClicked(object sender, EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				// Keeps at most one process data dialog: the previous one is disposed before the
				// new one is made. Here sender is the data menu item, so UnsubscribeDialogClosing
				// does nothing.
				if (_spotViewProcessData != null)
				{
					UnsubscribeDialogClosing(sender);
					_spotViewProcessData.Dispose();
					_spotViewProcessData = null;
				}
				_spotViewProcessData = new SpotViewData(_spotSystem, _resourceManager, null, _selectedTask, null);
                // The data dialog's Closing is hooked directly because SubscribeDialogClosing acts
                // only for the manual actions button. The call below therefore changes nothing for
                // this sender.
                _spotViewProcessData.Closing += new CancelEventHandler(OnSpotDialogClosing);
                SubscribeDialogClosing(sender);
				_spotViewProcessData.ShowMe(this);
			}
			catch (Exception ex)
			{
				GTPUMessageBox.Show(this.Parent.Parent, null, String.Format(
					CultureInfo.InvariantCulture.NumberFormat,
					_resourceManager.GetString("SPOT_MSGBOX_TXT_OPENDATAVIEW"),
					ex.Message),
					_resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
					MessageBoxIcon.Error,
					MessageBoxButtons.OK);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}


		/// <summary>
		/// Eventhandler, Opens manual action view.
		/// </summary>
		private void ManualActionClicked(object sender, EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				// If the previous manual actions dialog is still subscribed, the flag is true and
				// its Closing handler is removed before disposal. If it already closed,
				// OnSpotDialogClosing cleared the flag and this removal is skipped.
				if (_spotViewManualActions != null)
				{
					UnsubscribeDialogClosing(sender);
					_spotViewManualActions.Dispose();
					_spotViewManualActions = null;
				}
				// Opens for the task currently selected in this view.
				_spotViewManualActions = new SpotViewManualAction(_spotSystem, _resourceManager, _selectedTask);
                SubscribeDialogClosing(sender);
				_spotViewManualActions.ShowMe(this); 
			}
			catch (Exception ex)
			{
				GTPUMessageBox.Show(this.Parent.Parent, null, String.Format(
					CultureInfo.InvariantCulture.NumberFormat,
					_resourceManager.GetString("SPOT_MSGBOX_TXT_ERROPENVIEW"),
					ex.Message),
					_resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
					MessageBoxIcon.Error,
					MessageBoxButtons.OK);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}


		/// <summary>
		/// Eventhandler, Opens simulation config view.
		/// </summary>
		private void SimulationStateClicked(object sender, EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				if (_simulationState != null)
				{
					UnsubscribeDialogClosing(sender);
					_simulationState.Dispose();
					_simulationState = null;
				}
				// Unlike the two handlers above, no ShowMe call follows. The new object is kept in
				// _simulationState, which UpdateModeAppearance, UpdateAppearance and
				// SimulationChanged then update.
				_simulationState = new SimulationState(_spotSystem, _resourceManager);
                SubscribeDialogClosing(sender);
			}
			catch (Exception ex)
			{
				GTPUMessageBox.Show(this.Parent.Parent, null, String.Format(
					CultureInfo.InvariantCulture.NumberFormat,
					_resourceManager.GetString("SPOT_MSGBOX_TXT_ERROPENVIEW"),
					ex.Message),
					_resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
					MessageBoxIcon.Error,
					MessageBoxButtons.OK);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}


		/// <summary>
		/// Eventhandler, Subscribe Dialog Closing.
		/// </summary>
        private void SubscribeDialogClosing(object sender)
        {
            // The manual actions view's Closing subscription is made here, only when the manual
            // actions button was the sender. The flag stops it from being added a second time.
            if (!_isSubscribingDialogClosing)
            {
                if (sender == _btnManAction) 
                {
                    // Requires _spotViewManualActions to be already created, which
                    // ManualActionClicked does just before calling this.
                    _spotViewManualActions.Closing += new CancelEventHandler(OnSpotDialogClosing);
                    _isSubscribingDialogClosing = true;
                }
            }
        }


		/// <summary>
		/// Eventhandler, UnSubscribe Dialog Closing..
		/// </summary>
        private void UnsubscribeDialogClosing(object sender)
        {
            if (_isSubscribingDialogClosing)
            {
                if (sender == _btnManAction) 
                {
                    // Removes the handler from the dialog still in _spotViewManualActions, so this
                    // must run before that dialog is disposed and replaced.
                    _spotViewManualActions.Closing -= new CancelEventHandler(OnSpotDialogClosing);
                    _isSubscribingDialogClosing = false;
                }
            }
        }


		/// <summary>
		/// Eventhandler, Closing Dialog.
		/// </summary>
		private void OnSpotDialogClosing(object sender, CancelEventArgs args)
		{
			// Shared by both the data and the manual actions dialog. A sender of another type
			// makes the cast throw.
			GTPUMasterDialog dialog = (GTPUMasterDialog) sender;
			if (dialog != null)
			{
				// Detaches first so that CloseMe, which may raise Closing again, does not re-enter
				// this handler.
				dialog.Closing -= new CancelEventHandler(OnSpotDialogClosing);
				// Cleared for either dialog type, which lets ManualActionClicked subscribe afresh
				// next time.
				_isSubscribingDialogClosing = false;
				dialog.CloseMe();
                if (dialog != null)
                {
                    // The field that referenced this dialog is not cleared here. The next open of
                    // that view calls Dispose on it again before creating a new one.
                    dialog.Dispose();
                    dialog = null;
                }
			}
		}


        /// <summary>
        /// Modifies gun used in current process (spot/weld).
        /// </summary>
        internal static void UpdateNumberOfActiveGuns(int gunNumber)
        {
            try
            {
                // -1 empties the list. Any other number is added once: calls with 2, 2, 3 give [2,
                // 3], and a later -1 gives [].
                if (gunNumber == -1)
                {
                    // After the owning instance is disposed the list is null. The resulting
                    // exception is swallowed, so the call does nothing.
                    _activeGunNumbers.Clear();
                }
                else if (!_activeGunNumbers.Contains(gunNumber))
                {
                    _activeGunNumbers.Add(gunNumber);
                }
            }
            catch (Exception) { }
        }


		/// <summary>
		/// Adds text to label.
		/// </summary>
		internal static void AddLabelText(TpsLabel lbl, string newText)
		{
			try
			{
				// Assigns only on a change, so an unchanged text does not trigger a redraw. A null
				// label throws and the exception is swallowed.
				if (lbl.Text != newText)
				{
					lbl.Text = newText;
				}
			}
			catch (Exception) { return; }
		}


        /// <summary>
        /// Each existing task item is checked exactly when its text equals the given name. Items
        /// sharing that name would all be checked.
        /// </summary>
        private void UpdateCheckedTask(string selectedTaskName) 
        {
			// Update of Check at taskmenu.			
			if (_miSpotTask1 != null) _miSpotTask1.Checked = selectedTaskName == _miSpotTask1.Text;
			if (_miSpotTask2 != null) _miSpotTask2.Checked = selectedTaskName == _miSpotTask2.Text; 
			if (_miSpotTask3 != null) _miSpotTask3.Checked = selectedTaskName == _miSpotTask3.Text; 
			if (_miSpotTask4 != null) _miSpotTask4.Checked = selectedTaskName == _miSpotTask4.Text; 
        }


		/// <summary>
		/// Update appereance depending on operating mode state.
		/// </summary>
		private void UpdateModeAppearance()
		{
			try
			{
                // Enters only when the flag disagrees with the mode. For example, Auto mode with
                // the flag true gives true != true... inverted: !true=false versus true, which
                // differ, so the flag becomes false and the panels shift colours. Manual, not
                // executing, with the flag true gives false versus false, so nothing changes.
                if (!_autoAppearance != (_spotSystem.GlobalState.OperatingMode.Equals
                    (CtrlOperatingMode.Auto) || _spotSystem.GlobalState.IsExecuting))
                {
                    // Afterwards the flag is true only when the controller is neither in Auto nor
                    // executing.
                    _autoAppearance = (!_spotSystem.GlobalState.OperatingMode.Equals
                        (CtrlOperatingMode.Auto) && !_spotSystem.GlobalState.IsExecuting);

                    if (_spotInstruction != null)
                    {
                        _spotInstruction.ShiftModeAppearance();
                    }

                    if (_simulationState != null)
                    {
                        _simulationState.ShiftModeAppearance();
                    }
                }

                // Runs on every call, not just on a mode change, so the button always matches the
                // current state. It is disabled with grey images in Auto or while executing.
                if ( _spotSystem.GlobalState.OperatingMode == CtrlOperatingMode.Auto || 
                    _spotSystem.GlobalState.IsExecuting )
                {
                    _btnManAction.UpImage = _resourceManager.GetImage("Manual_grey_up48.png");
                    _btnManAction.DownImage = _resourceManager.GetImage("Manual_grey_up48.png");
                    _btnManAction.Enabled = false;
                }
                else
                {
                    _btnManAction.UpImage = _resourceManager.GetImage("Manual_up48.png");
                    _btnManAction.DownImage = _resourceManager.GetImage("Manual_dn48.png");
                    _btnManAction.Enabled = true;
                }
			}
			catch(Exception)
			{
                // The error box appears only when the flag is false. With the flag true the
                // exception passes silently.
                if(!_autoAppearance)
                {
                    GTPUMessageBox.Show(this, null, 
                        _resourceManager.GetString("SPOT_MSGBOX_TXT_MODECHANGEERROR"),
                        _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
                        MessageBoxIcon.Error,
                        MessageBoxButtons.OK);
                    return;
                }
			}
		}


		/// <summary>
		/// Active events from controller. 
		/// </summary>
        private static void ActivateTaskSubscriptionsInController(SpotTask task)
		{
			// Starts the task's controller-side events. DeActivateTaskSubscriptionsInController is
			// the matching call, and Subscribe, Unsubscribe and the task menu keep the two paired.
			task.Subscribe();
		}


		/// <summary>
		/// Deactivate event from controller. 
		/// </summary>
		private static void DeActivateTaskSubscriptionsInController(SpotTask task)
		{
			task.Unsubscribe();
		}


		private static void ActivateStatusSignalSubscriptionsInController()
		{
		}


		/// <summary>
		/// Deactivate event from controller. 
		/// </summary>
		private void DeActivateStatusSignalSubscriptionsInController()
		{
			// Null entries in Equipments are skipped.
			foreach (Equipment item in _spotSystem.Equipments)
			{
				if (item != null)
					item.UnsubscribeStatusSignals();
			}
		}


		/// <summary>
		/// Update all objects in this dialog. 
		/// </summary>
		public void UpdateAppearance()
		{
			// Mode appearance runs first, then each child panel that exists refreshes itself. Used
			// after a task switch.
			UpdateModeAppearance();
			if (_spotInstruction != null)
			{
				_spotInstruction.UpdateGui();
			}
			if (_spotProgram != null)
			{
				_spotProgram.UpdateTexts();
			}
			if (_weldProgress != null)
			{
				_weldProgress.UpdateGui();
			}
			if (_spotSignals != null)
			{
				_spotSignals.UpdateSignals();
			}
			if (_simulationState != null)
			{
				_simulationState.UpdateGui();
			}
			if (_weldFaultState != null)
			{
				_weldFaultState.UpdateGui();
			}
		}


		/// <summary>
		/// Update apperance of Signals selected.
		/// </summary>
		public void UpdateSignalApperance(object sender, EventArgs e)
		{
			// EventHandler-shaped overload, so it can be attached to an event or posted with
			// BeginInvoke.
			UpdateSignalApperance();
		}


		/// <summary>
		/// Update apperance of Signals selected.
		/// </summary>
		private void UpdateSignalApperance()
		{
			// The status signals are filled only once the system is ready, after Subscribe ran:
			// subscribe again so they are followed.
			if (_isSubscribing)
			{
				// Resubscribing also deactivates and reactivates the selected task in the
				// controller. When not subscribed, only the signals panel is refreshed.
				Unsubscribe();
				Subscribe();
			}
			if (_spotSignals != null)
			{
				_spotSignals.UpdateSignals();
			}
		}


		/// <summary>
		/// Subscribes events.
		/// </summary>
		public void Subscribe()
		{
			if (!_isSubscribing)
			{
				// Records which task was subscribed, so Unsubscribe detaches from it even after
				// the static _selectedSpotTask changes.
				_subscribedTask = _selectedSpotTask;
				ActivateTaskSubscriptionsInController(_selectedSpotTask);
				ActivateStatusSignalSubscriptionsInController();

				// Only signals present in StatusSignals right now are hooked. Signals added later
				// need UpdateSignalApperance to resubscribe.
				foreach (Equipment equipment in _spotSystem.Equipments)
				{
					foreach (StatusSignal item in equipment.StatusSignals)
						item.StatusSignalChanged += new EventHandler(on_StatusSignalChanged);
				}
				if (_spotSystem != null)
				{
					_spotSystem.GlobalState.OperatingModeChanged += new EventHandler(on_OperatingModeChanged);
					_spotSystem.GlobalState.ExecutionStatusChanged += new EventHandler(on_ExecutionStatusChanged);
					_spotSystem.GlobalState.SimulatedChanged += new EventHandler(on_SimulatedChanged);
				}
				// Sets the simulation icon once here, because SimulatedChanged reports only later
				// changes.
				SetIconSimulated(_spotSystem.GlobalState.IsSimulated);
				// Throws if _selectedSpotTask is null, so the constructor needs a matching task
				// name or an earlier valid selection.
				_selectedSpotTask.CurrentSpotChanged += new EventHandler(on_CurrentSpotChanged);
				_selectedSpotTask.CurrentTargetChanged += new EventHandler(on_CurrentTargetChanged);
				_selectedSpotTask.CurrentGunChanged += new EventHandler(on_CurrentGunChanged);
				_selectedSpotTask.WeldingStateChanged += new EventHandler(on_WeldingStateChanged);
				_selectedSpotTask.CurrentFaultChanged += new EventHandler(on_CurrentFaultChanged);
				_selectedSpotTask.CurrentFaultTypeChanged += new EventHandler(on_CurrentFaultChanged);
				_selectedSpotTask.CurrentProcHookChanged += new EventHandler(on_CurrentProcHookChanged);


				if (_weldProgress.SimSettingsControl != null)
					_weldProgress.SimSettingsControl.Activate();

				// Set only after every attach succeeded. An exception above leaves the flag false,
				// so Subscribe can be tried again.
				_isSubscribing = true;
			}
		}


		/// <summary>
		/// Unsubscribes events.
		/// </summary>
		public void Unsubscribe()
		{
			if (_isSubscribing)
			{
				if (_spotSystem != null)
				{
					_spotSystem.GlobalState.OperatingModeChanged -= new EventHandler(on_OperatingModeChanged);
					_spotSystem.GlobalState.ExecutionStatusChanged -= new EventHandler(on_ExecutionStatusChanged);
					_spotSystem.GlobalState.SimulatedChanged -= new EventHandler(on_SimulatedChanged);
				}
				// Detaches from _subscribedTask, the task Subscribe or the task menu attached to,
				// not from the shared static task.
				_subscribedTask.CurrentSpotChanged -= new EventHandler(on_CurrentSpotChanged);
				_subscribedTask.CurrentTargetChanged -= new EventHandler(on_CurrentTargetChanged);
				_subscribedTask.CurrentGunChanged -= new EventHandler(on_CurrentGunChanged);
				_subscribedTask.WeldingStateChanged -= new EventHandler(on_WeldingStateChanged);
				_subscribedTask.CurrentFaultChanged -= new EventHandler(on_CurrentFaultChanged);
				_subscribedTask.CurrentFaultTypeChanged -= new EventHandler(on_CurrentFaultChanged);
				_subscribedTask.CurrentProcHookChanged -= new EventHandler(on_CurrentProcHookChanged);


				// Handlers are removed from the same signal lists before the controller-side
				// status signal subscriptions are ended.
				foreach (Equipment equipment in _spotSystem.Equipments)
				{
					foreach (StatusSignal item in equipment.StatusSignals)
						item.StatusSignalChanged -= new EventHandler(on_StatusSignalChanged);
				}
				DeActivateStatusSignalSubscriptionsInController();
				DeActivateTaskSubscriptionsInController(_subscribedTask);

				
				// Mirrors the Activate call in Subscribe.
				if (_weldProgress.SimSettingsControl != null)
					_weldProgress.SimSettingsControl.Deactivate();

				_isSubscribing = false;
			}
		}
	}
}
