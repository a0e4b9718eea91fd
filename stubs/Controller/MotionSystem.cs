// Stand-in for the robot controller SDK: the motion system's mechanical units and whether
// each is calibrated, read from the shared virtual controller.
using System;
using System.Linq;

namespace DRAVEVIO.Robotics.Controllers.MotionDomain
{
    public class MotionSystem : IDisposable
    {
        private readonly VirtualState _state;

        internal MotionSystem(VirtualState state)
        {
            _state = state;
        }

        public MechanicalUnitCollection GetMechanicalUnits()
        {
            lock (VirtualController.Sync)
            {
                return new MechanicalUnitCollection(_state.MechUnits.Select(m => new MechanicalUnit(m.Value)).ToArray());
            }
        }

        public void Dispose()
        {
        }
    }

    public class MechanicalUnitCollection
    {
        private readonly MechanicalUnit[] _units;

        internal MechanicalUnitCollection(MechanicalUnit[] units)
        {
            _units = units;
        }

        public int Count
        {
            get { return _units.Length; }
        }

        public MechanicalUnit this[int index]
        {
            get { return _units[index]; }
        }
    }

    public class MechanicalUnit : IDisposable
    {
        internal MechanicalUnit(bool isCalibrated)
        {
            IsCalibrated = isCalibrated;
        }

        public bool IsCalibrated { get; private set; }

        public void Dispose()
        {
        }
    }
}
