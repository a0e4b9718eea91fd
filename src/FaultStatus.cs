using System;
using System.Globalization;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Controllers.EventLogDomain;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Controls;
using GroupBox = DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox;
using PictureBox = DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox;

namespace DRAVEVIO.Robotics.Processes.Spot

{
    /// <summary>
    /// A process fault status control panel.
    /// </summary>
    internal class FaultStatus : TpsControl
    {
        #region Variables

        /// <summary>
        /// TpsResourceManger reference.
        /// </summary>
        private TpsResourceManager _resourceManager;
        /// <summary>
        /// SpotSystem Object reference
        /// </summary>
        private SpotSystem _spotSystem;
        /// <summary>
        /// ViewError object reference for showing list of Fault
        /// </summary>
        private SpotViewWeldFault _spotViewWeldFault;

        /// <summary>
        /// GroupBox title for the control.
        /// </summary>
        private GroupBox _groupBox;
        /// <summary>
        /// Show Fault header
        /// </summary>
        private TpsLabel _lblFaultStatus;
        /// <summary>
        /// Set/Fault output value.
        /// </summary>
        private TpsLabel _lblFaultStatusValue;
        /// <summary>
        /// the current fault icon type
        /// </summary>
        private PictureBox _iconErrType;
        /// <summary>
        /// Button to be clicked in order to open Fault view
        /// </summary>
        private TpsCtrlPicButtonEx _btnFaultStatus;
        /// <summary>
        /// flag variable to check subsribtion of dialog_cose event
        /// </summary>
        private bool _isSubscribingDialogClosing;
        /// <summary>
        /// Current Error header
        /// </summary>
        private string _currFault = string.Empty;
        /// <summary>
        /// current Fault Type
        /// </summary>
        private string _currFaultType = string.Empty;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the FaultStatus class.
        /// </summary>
        /// <param name="spotSys">The spot system to be used for view.</param>
        /// <param name="resourceManager">A resource manager.</param>        
        public FaultStatus(SpotSystem spotSys, TpsResourceManager resourceManager)
        {
            // Both references must be assigned before InitializeComponent, which reads the
            // resource manager for titles and images.
            _spotSystem = spotSys;
            _resourceManager = resourceManager;
            InitializeComponent();
            //GUI has to be updated since EvtExecStateChanged may not be called if 
            //system not is in motors on state
            this.UpdateGui();

        }

        /// <summary>
        /// Initializes the forms contents excluding layout.
        /// </summary>
        private void InitializeComponent()
        {
            _groupBox = new GroupBox();
            _lblFaultStatus = new TpsLabel();
            _lblFaultStatusValue = new TpsLabel();
            _iconErrType = new PictureBox();
            _btnFaultStatus = new TpsCtrlPicButtonEx();

            //_groupBox
            _groupBox.Size = new System.Drawing.Size(265, 88);
            _groupBox.Title = this._resourceManager.GetString("SPOTSTAT_TXT_PROCESSEVTLOG");
            _groupBox.Controls.Add(_lblFaultStatus);
            _groupBox.Controls.Add(_lblFaultStatusValue);
            _groupBox.Controls.Add(_btnFaultStatus);
            _groupBox.Controls.Add(_iconErrType);

            //_label
            _lblFaultStatus.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font10b;
            _lblFaultStatus.Location = new System.Drawing.Point(75, 40);
            _lblFaultStatus.Size = new System.Drawing.Size(115, 20);
            //_rightValue
            _lblFaultStatusValue.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font10b;
            _lblFaultStatusValue.Location = new System.Drawing.Point(40, 40);
            _lblFaultStatusValue.Size = new System.Drawing.Size(35, 20);

            //_iconErrType
            _iconErrType.Location = new System.Drawing.Point(15, 40);
            _iconErrType.Size = new System.Drawing.Size(16, 16);

            //_btnFaultStatus
            _btnFaultStatus.Location = new System.Drawing.Point(195, 28);
            _btnFaultStatus.Size = new System.Drawing.Size(48, 48);
            _btnFaultStatus.UpImage = _resourceManager.GetImage("Data_up48.png");
            _btnFaultStatus.DownImage = _resourceManager.GetImage("Data_dn48.png");

            // Init btnFaultStatus_Clicked event
            _btnFaultStatus.Click += new EventHandler(btnFaultStatus_Clicked);

            //Add the group box to the form
            this.Controls.Add(_groupBox);
            this.BackColor = System.Drawing.Color.White;
            this.Size = new System.Drawing.Size(265, 88);
        }

