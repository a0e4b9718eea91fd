using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.Processes.Spot
{
    /// <summary>This class represents a sensor.</summary>
    /// <remarks>Sensors are binary inputs.</remarks>
    public class WaterAndAirSignal : EquipmentSignal, IDisposable
    {
        private DigitalSignal _digital;

        public override void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                if (disposing == true)
                {
                    try
                    {
                        if (_digital != null)
                        {
                            _digital.Dispose();
                            _digital = null;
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

        /// <summary>Initializes a new instance of the Sensor class.</summary>
        /// <param name="caption">The display name of the sensor specified in the TPU.</param>
        /// <param name="signalType">The type of the signal. Digital, analog or group.</param>
        /// <param name="defaultName">The default name of the signal in the SDK component. A more "human-readable" name that is the default name of the signal in the I/O System.</param>
        /// <param name="physicalName">The physical name of the signal. This value differ depending on the I/O Type.</param>
        /// <param name="number">The gun number, or a number pertinent for the signal type, that is specified in the custom TPU.</param>
        /// <param name="io">The I/O System that the sensor exists in.</param>
        public WaterAndAirSignal(string caption, string signalType, string defaultName, string physicalName,
            int number, IOSystem io)
            : base(caption, signalType, defaultName, physicalName, number, io)
        {
        }

        /// <summary>Initialize the physical counter parts of the signals.</summary>
        public override void InitValue()
        {
            if (_digital == null)
            {
                // The cast assumes the configured physical name refers to a digital signal. A
                // signal of another type makes the cast throw InvalidCastException.
                _digital = (DigitalSignal)_ioSystem.GetSignal(_physicalName);
            }
        }

        /// <summary>Updates the current value of the signal by reading the physical signal.</summary>
        public override void UpdateValue()
        {
            try
            {
                if (_digital == null)
                {
                    InitValue();
                }

                if (_digital != null)
                {
                    _quality = _digital.State.Quality;
                    _currentValue = (uint)_digital.Value;

                    _updated = true;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Subscribes to events for the signal when it has been modified by a user.</summary>
        public override void Subscribe()
        {
            try
            {
                if (_digital == null)
                {
                    InitValue();
                }

                if (_digital != null)
                {
                    // Subscribe resets _updated to false, so the first event after subscribing
                    // also updates the quality. Calling Subscribe twice attaches the handler
                    // twice.
                    _digital.Changed += new SignalChangedEventHandler(_waterAndAirSignal_Changed);

                    _updated = false;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Unsubscribes to events of the signal when it has been modified by a user.</summary>
        public override void Unsubscribe()
        {
            try
            {
                if (_digital != null)
                {
                    // A new delegate is created for the same method and target, so -= still
                    // removes the delegate that was added.
                    _digital.Changed -= new SignalChangedEventHandler(_waterAndAirSignal_Changed);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Writes the user-specified value of the variable in the SpotWelcome to the physical signal.</summary>
        /// <param name="newValue">The new value to write to the signal.</param>
        /// <remarks>The value is old value and that was the triggering event, The signal has been modified by a user.</remarks>
        public override void WriteToController(float newValue)
        {
            try
            {
                if (_digital != null)
                {
                    // A float is compared with zero, so any non-zero value sets the output,
                    // including fractions and negative numbers. Example: 0.5 sets it, 0 resets it.
                    if (newValue == 0)
                    {
                        _digital.Reset();
                    }
                    else
                    {
                        _digital.Set();
                    }

                    // The cached value is set to the float that was requested, not read back from
                    // the signal. The next Changed event or UpdateValue overwrites it with the
                    // signal's real state.
                    _currentValue = newValue;

                    _quality = _digital.State.Quality;
                }
            }
            catch (DRAVEVIO.Robotics.GeneralException caught)
            {
                // Only a GeneralException with this exact HResult is passed on to the caller.
                // Every other GeneralException is swallowed, so the write fails with no sign, and
                // _currentValue and _quality keep their old values.
                if (caught.HResult == -1073445860)
                {
                    throw;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Do not use. Sensors are a binary, non group, signal.</summary>
        /// <param name="newValue"></param>
        public override void WriteGroupToController(uint newValue)
        {
        }

        /// <summary>EventHandler receives events that the signal has changed on the physical signal.</summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">SignalChangedEventArgs.</param>
        private void _waterAndAirSignal_Changed(object sender, SignalChangedEventArgs e)
        {
            try
            {
                // the digital signal triggered a change
                _currentValue = (uint)e.NewSignalState.Value;

                // if the value wasn't updated by a user update the quality.
                if (!_updated)
                {
                    // update the quality
                    _quality = e.NewSignalState.Quality;
                }

                // Listeners run before _updated is set, so inside a handler _updated still shows
                // whether this was the first event since subscribing.
                if (WaterAndAirSignalChanged != null)
                {
                    WaterAndAirSignalChanged(this, EventArgs.Empty);
                }

                _updated = true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Event that indicates that the value of the sensor has changed.</summary>
        public event EventHandler WaterAndAirSignalChanged;
    }

    /// <summary>This class represents a sensor.</summary>
    /// <remarks>Sensors are binary inputs.</remarks>
    public class ProcessCabinetSignal : EquipmentSignal, IDisposable
    {
        private DigitalSignal _digital;

        public override void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                if (disposing == true)
                {
                    try
                    {
                        if (_digital != null)
                        {
                            _digital.Dispose();
                            _digital = null;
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

        /// <summary>Initializes a new instance of the Sensor class.</summary>
        /// <param name="caption">The display name of the sensor specified in the TPU.</param>
        /// <param name="signalType">The type of the signal. Digital, analog or group.</param>
        /// <param name="defaultName">The default name of the signal in the SDK component. A more "human-readable" name that is the default name of the signal in the I/O System.</param>
        /// <param name="physicalName">The physical name of the signal. This value differ depending on the I/O Type.</param>
        /// <param name="number">The gun number, or a number pertinent for the signal type, that is specified in the custom TPU.</param>
        /// <param name="io">The I/O System that the sensor exists in.</param>
        public ProcessCabinetSignal(string caption, string signalType, string defaultName, string physicalName,
            int number, IOSystem io)
            : base(caption, signalType, defaultName, physicalName, number, io)
        {
        }

        /// <summary>Initialize the physical counter parts of the signals.</summary>
        public override void InitValue()
        {
            if (_digital == null)
            {
                // The cast assumes the configured physical name refers to a digital signal. A
                // signal of another type makes the cast throw InvalidCastException.
                _digital = (DigitalSignal)_ioSystem.GetSignal(_physicalName);
            }
        }

        /// <summary>Updates the current value of the signal by reading the physical signal.</summary>
        public override void UpdateValue()
        {
            try
            {
                if (_digital == null)
                {
                    InitValue();
                }

                if (_digital != null)
                {
                    _quality = _digital.State.Quality;
                    _currentValue = (uint)_digital.Value;

                    _updated = true;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Subscribes to events for the signal when it has been modified by a user.</summary>
        public override void Subscribe()
        {
            try
            {
                if (_digital == null)
                {
                    InitValue();
                }

                if (_digital != null)
                {
                    _digital.Changed += new SignalChangedEventHandler(_processCabinetSignal_Changed);

                    _updated = false;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Unsubscribes to events of the signal when it has been modified by a user.</summary>
        public override void Unsubscribe()
        {
            try
            {
                if (_digital != null)
                {
                    _digital.Changed -= new SignalChangedEventHandler(_processCabinetSignal_Changed);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Writes the user-specified value of the variable in the SpotWelcome to the physical signal.</summary>
        /// <param name="newValue">The new value to write to the signal.</param>
        /// <remarks>The value is old value and that was the triggering event, The signal has been modified by a user.</remarks>
        public override void WriteToController(float newValue)
        {
            try
            {
                if (_digital != null)
                {
                    if (newValue == 0)
                    {
                        _digital.Reset();
                    }
                    else
                    {
                        _digital.Set();
                    }

                    _currentValue = newValue;

                    _quality = _digital.State.Quality;
                }
            }
            catch (DRAVEVIO.Robotics.GeneralException caught)
            {
                // Only a GeneralException with this exact HResult is passed on to the caller.
                // Every other GeneralException is swallowed, so the write fails with no sign, and
                // _currentValue and _quality keep their old values.
                if (caught.HResult == -1073445860)
                {
                    throw;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Do not use. Sensors are a binary, non group, signal.</summary>
        /// <param name="newValue"></param>
        public override void WriteGroupToController(uint newValue)
        {
        }

        /// <summary>EventHandler receives events that the signal has changed on the physical signal.</summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">SignalChangedEventArgs.</param>
        private void _processCabinetSignal_Changed(object sender, SignalChangedEventArgs e)
        {
            try
            {
                // the digital signal triggered a change
                _currentValue = e.NewSignalState.Value;

                // if the value wasn't updated by a user update the quality.
                if (!_updated)
                {
                    // update the quality
                    _quality = e.NewSignalState.Quality;
                }

                if (ProcessCabinetSignalChanged != null)
                {
                    ProcessCabinetSignalChanged(this, EventArgs.Empty);
                }

                _updated = true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Event that indicates that the value of the sensor has changed.</summary>
        public event EventHandler ProcessCabinetSignalChanged;
    }

    /// <summary>This class represents a one group manipulator.</summary>
    /// <remarks>Manipulators are built as a group of binary outputs.</remarks>
    public class SpotGroupSignal : EquipmentSignal, IDisposable
    {
        private GroupSignal _gDigital;

        public override void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                if (disposing == true)
                {
                    try
                    {
                        if (_gDigital != null)
                        {
                            _gDigital.Dispose();
                            _gDigital = null;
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

        /// <summary>Initializes a new instance of the Manipulator class.</summary>
        /// <param name="caption">The display name of the sensor specified in the TPU.</param>
        /// <param name="signalType">The type of the signal. Digital, analog or group.</param>
        /// <param name="defaultName">The default name of the signal in the SDK component. A more "human-readable" name that is the default name of the signal in the I/O System.</param>
        /// <param name="physicalName">The physical name of the signal. This value differ depending on the I/O Type.</param>
        /// <param name="number">The gun number, or a number pertinent for the signal type, that is specified in the custom TPU.</param>
        /// <param name="io">The I/O System that the manipulator exists in.</param>
        public SpotGroupSignal(string caption, string signalType, string defaultName, string physicalName,
            int number, IOSystem io)
            : base(caption, signalType, defaultName, physicalName, number, io)
        {
        }

        /// <summary>Initialize the physical counter parts of the signals and reads the maximum group value.</summary>
        public override void InitValue()
        {
            if (_gDigital == null)
            {
                // The cast assumes the configured physical name refers to a group signal. A signal
                // of another type makes the cast throw InvalidCastException.
                _gDigital = (GroupSignal)_ioSystem.GetSignal(_physicalName);
            }

            if (_gDigital == null)
            {
                return;
            }

            // The maximum is only read when the group signal is first resolved. Later calls reuse
            // the signal that was already found but still read the maximum again.
            _maxValue = _gDigital.GroupMaxValue;
        }

        /// <summary>Updates the current values of the signal by reading the physical signals.</summary>
        public override void UpdateValue()
        {
            try
            {
                if (_gDigital == null)
                {
                    InitValue();
                }

                if (_gDigital != null)
                {
                    _quality = _gDigital.State.Quality;
                    _currentGroupValue = _gDigital.GroupValue;

                    _updated = true;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Subscribes to events of the signal when it has been modified by a user.</summary>
        public override void Subscribe()
        {
            try
            {
                if (_gDigital == null)
                {
                    InitValue();
                }

                if (_gDigital != null)
                {
                    _gDigital.Changed += new SignalChangedEventHandler(_groupSignal_Changed);

                    _updated = false;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Unsubscribes to events of the signal when it has been modified by a user.</summary>
        public override void Unsubscribe()
        {
            try
            {
                if (_gDigital != null)
                {
                    _gDigital.Changed -= new SignalChangedEventHandler(_groupSignal_Changed);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Writes the user-specified value of the variable in the SpotWelcome to the physical signal.</summary>
        /// <param name="newValue">The new value to write to the signal.</param>
        /// <remarks>The value is old value and that was the triggering event, The signal has been modified by a user.</remarks>
        public override void WriteGroupToController(uint newValue)
        {
            try
            {
                if (_gDigital != null)
                {
                    _gDigital.GroupValue = newValue;

                    _currentGroupValue = newValue;

                    _quality = _gDigital.State.Quality;
                }
            }
            catch (DRAVEVIO.Robotics.GeneralException caught)
            {
                // Only a GeneralException with this exact HResult is passed on to the caller.
                // Every other GeneralException is swallowed, so the write fails with no sign, and
                // _currentGroupValue and _quality keep their old values.
                if (caught.HResult == -1073445860)
                {
                    throw;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Do not use. Maniplator is a group signal.</summary>
        /// <param name="newValue"></param>
        public override void WriteToController(float newValue)
        {
        }

        /// <summary>EventHandler receives events that the signal has changed on the physical signal.</summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">SignalChangedEventArgs.</param>
        private void _groupSignal_Changed(object sender, SignalChangedEventArgs e)
        {
            try
            {
                // the group signal triggered the change
                _currentGroupValue = e.NewSignalState.GroupValue;

                // if the value wasn't updated by a user update the quality.
                if (!_updated)
                {
                    // update the quality
                    _quality = e.NewSignalState.Quality;
                }

                if (GroupSignalChanged != null)
                {
                    GroupSignalChanged(this, EventArgs.Empty);
                }

                // this change was triggered by a "real" change in the signal value. 
                // allow the setting of the quality flag again. 
                _updated = true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Event that indicates that the value of the manipulator has changed.</summary>
        public event EventHandler GroupSignalChanged;
    }

    /// <summary>GlobalState class. Tracks the operating mode, the RAPID execution status and the simulation state of the controller.</summary>
    public class GlobalState : IDisposable
    {
        /// <summary>
        /// The numeric values must match the first field of the RAPID record curr_simdata, because
        /// updateIsSimulated compares that field against Deactivated.
        /// </summary>
        private enum SimulationType
        {
            Deactivated = 0, // spotting is not simulated
            RobotController = 1, // flipio signals are simulated by rocontroller
            WeldController = 2, // flipio signals are simulated by Task RW system
        }

        /// <summary>controller.OperatingMode changes</summary>
        public event EventHandler OperatingModeChanged;

        /// <summary>rapid.ExecutionStatus changes</summary>
        public event EventHandler ExecutionStatusChanged;

        /// <summary>User changed simulation mode</summary>
        public event EventHandler SimulatedChanged;

        private CtrlOperatingMode _operatingMode;
        private DRAVEVIO.Robotics.Controllers.RapidDomain.Rapid _rapid;

        // is rapid executing?
        private bool _isExecuting;

        // is service routine registered?
        private bool _isSubscribing;

        // is simulation performed?
        // RAPID persistent data
        private RapidData _rdIsSimulated;

        // name of the task used by SpotWelcome
        private string _task;

        private bool _isSimulated;
        private bool _disposed;

        #region public functions

        public GlobalState(string taskName)
        {
            try
            {
                _task = taskName;

                DRAVEVIO.Robotics.Controllers.ControllerOperatingMode opMode = SpotSystem.Controller.OperatingMode;
                // Auto and the two manual modes are mapped here. Any other mode leaves
                // _operatingMode at its default value until the first OperatingModeChanged event
                // arrives.
                switch (opMode)
                {
                    case DRAVEVIO.Robotics.Controllers.ControllerOperatingMode.Auto:
                        _operatingMode = CtrlOperatingMode.Auto;
                        break;
                    case DRAVEVIO.Robotics.Controllers.ControllerOperatingMode.ManualFullSpeed:
                    case DRAVEVIO.Robotics.Controllers.ControllerOperatingMode.ManualReducedSpeed:
                        _operatingMode = CtrlOperatingMode.Manual;
                        break;
                }

                _rapid = SpotSystem.Controller.Rapid;

                DRAVEVIO.Robotics.Controllers.RapidDomain.ExecutionStatus status = _rapid.ExecutionStatus;

                // Only Running counts as executing. Stopped and every other status read as not
                // executing.
                if (status == DRAVEVIO.Robotics.Controllers.RapidDomain.ExecutionStatus.Running)
                {
                    _isExecuting = true;
                }
                else
                {
                    _isExecuting = false;
                }

                SpotSystem.Controller.OperatingModeChanged += new DRAVEVIO.Robotics.Controllers.OperatingModeChangedEventHandler(_onOperatingModeChanged);
                _rapid.ExecutionStatusChanged += new DRAVEVIO.Robotics.Controllers.RapidDomain.ExecutionStatusChangedEventHandler(_onExecutionStatusChanged);

                this.initGlobalData();
                // The constructor attaches this handler without setting _isSubscribing. A later
                // SubscribeToCtrlEvents call therefore attaches it a second time, and the
                // simulation handler then runs twice for each change.
                this._rdIsSimulated.ValueChanged += new DRAVEVIO.Robotics.Controllers.RapidDomain.DataValueChangedEventHandler(_onSimulated_ValueChanged);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public CtrlOperatingMode OperatingMode
        {
            get
            {
                return _operatingMode;
            }
        }

        public bool IsExecuting
        {
            get
            {
                return _isExecuting;
            }
        }

        public bool IsSimulated
        {
            get
            {
                return _isSimulated;
            }
        }

        public void UpdateGlobalData()
        {
            try
            {
                this.updateIsSimulated();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Subscribes to spotting-controlled controller events</summary>
        public void SubscribeToCtrlEvents()
        {
            try
            {
                if (!_isSubscribing)
                {
                    this._rdIsSimulated.ValueChanged += new DRAVEVIO.Robotics.Controllers.RapidDomain.DataValueChangedEventHandler(_onSimulated_ValueChanged);

                    _isSubscribing = true;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>Unsubscribes to spotting-controlled controller events</summary>
        public void UnsubscribeToCtrlEvents()
        {
            try
            {
                if (_isSubscribing)
                {
                    this._rdIsSimulated.ValueChanged -= new DRAVEVIO.Robotics.Controllers.RapidDomain.DataValueChangedEventHandler(_onSimulated_ValueChanged);

                    _isSubscribing = false;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        #region event handling

        /// <summary>Event handler to process operating mode changes.</summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Associated event arguments</param>
        private void _onOperatingModeChanged(object sender, DRAVEVIO.Robotics.Controllers.OperatingModeChangedEventArgs e)
        {
            try
            {
                //get new operating mode
                switch (e.NewOperatingMode)
                {
                    // if robot is in manual, set to manual
                    case DRAVEVIO.Robotics.Controllers.ControllerOperatingMode.ManualFullSpeed:
                    case DRAVEVIO.Robotics.Controllers.ControllerOperatingMode.ManualReducedSpeed:
                    case DRAVEVIO.Robotics.Controllers.ControllerOperatingMode.ManualFullSpeedChange:
                        _operatingMode = CtrlOperatingMode.Manual;
                        break;

                    // if robot is in auto, set to auto
                    default:
                        _operatingMode = CtrlOperatingMode.Auto;
                        break;
                }

                if (OperatingModeChanged != null)
                {
                    OperatingModeChanged(this, EventArgs.Empty);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void _onExecutionStatusChanged(object sender, DRAVEVIO.Robotics.Controllers.RapidDomain.ExecutionStatusChangedEventArgs e)
        {
            try
            {
                if (e.NewStatus == DRAVEVIO.Robotics.Controllers.RapidDomain.ExecutionStatus.Running)
                {
                    _isExecuting = true;
                }
                else
                {
                    _isExecuting = false;
                }

                if (ExecutionStatusChanged != null)
                {
                    ExecutionStatusChanged(this, EventArgs.Empty);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void _onSimulated_ValueChanged(object sender, DRAVEVIO.Robotics.Controllers.RapidDomain.DataValueChangedEventArgs e)
        {
            try
            {
                this.updateIsSimulated();

                if (SimulatedChanged != null)
                {
                    SimulatedChanged(this, EventArgs.Empty);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        #region private functions

        private void initGlobalData()
        {
            try
            {
                _rdIsSimulated = SymbolSearch.FindRapidData(this._task, "simdata", "curr_simdata");
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void updateIsSimulated()
        {
            try
            {
                // Takes the text form of the RAPID record and reads only its first field as the
                // simulation type. Example: "[2,0,0]" splits into "[2", "0", "0]"; the leading '['
                // is removed, leaving "2", which gives WeldController and so counts as simulated.
                string dataStr = _rdIsSimulated.Value.ToString();
                string[] data = dataStr.Split(new char[] { ',' });
                // Assumes the text starts with '['. An empty value makes Remove throw
                // ArgumentOutOfRange.
                data[0] = data[0].Remove(0, 1);

                // Parsed as a double with the invariant culture so that a decimal point reads the
                // same on any locale. Rounding then maps values such as 1.0 to the whole-number
                // enum values.
                double dCurrSimType = Convert.ToDouble(data[0], CultureInfo.InvariantCulture.NumberFormat);
                int currSimType = Convert.ToInt32(Math.Round(dCurrSimType, 0), CultureInfo.InvariantCulture.NumberFormat);

                // Every non-zero type counts as simulated, including values not listed in
                // SimulationType.
                _isSimulated = (currSimType != (int)SimulationType.Deactivated);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion
        #region implemented IDisposable

        /// <summary>Releases all the resources used by the GlobalState.</summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Releases the unmanaged resources used by the GlobalState and optionally releases the managed resources as well.</summary>
        /// <param name="disposing">true if called from Dispose; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                if (disposing == true)
                {
                    try
                    {
                        // Unsubscribing from _rapid comes before the null check further down. If
                        // the constructor failed before _rapid was set, this line throws.
                        _rapid.ExecutionStatusChanged -=
                            new DRAVEVIO.Robotics.Controllers.RapidDomain.ExecutionStatusChangedEventHandler(_onExecutionStatusChanged);
                        SpotSystem.Controller.OperatingModeChanged -=
                            new DRAVEVIO.Robotics.Controllers.OperatingModeChangedEventHandler(_onOperatingModeChanged);

                        if (_rdIsSimulated != null)
                        {
                            _rdIsSimulated.ValueChanged -= 
                                new DRAVEVIO.Robotics.Controllers.RapidDomain.DataValueChangedEventHandler(_onSimulated_ValueChanged);
                            // _rdIsSimulated is detached before it is disposed, so no change event
                            // reaches a disposed object.
                            _rdIsSimulated.Dispose();
                            _rdIsSimulated = null;
                        }

                        if (_rapid != null)
                        {
                            _rapid.Dispose();
                            _rapid = null;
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

    public abstract class Gun : IComparer<Gun>, IDisposable
    {
        private string _rapidName;
        private int _gunNum;
        private bool _disposed;

        protected Gun(string rapidName, int gunNumber)
        {
            _rapidName = rapidName;
            _gunNum = gunNumber;
        }

        public int GunNumber
        {
            get
            {
                return _gunNum;
            }
        }

        public string RapidName
        {
            get
            {
                return _rapidName;
            }
        }

        public override string ToString()
        {
            return this.RapidName;
        }

        public abstract GunTypes GunType
        {
            get;
        }

        /// <summary>
        /// Both subclasses order guns by GunNumber alone, with null sorting first, so the result
        /// does not depend on the gun type.
        /// </summary>
        public abstract int Compare(Gun x, Gun y);

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                if (disposing == true)
                {
                    _rapidName = null;
                }

                _disposed = true;
            }
        }
    }

    public class PneumaticGun : Gun
    {
        public PneumaticGun(string rapidName, int gunNumber)
            : base(rapidName, gunNumber)
        {
        }

        public override GunTypes GunType
        {
            get
            {
                return GunTypes.Pneumatic;
            }
        }

        public override int Compare(Gun x, Gun y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }

                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            if (x.GunNumber > y.GunNumber)
            {
                return 1;
            }

            if (x.GunNumber == y.GunNumber)
            {
                return 0;
            }

            return -1;
        }
    }

    public class ServoGun : Gun
    {
        public ServoGun(string rapidName, int gunNumber)
            : base(rapidName, gunNumber)
        {
        }

        public override GunTypes GunType
        {
            get
            {
                return GunTypes.Servo;
            }
        }

        public override int Compare(Gun x, Gun y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }

                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            if (x.GunNumber > y.GunNumber)
            {
                return 1;
            }

            if (x.GunNumber == y.GunNumber)
            {
                return 0;
            }

            return -1;
        }
    }

    public static class GunSearch
    {
        /// <summary>Searches the given RAPID symbols for configured guns.</summary>
        /// <returns>The guns found, sorted by gun number.</returns>
        public static System.Collections.Generic.List<Gun> AvailableGuns(RapidSymbol[] rsCol)
        {
            RapidData rd = null;
            System.Collections.Generic.List<Gun> gunCol = new System.Collections.Generic.List<Gun>();

            try
            {
                foreach (RapidSymbol rs in rsCol)
                {
                    // Only static and persistent variables can hold a gun number. Every other
                    // symbol is disposed and skipped.
                    if (rs.Type != SymbolTypes.StaticVariableData &&
                        rs.Type != SymbolTypes.PersistentVariableData)
                    {
                        rs.Dispose();
                        continue;
                    }

                    string[] data = rs.Scope;

                    try
                    {
                        // Scope is used as three parts, which GetRapidData takes as task, module
                        // and name. A scope with fewer than three elements throws IndexOutOfRange,
                        // which is caught here and skips the symbol.
                        rd = SpotSystem.Controller.Rapid.GetRapidData(data[0], data[1], data[2]);
                    }
                    catch
                    {
                        rs.Dispose();
                        continue;
                    }

                    IRapidData iRd = rd.Value;
                    string rdValue = iRd.ToString();
                    Gun tmpGun = null;

                    // A cached value skips the parse and the type lookup, and the symbol is not
                    // disposed on this path.
                    if (SpotSystem.GlobalGuns.ContainsKey(rdValue))
                    {
                        tmpGun = SpotSystem.GlobalGuns[rdValue];
                    }
                    else
                    {
                        int gunNum = -1;
                        try
                        {
                            gunNum = int.Parse(rdValue, CultureInfo.InvariantCulture.NumberFormat);
                        }
                        catch
                        {
                            gunNum = -1;
                        }

                        // Zero, negative numbers and text that is not an integer are all rejected
                        // here, because a failed parse leaves -1.
                        if (gunNum < 1)
                        {
                            rs.Dispose();

                            if (rd != null)
                            {
                                rd.Dispose();
                            }

                            continue;
                        }

                        GunTypes type = GetGunType(gunNum);

                        // A gun whose type comes back as All matches neither case, so tmpGun stays
                        // null and rs is not disposed here. That null is still stored in
                        // GlobalGuns below, so later searches for the same value take the cached
                        // null and skip it.
                        switch (type)
                        {
                            case GunTypes.Servo:
                                tmpGun = new ServoGun(rs.Name, gunNum);
                                if (rs != null)
                                {
                                    rs.Dispose();
                                }

                                break;
                            case GunTypes.Pneumatic:
                                tmpGun = new PneumaticGun(rs.Name, gunNum);
                                if (rs != null)
                                {
                                    rs.Dispose();
                                }

                                break;
                        }

                        // GlobalGuns is keyed by the RAPID value string, not by symbol name. Two
                        // symbols holding the same value share one Gun object, and that object
                        // keeps the name of whichever symbol was found first.
                        SpotSystem.GlobalGuns.Add(rdValue, tmpGun);
                    }

                    if (gunCol != null && tmpGun != null)
                    {
                        gunCol.Add(tmpGun);
                        // The list is re-sorted after every add, so it stays ordered by gun number
                        // at each step. Both Compare implementations order only by GunNumber, so
                        // any gun's Compare gives the same order.
                        gunCol.Sort(new Comparison<Gun>(tmpGun.Compare));
                    }

                    // rd is disposed here at the end of each pass, and the finally below disposes
                    // the last rd again. A symbol whose GetRapidData fails also leaves the
                    // previous rd in place for the finally to dispose a second time.
                    if (rd != null)
                    {
                        rd.Dispose();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (rd != null)
                {
                    rd.Dispose();
                }

                rd = null;
            }

            return gunCol;
        }

        public static GunTypes GetGunType(int gunNumber)
        {
            IRapidData rd = null;
            RapidData gunData = null;

            try
            {
                gunData = SpotSystem.Controller.Rapid.GetRapidData(GetRapidDataParameters("RAPID/int_gundata"));

                if (gunData == null)
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture.NumberFormat, "Unable to read RAPID-value at {0}", "RAPID/int_gundata"));
                }

                // ReadItem is called with the gun number as given, so gun number N reads element N
                // of the array as ReadItem indexes it. A number outside the array throws, and the
                // catch below turns that into GunTypes.All.
                rd = gunData.ReadItem(gunNumber);
                string tmpRecord = rd.ToString();
                // Trim only removes brackets and quotes from the ends of the whole record, not
                // from inside it, so the field after the first comma must itself be unquoted for
                // the switch to match.
                tmpRecord = tmpRecord.Trim('[', ']', '\"');
                int indexOfComma = tmpRecord.IndexOf(',');
                // Takes exactly one character after the first comma, so a type code of two or more
                // digits would be cut to its first digit. Example: a record reading [3,1,...]
                // after trimming becomes 3,1,... and gives "1", which maps to Servo.
                string gunTypeStr = tmpRecord.Substring(indexOfComma + 1, 1);

                switch (gunTypeStr)
                {
                    case "1":
                        return GunTypes.Servo;

                    case "2":
                        return GunTypes.Pneumatic;
                }
            }
            catch (Exception)
            {
                // Any failure, including a missing array or an unreadable record, is reported as
                // GunTypes.All rather than thrown. Callers cannot tell a read error apart from an
                // unknown type code.
                return GunTypes.All;
            }
            finally
            {
                if (gunData != null)
                {
                    gunData.Dispose();
                }

                gunData = null;
            }

            // Reached when the type code is neither "1" nor "2", which gives the same result as a
            // read error.
            return GunTypes.All;
        }

        public static string[] GetRapidDataParameters(string url)
        {
            string[] pathElements = url.Split(new char[] { '/' });

            // The loop stops one element short of the end, so a trailing "RAPID" with nothing
            // after it gives null. Example: "RAPID/int_gundata" gives { "int_gundata" }, and
            // "a/RAPID/T_ROB1/m/x" gives { "T_ROB1", "m", "x" }. Only the first "RAPID" is used.
            for (int i = 0; i < pathElements.GetLength(0) - 1; i++)
            {
                if (pathElements[i] == "RAPID")
                {
                    int length = pathElements.GetLength(0) - (i + 1);
                    string[] remainder = new string[length];
                    Array.Copy(pathElements, i + 1, remainder, 0, length);

                    return remainder;
                }
            }

            // Returned when no "RAPID" element comes before the last element, and GetRapidData is
            // then called with null.
            return null;
        }
    }

    public class ChangedSignal
    {
        private readonly string _defaultName;
        private readonly string _physicalSignal;

        public ChangedSignal(string defaultName, string physSignal)
        {
            _defaultName = defaultName;
            _physicalSignal = physSignal;
        }

        public string DefaultName
        {
            get
            {
                return _defaultName;
            }
        }

        public string PhysicalSignal
        {
            get
            {
                return _physicalSignal;
            }
        }
    }

    public class SignalProperties
    {
        private readonly string _caption;
        private readonly string _gunTypeFilter;
        private readonly string _gunNumber;
        private readonly string _signalType;
        private readonly string _defaultName;
        private readonly string _physicalSignal;

        public SignalProperties(string caption, string gunTypeFilter, string gunNumber, 
            string signalType, string defaultName, string physSignal)
        {
            _caption = caption;
            _gunTypeFilter = gunTypeFilter;
            _gunNumber = gunNumber;
            _signalType = signalType;
            _defaultName = defaultName;
            _physicalSignal = physSignal;
        }

        public string Caption
        {
            get
            {
                return _caption;
            }
        }

        public string GunTypeFilter
        {
            get
            {
                return _gunTypeFilter;
            }
        }

        public string GunNumber
        {
            get
            {
                return _gunNumber;
            }
        }

        public string SignalType
        {
            get
            {
                return _signalType;
            }
        }

        public string DefaultName
        {
            get
            {
                return _defaultName;
            }
        }

        public string PhysicalSignal
        {
            get
            {
                return _physicalSignal;
            }
        }
    }

    public class SignalNamesConfig
    {
        private ArrayList _changedSignals;
        private bool _changesExist;
        private ArrayList _systemSignals;

        public bool ChangesExist
        {
            get
            {
                return _changesExist;
            }
        }

        public ArrayList ChangedSignals
        {
            get
            {
                return _changedSignals;
            }
        }

        public ArrayList SystemSignals
        {
            get
            {
                return _systemSignals;
            }
        }

        public SignalNamesConfig(DRAVEVIO.Robotics.Controllers.Controller controller)
        {
            _changedSignals = new ArrayList();
            _systemSignals = new ArrayList();

            string filePath;
            string signalType;
            string caption;
            string typeString;
            string gun;
            string defaultName;
            string userCustomized;

            string tempFilePath = string.Empty;

            bool foundInHomeDir = false;

            try
            {
                StringBuilder path = new StringBuilder();

                // The home copy of the file takes priority over the copy next to the assembly. On
                // Windows CE it is first copied to a local temporary file, because it is read
                // below with a local StreamReader.
                filePath = controller.FileSystem.GetEnvironmentVariableValue("HOME") + "/spot/SpotSystem.xml";

                try
                {
                    if (controller.FileSystem.Exists(filePath))
                    {
                        if (Environment.OSVersion.Platform == PlatformID.WinCE)
                        {
                            tempFilePath = "/temp/spotsystem.tmp";
                            controller.FileSystem.GetFile(filePath, tempFilePath);
                        }
                        else
                        {
                            tempFilePath = filePath;
                        }

                        foundInHomeDir = true;
                    }
                }
                catch (GeneralException)
                {
                    // It's ok.
                }

                if (!foundInHomeDir)
                {
                    path.Append(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase));
                    path.Append("\\spotsystem.xml");

                    if (path.ToString().StartsWith("file:", StringComparison.Ordinal))
                    {
                        // Removes six characters for "file:/" from the CodeBase-based path, which
                        // leaves a path without the URI scheme before GetFullPath.
                        path.Remove(0, 6);
                    }

                    tempFilePath = Path.GetFullPath(path.ToString());
                }

                using (StreamReader stream = new StreamReader(tempFilePath))
                {
                    using (XmlTextReader configXmlReader = new XmlTextReader(stream))
                    {
                        // With the resolver set to null, no external DTDs or entities are fetched
                        // while the file is parsed.
                        configXmlReader.XmlResolver = null;

                        while (configXmlReader.Read())
                        {
                            // Every element that has any attribute is treated as a signal entry,
                            // whatever its tag name. Attributes that are missing come back as
                            // null.
                            if (configXmlReader.HasAttributes && configXmlReader.NodeType == XmlNodeType.Element)
                            {

                                caption = configXmlReader.GetAttribute("caption");
                                typeString = configXmlReader.GetAttribute("gunType");
                                gun = configXmlReader.GetAttribute("gunnum");
                                signalType = configXmlReader.GetAttribute("signalType");
                                defaultName = configXmlReader.GetAttribute("default");
                                userCustomized = configXmlReader.GetAttribute("userCustomized");

                                SignalProperties sp = new SignalProperties(caption, typeString, gun, signalType, defaultName, userCustomized);

                                _systemSignals.Add(sp);

                                // When the two names differ, the entry counts as renamed, which
                                // includes one being missing while the other is present. Two
                                // missing attributes compare equal and count as unchanged.
                                if (defaultName != userCustomized)
                                {
                                    ChangedSignal cs = new ChangedSignal(defaultName, userCustomized);
                                    _changedSignals.Add(cs);

                                    _changesExist = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
