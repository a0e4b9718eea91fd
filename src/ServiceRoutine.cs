/*
 * Starts, resumes and recovers RAPID service routines on a controller task from the pendant UI,
 * with a chain of message-box callbacks. Start either cancels a service routine already running on
 * the task or runs restartServiceRoutine through Invoke, and CheckActiveRoutine offers to resume a
 * service routine that is already active. restartServiceRoutine first runs checkBeforeStart, then
 * resumes execution with rapid.Start or calls the routine from its start; a result of not started
 * or not moved opens a dialog whose callback sets the regain mode and runs restartServiceRoutine
 * again. The fields _taskName, _routineName, _regainMode and _restartRoutine carry the state
 * between these steps, so each caller sets them before invoking the restart. Controller objects
 * are fetched fresh on each call and disposed in finally blocks.
 */
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.Discovery;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using System;
using System.Text;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Controllers.ConfigurationDomain;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.EventLogDomain;
using DRAVEVIO.Robotics.Controllers.EventLogDomain.Category;
using DRAVEVIO.Robotics.Controllers.FileSystemDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain.Exceptions;
using System.Windows.Forms;
using System.Collections;
using System.Globalization;

namespace DRAVEVIO.Robotics.Processes.Spot
{
    /// <summary>
    /// Represents the service routine.
    /// </summary>
    public class ServiceRoutine : TpsControl
    {

        #region private field
        TpsResourceManager _resourceManager;
        /// <summary>
        /// Handle of the open active-routine dialog; while it is non-null, CheckActiveRoutine shows
        /// no second dialog, and callbackActiveRoutine and Dispose set it back to null.
        /// </summary>
        Control _activRoutineMsg;
        string _taskName = string.Empty;        // the task for start the service routine
        string _routineName = string.Empty;     // name of service routine
        /// <summary>
        /// Regain mode passed to rapid.Start or task.CallRoutine on the next restart; Start and
        /// every callback set it before invoking restartServiceRoutine.
        /// </summary>
        RegainMode _regainMode;
        /// <summary>
        /// True selects resuming execution through rapid.Start, false selects calling _routineName
        /// from its beginning on _taskName.
        /// </summary>
        bool _restartRoutine;
        #endregion


        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceRoutine"/> class with the specified resource manager.
        /// </summary>
        /// <param name="manager">A resource manager for the application.</param>
        public ServiceRoutine(TpsResourceManager manager)
        {
            _resourceManager = manager;
        }

        #endregion


        #region public methods

        /// <summary>
        /// send sychnronous invoke to restart service routine
        /// </summary>
        /// <param name="taskName">task name</param>
        /// <param name="routineName">routine name</param>
        public void Start(string taskName, string routineName)
        {
            //setting unitnames
            Controller controller = null;
            Rapid rapid = null;
            Task task = null;

            try
            {
                controller = SpotSystem.Controller;
                rapid = controller.Rapid;
                task = rapid.GetTask(taskName);

                // Stored because checkBeforeStart and restartServiceRoutine take no task parameter
                // and fetch the task again by this name.
                _taskName = taskName;

                #region first check for active service routines
                // If the task is already in service-routine mode, Start only cancels that routine,
                // and nothing new is started in this branch.
                if (task.ExecutionType == ExecutionType.ServiceRoutine)
                {
                    task.CancelRoutine();
                }
                else
                {
                    // restartServiceRoutine reads these fields instead of parameters, so they must
                    // be set before the Invoke; false here selects the CallRoutine path with
                    // regain mode None.
                    _routineName = routineName;
                    _regainMode = RegainMode.None;
                    _restartRoutine = false;
                    // Invoke runs the restart synchronously on this control's UI thread;
                    // exceptions raised inside restartServiceRoutine are handled there and do not
                    // reach the catch blocks below.
                    Invoke(new EventHandler(restartServiceRoutine));
                }
                #endregion
            }
            catch (ArgumentException ex)
            {
                // task is still null when SpotSystem.Controller, Rapid or GetTask threw, so
                // nothing is cancelled in that case.
                if (task != null) task.CancelRoutine();
                GTPUMessageBox.Show(Parent, null, string.Format(NumberFormatInfo.InvariantInfo,
                    _resourceManager.GetString("SPOT_MSGBOX_TXT_STARTSERVICEROUTINE"), ex.ToString()),
                    _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
                    MessageBoxIcon.Error,
                    MessageBoxButtons.OK);
            }
            catch (Exception ex)
            {
                if (task != null) task.CancelRoutine();
                GTPUMessageBox.Show(Parent, null, string.Format(NumberFormatInfo.InvariantInfo,
                    _resourceManager.GetString("SPOT_MSGBOX_TXT_STARTSERVICEROUTINE"), ex.ToString()),
                    _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
                    MessageBoxIcon.Error,
                    MessageBoxButtons.OK);
            }
            finally
            {
                // The task and Rapid objects are disposed on every exit; the controller reference
                // is only dropped.
                if (task != null) task.Dispose();
                task = null;

                if (rapid != null) rapid.Dispose();
                rapid = null;

                controller = null;
            }
        }
        /// <summary>
        /// check active service routine 
        /// </summary>
        /// <param name="spotTasks">task list</param>
        public void CheckActiveRoutine(ArrayList spotTasks)
        {

            try
            {
                bool found = false;

                // visible MessageBox if any service routine is active.
                foreach (SpotTask task in spotTasks)
                {
                    // Only the first task found in service-routine mode gets a prompt, and none is
                    // shown while a previous prompt is still open; the task goes in as the box
                    // state so callbackActiveRoutine can cancel that task.
                    if (task.ExecutionType == ExecutionType.ServiceRoutine && _activRoutineMsg == null)
                    {
                        GTPUMessageBox.Show(Parent, new MessageBoxEventHandler(callbackActiveRoutine), _resourceManager.GetString("SPOT_MSGBOX_TXT_ACTIVEROUTINE"), _resourceManager.GetString("SPOT_MSGBOX_CAPTION_ACTIVEROUTINE"), _resourceManager.GetImage("tpu-waringSign32.gif"), new string[2] { _resourceManager.GetString("COMMON_TXT_YES"), _resourceManager.GetString("COMMON_TXT_NO") }, out _activRoutineMsg, false, task);
                        // Remembered so a Yes answer checks the same task in checkBeforeStart.
                        _taskName = task.TaskName;
                        found = true;
                        break;
                    }

                }

                // found is true only when the dialog was created in this call, so _activRoutineMsg
                // is set here.
                if (found) _activRoutineMsg.BringToFront();

            }
            catch (Exception)
            {
                /* do nothing. catch and show error message is not support by this method */
            }

        }

