/*
 * Lists system facts of the robot controller in a two-column property and value list each time the
 * form is activated. Activate reads the controller's system.xml, deserializes it into
 * SystemProperties and reads the SW_APP_VERSION RAPID data. From these it adds rows for the name,
 * path, versions, system type and serial number, then one row per option of the control module and
 * the drive modules. The Return menu item closes the form, and Deactivate does nothing.
 */
namespace DRAVEVIO.Robotics.Processes.Spot
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using System.ComponentModel;
	using DRAVEVIO.Robotics.Tps.Resources;
	using DRAVEVIO.Robotics.Tps.Windows.Forms;
    using System.Xml;
    using System.IO;
    using DRAVEVIO.Robotics.Taf.Base;
    using DRAVEVIO.Robotics.Controllers.RapidDomain;


    public class SpotInfo : TpsForm, ITacActivation
    {
        #region Variables

        /// <summary>
        /// Disposed in Dispose when it is set.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem returnMI;
        private System.Windows.Forms.ListView _lsvInfo;
        private System.Windows.Forms.ColumnHeader property;
        private System.Windows.Forms.ColumnHeader value;
		private SpotSystem _spotSystem;

		private TpsResourceManager _resourceMgr;
        #endregion
        #region Constructors

        /// <summary>
        /// InitializeComponent runs before the fields are stored, so it must not use _spotSystem or
        /// _resourceMgr.
        /// </summary>
        public SpotInfo(SpotSystem spotSystem, TpsResourceManager _resources)
        {
            #region Code

            InitializeComponent();
            _spotSystem = spotSystem;
			_resourceMgr = _resources;

            #endregion
        }

        #endregion
        #region Callbacks

        /// <summary>
        /// Closes the form when its Return menu item is clicked.
        /// </summary>
        private void returnMI_Click(object sender, System.EventArgs e)
        {
            #region Code

            CloseMe();

            #endregion
        }

        #endregion
        #region Cleanup

        protected override void Dispose(bool disposing)
        {
            #region Code

            // Checks that this resource has not been disposed.
            // Note: that this method can be called multiple times
            // by other methods. For example, both {Finalize)} and 
            // {IDispose.Dispose()} call this method.
            if (IsDisposed) return;

            try
            {
                // We are being called by {IDispose.Dispose()}
                // Note: disposing is true if the method was called from
                // IDispose.Dispose() and false if it was called from 
                // finalize. If the method was called from finalize, there 
                // is no guarantee that any managed resources are still 
                // allocated. NO managed objects should therefore be 
                // referenced if disposing is false. Otherwise they will
                // also be released.
                if (disposing)
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
            }
            finally
            {
                // In a finally block so the base form is disposed even if disposing the components
                // throws.
                base.Dispose(disposing);
            }

            #endregion
        }

        #endregion
        private void InitializeComponent()
        {
            #region Code

            this.returnMI = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
            this._lsvInfo = new System.Windows.Forms.ListView();
            this.property = new System.Windows.Forms.ColumnHeader();
            this.value = new System.Windows.Forms.ColumnHeader();
          
            this.SuspendLayout();

            this.returnMI.Checked = false;
            this.returnMI.DockToRight = true;
            this.returnMI.Enabled = true;
            this.returnMI.Image = null;
            this.returnMI.ImageSelected = null;
            this.returnMI.Index = 0;
            this.returnMI.Pressed = false;
            this.returnMI.Text = "Return";
            this.returnMI.Width = 128;
            this.returnMI.Click += new System.EventHandler(this.returnMI_Click);

            this._lsvInfo.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                    this.property,
                    this.value});
            this._lsvInfo.FullRowSelect = true;
            this._lsvInfo.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._lsvInfo.Location = new System.Drawing.Point(12, 39);
            this._lsvInfo.Name = "_lsvInfo";
            this._lsvInfo.Size = new System.Drawing.Size(613, 288);
            this._lsvInfo.TabIndex = 2;
            this._lsvInfo.View = System.Windows.Forms.View.Details;

            this.property.Text = "Property";
            this.property.Width = 200;
            this.value.Text = "Value";
            this.value.Width = 380;

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this._lsvInfo);
            MainMenu.MenuItems.Add(returnMI);
            this.Size = new System.Drawing.Size(640, 390);
            this.Text = "RobotWare Spot - System info";
            
            this.Controls.SetChildIndex(this._lsvInfo, 0);

            this.ResumeLayout(false);

            #endregion
        }

        /// <summary>
        /// Each activation clears the list and fills it again, so every row is listed once.
        /// </summary>
        void ITacActivation.Activate()
        {
            #region Code
            XmlDocument doc = new XmlDocument();
            string serverPath = Path.Combine(
                SpotSystem.Controller.FileSystem.GetEnvironmentVariableValue("SYSTEM"),
                "system.xml");
            string clientPath = Path.Combine("temp", "system.xml");
            // On Windows CE the file is first copied from the controller's system directory into a
            // local temp path and loaded from there; on any other platform the system path is
            // loaded directly.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                SpotSystem.Controller.FileSystem.GetFile(serverPath, clientPath);
                doc.Load(clientPath);
            }
            else
            {
                doc.Load(serverPath);
            }

            // The whole document text is deserialized into the SystemProperties object, which
            // supplies most of the row values.
            SystemProperties sysProp = (SystemProperties)SpotXMLHelper.DeserializeObject<SystemProperties>(doc.InnerXml);
            Rapid rap = SpotSystem.Controller.Rapid;
            // This RAPID data object is disposed in the finally below, after its value has been
            // read.
            RapidData rapidData = rap.GetRapidData("SW_APP_VERSION");

            try
            {
                _lsvInfo.Items.Clear();
                _lsvInfo.Items.Add(new System.Windows.Forms.ListViewItem(
                    new string[] { _resourceMgr.GetString("SPOT_TXT_SYSTEMNAME"),
                                   sysProp.SystemName }));
                _lsvInfo.Items.Add(new System.Windows.Forms.ListViewItem(
                   new string[]{_resourceMgr.GetString("SPOT_TXT_PATH"),
                                   SpotSystem.Controller.FileSystem.GetEnvironmentVariableValue("SYSTEM")}));
                // Only the first entry of UsedMedia is shown as the RobotWare version.
                _lsvInfo.Items.Add(new System.Windows.Forms.ListViewItem(
                   new string[]{_resourceMgr.GetString("SPOT_TXT_RWVERSION"),
                                   sysProp.UsedMedia[0].version.ToString()}));
                // The RAPID value is shown with surrounding double quotes trimmed, so a string
                // value stored as "abc" appears as abc.
                _lsvInfo.Items.Add(new System.Windows.Forms.ListViewItem(
                   new string[]{_resourceMgr.GetString("SPOT_TXT_SPOTVERSION"),
                   rapidData.Value.ToString().Trim('"')}));
                _lsvInfo.Items.Add(new System.Windows.Forms.ListViewItem(
                   new string[]{_resourceMgr.GetString("SPOT_TXT_SYSTEMTYPE"),
                                   _spotSystem.SystemType.ToString()}));
                _lsvInfo.Items.Add(new System.Windows.Forms.ListViewItem(
                   new string[]{_resourceMgr.GetString("SPOT_TXT_SERIAL"), sysProp.SerialNo}));
            }
            finally
            {
                // Disposal runs even if building a row throws, so the RAPID data is released on
                // both paths.
                if (rapidData != null)
                {
                    rapidData.Dispose();
                }
            }
            // Adds one row per control module option, each with the same localized label and the
            // option's description.
            foreach (Option opt in sysProp.ControlModule)
            {
                _lsvInfo.Items.Add(new System.Windows.Forms.ListViewItem(
                   new string[]{_resourceMgr.GetString("SPOT_TXT_CONTROLMODULEOPT"), opt.descr}));
            }
            // Drive module option labels start with the module name, then a space and the
            // localized option word; a module named DM1 gives "DM1 " followed by that word.
            foreach (SystemPropertiesDriveModule module in sysProp.DriveModule)
            {
	            foreach (Option opt in module.Option)
	            {
	                _lsvInfo.Items.Add(new System.Windows.Forms.ListViewItem(
	                   new string[] {module.Name + " " + _resourceMgr.GetString("SPOT_TXT_OPTION"),
	                                   opt.descr }));
	            }
            }	
            // The design-time header texts are replaced with localized ones on each activation.
            _lsvInfo.Columns[0].Text = _resourceMgr.GetString("SPOT_TXT_PROPERTY");
            _lsvInfo.Columns[1].Text = _resourceMgr.GetString("SPOT_TXT_VALUE");
            doc = null;

            #endregion
        }

        /// <summary>
        /// Nothing is released here, so the list keeps its rows until the next Activate clears
        /// them.
        /// </summary>
        void ITacActivation.Deactivate()
        {
            #region Code
            #endregion
        }
    }
}
