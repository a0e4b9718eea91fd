/*
 * A form that shows and edits the RAPID record curr_simdata, of type simdata, in the selected
 * task. UpdateUI finds the record through SymbolSearch, caches the handle in rd and the value in
 * _simdata, and sets the radio buttons, checkboxes and time editor from its components. Each
 * control handler writes one component into the cached _simdata and then assigns the whole record
 * to rd.Value. Component 0 holds the mode code, 1 the weld time, 2 the no-gun-closing flag and 3
 * the plate-thickness flag. Controller state events either re-read the record or enable and
 * disable the groups. InitializeComponent must run before anything touches the controls.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using GroupBox = DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox;
using RadioButton = DRAVEVIO.Robotics.Tps.Windows.Forms.RadioButton;
using CheckBox = DRAVEVIO.Robotics.Tps.Windows.Forms.CheckBox;


namespace DRAVEVIO.Robotics.Processes.Spot
{
	public class SimulationSettings : TpsForm , ITacActivation
	{
		// Name of the RAPID data type to read/write
		private const string _simdataRapidTypeName = "simdata";
		// Name of the RAPID variable to read/write
		private const string _simdataRapidVariableName = "curr_simdata";
		
		private GroupBox _grpSimMode;
		private RadioButton _rdbSimulationOff;
		private GroupBox _grpGunSim;
		private CheckBox _cbxNoGunClosing;
		private CheckBox _cbxNoPlateThickCheck;
		private TpsLabel _lblSimTime;
		private RadioButton _rdbWeldPosition;
		private RadioButton _rdbInhibitedWeld;
		private RadioButton _rdbSimulatedWeld;
		// A rapid handle, containing configurable time data.
		private RapidData rd;
		// The configurable time data itseld
		private UserDefined _simdata;
		// Spot system object that gives access to the controller
		private SpotSystem _system;
		// Reference to external resource manager.
		private TpsResourceManager _resourceManager;
		// Currently selected Rapid task in the config file.
		// This is a configured string value.
		private string _selectedTask;
		// The current system type
		private SpotSystemType _systemType;
		// This numeric editor variable displays the simulated weld time
		private NumEditor _numSimTime;
		/// <summary>
		/// Highest simulation mode code, read from MAX_SIM_TYPE. The weld position option is shown
		/// only when it is 3. It stays 0 if the read fails.
		/// </summary>
		private int maxSimType;
		private System.ComponentModel.IContainer components;
		
		public SimulationSettings(SpotSystem spotSystem, TpsResourceManager resourceManager, string selectedTask)
		{
			InitializeComponent();
			var returnMI = new MenuItem("Return") {Enabled = true, DockToRight = true};
			returnMI.Click += returnMI_Click;
			MainMenu.MenuItems.Add(returnMI);
			_system = spotSystem;
			_resourceManager = resourceManager;
			_selectedTask = selectedTask;
			try
			{
				_systemType = spotSystem.SystemType;
				// If either read or parse throws, the empty catch skips the rest of the block.
				// maxSimType then stays 0, which hides the weld position option, and the editor
				// keeps the designer maximum of 10.
				maxSimType = int.Parse(SpotSystem.Controller.Rapid.GetRapidData("MAX_SIM_TYPE").Value.ToString());
				var maxtime = SpotSystem.Controller.Rapid.GetRapidData("GUI_MAX_SIM_T");
				_numSimTime.Minimum = 0;
				// Parsed with the invariant culture, so a dot as decimal separator is read the
				// same on any locale.
				_numSimTime.Maximum = Convert.ToDecimal(maxtime.Value.ToString(), CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
			}
			if (_systemType == SpotSystemType.Pneu)
			{
				// Plate thickness check is not available for pneu
				_cbxNoPlateThickCheck.Visible = false;
				// Closes the gap left by the hidden plate-thickness checkbox, which sits below the
				// gun-closing checkbox.
				_grpGunSim.Height -= 40;
			}
			_rdbWeldPosition.Visible = maxSimType == 3;
			UpdateUI();
			// Activate reads the record again, subscribes to controller events and loads the
			// localized texts.
			Activate();
		}

		public static bool IsDesignMode
		{
			get
			{
				// True when the app domain's friendly name starts with "DefaultDomain". Activate
				// uses it to skip the resource lookup.
				return AppDomain.CurrentDomain.FriendlyName.StartsWith("DefaultDomain");
			}
		}
		
		private void SimulationMode_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				// Hides the time editor for every mode. Only the Simulated Weld branch shows it
				// again.
				_numSimTime.Visible = false;
				_lblSimTime.Visible = false;
				// Mode codes written to component 0 are: Off 0, Simulated Weld 1, Inhibited Weld
				// 2, Weld Position 3. UpdateUI maps the same numbers back to buttons. Only the Off
				// branch looks at the sender's Checked state.
				if (sender == _rdbSimulationOff)
				{
					if ((sender as RadioButton).Checked)
					{
						EnableDisableControls(false);
					}
					else
					{
						EnableDisableControls(true);
					}
					_simdata.Components.SetValue(new Num((0)), 0);
				}
				else if (sender == _rdbSimulatedWeld)
				{
					_numSimTime.Visible = true;
					_lblSimTime.Visible = true;
					_simdata.Components.SetValue(new Num((1)), 0);
				}
				else if (sender == _rdbInhibitedWeld)
				{
					_simdata.Components.SetValue(new Num((2)), 0);
				}
				else if (sender == _rdbWeldPosition)
				{
					_simdata.Components.SetValue(new Num((3)), 0);
				}
			
				// Assigning Value writes the whole record to the controller. Any failure,
				// including a null _simdata when no record was loaded, is reported through
				// ShowWriteError.
				rd.Value = _simdata;
			}
			catch (Exception exc)
			{
				ShowWriteError(exc);
			}
		}

		public void Subscribe()
		{
			_system.GlobalState.SimulatedChanged += GlobalState_SimulatedChanged;
			_system.GlobalState.OperatingModeChanged += GlobalState_OperatingModeChanged;
		}

		private void GlobalState_OperatingModeChanged(object sender, EventArgs e)
		{
			// Invoke runs the handler on the form's thread and blocks the raising thread until it
			// finishes. The SimulatedChanged handler uses BeginInvoke instead, which does not
			// wait.
			Invoke(new EventHandler(invoke_OperatingModeChanged), new[] { sender, e });
		}
	 
		private void invoke_OperatingModeChanged(object sender, EventArgs e)
		{
			EnableDisableView();
		}
		
		private void EnableDisableView()
		{
			// The groups can be edited only outside Manual mode and only while the SpotSystem
			// grant flag is set.
			bool enable = _system.GlobalState.OperatingMode != CtrlOperatingMode.Manual &&
				SpotSystem.ModRapdidDataValueGrant;
			_grpSimMode.Enabled = enable;
			_grpGunSim.Enabled = enable;
		}

		public void Unsubscribe()
		{
			_system.GlobalState.SimulatedChanged -= GlobalState_SimulatedChanged;
			_system.GlobalState.OperatingModeChanged -= GlobalState_OperatingModeChanged;
		}

		private void GunSim_CheckStateChanged(object sender, EventArgs e)
		{
			try
			{
				if (sender == _cbxNoGunClosing)
				{
					// Component 2 holds the no-gun-closing flag and component 3 the
					// plate-thickness flag. Both are sent with the same whole-record write as the
					// mode.
					_simdata.Components.SetValue(new Bool(_cbxNoGunClosing.Checked), 2);
				}
				else if (sender == _cbxNoPlateThickCheck)
				{
					_simdata.Components.SetValue(new Bool(_cbxNoPlateThickCheck.Checked), 3);
				}
				rd.Value = _simdata;
			}
			catch (Exception exc)
			{
				ShowWriteError(exc);
			}
		}

		// Tells the user that a change did not reach the controller (or that no data was loaded).
		private void ShowWriteError(Exception exc)
		{
			GTPUMessageBox.Show(this, null,
				String.Format(CultureInfo.InvariantCulture.NumberFormat, _resourceManager.GetString("SPOT_MSGBOX_COMMON_UNEXPECTED"), exc.Message),
				_resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
				MessageBoxIcon.Hand, MessageBoxButtons.OK);
		}
		
		private void GlobalState_SimulatedChanged(object sender, EventArgs e)
		{
			BeginInvoke(new MethodInvoker(UpdateUI));
		}
		
		// Update the user interface.
		private void UpdateUI()
		{
			try
			{
				//retrieves the rapid variable
				rd = SymbolSearch.FindRapidData(_selectedTask, _simdataRapidTypeName, _simdataRapidVariableName);
				//holds the data of a user discription
				_simdata = (UserDefined)rd.Value;
				// Retrieve the contents/value of the rd
				int value = int.Parse(_simdata.Components.GetValue(0).ToString());
				// Component 1 is the weld time, parsed with the invariant culture for the same
				// reason as the maximum.
				decimal weldtime = decimal.Parse(_simdata.Components.GetValue(1).ToString(), CultureInfo.InvariantCulture.NumberFormat);
				_numSimTime.Value = weldtime;
				_cbxNoGunClosing.Checked = bool.Parse(_simdata.Components.GetValue(2).ToString());
				// Component 3 is read only for non-pneumatic systems, and only when the record has
				// more than three components.
				if (_systemType != SpotSystemType.Pneu && _simdata.Components.Length > 3)
				{
					_cbxNoPlateThickCheck.Checked = bool.Parse(_simdata.Components.GetValue(3).ToString());
				}

				// A mode value outside 0–3 leaves the current radio selection as it is.
				switch (value)
				{
					case 0:
						_rdbSimulationOff.Checked = true;
					break;
					case 1:
						_rdbSimulatedWeld.Checked = true;
						_numSimTime.Visible = true;
						_lblSimTime.Visible = true;
					break;
					case 2:
						_rdbInhibitedWeld.Checked = true;
						break;
				    case 3:
				        _rdbWeldPosition.Checked = true;
				        break;
                }
				// The groups' enabled state is refreshed only after a full read succeeds, because
				// the catch below swallows any failure.
				EnableDisableView();
			}
			catch (Exception)
			{
			}
		}
		
		
		// Event handler for menu "Activities->Return"
		private void returnMI_Click(object sender, EventArgs e)
		{
			// close form
			CloseMe();
		}
		
		// De-allocate any resources.
		protected override void Dispose(bool disposing)
		{
		    // Guards against disposing twice. Event handlers are removed before the data handles
		    // are released.
		    if (!IsDisposed)
		    {
		        try
		        {
		            if (disposing)
		            {
		                Unsubscribe();
		                _numSimTime.Dispose();
		                _numSimTime = null;
		                if (rd != null)
		                    rd.Dispose();
		                rd = null;
		                if (_simdata != null)
		                    _simdata.Dispose();
                        if (components != null)
                            components.Dispose();
                    }
		        }
		        finally
		        {
		            base.Dispose(disposing);
		        }
		    }
		}

		// Get domain attribute value from the controller
		private string GetCfgAttributeValue(string domainName, string domainType, string instanceName, string attributeName)
		{
			// Walks domain, then type, then instance, then attribute. Each using block disposes
			// its handle, including the controller, when the value is returned.
			using (Controller controller = SpotSystem.Controller)
			{
				using (DRAVEVIO.Robotics.Controllers.ConfigurationDomain.Domain domain = controller.Configuration.GetDomain(domainName))
				{
					using (DRAVEVIO.Robotics.Controllers.ConfigurationDomain.Type type = domain.GetType(domainType))
					{
						using (DRAVEVIO.Robotics.Controllers.ConfigurationDomain.Instance instance = type.GetInstance(instanceName))
						{
							return instance.GetAttribute(attributeName).GetValue();
						}
					}
				}
			}
		}

		protected override void CancelItem_Click(object sender, EventArgs e)
		{
			base.CancelItem_Click(sender, e);
		}
        
        /// <summary>
        /// Designer layout. The editor maximum of 10 set here is replaced in the constructor by
        /// GUI_MAX_SIM_T when that read succeeds.
        /// </summary>
        private void InitializeComponent()
        {
            this._grpSimMode = new DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox();
            this._numSimTime = new DRAVEVIO.Robotics.Tps.Windows.Forms.NumEditor();
            this._grpGunSim = new DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox();
            this._cbxNoGunClosing = new DRAVEVIO.Robotics.Tps.Windows.Forms.CheckBox();
            this._cbxNoPlateThickCheck = new DRAVEVIO.Robotics.Tps.Windows.Forms.CheckBox();
            this._lblSimTime = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
            this._rdbWeldPosition = new DRAVEVIO.Robotics.Tps.Windows.Forms.RadioButton();
            this._rdbInhibitedWeld = new DRAVEVIO.Robotics.Tps.Windows.Forms.RadioButton();
            this._rdbSimulatedWeld = new DRAVEVIO.Robotics.Tps.Windows.Forms.RadioButton();
            this._rdbSimulationOff = new DRAVEVIO.Robotics.Tps.Windows.Forms.RadioButton();
            this._grpSimMode.SuspendLayout();
            this._grpGunSim.SuspendLayout();
            this.SuspendLayout();
            // 
            // _grpSimMode
            // 
            this._grpSimMode.Controls.Add(this._numSimTime);
            this._grpSimMode.Controls.Add(this._grpGunSim);
            this._grpSimMode.Controls.Add(this._lblSimTime);
            this._grpSimMode.Controls.Add(this._rdbWeldPosition);
            this._grpSimMode.Controls.Add(this._rdbInhibitedWeld);
            this._grpSimMode.Controls.Add(this._rdbSimulatedWeld);
            this._grpSimMode.Controls.Add(this._rdbSimulationOff);
            this._grpSimMode.HorizontalAlign = DRAVEVIO.Robotics.Tps.Windows.Forms.HorAlign.Left;
            this._grpSimMode.LineStyle = DRAVEVIO.Robotics.Tps.Windows.Forms.LineStyle.Normal;
            this._grpSimMode.Location = new System.Drawing.Point(16, 39);
            this._grpSimMode.Name = "_grpSimMode";
            this._grpSimMode.Size = new System.Drawing.Size(595, 296);
            this._grpSimMode.Title = "Simulation Mode";
            this._grpSimMode.VerticalAlign = DRAVEVIO.Robotics.Tps.Windows.Forms.VerAlign.Top;
            // 
            // _numSimTime
            // 
            this._numSimTime.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._numSimTime.CaretVisible = false;
            this._numSimTime.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font12b;
            this._numSimTime.Location = new System.Drawing.Point(529, 66);
            this._numSimTime.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this._numSimTime.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this._numSimTime.Multiline = true;
            this._numSimTime.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this._numSimTime.SelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(172)))), ((int)(((byte)(182)))));
            this._numSimTime.SelectionLength = 0;
            this._numSimTime.SelectionStart = 0;
            this._numSimTime.SelectionVisible = false;
            this._numSimTime.Size = new System.Drawing.Size(51, 24);
            this._numSimTime.TabIndex = 9;
            this._numSimTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._numSimTime.Visible = false;
            this._numSimTime.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this._numSimTime_PropertyChanged);
            // 
            // _grpGunSim
            // 
            this._grpGunSim.Controls.Add(this._cbxNoGunClosing);
            this._grpGunSim.Controls.Add(this._cbxNoPlateThickCheck);
            this._grpGunSim.HorizontalAlign = DRAVEVIO.Robotics.Tps.Windows.Forms.HorAlign.Left;
            this._grpGunSim.LineStyle = DRAVEVIO.Robotics.Tps.Windows.Forms.LineStyle.Normal;
            this._grpGunSim.Location = new System.Drawing.Point(20, 177);
            this._grpGunSim.Name = "_grpGunSim";
            this._grpGunSim.Size = new System.Drawing.Size(560, 108);
            this._grpGunSim.Title = "Gun Simulation";
            this._grpGunSim.VerticalAlign = DRAVEVIO.Robotics.Tps.Windows.Forms.VerAlign.Top;
            // 
            // _cbxNoGunClosing
            // 
            this._cbxNoGunClosing.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._cbxNoGunClosing.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font10b;
            this._cbxNoGunClosing.Location = new System.Drawing.Point(12, 23);
            this._cbxNoGunClosing.SelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(172)))), ((int)(((byte)(182)))));
            this._cbxNoGunClosing.Size = new System.Drawing.Size(531, 36);
            this._cbxNoGunClosing.TabIndex = 1;
            this._cbxNoGunClosing.Text = "No Gun Closing";
            this._cbxNoGunClosing.CheckStateChanged += new System.EventHandler(this.GunSim_CheckStateChanged);
            // 
            // _cbxNoPlateThickCheck
            // 
            this._cbxNoPlateThickCheck.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._cbxNoPlateThickCheck.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font10b;
            this._cbxNoPlateThickCheck.Location = new System.Drawing.Point(12, 61);
            this._cbxNoPlateThickCheck.SelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(172)))), ((int)(((byte)(182)))));
            this._cbxNoPlateThickCheck.Size = new System.Drawing.Size(531, 36);
            this._cbxNoPlateThickCheck.TabIndex = 0;
            this._cbxNoPlateThickCheck.Text = "No Plate Thickness Check";
            this._cbxNoPlateThickCheck.CheckStateChanged += new System.EventHandler(this.GunSim_CheckStateChanged);
            // 
            // _lblSimTime
            // 
            this._lblSimTime.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._lblSimTime.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font10b;
            this._lblSimTime.Location = new System.Drawing.Point(461, 32);
            this._lblSimTime.Multiline = true;
            this._lblSimTime.SelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(172)))), ((int)(((byte)(182)))));
            this._lblSimTime.Size = new System.Drawing.Size(119, 24);
            this._lblSimTime.TabIndex = 6;
            this._lblSimTime.TextAlignment = System.Drawing.ContentAlignment.TopRight;
            this._lblSimTime.Title = "Simulation Time";
            this._lblSimTime.Visible = false;
            // 
            // _rdbWeldPosition
            // 
            this._rdbWeldPosition.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._rdbWeldPosition.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font10b;
            this._rdbWeldPosition.Location = new System.Drawing.Point(20, 138);
            this._rdbWeldPosition.SelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(172)))), ((int)(((byte)(182)))));
            this._rdbWeldPosition.Size = new System.Drawing.Size(477, 36);
            this._rdbWeldPosition.TabIndex = 4;
            this._rdbWeldPosition.Text = "Weld Position TouchUp Mode";
            this._rdbWeldPosition.CheckedChanged += new System.EventHandler(this.SimulationMode_CheckedChanged);
            // 
            // _rdbInhibitedWeld
            // 
            this._rdbInhibitedWeld.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._rdbInhibitedWeld.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font10b;
            this._rdbInhibitedWeld.Location = new System.Drawing.Point(20, 100);
            this._rdbInhibitedWeld.SelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(172)))), ((int)(((byte)(182)))));
            this._rdbInhibitedWeld.Size = new System.Drawing.Size(477, 36);
            this._rdbInhibitedWeld.TabIndex = 3;
            this._rdbInhibitedWeld.Text = "Inhibited Weld (Timer simulation)";
            this._rdbInhibitedWeld.CheckedChanged += new System.EventHandler(this.SimulationMode_CheckedChanged);
            // 
            // _rdbSimulatedWeld
            // 
            this._rdbSimulatedWeld.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._rdbSimulatedWeld.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font10b;
            this._rdbSimulatedWeld.Location = new System.Drawing.Point(20, 62);
            this._rdbSimulatedWeld.SelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(172)))), ((int)(((byte)(182)))));
            this._rdbSimulatedWeld.Size = new System.Drawing.Size(477, 36);
            this._rdbSimulatedWeld.TabIndex = 2;
            this._rdbSimulatedWeld.Text = "Simulated Weld (No start signal)";
            this._rdbSimulatedWeld.CheckedChanged += new System.EventHandler(this.SimulationMode_CheckedChanged);
            // 
            // _rdbSimulationOff
            // 
            this._rdbSimulationOff.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._rdbSimulationOff.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font10b;
            this._rdbSimulationOff.Location = new System.Drawing.Point(20, 24);
            this._rdbSimulationOff.SelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(172)))), ((int)(((byte)(182)))));
            this._rdbSimulationOff.Size = new System.Drawing.Size(435, 36);
            this._rdbSimulationOff.TabIndex = 1;
            this._rdbSimulationOff.Text = "Simulation Off";
            this._rdbSimulationOff.CheckedChanged += new System.EventHandler(this.SimulationMode_CheckedChanged);
            // 
            // SimulationSettings
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this._grpSimMode);
            this.Size = new System.Drawing.Size(640, 390);
            this.Text = "Simulation Settings";
            this.Controls.SetChildIndex(this._grpSimMode, 0);
            this._grpSimMode.ResumeLayout(false);
            this._grpGunSim.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        
        // enables or disables all controls is one group.
    	void EnableDisableControls(bool enable)
    	{
    		_numSimTime.Visible = _rdbSimulatedWeld.Checked;
			_lblSimTime.Visible = _rdbSimulatedWeld.Checked;
    		_lblSimTime.Visible = enable;
    		// The gun simulation checkboxes are enabled only while simulation is not off.
    		_cbxNoPlateThickCheck.Enabled = enable;
    		_cbxNoGunClosing.Enabled = enable;
    	}

    	// eventhandling of propertychanged of WeldTime editor which updates the configureable rapid variable on change.
        void _numSimTime_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        	try
        	{
        		// The editor value is converted through its string form to a double and stored as
        		// component 1.
        		Num data = new Num(double.Parse(((NumEditor)sender).Value.ToString()));
	            _simdata.Components.SetValue(data, 1);
	            rd.Value = _simdata;
        	}
        	catch(Exception exc)
        	{
        		ShowWriteError(exc);
        	}
        }
        
        /// <summary>
        /// Reads the record first, then subscribes, then loads texts unless in design mode. Each
        /// call adds the event handlers again, so pair every Activate with a Deactivate.
        /// </summary>
        public void Activate()
        {
        	UpdateUI();
            Subscribe();
			if (!IsDesignMode)
			{
				ResourceSetup();
			}
        }

        private void ResourceSetup()
        {
        	// With no resource manager, the designer's English texts stay in place.
        	if (_resourceManager != null)
        	{
        		this.Text = _resourceManager.GetString("SPOTSTAT_TXT_SIMSETTINGS");
        		_grpSimMode.Title = _resourceManager.GetString("SPOTSTAT_TXT_SIMMODE");
        		_lblSimTime.Text = _resourceManager.GetString("SPOTSTAT_TXT_SIMTIME");
        		_rdbSimulationOff.Text = _resourceManager.GetString("SPOTSTAT_TXT_SIMOFF");
        		_rdbSimulatedWeld.Text = _resourceManager.GetString("SPOTSTAT_TXT_SIMWELD");
        		_rdbInhibitedWeld.Text = _resourceManager.GetString("SPOTSTAT_TXT_SIMINHIBWELD");
        		_rdbWeldPosition.Text = _resourceManager.GetString("SPOTSTAT_TXT_SIMWELDPOS");
        		_grpGunSim.Title = _resourceManager.GetString("SPOTSTAT_TXT_SIMGUNMODE");
				_cbxNoGunClosing.Text = _resourceManager.GetString("SPOTSTAT_TXT_SIMGUNCLOSE");
        		_cbxNoPlateThickCheck.Text = _resourceManager.GetString("SPOTSTAT_TXT_SIMTHICKNESSCHECK");
        	}
        }
        
        /// <summary>
        /// Only removes the controller event handlers. The cached record handle stays open until
        /// Dispose.
        /// </summary>
        public void Deactivate()
        {
            Unsubscribe();
        }
	}
}
