/*
 * Shows the selected spot task's weld progress as a six-state progress control, together with the
 * name of its current process hook. The constructor builds the child controls and then pulls the
 * task data through UpdateGui. UpdateState and UpdateCurrProcHookName are event handlers that
 * refresh the display and swallow any exception. A click on the group box, on either label, on the
 * button or on the progress control opens a new simulation settings dialog, which replaces any
 * earlier one. Dispose releases the children, the dialog-closing subscription and the settings
 * dialog.
 */
using System;
using System.Drawing;
using DRAVEVIO.Robotics.Controllers.SignalDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System.Windows.Forms;

using System.Text;
using System.Globalization;

using GroupBox = DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox;
using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;


namespace DRAVEVIO.Robotics.Processes.Spot
{
	internal class WeldingProcess : TpsControl
	{
		private TpsResourceManager _resourceManager;
		private SpotSystem _spotSystem;

		private GroupBox _groupBox;
		private TpsLabel _lblCurrUserHook;
		private TpsLabel _lblCurrUserHookValue;
		private Button _btnSimulation;
		private StateProgressCtrl _stProcessCtrl;

		/// <summary>
		/// True while OnSpotDialogClosing is attached to _dataShortcut.Closing, so that
		/// SubscribeDialogClosing and UnsubscribeDialogClosing each add or remove the handler at
		/// most once.
		/// </summary>
		private bool _isSubscribingDialogClosing;

        private SpotViewData _dataShortcut;

        /// <summary>
        /// Holds the settings dialog opened by the latest click; it is null before the first click
        /// and after Dispose.
        /// </summary>
        public SimulationSettings SimSettingsControl { get { return _simSettingsShortcut; } }

        private SimulationSettings _simSettingsShortcut;
        private string _currProcHook = String.Empty;

		public WeldingProcess(SpotSystem spotSys, TpsResourceManager manager) 
		{
			_spotSystem = spotSys;
			_resourceManager = manager;

			// _resourceManager has to be assigned first, because every caption and the button
			// image are read from it; UpdateGui runs last because it writes into the controls
			// built here.
			InitializeComponent();

			UpdateGui();
		}

