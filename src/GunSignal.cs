/*
 * Wraps one digital controller signal for the gun view. The signal is looked up by physical name
 * when first needed. It is then polled by UpdateValue or kept current by a Changed handler
 * attached in Subscribe, which also raises GunSignalChanged. Values are cached as 0 or 1 floats,
 * and writes set or reset the output.
 */
using System;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers.ConfigurationDomain;

namespace DRAVEVIO.Robotics.Processes.Spot
{
    public class GunSignal : EquipmentSignal, IDisposable
    {
        /// <summary>
        /// Null until InitValue finds the signal; set back to null by Dispose.
        /// </summary>
        private DigitalSignal _digital;

        public event EventHandler GunSignalChanged;

        public GunSignal(string caption, string signalType, string defaultName, string physicalName, int number, IOSystem io)
            : base(caption, signalType, defaultName, physicalName, number, io)
        {
        }

        /// <summary>
        /// Resolves once; the cast throws InvalidCastException if the name belongs to a non-digital
        /// signal, and if the lookup returns null the field stays null so later calls try again.
        /// </summary>
        public override void InitValue()
        {
            if (_digital == null)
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
                    // The digital value goes through uint to float, so a high signal caches 1.0
                    // and a low one 0.0.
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
                    // Each call attaches another handler; Equipment's subscription flag keeps this
                    // from running twice.
                    _digital.Changed += new SignalChangedEventHandler(_gunSignal_Changed);
                    // With _updated cleared, the next change event also copies the signal quality.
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
                    _digital.Changed -= new SignalChangedEventHandler(_gunSignal_Changed);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        public override void WriteToController(float newValue)
        {
            try
            {
                if (_digital != null)
                {
                    // Any non-zero value sets the output, but the cache keeps the value as given:
                    // writing 0.5 sets the signal and caches 0.5.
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
            catch (GeneralException ge)
            {
                // Only a GeneralException with this HResult reaches the caller; any other is
                // swallowed, leaving cache and quality as they were.
                if (ge.HResult == -1073445860)
                {
                    throw;
                }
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

        private void _gunSignal_Changed(Object sender, SignalChangedEventArgs e)
        {
            try
            {
                _currentValue = (float)(uint)e.NewSignalState.Value;
                // Quality comes from the event only while _updated is false, that is, on the first
                // change after Subscribe and before any UpdateValue; later events update only the
                // value.
                if (!_updated)
                {
                    _quality = e.NewSignalState.Quality;
                }
                if (GunSignalChanged != null)
                {
                    GunSignalChanged(this, EventArgs.Empty);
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
