/*
 * Wraps the digital equipment-status signal. It behaves like GunSignal, with three differences.
 * Lookup is skipped while SpotSystem.AbortInit is set, and errors while removing the handler are
 * swallowed during such an abort. Every change event copies both value and quality before raising
 * StatusSignalChanged, and writes pass every exception on.
 */
using System;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers.ConfigurationDomain;

namespace DRAVEVIO.Robotics.Processes.Spot
{
    public class StatusSignal : EquipmentSignal, IDisposable
    {
        /// <summary>
        /// Null until InitValue finds the signal; set back to null by Dispose.
        /// </summary>
        private DigitalSignal _digital;

        public event EventHandler StatusSignalChanged;

        public StatusSignal(string caption, string signalType, string defaultName, string physicalName, int number, IOSystem io)
            : base(caption, signalType, defaultName, physicalName, number, io)
        {
        }

        /// <summary>
        /// While SpotSystem.AbortInit is true nothing is looked up, so UpdateValue and Subscribe do
        /// nothing and try again on a later call.
        /// </summary>
        public override void InitValue()
        {
            if (_digital == null && !SpotSystem.AbortInit)
            {
                _digital = (DigitalSignal)_ioSystem.GetSignal(_physicalName);
            }
        }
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
                    // Same conversion as GunSignal: a high signal caches 1.0, a low one 0.0.
                    _currentValue = (float)(uint)_digital.Value;
                    _updated = true;
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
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
                    // Each call attaches another handler; Equipment's status flag guards against
                    // attaching it twice.
                    _digital.Changed += new SignalChangedEventHandler(_statusSignal_Changed);
                    // Clearing _updated makes the next refresh read the value and quality again.
                    _updated = false;
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        public override void Unsubscribe()
        {
            try
            {
                if (_digital != null)
                {
                    // A new delegate for the same method and target removes the handler added in
                    // Subscribe, because delegates compare by target and method.
                    _digital.Changed -= new SignalChangedEventHandler(_statusSignal_Changed);
                }
            }
            catch (System.Exception)
            {
                // Failures here reach the caller only when no abort is in progress.
                if (!SpotSystem.AbortInit)
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Zero resets and any other value sets. A failed write is passed on to the caller, and
        /// the cached value then keeps its previous value.
        /// </summary>
        public override void WriteToController( float newValue)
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
                    // Non-zero values other than 1 are cached as given: writing 2 sets the signal
                    // and caches 2.
                    _currentValue = newValue;
                    _quality = _digital.State.Quality;
                }
            }
            catch (GeneralException)
            {
                throw;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Does nothing for this digital wrapper.
        /// </summary>
        public override void WriteGroupToController(UInt32 newValue)
        {
        }

        /// <summary>
        /// The signal is released only when disposing is true; _disposed is set either way, so the
        /// work runs once.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    try
                    {
                        if (_digital != null)
                        {
                            _digital.Dispose();
                            _digital = null;
                        }

                    }
                    catch (System.Exception)
                    {
                        throw;
                    }
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// The value and the quality are always copied. StatusSignalChanged is raised before
        /// _updated is set.
        /// </summary>
        private void _statusSignal_Changed(Object sender, SignalChangedEventArgs e)
        {
            try
            {
                // Uses the same uint-to-float conversion as UpdateValue, so handlers raised below
                // read a cache that already holds the new value and quality.
                _currentValue = (float)(uint)e.NewSignalState.Value;
                _quality = e.NewSignalState.Quality;
                if (StatusSignalChanged != null)
                {
                    StatusSignalChanged(this, EventArgs.Empty);
                }
                _updated = true;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
    }
}