        #endregion


        #region private methods

        /// <summary>
        /// check if tool is lost, if mechanical unit has Resolution Bits Lost
        /// </summary>
        private bool checkBeforeStart()
        {
            // Returns true only when the program pointer has a module, every mechanical unit is
            // calibrated and the controller is in MotorsOn; each failed check shows its own error
            // box and returns false.
            bool checkOk = false;

            Controller controller = null;
            Rapid rapid = null;
            Task task = null;
            // check ResolutionBitsLost
            MotionSystem motionSystem = null;
            MechanicalUnitCollection mechUnits = null;
            bool isCalibrated = true;

            string module;
            int i;
            int n;
            int j;

            try
            {
                module = string.Empty;

                controller = SpotSystem.Controller;
                rapid = controller.Rapid;
                task = rapid.GetTask(_taskName);
                // Reading the program pointer can throw, for example when no pointer is set, and
                // that case is handled like an empty module name.
                try
                {
                    module = task.ProgramPointer.Module;
                }
                catch (Exception)  //IGNORE_EXCEPTION
                {
                    //ignore exception and just pass on the empty name of module
                    module = string.Empty;
                }

                //check rpp, is toll lost if rpp empty
                if (string.IsNullOrEmpty(module))
                {
                    GTPUMessageBox.Show(Parent, null,
                            _resourceManager.GetString("VIEWPROD_TXT_NONEPP"),
                                _resourceManager.GetString("SPOT_MSGBOX_CAPTION_APPLICATIONERROR"),
                            MessageBoxIcon.Error,
                            MessageBoxButtons.OK);
                    return false;
                }

                // check, is resolution lost
                isCalibrated = true;
                motionSystem = controller.MotionSystem;
                mechUnits = motionSystem.GetMechanicalUnits();
                // The loop goes through every unit, so any single uncalibrated unit makes
                // isCalibrated false.
                for (i = 0; i < mechUnits.Count; i++)
                {
                    if (!mechUnits[i].IsCalibrated)
                    {
                        isCalibrated = false;
                    }
                }

                //show TpsMessageBox if mechanical unit has ResolutionBitsLost
                if (!isCalibrated)
                {
                    GTPUMessageBox.Show(Parent, null,
                        _resourceManager.GetString("VIEWCAL_TXT_MECHUNIT_NOTCALIBRATED"),
                        _resourceManager.GetString("SPOT_MSGBOX_CAPTION_APPLICATIONERROR"),
                        MessageBoxIcon.Error,
                        MessageBoxButtons.OK);

                    //exit without star the service routine
                    return false;
                }
                else if (!controller.State.Equals(ControllerState.MotorsOn))
                {
                    // state is not MotorsOn
                    GTPUMessageBox.Show(Parent, null,  
                        _resourceManager.GetString("COMMON_TXT_STATEMOFF"),
                        _resourceManager.GetString("SPOT_MSGBOX_CAPTION_APPLICATIONERROR"),
                        MessageBoxIcon.Error,
                        MessageBoxButtons.OK);
                    return false;
                }
                else
                {
                    checkOk = true;
                }

                return checkOk;
            }
            catch (Exception)
            {
                // Rethrown unchanged; restartServiceRoutine catches it and shows the
                // unexpected-error box, and the finally block still disposes everything.
                throw;
            }
            finally
            {
                // Each mechanical unit in the collection is disposed, from the last index to the
                // first, before the motion system is released; the early returns above also pass
                // through here.
                if (mechUnits != null)
                {
                    n = mechUnits.Count;

                    // dispose all unit in Collections
                    for (j = n - 1; j >= 0; j--)
                    {
                        mechUnits[j].Dispose();
                    }
                }

                mechUnits = null;

                if (motionSystem != null)
                {
                    motionSystem.Dispose();
                }

                motionSystem = null;

                if (task != null) task.Dispose();
                task = null;

                if (rapid != null) rapid.Dispose();
                rapid = null;

                controller = null;
            }
        }
        /// <summary>
        /// Buttons are recognised by comparing their text with the localized resource strings. Yes
        /// resumes the interrupted routine through rapid.Start, first with regain mode None; any
        /// other answer cancels the service routine on the SpotTask passed as the box state.
        /// </summary>
        private void callbackActiveRoutine(object sender, MessageBoxEventArgs e)
        {
            if (e.ButtonText == _resourceManager.GetString("COMMON_TXT_YES"))
            {
                //as first try the run-from-here command
                _regainMode = RegainMode.None;
                _restartRoutine  = true;
                Invoke(new EventHandler(restartServiceRoutine), new object[] { sender, e });
            }
            else
            {
                ((SpotTask)e.State).CancelServiceRoutine();
            }

            // Clearing the handle lets a later CheckActiveRoutine call show the prompt again.
            if (_activRoutineMsg != null) _activRoutineMsg.Dispose();
            _activRoutineMsg = null;
        }
        /// <summary>
        /// Yes retries with RegainFromRoutine and keeps the current _restartRoutine choice. No
        /// opens a second dialog that asks how to handle the path, and any other answer does
        /// nothing. The box shown for NotStartedAtBreakpoint has no No button, so only Yes acts on
        /// it.
        /// </summary>
        private void callbackRegainPath(object sender, MessageBoxEventArgs e)
        {
            if (e.ButtonText == _resourceManager.GetString("COMMON_TXT_YES"))
            {
                //try the regainFromRoutine-command
                _regainMode = RegainMode.RegainFromRoutine;
                Invoke(new EventHandler(restartServiceRoutine), new object[] { sender, e });
            }
            else if (e.ButtonText == _resourceManager.GetString("COMMON_TXT_NO"))
            {
                Control msg = null;
                // The state handed on is null when this box was opened by restartServiceRoutine;
                // callbackClearPath does not read it.
                GTPUMessageBox.Show(Parent, new MessageBoxEventHandler(callbackClearPath),
                    _resourceManager.GetString("VIEWRCO_TXT_REGAINWARNINGMSG"), _resourceManager.GetString("VIEWRCO_TXT_REGAINMSGTITLE"),
                    _resourceManager.GetImage("tpu-information32.gif"),
                    new String[] { _resourceManager.GetString("COMMON_TXT_YES"), _resourceManager.GetString("COMMON_TXT_NO"), _resourceManager.GetString("COMMON_TXT_CANCEL") },
                    out msg, false, e.State);
                msg.BringToFront();
            }
        }
        /// <summary>
        /// Yes selects ClearPath, No selects RegainFromRoutine, and Cancel or any other text leaves
        /// restart false, so nothing is started and _regainMode is left as it was.
        /// </summary>
        private void callbackClearPath(object sender, MessageBoxEventArgs e)
        {
            bool restart = false;

            if (e.ButtonText == _resourceManager.GetString("COMMON_TXT_YES"))   //without bits
            {
                _regainMode = RegainMode.ClearPath;
                restart = true;
            }
            else if (e.ButtonText == _resourceManager.GetString("COMMON_TXT_NO")) //with bits
            {
                _regainMode = RegainMode.RegainFromRoutine;
                restart = true;
            }

            if (restart)
            {
                Invoke(new EventHandler(restartServiceRoutine), new object[] { sender, e });
            }
        }


