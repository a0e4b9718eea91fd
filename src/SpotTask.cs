#region
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using Task = DRAVEVIO.Robotics.Controllers.RapidDomain.Task;
#endregion

namespace DRAVEVIO.Robotics.Processes.Spot
{
    /// <summary>
	/// Represents the task <b>in</b> the context of the system.
	/// </summary>
    public class SpotTask : IDisposable
    {
        #region Constants
        /// <summary>
        /// Module in each task that holds the current gun, spot and target data.
        /// </summary>
        private const string _baseModule = "SWBAS_I";
        #endregion
        #region Fields
        private Task _task;
        private string _taskName = string.Empty;
        private string _programName = string.Empty;

        // Rapid data objects
        private RapidData _rdSimData;
        private RapidData _rdCurrSpotName;
        private RapidData _rdCurrGunName;
        private RapidData _rdCurrTarget;
        private RapidData _rdCurrGunState;
        private RapidData _rdCurrFaultState;
        private RapidData _rdCurrFaultType;
        private RapidData _rdCurrProcHook;

        // Rapid data cached values
        private string _currentSimulatedData = string.Empty;
        private string[] _currentSpotName;
        private string[] _currentGunName;
        private string _currentTarget = string.Empty;
        private WeldingState _currentGunState;
        private string _currentFaultState = string.Empty;
        private string _currentFaultType = string.Empty;
        private string _currentProcHook = string.Empty;

        // other cached values
        private bool _isUpdated;
        private List<Gun> _guns;
        private int _taskIndex;

        // status flags
        private bool _isSubscribing;
        private bool _disposed;
        #endregion

        #region Events

