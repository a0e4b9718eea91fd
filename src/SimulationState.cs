/*
 * Shows whether the spot system runs in simulation, inside a group box that also holds a button
 * for opening the simulation data view. UpdateGui, or UpdateSimMode when it is attached to an
 * event, writes the localized state text and colours it. ShiftModeAppearance enables the button
 * only when the mode is not auto and no program is executing. A click replaces any earlier data
 * dialog with a new one and hooks its Closing event, and the closing handler later unhooks it. A
 * flag shared by these methods keeps the hook from being added twice or removed when it is not
 * attached.
 */
namespace DRAVEVIO.Robotics.Processes.Spot
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Resources;
	using DRAVEVIO.Robotics.Tps.Windows.Forms;
	using DRAVEVIO.Robotics.Tps.Resources;
	using Label =  System.Windows.Forms.Label;
	using DRAVEVIO.Robotics.Tps.Controls;
	using System.Globalization;
	using System.Collections;
    internal class SimulationState : DRAVEVIO.Robotics.Tps.Windows.Forms.TpsControl
	{
		private DRAVEVIO.Robotics.Tps.Resources.TpsResourceManager _resourceManager;

		private SpotSystem _spotSystem;
 
        private DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox _groupBox;
        
        private DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel _lblSimulation;

        private DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel _lblSimulationValue;
       
        private DRAVEVIO.Robotics.Tps.Controls.TpsCtrlPicButtonEx _btnSimulation;
        
		/// <summary>
		/// Maps the boxed IsSimulated value to its display text: true gives the active string and
		/// false the not-active string, both filled in InitializeComponent.
		/// </summary>
		private Hashtable _simulationModes;
		
		/// <summary>
		/// True while OnSpotDialogClosing is attached to the Closing event of the current data
		/// dialog.
		/// </summary>
		private bool _isSubscribingDialogClosing;
        
		/// <summary>
		/// The simulation data dialog opened last; each click replaces it, and Dispose releases it.
		/// </summary>
		private SpotViewData _dataShortcut;
        
		public SimulationState( SpotSystem spotSys,
										DRAVEVIO.Robotics.Tps.Resources.TpsResourceManager manager )
		{
			_spotSystem = spotSys;
			_resourceManager = manager;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			_groupBox = new DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox();
            _lblSimulation = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
            _lblSimulationValue = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
            _btnSimulation = new TpsCtrlPicButtonEx();
            _simulationModes = new Hashtable();

            // _groupBox
            _groupBox.Size = new Size(187, 88);
            _groupBox.Title = _resourceManager.GetString("Simulation State");
            _groupBox.Controls.Add( _lblSimulationValue );
            _groupBox.Controls.Add( _btnSimulation );
          

            // _lblSimulationValue
            _lblSimulationValue.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font10b;
            _lblSimulationValue.Location = new Point(20, 40);
            _lblSimulationValue.Size = new Size(100, 20);
            
            
            // _btnSimulation
            
            _btnSimulation.Location = new Point(120, 28);
            _btnSimulation.Size = new Size(48, 48);               
            _btnSimulation.UpImage = _resourceManager.GetImage( "Manual_up48.png" );
            _btnSimulation.BorderStyle = System.Windows.Forms.BorderStyle.None;
            _btnSimulation.Click += new System.EventHandler(this.btnSimulation_Clicked);         	   
 
		
            //
            // _simulationModes
            // 
            _simulationModes[true] =_resourceManager.GetString("SPOTSTAT_TXT_ACT");
            _simulationModes[false] =_resourceManager.GetString("SPOTSTAT_TXT_NOTACT");
                    
            //set the "this" properties:
			Size = new Size(187, 88);
           
			Controls.Add( _groupBox );
			
		}

        internal void ShiftModeAppearance()
		{
			// Any failure while reading the state or loading the images is ignored, and the button
			// keeps its previous look.
			try
			{
				// Auto mode or a running program greys out and disables the button, so
				// simulation data cannot be opened then.
				if (CtrlOperatingMode.Auto == _spotSystem.GlobalState.OperatingMode
					|| true == _spotSystem.GlobalState.IsExecuting)
				{
					_btnSimulation.UpImage = _resourceManager.GetImage(
						"Manual_grey_up48.png" );
					_btnSimulation.DownImage = _resourceManager.GetImage(
						"Manual_grey_up48.png" );
                    _btnSimulation.Enabled = false;
                }
				else
				{
					_btnSimulation.UpImage = _resourceManager.GetImage(
						"Manual_up48.png" );
					_btnSimulation.DownImage = _resourceManager.GetImage(
						"Manual_dn48.png" );
                    _btnSimulation.Enabled = true;
				}
			}
			catch( Exception )
			{
			}
		}

		internal void UpdateGui()
		{
			// The current IsSimulated value is the lookup key, so the text is one of the two
			// entries set up in InitializeComponent.
			SpotViewStatus.AddLabelText( _lblSimulationValue, (String)
				_simulationModes[ _spotSystem.GlobalState.IsSimulated ] );
			if (_spotSystem.GlobalState.IsSimulated)
			{
				_lblSimulationValue.ForeColor = Color.Red;
			}
            else
            {
				_lblSimulationValue.ForeColor = Color.Green;
			}
		}
	
    	internal void UpdateSimMode(object sender, EventArgs e)
		{
			// Has the EventHandler signature so it can be attached to a state change event; errors
			// from the refresh are dropped.
			try
			{
				UpdateGui();
			}
			catch( Exception )
			{
			}
		}

        private void SubscribeDialogClosing()
		{
			// The handler is added only when the flag is clear, so it is attached once and runs
			// once per close.
			if ( false == _isSubscribingDialogClosing )
			{
				_dataShortcut.Closing +=
					new CancelEventHandler( OnSpotDialogClosing );
				_isSubscribingDialogClosing = true;
			}
		}

		private void UnsubscribeDialogClosing()
		{
			if ( true == _isSubscribingDialogClosing )
			{
				_dataShortcut.Closing -=
					new CancelEventHandler( OnSpotDialogClosing );
				_isSubscribingDialogClosing = false;
			}
		}

		protected override void Dispose( Boolean disposing )
		{
			if ( IsDisposed )
			{
				return;
			}
			if ( disposing )
			{
				if ( null != _btnSimulation )
				{
					_btnSimulation.Click -= new EventHandler( btnSimulation_Clicked );
				}
				                
				if( null != _groupBox )
				{
					for ( int nIdx = 0; nIdx < _groupBox.Controls.Count; nIdx++ )
					{
						if ( null != _groupBox.Controls[nIdx] )
						{
							_groupBox.Controls[nIdx].Dispose();
						}
					}
					_groupBox.Dispose();
					_groupBox = null;
				}

				// The Closing handler is removed before the dialog is disposed, and only if the
				// flag says it is attached.
				if ( null != _dataShortcut )
				{
					UnsubscribeDialogClosing();
					_dataShortcut.Dispose();
					_dataShortcut = null;
				}
				
				_lblSimulation = null;
				_lblSimulationValue = null;
				_btnSimulation = null;	
				
				
                _spotSystem = null;
                _resourceManager = null;
            }
			base.Dispose( disposing );
		}

		private void btnSimulation_Clicked(object sender, EventArgs e)
		{
			#region Code

			try
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
				// Any earlier dialog is unhooked and disposed before the new one is built, so only
				// one data view is held at a time.
				if ( null != _dataShortcut )
				{
					UnsubscribeDialogClosing();
					_dataShortcut.Dispose();
					_dataShortcut = null;
				}
				_dataShortcut = new SpotViewData( _spotSystem, _resourceManager, "simdata", 
					SpotViewStatus.SelectedTask, "curr_simdata" );
				SubscribeDialogClosing();
				// The dialog is shown on the control two levels up the parent chain.
				_dataShortcut.ShowMe( Parent.Parent );
			}
			catch ( Exception err )
			{
				GTPUMessageBox.Show( Parent.Parent, null,
					String.Format( CultureInfo.InvariantCulture.NumberFormat, 
					_resourceManager.GetString("SPOT_MSGBOX_TXT_OPENDATAVIEW"), 
					err.ToString() ), 
					_resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), 
					System.Windows.Forms.MessageBoxIcon.Error, 
					System.Windows.Forms.MessageBoxButtons.OK );
			}
			finally
			{
				// Runs on success and on failure, so the wait cursor does not stay on.
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			}

			#endregion
		}

		
		private void OnSpotDialogClosing( Object sender, 
			CancelEventArgs args )
		{
			#region Code

			try
			{
				// Only a GTPUMasterDialog sender is handled; any other sender leaves the
				// subscription in place.
				GTPUMasterDialog dialogInvoked = sender as GTPUMasterDialog;
				if ( dialogInvoked != null )
				{
					// Detaching and clearing the flag here means a later UnsubscribeDialogClosing
					// will not try to remove the handler again.
					dialogInvoked.Closing -=
						new CancelEventHandler( OnSpotDialogClosing );
					_isSubscribingDialogClosing = false;
					dialogInvoked.CloseMe();
					if ( null != dialogInvoked )
					{
						dialogInvoked.Dispose();
						dialogInvoked = null;
					}
				}
			}
			catch ( Exception )
			{
			}

			#endregion
		}
	}
}
