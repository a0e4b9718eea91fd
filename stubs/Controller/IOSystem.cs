// Stand-in for the robot controller SDK: the I/O system and its digital and group signals,
// read from and written to the shared virtual controller.
using System;

namespace DRAVEVIO.Robotics.Controllers.IOSystemDomain
{
    public enum SignalType
    {
        Invalid,
        DigitalInput,
        DigitalOutput,
        AnalogInput,
        AnalogOutput,
        GroupInput,
        GroupOutput
    }

    public enum SignalQuality
    {
        Unknown,
        Good,
        Ok = Good,
        Bad
    }

    public delegate void SignalChangedEventHandler(object sender, SignalChangedEventArgs e);

    public class SignalChangedEventArgs : EventArgs
    {
        internal SignalChangedEventArgs(SignalState state)
        {
            NewSignalState = state;
        }

        public SignalState NewSignalState { get; private set; }
    }

    public class SignalState
    {
        internal SignalState(SignalInfo signal)
        {
            Value = signal.Value;
            GroupValue = signal.Value;
            Quality = signal.Quality;
        }

        public float Value { get; private set; }

        public uint GroupValue { get; private set; }

        public SignalQuality Quality { get; private set; }
    }

    public class IOSystem : IDisposable
    {
        private readonly VirtualState _state;

        internal IOSystem(VirtualState state)
        {
            _state = state;
        }

        // Gives null for an unknown signal.
        public Signal GetSignal(string name)
        {
            SignalInfo signal;
            lock (VirtualController.Sync)
            {
                if (name == null || !_state.Signals.TryGetValue(name, out signal))
                {
                    return null;
                }
            }
            return MakeSignal(_state, signal);
        }

        internal static Signal MakeSignal(VirtualState state, SignalInfo signal)
        {
            if (signal.Type == SignalType.GroupInput || signal.Type == SignalType.GroupOutput)
            {
                return new GroupSignal(state, signal);
            }
            return new DigitalSignal(state, signal);
        }

        public void Dispose()
        {
        }
    }

    public abstract class Signal : IDisposable
    {
        internal readonly VirtualState _state;
        internal readonly SignalInfo _signal;

        internal Signal(VirtualState state, SignalInfo signal)
        {
            _state = state;
            _signal = signal;
        }

        public string Name
        {
            get { return _signal.Name; }
        }

        public SignalType Type
        {
            get { return _signal.Type; }
        }

        public SignalState State
        {
            get { return new SignalState(_signal); }
        }

        public event SignalChangedEventHandler Changed
        {
            add { lock (VirtualController.Sync) { _signal.Changed += value; } }
            remove { lock (VirtualController.Sync) { _signal.Changed -= value; } }
        }

        internal void Write(uint value)
        {
            _signal.Value = value;
            VirtualController.Print(string.Format("signal {0} = {1}", _signal.Name, value));
            _state.RaiseSignalChanged(_signal, this);
        }

        public void Dispose()
        {
        }
    }

    public class DigitalSignal : Signal
    {
        internal DigitalSignal(VirtualState state, SignalInfo signal)
            : base(state, signal)
        {
        }

        public float Value
        {
            get { return _signal.Value; }
        }

        public void Set()
        {
            Write(1);
        }

        public void Reset()
        {
            Write(0);
        }
    }

    public class GroupSignal : Signal
    {
        internal GroupSignal(VirtualState state, SignalInfo signal)
            : base(state, signal)
        {
        }

        public uint GroupMaxValue
        {
            get { return _signal.Max; }
        }

        // A value above the maximum is refused as the controller refuses it.
        public uint GroupValue
        {
            get { return _signal.Value; }
            set
            {
                if (value > _signal.Max)
                {
                    throw new GeneralException(string.Format("{0} max is {1}", _signal.Name, _signal.Max), -1073445860);
                }
                Write(value);
            }
        }
    }
}