        /// <summary>
        /// OK is the only button. It moves to the resume path with ClearPath even if the failed
        /// attempt was a CallRoutine, so the routine is not called a second time.
        /// </summary>
        private void callbackPathRemains(object sender, MessageBoxEventArgs e)
        {
            if (e.ButtonText == _resourceManager.GetString("COMMON_TXT_OK"))
            {
                //restart the routine with "ClearPath"-regainmode
                _regainMode = RegainMode.ClearPath;
                _restartRoutine = true;
                Invoke(new EventHandler(restartServiceRoutine), new object[] { sender, e });
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread through Invoke. Example: Yes on the active-routine
        /// prompt gives rapid.Start(None); NotStartedAtRoutine then opens the regain box; No there
        /// opens the clear-path box; Yes there runs this method again, which calls
        /// rapid.Start(ClearPath, Continuous).
        /// </summary>
        private void restartServiceRoutine(object sender, EventArgs e)
        {
            Controller controller = null;
            Rapid rapid = null;
            Task task= null;

            try
            {
                // When a check fails, checkBeforeStart has already shown its message, and no start
                // is attempted.
                if (checkBeforeStart())
                {
                    // The default Ok means no follow-up dialog unless the start reports a problem.
                    StartResult startResult = StartResult.Ok;

                    controller = SpotSystem.Controller;
                    rapid = controller.Rapid;

                    //if restart the previously active service routine, used regain-Mode
                    if (_restartRoutine)
                    {
                        // Resumes program execution in continuous mode with the chosen regain
                        // mode; _routineName is not used on this path.
                        startResult = rapid.Start(_regainMode, ExecutionMode.Continuous);
                    }
                    else
                    {
                        // The task is disposed in the finally block; on the resume path it stays
                        // null.
                        task = rapid.GetTask(_taskName);

                        //begin the current taskroutine from the beginning in the service-routine mode
                        try
                        {
                            startResult = task.CallRoutine(_routineName, _regainMode);
                        }
                        catch (GeneralException ex)
                        {
                            // The clear-path code is answered as NotMoved below; any other error
                            // is reported by the handler at the end of this method.
                            if (ex.HResult == 299014) startResult = StartResult.NotMoved;
                            else throw;
                        }
                    }

                    //check the regainmode when service-routine not run
                    if (startResult.Equals(StartResult.NotStartedAtRoutine) || 
                        startResult.Equals(StartResult.NotStartedAtBreakpoint))
                    {
                        Control msg = null;

                        string[] buttons=null;
                        
                        //first we declare the button strings

                        if (startResult.Equals(StartResult.NotStartedAtRoutine))
                        {
                            buttons = new String[]{_resourceManager.GetString("COMMON_TXT_YES"), _resourceManager.GetString("COMMON_TXT_NO"), _resourceManager.GetString("COMMON_TXT_CANCEL")};
                        }
                        else
                        {
                            buttons = new String[] {  _resourceManager.GetString("COMMON_TXT_YES"), _resourceManager.GetString("COMMON_TXT_CANCEL") };
                        }

                        GTPUMessageBox.Show(Parent,
                               new MessageBoxEventHandler(callbackRegainPath),
                               _resourceManager.GetString("VIEWRCO_TXT_REGAINMSG2"),
                               _resourceManager.GetString("VIEWRCO_TXT_REGAINMSGTITLE"),
                               _resourceManager.GetImage("tpu-information32.gif"),
                               buttons,
                               out msg, false, null);
                        msg.BringToFront();
                    }

                    //show error if regain-from-routine fails
                    if (startResult.Equals(StartResult.NotMoved))
                    {
                        Control msg = null;
                        GTPUMessageBox.Show(Parent,
                            new MessageBoxEventHandler(callbackPathRemains),
                            _resourceManager.GetString("VIEWRCO_TXT_SERVICEROUTINEPATH"),
                            _resourceManager.GetString("RAPIDEDIT_DEBUG_PP_CAPITION_CSR"),
                            _resourceManager.GetImage("tpu-error32.gif"),                            
                            new String[] { _resourceManager.GetString("COMMON_TXT_OK")}, 
                            out msg, false, null);
                        msg.BringToFront();
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure lands here, including exceptions rethrown from checkBeforeStart
                // and CallRoutine; the exception text is formatted into the localized template
                // with invariant formatting.
                GTPUMessageBox.Show(Parent, null, string.Format(NumberFormatInfo.InvariantInfo,
                    _resourceManager.GetString("SPOT_MSGBOX_TXT_STARTSERVICEROUTINE"), ex.ToString()),
                    _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
                    MessageBoxIcon.Error,
                    MessageBoxButtons.OK);
            }
            finally
            {
                if (task != null) task.Dispose();
                task = null;

                if (rapid != null) rapid.Dispose();
                rapid = null;

                controller = null;
            }

        }

        #endregion

        #region protected methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the active-routine dialog is tracked in a field; the boxes opened by the
            // restart callbacks are held in local variables and are not released here.
            if (_activRoutineMsg != null) _activRoutineMsg.Dispose();
            _activRoutineMsg = null;
        }
        #endregion


    }
}
