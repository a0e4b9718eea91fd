/*
 * Hosts a spot-welding status screen inside a teach pendant view. The constructor loads the string
 * resources, and Install builds the spot system, hooks its global-state and ready events and opens
 * the status dialog. Activate and Deactivate turn controller subscriptions on and off as the view
 * gains or loses focus. The active view, the subscription flag and the dialog-closing flag are
 * shared state that keep subscribe, unsubscribe and cleanup from running twice. Controller
 * callbacks go through Invoke before touching controls, and the selected task name is static, so
 * it carries over from one instance of the view to the next.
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
    public class TpsViewSpotWelcome : SpotMasterDialog, DRAVEVIO.Robotics.Tps.Taf.ITpsViewActivation, DRAVEVIO.Robotics.Tps.Taf.ITpsViewSetup
    {
        /// <summary>
        /// Tracks which child screen is open; None means no status dialog is shown, so activation
        /// and controller callbacks leave it alone.
        /// </summary>
        private enum ActiveView
        {
            None = 0,
            Status = 1
        }

        private SpotSystem _spotSystem;
        private TpsResourceManager _resourceManager;
        private SpotViewStatus _spotViewStatus;
        private ActiveView _activeView;

        /// <summary>
        /// Only created when loading the string resources fails; it covers the view with the
        /// startup error text.
        /// </summary>
        private Panel _introPanel;
        /// <summary>
        /// Static so the task picked in the status screen is kept across view instances; Install
        /// only falls back to the first spot task while it is still null.
        /// </summary>
        private static string _selectedTask;

        /// <summary>
        /// True while OnSpotDialogClosing is attached to the status dialog, so Dispose only
        /// detaches a handler that is actually attached.
        /// </summary>
        private bool _isSubscribingDialogClosing;
        /// <summary>
        /// Copied from the global state at install and again on every execution-status change.
        /// </summary>
        private bool _isExecuting;
        /// <summary>
        /// Guards SubscribeToCtrl and UnsubscribeToCtrl so repeated activation or deactivation does
        /// not subscribe or unsubscribe the status screen twice.
        /// </summary>
        private bool _isSubscribingToController;

        public TpsViewSpotWelcome()
        {
            // Resets the static abort flag that Uninstall sets to true, so each new view starts
            // with it cleared.
            SpotSystem.AbortInit = false;
            try
            {
                // The catch below cannot use the resource manager, so its message is built from
                // literal text instead.
                _resourceManager = new TpsResourceManager(
                    "DRAVEVIO.Robotics.Processes.Spot.strings",
                    DRAVEVIO.Robotics.Taf.Base.TafAssembly.Load("SpotTexts.dll"));
            }
            catch (Exception exc)
            {
                TpsLabel errorLabel = new TpsLabel();
                errorLabel.Size = new System.Drawing.Size(540, 300);
                errorLabel.BackColor = System.Drawing.Color.LightSteelBlue;
                errorLabel.Location = new Point(50, 50);
                errorLabel.Font = TpsFont.Font14b;
                errorLabel.Text = "RobotWare Spot.\n An unexpected error occurred while starting up.\n\nClose view and check RobotWare Spot installation.\n\nError message: " +
                    exc.ToString();
                errorLabel.TextAlignment = ContentAlignment.TopCenter;
                errorLabel.WordWrap = true;

                // The panel spans the 640 by 390 view area and is brought to the front so the
                // error text sits above anything else in the view.
                _introPanel = new Panel();
                _introPanel.Size = new System.Drawing.Size(640, 390);
                _introPanel.Location = new Point(0, 0);
                _introPanel.BackColor = System.Drawing.Color.White;
                _introPanel.Controls.Add(errorLabel);
                Controls.Add(_introPanel);
                _introPanel.BringToFront();
            }
        }

        /// <summary>
        /// Fills the common unexpected-error template with the given text using invariant
        /// formatting and shows it with a hand icon.
        /// </summary>
        private void ShowErrorMessageBox(string message)
        {
            GTPUMessageBox.Show(Parent,
                null,
                String.Format(CultureInfo.InvariantCulture.NumberFormat,
                    _resourceManager.GetString("SPOT_MSGBOX_COMMON_UNEXPECTED"), message),
                _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
                MessageBoxIcon.Hand, MessageBoxButtons.OK);
        }

        /// <summary>
        /// Reads fresh global data, replaces any previous status dialog, hooks its Closing event,
        /// shows it and then subscribes it; _activeView is set first so SubscribeToCtrl sees the
        /// Status view.
        /// </summary>
        private void StartSpotStatusScreen()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                _activeView = ActiveView.Status;

                _spotSystem.GlobalState.UpdateGlobalData();

                if (_spotViewStatus != null)
                {
                    // An older status dialog is disposed first so only one is alive and receiving
                    // events.
                    _spotViewStatus.Dispose();
                    _spotViewStatus = null;
                }
                _spotViewStatus = new SpotViewStatus(_spotSystem, 
                    _resourceManager, 
                    _selectedTask, 
                    false);
                _spotViewStatus.Closing += new System.ComponentModel.CancelEventHandler(OnSpotDialogClosing);
                _isSubscribingDialogClosing = true;
                _spotViewStatus.ShowMe(this);
                // Runs last, so a subscription only happens once the dialog was created and shown
                // without throwing.
                SubscribeToCtrl();
            }
            catch (Exception exc)
            {
                // The view name is captured before resetting to None, so the message reports which
                // view failed to open, for example Status.
                string activeView = _activeView.ToString();
                _activeView = ActiveView.None;
                GTPUMessageBox.Show(Parent.Parent,
                    null,
                    String.Format(CultureInfo.InvariantCulture.NumberFormat, 
                    _resourceManager.GetString("SPOT_MSGBOX_TXT_ERROPENVIEW"),
                    activeView, exc.Message),
                    _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
                    MessageBoxIcon.Hand, MessageBoxButtons.OK);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        

        /// <summary>
        /// Subscribes the status screen only on the first call after an unsubscribe; the flag is
        /// set even when no view is active, so later calls do nothing until UnsubscribeToCtrl
        /// clears it.
        /// </summary>
        private void SubscribeToCtrl()
        {
            try
            {
                if (!_isSubscribingToController)
                {
                    if (_activeView == ActiveView.Status)
                    {
                        _spotViewStatus.Subscribe();
                    }
                    _isSubscribingToController = true;
                }
            }
            catch (Exception exc)
            {
                ShowErrorMessageBox(exc.ToString());
            }
        }

        /// <summary>
        /// Mirrors SubscribeToCtrl; before leaving the status screen it copies the task selected
        /// there into the static field, so the next status screen opens on the same task.
        /// </summary>
        private void UnsubscribeToCtrl()
        {
            try
            {
                if (_isSubscribingToController)
                {
                    if (_activeView == ActiveView.Status)
                    {
                        _spotViewStatus.Unsubscribe();
                        _selectedTask = SpotViewStatus.SelectedTask;
                    }
                    _isSubscribingToController = false;
                }
            }
            catch (Exception exc)
            {
                ShowErrorMessageBox(exc.ToString());
            }
        }

        /// <summary>
        /// Runs when the status dialog is closing: stops its controller subscription, closes and
        /// disposes the dialog and returns the view to None; on any exception the view is still
        /// reset to None so activation no longer touches the dialog.
        /// </summary>
        private void OnSpotDialogClosing(object sender, System.ComponentModel.CancelEventArgs args)
        {
            try
            {
                GTPUMasterDialog myDlg = (GTPUMasterDialog)sender;
                if (myDlg != null)
                {
                    UnsubscribeToCtrl();
                    // Detaching here and clearing the flag tells Dispose that no handler is left
                    // to remove.
                    myDlg.Closing -= new System.ComponentModel.CancelEventHandler(OnSpotDialogClosing);
                    _isSubscribingDialogClosing = false;
                    myDlg.CloseMe();
                    if (myDlg != null)
                    {
                        myDlg.Dispose();
                        myDlg = null;
                    }
                    _activeView = ActiveView.None;
                }
            }
            catch (Exception) 
            {
                _activeView = ActiveView.None;
            }
        }

        /// <summary>
        /// Invoke runs the handler on the control's UI thread and waits for it, and this only
        /// happens while the status screen is open.
        /// </summary>
        private void on_GlobalState_OperatingModeChanged(Object sender, EventArgs e)
        {
            if (_activeView == ActiveView.Status)
            {
                Invoke(new EventHandler(_onCtrlStatusChange), sender, e);
            }
        }

        /// <summary>
        /// The cached execution flag is refreshed on every change, even with no view open; only the
        /// forwarding to the UI thread depends on the status screen.
        /// </summary>
        private void GlobalState_ExecutionStatusChanged(Object sender, EventArgs e)
        {
            _isExecuting = _spotSystem.GlobalState.IsExecuting;
            if (_activeView == ActiveView.Status)
            {
                Invoke(new EventHandler(_onCtrlStatusChange), sender, e);
            }
        }

        private void _onCtrlStatusChange(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Updates the simulated icon through Invoke regardless of which screen is active.
        /// </summary>
        private void on_SimulatedChanged(Object sender, EventArgs e)
        {
            Invoke(new EventHandler(_invoke_SimulatedChanged), sender, e);
        }

        private void _invoke_SimulatedChanged(Object sender, EventArgs e)
        {
            SetIconSimulated(_spotSystem.GlobalState.IsSimulated);
        }

        /// <summary>
        /// Called when the view loses focus; only unsubscribes while a screen is open, shows the
        /// wait cursor during the call and swallows any exception.
        /// </summary>
        void DRAVEVIO.Robotics.Tps.Taf.ITpsViewActivation.Deactivate()
        {
            try
            {
                if (_activeView != ActiveView.None)
                {
                    Cursor previousCursor = Cursor.Current;
                    Cursor.Current = Cursors.WaitCursor;
                    UnsubscribeToCtrl();
                    Cursor.Current = previousCursor;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Called when the view regains focus: resubscribes, then reloads global data and redraws
        /// the status screen so it reflects changes made while the view was inactive.
        /// </summary>
        void DRAVEVIO.Robotics.Tps.Taf.ITpsViewActivation.Activate()
        {
            try
            {
                if (_activeView != ActiveView.None)
                {
                    Cursor previousCursor = Cursor.Current;
                    Cursor.Current = Cursors.WaitCursor;
                    SubscribeToCtrl();
                    if (_activeView == ActiveView.Status)
                    {
                        _spotSystem.GlobalState.UpdateGlobalData();
                        _spotViewStatus.UpdateAppearance();

                    }

                    Cursor.Current = previousCursor;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Sets the static abort flag; the constructor clears it again for the next view instance.
        /// </summary>
        public void Uninstall()
        {
            SpotSystem.AbortInit = true;
        }

        /// <summary>
        /// Builds the spot system, picks a default task, hooks the global events, sets the
        /// simulated icon and opens the status screen; any failure is shown in a message box.
        /// </summary>
        public bool Install(object sender, object data)
        {
            try
            {
                // Uses the resource manager loaded by the constructor, so Install relies on
                // construction having succeeded.
                _spotSystem = new SpotSystem(_resourceManager);
                if (_selectedTask == null)
                {
                    // The first entry of SpotTasks is cast to SpotTask and its name becomes the
                    // default task.
                    _selectedTask = ((SpotTask)_spotSystem.SpotTasks[0]).TaskName;
                }
                _isExecuting = _spotSystem.GlobalState.IsExecuting;
                _spotSystem.GlobalState.OperatingModeChanged += new System.EventHandler(on_GlobalState_OperatingModeChanged);
                _spotSystem.GlobalState.ExecutionStatusChanged += new System.EventHandler(GlobalState_ExecutionStatusChanged);
                _spotSystem.ReadyChanged += new System.EventHandler(_spotSystem_ReadyChanged);
                _spotSystem.GlobalState.SimulatedChanged += new EventHandler(on_SimulatedChanged);
                SetIconSimulated(_spotSystem.GlobalState.IsSimulated);
                StartSpotStatusScreen();
            }
            catch (System.Xml.XmlException exc)
            {
                // An XmlException is reported with the configuration-error text rather than the
                // generic startup text.
                GTPUMessageBox.Show(this,
                    null,
                    String.Format(CultureInfo.InvariantCulture.NumberFormat, 
                        _resourceManager.GetString("SPOTEXE_TXT_ERR_CONFIGERR"), exc.ToString()),
                    _resourceManager.GetString("SPOT_MSGBOX_CAPTION_STARTUPNOK"),
                    MessageBoxIcon.Hand, MessageBoxButtons.OK);
            }
            catch (Exception exc)
            {
                GTPUMessageBox.Show(this,
                    null,
                    String.Format(CultureInfo.InvariantCulture.NumberFormat, 
                        _resourceManager.GetString("SPOT_MSGBOX_TXT_STARTUPNOK"), exc.ToString()),
                    _resourceManager.GetString("SPOT_MSGBOX_CAPTION_STARTUPNOK"),
                    MessageBoxIcon.Hand, MessageBoxButtons.OK);
            }
            catch
            {
                // The parameterless catch has no exception object, so no detail text is inserted
                // into the template.
                GTPUMessageBox.Show(this,
                    null,
                    String.Format(CultureInfo.InvariantCulture.NumberFormat, _resourceManager.GetString("SPOT_MSGBOX_TXT_STARTUPNOK"), string.Empty),
                    _resourceManager.GetString("SPOT_MSGBOX_CAPTION_STARTUPNOK"),
                    MessageBoxIcon.Hand, MessageBoxButtons.OK);
            }

            // Returns true even when an error was shown above.
            return true;
        }

        private void _spotSystem_ReadyChanged(object sender, EventArgs e)
        {
            // Here the sender is the new ready value as a boolean; false shows the configuration
            // error. Ready before the status screen exists needs no update: the screen reads the
            // signals when it is built.
            if (_spotViewStatus != null && (bool)sender)
            {
                Invoke(new EventHandler(_spotViewStatus.UpdateSignalApperance), sender, e);
            }
            else if (!(bool)sender)
            {
                // The configuration-error box is also shown through Invoke, so it runs on the UI
                // thread even when the status screen does not exist yet.
                Invoke(new EventHandler((sender_, e_) =>
                    {
                        GTPUMessageBox.Show(this,
                            null,
                            _resourceManager.GetString("SPOTEXE_TXT_ERR_CONFIGERR"));
                    }));
            }
        }

        /// <summary>
        /// Releases in order: subscriptions, status dialog, intro panel, then the spot system with
        /// its four handlers, and finally drops the resource manager; the IsDisposed check keeps a
        /// second call from repeating the cleanup.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            try
            {
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        // Unsubscribing before disposing lets the status screen hand its selected
                        // task to the static field.
                        UnsubscribeToCtrl();
                        if (_spotViewStatus != null)
                        {
                            if (_isSubscribingDialogClosing)
                            {
                                // Only removed while still attached; OnSpotDialogClosing already
                                // detaches it and clears the flag when the dialog closes.
                                _spotViewStatus.Closing -= new System.ComponentModel.CancelEventHandler(OnSpotDialogClosing);
                            }
                            _spotViewStatus.Dispose();
                            _spotViewStatus = null;
                        }
                        if (_introPanel != null)
                        {
                            _introPanel.Dispose();
                            _introPanel = null;
                        }
                        if (_spotSystem != null)
                        {
                            // Each handler added in Install is removed before disposing, so the
                            // spot system's events hold no delegates pointing back to this view.
                            _spotSystem.GlobalState.OperatingModeChanged -= new System.EventHandler(on_GlobalState_OperatingModeChanged);
                            _spotSystem.GlobalState.ExecutionStatusChanged -= new System.EventHandler(GlobalState_ExecutionStatusChanged);
                            _spotSystem.ReadyChanged -= new System.EventHandler(_spotSystem_ReadyChanged);
                            _spotSystem.GlobalState.SimulatedChanged -= new EventHandler(on_SimulatedChanged);
                            _spotSystem.Dispose();
                            _spotSystem = null;
                        }
                        if (_resourceManager != null)
                        {
                            _resourceManager = null;
                        }
                    }
                    base.Dispose(disposing);
                }
            }
            catch(Exception exc)
            {
                // Needs the resource manager, which is cleared after the spot system is disposed,
                // so it is still there for an error from any step before.
                GTPUMessageBox.Show(Parent.Parent,
                    null,
                    _resourceManager.GetString("SPOT_MSGBOX_TXT_CLOSINGDOWN") + exc.Message,
                    _resourceManager.GetString("SPOT_MSGBOX_CAPTION_APPLICATIONERROR"),
                    MessageBoxIcon.Hand, MessageBoxButtons.OK);
            }
        }
    }
}
