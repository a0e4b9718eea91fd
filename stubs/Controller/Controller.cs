// Stand-in for the robot controller SDK: the controller object and its operating mode, state
// and grants, all read from the shared virtual controller.
using System;
using DRAVEVIO.Robotics.Controllers.ConfigurationDomain;
using DRAVEVIO.Robotics.Controllers.EventLogDomain;
using DRAVEVIO.Robotics.Controllers.FileSystemDomain;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.Controllers
{
    public enum ControllerOperatingMode
    {
        Auto,
        ManualReducedSpeed,
        ManualFullSpeed,
        ManualFullSpeedChange
    }

    public enum ControllerState
    {
        MotorsOff,
        MotorsOn
    }

    public enum Grant
    {
        ModifyRapidDataValue,
        WriteIO
    }

    public delegate void OperatingModeChangedEventHandler(object sender, OperatingModeChangedEventArgs e);

    public class OperatingModeChangedEventArgs : EventArgs
    {
        internal OperatingModeChangedEventArgs(ControllerOperatingMode mode)
        {
            NewOperatingMode = mode;
        }

        public ControllerOperatingMode NewOperatingMode { get; private set; }
    }

    public class Controller : IDisposable
    {
        private readonly VirtualState _state;

        public Controller()
        {
            _state = VirtualController.Current;
        }

        public Rapid Rapid
        {
            get { return new Rapid(_state); }
        }

        public IOSystem IOSystem
        {
            get { return new IOSystem(_state); }
        }

        public Configuration Configuration
        {
            get { return new Configuration(_state); }
        }

        public EventLog EventLog
        {
            get { return new EventLog(_state); }
        }

        public FileSystem FileSystem
        {
            get { return new FileSystem(_state); }
        }

        public MotionSystem MotionSystem
        {
            get { return new MotionSystem(_state); }
        }

        public AuthorizationSystem AuthorizationSystem
        {
            get { return new AuthorizationSystem(_state); }
        }

        public ControllerOperatingMode OperatingMode
        {
            get { return _state.Mode; }
        }

        public ControllerState State
        {
            get { return _state.State; }
        }

        public event OperatingModeChangedEventHandler OperatingModeChanged
        {
            add { lock (VirtualController.Sync) { _state.OperatingModeChanged += value; } }
            remove { lock (VirtualController.Sync) { _state.OperatingModeChanged -= value; } }
        }

        public void Dispose()
        {
        }
    }

    public class AuthorizationSystem
    {
        private readonly VirtualState _state;

        internal AuthorizationSystem(VirtualState state)
        {
            _state = state;
        }

        public bool CheckDemandGrant(Grant grant)
        {
            bool granted;
            // A grant with no entry in the virtual state counts as granted in this stub, whereas a
            // controller answers from the grants of the logged-in user.
            return !_state.Grants.TryGetValue(grant, out granted) || granted;
        }
    }
}