		/// <summary>
		/// All five clickable parts share btnSimulation_Clicked, so a tap anywhere on the panel
		/// opens the settings; each state is registered with its caption and colour, for example
		/// Welding in yellow and Fault in red.
		/// </summary>
		private void InitializeComponent()
		{
			_groupBox = new GroupBox();
			_stProcessCtrl = new StateProgressCtrl();
			_lblCurrUserHook = new TpsLabel();
			_lblCurrUserHookValue = new TpsLabel();

			_btnSimulation = new Button();

			// 
			// GroupBox
			// 
			_groupBox.Size = new Size(265, 218);
			_groupBox.Title = _resourceManager.GetString("SPOTSTAT_TXT_WELDPROGRESS");
			_groupBox.Controls.Add(_lblCurrUserHook);
			_groupBox.Controls.Add(_lblCurrUserHookValue);
			_groupBox.Controls.Add(_btnSimulation);
			_groupBox.Controls.Add(_stProcessCtrl);
			_groupBox.Click += new EventHandler(btnSimulation_Clicked);

			// 
			// Label _lblCurrUserHook
			// 
			_lblCurrUserHook.Font = TpsFont.Font8b;
			_lblCurrUserHook.Location = new Point(20, 185);
			_lblCurrUserHook.Size = new Size(120, 20);
			_lblCurrUserHook.Text = _resourceManager.GetString("SPOTSTAT_TXT_CURRENT_USERHOOK");
			_lblCurrUserHook.Click += new EventHandler(btnSimulation_Clicked);

			// 
			// TpsLabel _lblCurrUserHookValue
			// 
			_lblCurrUserHookValue.Font = TpsFont.Font8b;
			_lblCurrUserHookValue.Location = new Point(145, 185);
			_lblCurrUserHookValue.Size = new Size(105, 20);
			_lblCurrUserHookValue.Click += new EventHandler(btnSimulation_Clicked);
			

            // 
			// Button
			// 
			_btnSimulation.Location = new Point(215, 85);
			_btnSimulation.Size = new Size(48, 48);
			_btnSimulation.BackgroundImage = _resourceManager.GetImage("spotArrow48.jpg");
			_btnSimulation.BackColor = Color.White;
			_btnSimulation.BorderStyle = BorderStyle.None;
			_btnSimulation.Click += new EventHandler(btnSimulation_Clicked);

			// 
			// StateProgressCtrl
			// 
			_stProcessCtrl.Font = TpsFont.Font10b;
			_stProcessCtrl.Location = new Point(30, 20);
			_stProcessCtrl.Size = new Size(180, 160);
			_stProcessCtrl.AddState(WeldingState.Moving, _resourceManager.GetString("SPOTSTAT_TXT_MOVTOTARGET"), Color.DarkOrange);
			_stProcessCtrl.AddState(WeldingState.GunClosing, _resourceManager.GetString("SPOTSTAT_TXT_CLOSINGGUN"), Color.DarkOrange);
			_stProcessCtrl.AddState(WeldingState.Welding, _resourceManager.GetString("SPOTSTAT_TXT_WELDING"), Color.Yellow);
			_stProcessCtrl.AddState(WeldingState.Completed, _resourceManager.GetString("SPOTSTAT_TXT_WELDCOMP"), Color.Green);
			_stProcessCtrl.AddState(WeldingState.GunOpening, _resourceManager.GetString("SPOTSTAT_TXT_OPENINGGUN"), Color.Green);
			_stProcessCtrl.AddState(WeldingState.Fault, _resourceManager.GetString("SPOTSTAT_TXT_PROCESSFAULT"), Color.Red);
			_stProcessCtrl.Click += new EventHandler(btnSimulation_Clicked);

			Size = new Size(265, 218);
			Controls.Add(_groupBox);

		}

		/// <summary>
		/// Takes the new state from WeldingStateEventArgs; any other kind of EventArgs throws on
		/// the cast, the exception is swallowed and the display keeps its last state.
		/// </summary>
		internal void UpdateState(Object sender, EventArgs e)
		{
			try 
			{
				WeldingState state = ((WeldingStateEventArgs)e).Value;
				_stProcessCtrl.SetState(state);
			}
			catch (Exception) {}
		}

		/// <summary>
		/// Reloads the selected task's data only when its Updated flag is false, then copies its
		/// process hook and gun state into the controls; exceptions propagate here, unlike in the
		/// two handlers.
		/// </summary>
		internal void UpdateGui()
		{
			if (!SpotViewStatus.SelectedSpotTask.Updated)
				SpotViewStatus.SelectedSpotTask.UpdateTaskData();

			_currProcHook = SpotViewStatus.SelectedSpotTask.CurrentProcHook;
			_stProcessCtrl.SetState(SpotViewStatus.SelectedSpotTask.CurrentGunState);

			SpotViewStatus.AddLabelText(_lblCurrUserHookValue, _currProcHook);

			_lblCurrUserHookValue.ForeColor = Color.Black;			 
		}

		/// <summary>
		/// Wraps UpdateGui so that a failure raised from the event source leaves the display
		/// unchanged instead of escaping the handler.
		/// </summary>
		internal void UpdateCurrProcHookName(Object sender, EventArgs e)
		{
			try 
			{
				UpdateGui();
			}
			catch (Exception) {}
		}

        private void SubscribeDialogClosing()
        {
            if (!_isSubscribingDialogClosing)
            {
                _dataShortcut.Closing += new System.ComponentModel.CancelEventHandler(OnSpotDialogClosing);
                _isSubscribingDialogClosing = true;
            }
        }