        /// <summary>
        /// This event publishes when the simulated data from controller changed.
        /// </summary>
        public event EventHandler SimulatedDataChanged;
        /// <summary>
        /// This event publishes when the current gun name from controller changed.
        /// </summary>
        public event EventHandler CurrentGunChanged;
        /// <summary>
        /// This event publishes when the welding state from controller changed.
        /// </summary>
        public event EventHandler WeldingStateChanged;
        /// <summary>
        /// This event publishes when the current spot name from controller changed.
        /// </summary>
        public event EventHandler CurrentSpotChanged;
        /// <summary>
        /// This event publishes when the current target from controller changed.
        /// </summary>
        public event EventHandler CurrentTargetChanged;
        /// <summary>
        /// This event publishes when the fault state from controller changed.
        /// </summary>
        public event EventHandler CurrentFaultChanged;
        /// <summary>
        /// This event publishes when the fault type from controller changed.
        /// </summary>
        public event EventHandler CurrentFaultTypeChanged;
        /// <summary>
        /// This event publishes when the current procedure hook state from controller changed.
        /// </summary>
        public event EventHandler CurrentProcHookChanged;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes the <see cref="SpotTask"/> class.
        /// </summary>
        /// <param name="controller">Robot controller <see cref="Controller"/>.</param>
        /// <param name="task">The <see cref="Task"/> that represents the implemented realtion to SpotTask.</param>
        public SpotTask(Controller controller, Task task)
        {
            Rapid rapid = null;
            try
            {
                rapid = controller.Rapid;
                _task = task;
                _taskName = task.Name;
                // The task index is the last character of the task name. For example, T_ROB1 gives
                // 1, and T_ROB12 gives 2, not 12. A non-digit last character throws
                // FormatException. The index selects this task's element in the shared GUI arrays.
                _taskIndex = int.Parse(_taskName.Substring(_taskName.Length - 1));
                // get static rapid data objects
                _rdCurrGunName = rapid.GetRapidData(new string[] { _taskName, _baseModule, "curr_gun_name" });
                _rdCurrSpotName = rapid.GetRapidData(new string[] { _taskName, _baseModule, "curr_spot_name" });
                _rdCurrTarget = rapid.GetRapidData(new string[] { _taskName, _baseModule, "curr_target" });

                // find the dynamically named rapid data objects
                _rdSimData = SymbolSearch.FindRapidData(_taskName, "simdata", "curr_simdata");
                // These names are not qualified by task, so every SpotTask reads the same data.
                // Each one picks its own element by _taskIndex.
                _rdCurrGunState = rapid.GetRapidData(new string[] { "GUIGunState" });
                _rdCurrFaultState = rapid.GetRapidData(new string[] { "GUICurrErrCode" });
                _rdCurrFaultType = rapid.GetRapidData(new string[] { "GUICurrErrType" });
                _rdCurrProcHook = rapid.GetRapidData(new string[] { "GUICurrProcHook" });

                // get available guns from the task
                RapidSymbol[] symbols = SymbolSearch.FindDataTypes(_taskName, "gunnum", SymbolSearchMethod.Block);
                _guns = GunSearch.AvailableGuns(symbols);
                foreach (RapidSymbol symbol in symbols)
                {
                    if (symbol != null)
                        symbol.Dispose();
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The Rapid object is released even when a lookup throws. The data objects already
                // fetched are kept in fields.
                if (rapid != null)
                {
                    rapid.Dispose();
                    rapid = null;
                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets a boolean value indicating whether the task data has been updated.
        /// This value is set <b>true</b> by UpdateTaskData and <b>false</b>
        /// when the Subscribe method connects the task.
        /// </summary>
        /// <value><b>true</b> if updated; otherwis <b>false</b>.</value>
        public bool Updated
        {
            get
            {
                return _isUpdated;
            }
        }

        /// <summary>
        /// Gets the name of the task.
        /// </summary>
        /// <value>The name of the task.</value>
        public string TaskName
        {
            get
            {
                return _taskName;
            }
        }

        /// <summary>
        /// Gets the name of the program selected in the task.
        /// </summary>
        /// <value>Name of the selected program.</value>
        public string ProgramName
        {
            get
            {
                // Keeps the last non-empty program name, so a task with no program loaded still
                // reports the previous one.
                if (!string.IsNullOrEmpty(_task.ProgramName))
                    _programName = _task.ProgramName;
                return _programName;
            }
        }

        /// <summary>
        /// Gets the current simulated data from the controller.
        /// </summary>
        /// <value>Current simulated data from the controller.</value>
        public string CurrentSimulatedData
        {
            get
            {
                return _currentSimulatedData;
            }
        }

        /// <summary>
        /// Gets the currect spot names from the controller.
        /// </summary>
        /// <value>Current spot name from the controller.</value>
        public string[] CurrentSpotName
        {
            get
            {
                return _currentSpotName;
            }
        }

        /// <summary>
        /// Gets the currect gun names from the controller.
        /// </summary>
        /// <value>Current gun name from the controller.</value>
        public string[] CurrentGunName
        {
            get
            {
                return _currentGunName;
            }
        }

        /// <summary>
        /// Gets the current target from the controller.
        /// </summary>
        /// <value>Current target from the controller.</value>
        public string CurrentTarget
        {
            get
            {
                return _currentTarget;
            }
        }

        /// <summary>
        /// Gets the curret gun state (Welding state).
        /// </summary>
        /// <value>Current gun state <see cref="WeldingState"/>.</value>
        public WeldingState CurrentGunState
        {
            get
            {
                return _currentGunState;
            }
        }

        /// <summary>
        /// Gets the current fault state (subcode).
        /// </summary>
        /// <value>Current fault state.</value>
        public string CurrentFault
        {
            get
            {
                return _currentFaultState;
            }
        }

        /// <summary>
        /// Gets the current fault state type (maincode).
        /// </summary>
        /// <value>Current fault type.</value>
        public string CurrentFaultType
        {
            get
            {
                return _currentFaultType;
            }
        }
        /// <summary>
        /// Gets the curret procedure hook state.
        /// </summary>
        /// <value>Current procedure hook state.</value>
        public string CurrentProcHook
        {
            get
            {
                return _currentProcHook;
            }
        }

        /// <summary>
        /// Gets the available guns fetched from the spotTask.
        /// </summary>
        /// <value>Available guns rapidName and number.</value>
        public List<Gun> AvailableGuns
        {
            get
            {
                return _guns;
            }
        }

        /// <summary>
        /// Gets the execution type of the task.
        /// </summary>
        /// <value>Task execution type.</value>
        public ExecutionType ExecutionType
        {
            get
            {
                return _task.ExecutionType;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Cancels the service routine running in the task.
        /// </summary>
        public void CancelServiceRoutine()
        {
            _task.CancelRoutine();
        }

        /// <summary>
        /// Turns RAPID array text into elements. For example, ["g1","g2"] gives {g1, g2}. Brackets
        /// are stripped only at the ends, and a comma inside a quoted element splits it too. Null
        /// input gives null. Split never returns null, so the second check never fires.
        /// </summary>
        private static string[] SplitRapidArray(string rapidArray)
        {
            if (rapidArray == null)
                return null;
            rapidArray = rapidArray.Trim(new char[] { '[', ']' });
            string[] tempArray = rapidArray.Split(new char[] { ',' });
            if (tempArray == null)
                return null;
            for (int i = 0; i < tempArray.GetLength(0); i++)
                tempArray[i] = tempArray[i].Trim(new char[] { '"', ' ' });
            return tempArray;
        }

        /// <summary>
        /// Like every getter below, a read failure is rethrown only when no abort is in progress.
        /// During an abort the previous cached value is kept.
        /// </summary>
        private void GetCurrentSimData()
        {
            try
            {
                if (_rdSimData != null)
                {
                    IRapidData rapidData = _rdSimData.Value;
                    string tempData = rapidData.ToString();
                    _currentSimulatedData = RemoveQuotationMarks(tempData);
                }
            }
            catch (Exception)
            {
                // if subscription is not aborted throw
                if (SpotSystem.AbortInit == false)
                    throw;
            }
        }

        private void GetCurrentGunName()
        {
            try
            {
                if (_rdCurrGunName != null)
                {
                    IRapidData rapidData = _rdCurrGunName.Value;
                    string tempData = rapidData.ToString();
                    _currentGunName = SplitRapidArray(tempData);
                }
            }
            catch (Exception)
            {
                // if subscription is not aborted throw
                if (SpotSystem.AbortInit == false)
                    throw;
            }
        }

        private void GetCurrentSpotName()
        {
            try
            {
                if (_rdCurrSpotName != null)
                {
                    IRapidData rapidData = _rdCurrSpotName.Value;
                    string tempData = rapidData.ToString();
                    _currentSpotName = SplitRapidArray(tempData);
                }
            }
            catch (Exception)
            {// if subscription is not aborted throw
                if (SpotSystem.AbortInit == false)
                    throw;
            }
        }

        private void GetCurrentTarget()
        {
            try
            {
                if (_rdCurrTarget != null)
                {
                    IRapidData rapidData = _rdCurrTarget.Value;
                    string tempData = rapidData.ToString();
                    // Strips RAPID string quotes at both ends only. Inner quotes remain.
                    _currentTarget = tempData.Trim('"');
                }
            }
            catch (Exception)
            {// if subscription is not aborted throw
                if (SpotSystem.AbortInit == false)
                    throw;
            }
        }

        private WeldingState GetWeldingState()
        {
            try
            {
                if (_rdCurrGunState != null)
                    _currentGunState =
                        (WeldingState)(int)(double)(Num)_rdCurrGunState.ReadItem(new int[] { _taskIndex });
            }
            catch (Exception)
            {// if subscription is not aborted throw
                if (SpotSystem.AbortInit == false)
                    throw;
            }
            // Returns the cached state, so a swallowed failure yields the last known value.
            return _currentGunState;
        }

        /// <summary>
        /// Refreshes both fault code and fault type together, so either change handler leaves both
        /// values current.
        /// </summary>
        private void GetFaultState()
        {
            try
            {
                if (_currentFaultState != null)
                {
                    IRapidData rapidData = _rdCurrFaultState.Value;
                    string tempData = rapidData.ToString();
                    _currentFaultState = tempData.Trim('"');
                }
                if (_currentFaultType != null)
                {
                    IRapidData rapidData = _rdCurrFaultType.Value;
                    string tempData = rapidData.ToString();
                    _currentFaultType = tempData.Trim('"');
                }
            }
            catch (Exception)
            {// if subscription is not aborted throw
                if (SpotSystem.AbortInit == false)
                    throw;
            }
        }

        private void GetCurrProcHook()
        {
            try
            {
                if (_rdCurrProcHook != null)
                    _currentProcHook =
                        _rdCurrProcHook.ReadItem(new int[] { _taskIndex }).ToString().Trim('"');
            }
            catch (Exception)
            {// if subscription is not aborted throw
                if (SpotSystem.AbortInit == false)
                    throw;
            }
        }

        /// <summary>
        /// Trims quotes only when one is present. Only leading and trailing quotes are removed.
        /// Null input throws NullReferenceException.
        /// </summary>
        private static string RemoveQuotationMarks(string textToModify)
        {
            string modifiedText = textToModify;

            try
            {
                int index = textToModify.IndexOf('"');
                if (index >= 0)
                {
                    modifiedText = textToModify.Trim('"');
                }
            }
            catch (Exception)
            {
                throw;
            }

            return modifiedText;
        }

        private void _on_SimData_ValueChanged(object sender, DataValueChangedEventArgs e)
        {
            try
            {
                // The cache is updated before listeners run, so handlers reading the property see
                // the new value. The same order holds in the handlers below.
                GetCurrentSimData();
                if (SimulatedDataChanged != null)
                    SimulatedDataChanged(this, EventArgs.Empty);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void _onCurrGunName_ValueChanged(object sender, DataValueChangedEventArgs e)
        {
            try
            {
                GetCurrentGunName();
                if (CurrentGunChanged != null)
                    CurrentGunChanged(this, EventArgs.Empty);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void _onCurrGunState_ValueChanged(object sender, DataValueChangedEventArgs e)
        {
            try
            {
                WeldingState tempWstate = GetWeldingState();
                // The new state goes in the event args as well as the cache, so listeners need not
                // read the property.
                WeldingStateEventArgs wsea = new WeldingStateEventArgs(tempWstate);
                if (WeldingStateChanged != null)
                    WeldingStateChanged(this, wsea);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void _onCurrFaultState_ValueChanged(object sender, DataValueChangedEventArgs e)
        {
            try
            {
                GetFaultState();
                if (CurrentFaultChanged != null)
                    CurrentFaultChanged(this, EventArgs.Empty);
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void _onCurrFaultType_ValueChanged(object sender, DataValueChangedEventArgs e)
        {
            try
            {
                GetFaultState();
                if (CurrentFaultTypeChanged != null)
                    CurrentFaultTypeChanged(this, EventArgs.Empty);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void _onCurrSpotName_ValueChanged(object sender, DataValueChangedEventArgs e)
        {
            try
            {
                GetCurrentSpotName();
                if (CurrentSpotChanged != null)
                    CurrentSpotChanged(this, EventArgs.Empty);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void _onCurrTarget_ValueChanged(object sender, DataValueChangedEventArgs e)
        {
            try
            {
                GetCurrentTarget();
                if (CurrentTargetChanged != null)
                    CurrentTargetChanged(this, EventArgs.Empty);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void _onCurrProcHook_ValueChanged(object sender, DataValueChangedEventArgs e)
        {
            try
            {
                GetCurrProcHook();
                if (CurrentProcHookChanged != null)
                    CurrentProcHookChanged(this, EventArgs.Empty);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Finds a gun with the given number.
        /// </summary>
        /// <param name="gunNumber">Number of the gun such as 1 or 2.</param>
        /// <returns>Gun with the matching number; otherwise, <c>null</c>.</returns>
        public Gun FindGun(int gunNumber)
        {
            // Returns the first gun with that number. It also returns null when the gun list is
            // null, since the resulting exception is caught.
            Gun tempGun;
            try
            {
                foreach (Gun g in _guns)
                {
                    if (g.GunNumber == gunNumber)
                    {
                        tempGun = g;
                        return tempGun;
                    }
                }
                tempGun = null;
            }
            catch (Exception)
            {
                tempGun = null;
            }
            return tempGun;
        }

        /// <summary>
        /// Finds a gun with the given rapid name.
        /// </summary>
        /// <param name="rapidName">Name of the gun such as gun01.</param>
        /// <returns>Gun with the matching name; otherwise, <c>null</c>.</returns>
        public Gun FindGun(string rapidName)
        {
            // Name comparison is ordinal and case-sensitive. The first match wins.
            Gun tempGun;
            try
            {
                foreach (Gun g in _guns)
                {
                    if (g.RapidName == rapidName)
                    {
                        tempGun = g;
                        return tempGun;
                    }
                }
                tempGun = null;
            }
            catch (Exception)
            {
                tempGun = null;
            }
            return tempGun;
        }

        /// <summary>
        /// Connect the SpotTask object with the controller.
        /// </summary>
        public void Subscribe()
        {
            try
            {
                // The flag prevents adding handlers twice. Without it, every change would raise
                // each event once per extra Subscribe call.
                if (_isSubscribing == false)
                {
                    _rdSimData.ValueChanged += new DataValueChangedEventHandler(this._on_SimData_ValueChanged);
                    _rdCurrGunName.ValueChanged += new DataValueChangedEventHandler(this._onCurrGunName_ValueChanged);
                    _rdCurrGunState.ValueChanged += new DataValueChangedEventHandler(this._onCurrGunState_ValueChanged);
                    _rdCurrSpotName.ValueChanged += new DataValueChangedEventHandler(this._onCurrSpotName_ValueChanged);
                    _rdCurrTarget.ValueChanged += new DataValueChangedEventHandler(this._onCurrTarget_ValueChanged);
                    _rdCurrFaultState.ValueChanged += new DataValueChangedEventHandler(this._onCurrFaultState_ValueChanged);
                    _rdCurrFaultType.ValueChanged += new DataValueChangedEventHandler(this._onCurrFaultType_ValueChanged);
                    _rdCurrProcHook.ValueChanged += new DataValueChangedEventHandler(this._onCurrProcHook_ValueChanged);
                    _isSubscribing = true;
                    // Subscribing resets Updated. The cache holds no fresh values until
                    // UpdateTaskData runs, because value-change events fire only on later changes.
                    _isUpdated = false;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Disconnect the SpotTask object from the controller 
        /// and stops publishing events.
        /// </summary>
        public void Unsubscribe()
        {
            try
            {
                // Only removes handlers that Subscribe added. Calling this twice, or before
                // Subscribe, does nothing.
                if (_isSubscribing)
                {
                    _rdSimData.ValueChanged -= new DataValueChangedEventHandler(this._on_SimData_ValueChanged);
                    _rdCurrGunName.ValueChanged -= new DataValueChangedEventHandler(this._onCurrGunName_ValueChanged);
                    _rdCurrGunState.ValueChanged -= new DataValueChangedEventHandler(this._onCurrGunState_ValueChanged);
                    _rdCurrSpotName.ValueChanged -= new DataValueChangedEventHandler(this._onCurrSpotName_ValueChanged);
                    _rdCurrTarget.ValueChanged -= new DataValueChangedEventHandler(this._onCurrTarget_ValueChanged);
                    _rdCurrFaultState.ValueChanged -= new DataValueChangedEventHandler(this._onCurrFaultState_ValueChanged);
                    _rdCurrFaultType.ValueChanged -= new DataValueChangedEventHandler(this._onCurrFaultType_ValueChanged);
                    _rdCurrProcHook.ValueChanged -= new DataValueChangedEventHandler(this._onCurrProcHook_ValueChanged);
                    _isSubscribing = false;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Updates task data with the data from the controller.
        /// </summary>
        public void UpdateTaskData()
        {
            // Reads every value once to seed the cache after subscribing. If a read fails while no
            // abort is in progress, the exception propagates and Updated stays false.
            GetCurrentSimData();
            GetCurrentGunName();
            GetCurrentSpotName();
            GetCurrentTarget();
            GetWeldingState();
            GetFaultState();
            GetCurrProcHook();
            _isUpdated = true;
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Releases all unmanaged resources used by the <see cref="System.Object"/>.
        /// </summary>
        /// <remarks>
        /// This method frees unmanaged resource that used in <see cref="SpotTask"/>,
        /// and also important <c>Dispose</c> the event handlers.
        /// </remarks>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all the unmanaged resources used by the <see cref="System.Object"/> and
        /// releases the managed resources when the value of the <see langword="disposing"/> is
        /// <see langword="true"/>. If <see langword="disposing"/> is <see langword="false"/>,
        /// it releases only unmanaged resources.
        /// </summary>
        /// <param name="disposing">Specifies whether dispose of the unmanaged and managed resources
        /// (<see langword="true"/>) or dispose of only unmanaged resources <see langword="false"/>
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    try
                    {
                        // Handlers are removed before the rapid data objects are disposed, so no
                        // change event reaches a half-released task.
                        Unsubscribe();

                        if (_guns != null)
                        {
                            for (int i = 0; i < _guns.Count; i++)
                            {
                                // Each gun is disposed and its slot cleared. The list is therefore
                                // unusable afterwards, including through AvailableGuns.
                                _guns[i].Dispose();
                                _guns[i] = null;
                            }
                            _guns = null;
                        }
                        if (_rdSimData != null)
                        {
                            _rdSimData.Dispose();
                            _rdSimData = null;
                        }

                        if (_rdCurrSpotName != null)
                        {
                            _rdCurrSpotName.Dispose();
                            _rdCurrSpotName = null;
                        }

                        if (_rdCurrGunName != null)
                        {
                            _rdCurrGunName.Dispose();
                            _rdCurrGunName = null;
                        }

                        if (_rdCurrTarget != null)
                        {
                            _rdCurrTarget.Dispose();
                            _rdCurrTarget = null;
                        }
                        if (_rdCurrGunState != null)
                        {
                            _rdCurrGunState.Dispose();
                            _rdCurrGunState = null;
                        }
                        if (_rdCurrFaultState != null)
                        {
                            _rdCurrFaultState.Dispose();
                            _rdCurrFaultState = null;
                        }
                        if (_rdCurrFaultType != null)
                        {
                            _rdCurrFaultType.Dispose();
                            _rdCurrFaultType = null;
                        }
                        if (_rdCurrProcHook != null)
                        {
                            _rdCurrProcHook.Dispose();
                            _rdCurrProcHook = null;
                        }
                        if (_task != null)
                        {
                            // The task is released last. This object owns it from construction,
                            // since SpotSystem does not dispose kept tasks.
                            _task.Dispose();
                            _task = null;
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                _disposed = true;
            }
        }
        #endregion
    }
}