        /// <summary>
        /// Handles the Click event of the fault status button
        /// </summary>
        /// <param name="sender">The Object which send the event</param>
        /// <param name="e">Arguments containing event data</param>
        private void btnFaultStatus_Clicked(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                // A view left over from an earlier click is unsubscribed and disposed before a new
                // one is made, so only one fault view exists at a time.
                if (_spotViewWeldFault != null)
                {
                    UnsubscribeDialogClosing();
                    _spotViewWeldFault.Dispose();
                    _spotViewWeldFault = null;
                }

                // A new view is built on every click, so it reads the fault list at the moment the
                // button is pressed.
                _spotViewWeldFault = new SpotViewWeldFault(_spotSystem, _resourceManager);
                SubscribeDialogClosing();
                // The view is shown on the grandparent control, so this panel must sit two levels
                // deep in a parent chain when clicked.
                _spotViewWeldFault.ShowMe(this.Parent.Parent);
            }
            catch (Exception exception)
            {
                // error while reading data etc, use an informative error message
                GTPUMessageBox.Show(this.Parent.Parent, null,
                    string.Format(CultureInfo.InvariantCulture.NumberFormat,
                    _resourceManager.GetString("SPOT_MSGBOX_TXT_ERROPENVIEW"),
                    exception.Message),
                    _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), MessageBoxIcon.Error,
                    MessageBoxButtons.OK);
            }
            finally
            {
                // Runs on success and on failure, so the wait cursor never stays after the click.
                Cursor.Current = Cursors.Default;
            }
        }


        /// <summary>
        /// Handles the closing dialog event.
        /// Frees resources and closes the dialog.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void OnFaultDialogClosing(object sender,
                System.ComponentModel.CancelEventArgs args)
        {
            // The cast throws if the sender is not a GTPUMasterDialog, so this handler must only
            // be attached to such dialogs.
            GTPUMasterDialog dlg = (GTPUMasterDialog)sender;
            if (dlg != null)
            {
                dlg.Closing -= new CancelEventHandler(OnFaultDialogClosing);
                // The flag is cleared here so a later UnsubscribeDialogClosing does not try to
                // detach again.
                _isSubscribingDialogClosing = false;
                // The dialog is closed and disposed inside its own Closing handler; the field
                // still refers to it until the next click or Dispose.
                dlg.CloseMe();
                if (dlg != null)
                {
                    dlg.Dispose();
                    dlg = null;
                }
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// Update the widgets with available data
        /// </summary>
        internal void UpdateGui()
        {
            try
            {
                // Data is fetched before drawing so the labels show the fault just read; an
                // exception from either step is only written to debug output.
                UpdateFaultData();
                UpdateFaultGui();
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception.Message);
            }
        }
        /// <summary>
        /// Update the Fault with available data
        /// </summary>
        internal void UpdateFaultData()
        {
            try
            {
                // Task data is refreshed only when not yet marked updated, to avoid reading it
                // again on every call.
                if (!SpotViewStatus.SelectedSpotTask.Updated)
                {
                    SpotViewStatus.SelectedSpotTask.UpdateTaskData();
                }
                _currFault = SpotViewStatus.SelectedSpotTask.CurrentFault;
                _currFaultType = SpotViewStatus.SelectedSpotTask.CurrentFaultType;
            }
            catch (Exception)
            {
                // Rethrown so UpdateGui can catch it; the stored fault fields then keep their
                // previous values.
                throw;
            }
        }

        /// <summary>
        /// Update the GUI control with available data 
        /// </summary>
        internal void UpdateFaultGui()
        {
            // An empty fault string clears the value label and selects the green OK state below.
            AddLabelText(_lblFaultStatusValue, _currFault);
            if (!string.IsNullOrEmpty(_currFault))
            {
                // Set to red and fault
                _lblFaultStatusValue.ForeColor = System.Drawing.Color.Red;
                _lblFaultStatus.ForeColor = System.Drawing.Color.Red;
                this._lblFaultStatus.Text = this._resourceManager.GetString("SPOTSTAT_TXT_PROCESSFAULT");
                
                // The type is compared exactly with "Warning" and "Error"; any other type leaves
                // the previous icon in place.
                if (_currFaultType == "Warning")
                    _iconErrType.Image = _resourceManager.GetImage("spotWarningSign32.png");
                else if (_currFaultType == "Error")
                    _iconErrType.Image = _resourceManager.GetImage("spotErrorSign32.png");
                
                // Stretching fits the 32-pixel sign images into the 16 by 16 icon box.
                _iconErrType.SizeMode = PictureBoxSizeMode.StretchImage;
            }
            else
            {
                // Set to green and OK!
                _lblFaultStatus.ForeColor = System.Drawing.Color.Green;
                // Only the header label turns green; the value label keeps its last colour, but
                // its text is empty here.
                this._lblFaultStatus.Text = this._resourceManager.GetString("SPOTSTAT_TXT_PROCESSOK");
                _iconErrType.Image = _resourceManager.GetImage("kalle.gif");
            }
        }
        /// <summary>
        /// Update the Fault with available data
        /// </summary>
        internal void UpdateGui(object sender, EventArgs e)
        {
            try
            {
                // Redraws from the stored fault fields without fetching data again, matching the
                // EventHandler signature so it can be attached to events.
                UpdateFaultGui();
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception.Message);
            }
        }
        /// <summary>
        /// Method for updating the lable if the new text is diffrent compared
        /// to old one.
        /// </summary>
        /// <param name="lbl">Label to update</param>
        /// <param name="newText">The new text to be set to the label.</param>
        internal static void AddLabelText(TpsLabel lbl, string newText)
        {
            try
            {
                // The text is set only when it changes, which avoids redrawing the label when the
                // fault is unchanged.
                if (lbl.Text != newText)
                {
                    lbl.Text = newText;
                }
            }
            catch (Exception)
            {
            }
        }


        #endregion 

        #region Local helper methods

        /// <summary>
        /// Method for subscribing controller DialogClosing event. 
        /// </summary>
        private void SubscribeDialogClosing()
        {
            // The flag guards against adding the same handler twice through this method.
            if (!_isSubscribingDialogClosing)
            {
                _spotViewWeldFault.Closing += new CancelEventHandler(OnFaultDialogClosing);
                _isSubscribingDialogClosing = true;
            }
        }

        /// <summary>
        /// Method for unsubscribing controller DialogClosing event.
        /// </summary>
        private void UnsubscribeDialogClosing()
        {
            if (_isSubscribingDialogClosing)
            {
                _spotViewWeldFault.Closing -= new CancelEventHandler(OnFaultDialogClosing);
                _isSubscribingDialogClosing = false; 
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; 
        /// <c>false</c> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check lets Dispose be called more than once without disposing
            // children again.
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    if (_btnFaultStatus != null)
                    {
                        //Unsubscribe the btnFaultStatus_Clicked Click event 
                        _btnFaultStatus.Click -= new EventHandler(btnFaultStatus_Clicked);
                    }

                    if (_groupBox != null)
                    {
                        // Child controls are disposed by index while the loop reads Controls.Count
                        // again on each pass.
                        for (int i = 0; i < _groupBox.Controls.Count; i++)
                        {
                            if (_groupBox.Controls[i] != null)
                            {
                                _groupBox.Controls[i].Dispose();
                            }

                        }
                        _groupBox.Dispose();
                        _groupBox = null;
                    }
                    _lblFaultStatus = null;
                    _lblFaultStatusValue = null;
                    _btnFaultStatus = null;

                    // The fault view is unsubscribed before disposal so its Closing event cannot
                    // call back into this disposed panel.
                    if (_spotViewWeldFault != null)
                    {
                        UnsubscribeDialogClosing();
                        _spotViewWeldFault.Dispose();
                        _spotViewWeldFault = null;
                    }

                    _spotSystem = null;
                    _resourceManager = null;
                }
                // Base disposal runs only on the first call, after the managed fields are
                // released.
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