        private void UnsubscribeDialogClosing()
        {
            if (_isSubscribingDialogClosing)
            {
                _dataShortcut.Closing -= new System.ComponentModel.CancelEventHandler(OnSpotDialogClosing);
                _isSubscribingDialogClosing = false;
            }
        }

		 protected override void Dispose(Boolean disposing)
		 {			 
			  if (!IsDisposed)
			  {
					if (disposing)
					{
						// Winforms
						if (_btnSimulation != null)
							_btnSimulation.Click -= new EventHandler(btnSimulation_Clicked);

						if (_groupBox != null)
						{
							for (int i = 0;i<_groupBox.Controls.Count;i++)
								if (_groupBox.Controls[i] != null)
									_groupBox.Controls[i].Dispose();
							_groupBox.Dispose();
							_groupBox = null;
						}

						if (_stProcessCtrl != null)
						{
							_stProcessCtrl.Dispose();
							_stProcessCtrl = null;
						}

						if (_dataShortcut != null)
						{
							// The handler is detached before the dialog is disposed, so the
							// dialog's Closing event no longer refers to this control.
							UnsubscribeDialogClosing();
							_dataShortcut.Dispose();
							_dataShortcut = null;
						}

						//Settings
						if (_simSettingsShortcut != null)
						{
							_simSettingsShortcut.Dispose();
							_simSettingsShortcut = null;
						}

						//Others
						_lblCurrUserHook = null;
						_lblCurrUserHookValue = null;

						_btnSimulation = null;
						_spotSystem = null;
						_resourceManager = null;
					}
					// The base class is disposed on both paths, the finalizer path included, but
					// only while IsDisposed is false.
					base.Dispose( disposing );
			}
		}

		 /// <summary>
		 /// Disposes any earlier settings dialog before it builds a new one for
		 /// SpotViewStatus.SelectedTask and shows it on the grandparent control; the finally block
		 /// restores the cursor whether or not opening succeeds.
		 /// </summary>
		 private void btnSimulation_Clicked(object sender, EventArgs e)
		 {		
			  try
			  {
					Cursor.Current = Cursors.WaitCursor;

					if (_simSettingsShortcut != null)
					{
						_simSettingsShortcut.Dispose();
						_simSettingsShortcut = null;
					}
					_simSettingsShortcut = new SimulationSettings(_spotSystem, _resourceManager, SpotViewStatus.SelectedTask);
					_simSettingsShortcut.ShowMe(Parent.Parent);

			  }
			  catch (Exception exc)
			  {
					// The exception text is formatted into the resource message, so the user sees
					// the full exception details.
					GTPUMessageBox.Show(Parent.Parent,
						null,
						String.Format(CultureInfo.InvariantCulture.NumberFormat, _resourceManager.GetString("SPOT_MSGBOX_TXT_OPENDATAVIEW"), exc.ToString()),
						_resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
						MessageBoxIcon.Hand, MessageBoxButtons.OK);
			  }
			  finally
			  {
					Cursor.Current = Cursors.Default;
			  }
		 }

		 /// <summary>
		 /// A null sender casts to null and is skipped; a sender of another type throws
		 /// InvalidCastException, which the empty catch swallows.
		 /// </summary>
		 private void OnSpotDialogClosing(object sender, System.ComponentModel.CancelEventArgs args)
		 {
			  try 
			  {
					GTPUMasterDialog myDlg = (GTPUMasterDialog)sender;
					if (myDlg != null)
					{
						 myDlg.Closing -= new System.ComponentModel.CancelEventHandler(OnSpotDialogClosing);
						 // The flag is cleared along with the detach, so a later
						 // SubscribeDialogClosing can attach the handler again.
						 _isSubscribingDialogClosing = false;
						 myDlg.CloseMe();
						 if (myDlg != null)
						 {
							  myDlg.Dispose();
							  myDlg = null;
						 }
					}
			  }
			  catch (Exception) {}
		 }
	}
}
