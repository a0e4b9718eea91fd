/*
 * Builds and keeps the I/O signal wrappers for one spot weld gun, and drives how they are read,
 * subscribed and torn down. InitSignals reads four RAPID variables that name PROC configuration
 * types and opens the instance "spotequipment" plus the gun number. It then follows that
 * instance's gun, media and weld setup references; attributes that name a signal become a
 * GunSignal or SpotGroupSignal, and the equipment-ok attribute gives one StatusSignal. Callers
 * poll with the Update methods or attach handlers through the flag-guarded Subscribe methods. All
 * signals share the controller's IOSystem, and Dispose unsubscribes, disposes each signal, then
 * that IOSystem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers.MMCDomain;
using DRAVEVIO.Robotics.Controllers.ConfigurationDomain;
using DRAVEVIO.Robotics.Controllers.EventLogDomain;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows;

namespace DRAVEVIO.Robotics.Processes.Spot
{
    /// <summary>
    /// Represents the Spot class,
    /// the spot weld gun and related conntected io signals
    /// </summary>
    public class Equipment : IDisposable
    {
        /// <summary>
        /// Taken from the controller in the constructor and handed to every signal this class
        /// creates; Dispose disposes it only after all of those signals have been disposed.
        /// </summary>
        private IOSystem _ioSystem = null;
        private TpsResourceManager _resourceManager = null;

        /// <summary>
        /// Selects the configuration instance to read: gun number 2 makes CreateSpotWareSignals
        /// open "spotequipment2". It is also passed to every signal created.
        /// </summary>
        private int _gunNumber = -1;
        private String _gunName = null;
        private GunTypes _gunType;

        /// <summary>
        /// The signal lists are returned directly by the properties below, so callers see later
        /// additions and, after Dispose, get null.
        /// </summary>
        private ArrayList _waterAndAirSignals;
        private ArrayList _gunSignals;
        private ArrayList _statusSignals;
        private ArrayList _processCabinetSignals;
        private ArrayList _groupSignals;
        /// <summary>
        /// Distinct captions in the order first seen, filled by CheckCaption as signals are
        /// accepted.
        /// </summary>
        private ArrayList _processSignalsCaptions;

        /// <summary>
        /// Static, so it is shared by every Equipment; disposing any one instance clears it for all
        /// of them.
        /// </summary>
        private static SignalNamesConfig _ioConfig = null;

        /// <summary>
        /// These flags make repeated Subscribe or Unsubscribe calls do nothing; equipment and
        /// status signals are tracked separately.
        /// </summary>
        private bool _isSubscribingEq = false;
        private bool _isSubscribingStatus = false;

        private bool _disposed = false;
        /// <summary>
        /// Attribute values that mean no signal is configured. List.Contains compares exactly, so
        /// "NO_SIGNAL" is skipped but "no_signal" or two spaces are not.
        /// </summary>
        List<string> noSignalValues = new List<string> { "", " ", "NO_SIGNAL" };

        /// <summary>
        /// Only stores its arguments and reads controller.IOSystem; the lists start empty and stay
        /// so until InitSignals runs. A null controller throws here.
        /// </summary>
        public Equipment(Controller controller, TpsResourceManager resourceManager, int gunNumber, String gunName, GunTypes gunType)
        {
            try
            {
                _ioSystem = controller.IOSystem;
                _gunNumber = gunNumber;
                _gunName = gunName;
                _gunType = gunType;
                _resourceManager = resourceManager;

                _waterAndAirSignals = new ArrayList();
                _gunSignals = new ArrayList();
                _statusSignals = new ArrayList();
                _processCabinetSignals = new ArrayList();
                _groupSignals = new ArrayList();
                _processSignalsCaptions = new ArrayList();
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public ArrayList ProcessSignalsCaptions
        {
            get { return _processSignalsCaptions; }
        }
        public ArrayList ProcessCabinetSignals
        {
            get { return _processCabinetSignals; }
        }
        public ArrayList WaterAndAirSignals
        {
            get { return _waterAndAirSignals; }
        }
        public ArrayList GunSignals
        {
            get { return _gunSignals; }
        }
        public ArrayList StatusSignals
        {
            get { return _statusSignals; }
        }
        public ArrayList GroupSignals
        {
            get { return _groupSignals; }
        }

        public int GunNumber
        {
            get { return _gunNumber; }
        }
        public String GunName
        {
            get { return _gunName; }
        }
        public GunTypes GunType
        {
            get { return _gunType; }
        }


        /// <summary>
        /// Derives the signal type from the first two characters of an attribute name,
        /// case-sensitively: "do_close" gives DigitalOutput and "gi_force" gives GroupInput. Null,
        /// one-character names, "DI..." and any other prefix, such as "user_def1", give Invalid.
        /// </summary>
        public DRAVEVIO.Robotics.Controllers.IOSystemDomain.SignalType GetTypeOfSignalByName(string name)
        {
            
            if (name != null && name.Length > 1)
            {
                switch (name.Substring(0, 2))
                {
                    case "di":
                        return DRAVEVIO.Robotics.Controllers.IOSystemDomain.SignalType.DigitalInput; ;
                    case "do":  
                        return DRAVEVIO.Robotics.Controllers.IOSystemDomain.SignalType.DigitalOutput;
                    case "ai":
                        return DRAVEVIO.Robotics.Controllers.IOSystemDomain.SignalType.AnalogInput;
                    case "ao":
                        return DRAVEVIO.Robotics.Controllers.IOSystemDomain.SignalType.AnalogOutput;
                    case "gi":
                        return DRAVEVIO.Robotics.Controllers.IOSystemDomain.SignalType.GroupInput;
                    case "go":
                        return DRAVEVIO.Robotics.Controllers.IOSystemDomain.SignalType.GroupOutput;
                }
            }

            return DRAVEVIO.Robotics.Controllers.IOSystemDomain.SignalType.Invalid;
        }
        /// <summary>
        /// Same prefix test, but yields the direction text stored on the signal: analog and digital
        /// map alike to "input" or "output", both group prefixes to "group", and anything else to
        /// an empty string.
        /// </summary>
        private string GetSignalTypeByName(string parameterName)
        {
            if (parameterName != null && parameterName.Length > 1)
            {
                switch (parameterName.Substring(0, 2))
                {
                    case "di":
                        return "input";
                    case "do":
                        return "output";
                    case "ai":
                        return "input";
                    case "ao":
                        return "output";
                    case "gi":
                        return "group";
                    case "go":
                        return "group";
                }
            }

            return "";
        }
        /// <summary>
        /// Used for user_def attributes, whose type comes from the resolved signal. Every type
        /// other than digital or analog input and output, Invalid included, falls through to
        /// "group".
        /// </summary>
        private string GetSignalTypeStringByType(DRAVEVIO.Robotics.Controllers.IOSystemDomain.SignalType st)
        {
            if (st == SignalType.DigitalInput||st== SignalType.AnalogInput)
            {
                return "input";
            }
            else if (st == SignalType.DigitalOutput || st == SignalType.AnalogOutput)
            {
                return "output";
            }

            return "group";
        }
        /// <summary>
        /// Each RAPID variable holds, as a quoted string, the name of a PROC configuration type;
        /// the quotes are stripped before the lookup. The setup instance for this gun names,
        /// through three attributes, one instance each of the gun, media and weld types, whose
        /// attributes are scanned in that order. The stacked using blocks release every handle in
        /// reverse order, also when an exception escapes.
        /// </summary>
        private void CreateSpotWareSignals()
        {
            try
            {
                //Get spot equipment...
                using (RapidData equipInstance = SpotSystem.Controller.Rapid.GetRapidData(new string[] { "SpotEquipmentInstance" }))
                using (RapidData gunEquipInstance = SpotSystem.Controller.Rapid.GetRapidData(new string[] { "SpotGunEquipInstance" }))
                using (RapidData weldEquipInstance = SpotSystem.Controller.Rapid.GetRapidData(new string[] { "SpotWeldEquipInstance" }))
                using (RapidData media_equip_instance = SpotSystem.Controller.Rapid.GetRapidData(new string[] { "SpotMediaEquipInstance" }))
                using (Domain procDomain = SpotSystem.Controller.Configuration.GetDomain("PROC"))
                using (DRAVEVIO.Robotics.Controllers.ConfigurationDomain.Type equipType = procDomain.GetType(equipInstance.Value.ToString().Replace("\"", "")))
                using (DRAVEVIO.Robotics.Controllers.ConfigurationDomain.Type gunEquipType = procDomain.GetType(gunEquipInstance.Value.ToString().Replace("\"", "")))
                using (DRAVEVIO.Robotics.Controllers.ConfigurationDomain.Type weldEquipType = procDomain.GetType(weldEquipInstance.Value.ToString().Replace("\"", "")))
                using (DRAVEVIO.Robotics.Controllers.ConfigurationDomain.Type media_equip_type = procDomain.GetType(media_equip_instance.Value.ToString().Replace("\"", "")))
                using (DRAVEVIO.Robotics.Controllers.ConfigurationDomain.Instance spotEquipmentInstance = equipType.GetInstance("spotequipment" + _gunNumber))
                {
                    // The attribute value is the name of the gun setup instance; if no instance of
                    // that name is returned, the scan below is skipped.
                    using (DRAVEVIO.Robotics.Controllers.ConfigurationDomain.Attribute gunAttribute = spotEquipmentInstance.GetAttribute("use_gun_equip_setup"))
                    using (DRAVEVIO.Robotics.Controllers.ConfigurationDomain.Instance gunInstance = gunEquipType.GetInstance(gunAttribute.GetValue()))
                    {
                        if (gunInstance != null)
                        {
                            foreach (DRAVEVIO.Robotics.Controllers.ConfigurationDomain.Attribute att in gunInstance.GetAttributes())
                            {
                                CheckAttributeAddSignal(att, _resourceManager.GetString("SPOTEQ_TXT_GUN"));
                                // Disposed at once because CheckAttributeAddSignal copies the
                                // strings it needs and keeps no reference to the attribute.
                                att.Dispose();
                            }
                        }
                    }

                    // Media signals, like the weld ones below, go into the same gun or group lists
                    // as the gun signals; only their caption tells them apart.
                    using (DRAVEVIO.Robotics.Controllers.ConfigurationDomain.Attribute airAttribute = spotEquipmentInstance.GetAttribute("use_media_equip_setup"))
                    using (DRAVEVIO.Robotics.Controllers.ConfigurationDomain.Instance mediaInstance = media_equip_type.GetInstance(airAttribute.GetValue()))
                    {
                        if (mediaInstance != null)
                        {
                            foreach (DRAVEVIO.Robotics.Controllers.ConfigurationDomain.Attribute att in mediaInstance.GetAttributes())
                            {
                                CheckAttributeAddSignal(att, _resourceManager.GetString("SPOTEQ_TXT_WATERANDAIR"));
                                att.Dispose();
                            }
                        }
                    }

                    // Weld setup attributes are scanned the same way and get the power-unit
                    // caption.
                    using (DRAVEVIO.Robotics.Controllers.ConfigurationDomain.Attribute prCabAttribute = spotEquipmentInstance.GetAttribute("use_weld_equip_setup"))
                    using (DRAVEVIO.Robotics.Controllers.ConfigurationDomain.Instance weldUnitInstance = weldEquipType.GetInstance(prCabAttribute.GetValue()))
                    {
                        if (weldUnitInstance != null)
                        {
                            foreach (DRAVEVIO.Robotics.Controllers.ConfigurationDomain.Attribute att in weldUnitInstance.GetAttributes())
                            {
                                CheckAttributeAddSignal(att, _resourceManager.GetString("SPOTEQ_TXT_POWERUNIT"));
                                att.Dispose();
                            }
                        }
                    }

                    // The equipment-ok attribute's value is used as the signal name for the single
                    // StatusSignal each call creates; no prefix or no-signal check applies to it.
                    using (DRAVEVIO.Robotics.Controllers.ConfigurationDomain.Attribute stAttribute = spotEquipmentInstance.GetAttribute("di_gui_equipment_ok"))
                    {
                        string value = stAttribute.GetValue();
                        // The physical name is empty, so EquipmentSignal falls back to the
                        // attribute value when the signal is later resolved.
                        StatusSignal eqStatusSignal = new StatusSignal(_resourceManager.GetString("SPOTDSK_TXT_EQUIPMENT"), SignalType.GroupInput.ToString(), value, string.Empty, _gunNumber, _ioSystem);
                        _statusSignals.Add(eqStatusSignal);
                    }
                }

            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Turns one attribute into a signal when its name has a known type prefix or starts with
        /// user_def. Example: name "do_close", value "doGun1Close" gives DigitalOutput, "output"
        /// and a GunSignal. Name "user_def1", value "goForce" is looked up in the IOSystem; if it
        /// is a group output it gives "group" and a SpotGroupSignal.
        /// </summary>
        private void CheckAttributeAddSignal(DRAVEVIO.Robotics.Controllers.ConfigurationDomain.Attribute attr, String caption)
        {
            string signalType = String.Empty;
            string signalName = String.Empty;
            string physicalName = string.Empty;
            string attValue = attr.GetValue();
            string attName = attr.GetName();
            SignalType st = GetTypeOfSignalByName(attr.GetName());

            // Checked before any other test, so a no-signal value adds neither a signal nor a
            // caption.
            if (noSignalValues.Contains(attValue))
            {
                return;
            }

            // Attributes whose names match neither rule, such as plain numeric settings, are
            // ignored and add no caption.
            if (attr.GetName().StartsWith("user_def") || st != SignalType.Invalid)
            {
                
                signalType = GetSignalTypeByName(attName);
                signalName = attValue;

                if (attName.StartsWith("user_def"))
                {
                    // For user_def attributes the name says nothing, so the real signal decides
                    // type and name; an unknown signal name ends the method without adding a
                    // caption.
                    DRAVEVIO.Robotics.Controllers.IOSystemDomain.Signal signal = _ioSystem.GetSignal(attValue);
                    if (signal == null) return;

                    signalType = GetSignalTypeStringByType(signal.Type);
                    st = signal.Type;
                    signalName = signal.Name;
                }

                
                // Group signals need the group wrapper; digital and analog signals both become
                // GunSignal.
                if (           
                   st == SignalType.GroupInput ||
                   st == SignalType.GroupOutput)
                {
                    SpotGroupSignal sSignal = new SpotGroupSignal(caption, signalType, signalName, physicalName, _gunNumber, _ioSystem);
                    _groupSignals.Add(sSignal);
                }
                else if (st != SignalType.Invalid)
                {
                    GunSignal sSignal = new GunSignal(caption, signalType, signalName, physicalName, _gunNumber, _ioSystem);
                    _gunSignals.Add(sSignal);
                }


                // Reached for every attribute that passed the checks above, so a section's caption
                // is listed once it contributes a signal.
                CheckCaption(caption);
            }//if
        }
        /// <summary>
        /// Linear search; keeps captions in first-seen order.
        /// </summary>
        private void CheckCaption(String caption)
        {
            if (!_processSignalsCaptions.Contains(caption))
            {
                _processSignalsCaptions.Add(caption);
            }
        }
        
        /// <summary>
        /// Must run before any Update or Subscribe call, or those find empty lists. Each call
        /// appends without clearing, so a second call adds every signal again.
        /// </summary>
        public void InitSignals()
        {
            try
            {
                CreateSpotWareSignals();
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Polls only the status list; each signal resolves its controller signal on first use.
        /// After Dispose the list is null and nothing happens.
        /// </summary>
        public void UpdateStatusSignalValues()
        {
            try
            {
                if (_statusSignals != null)
                {
                    foreach (StatusSignal sSignal in _statusSignals)
                    {
                        sSignal.UpdateValue();
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Reads every list once. The foreach casts each element to the list's expected type, so an
        /// element of another type throws InvalidCastException.
        /// </summary>
        public void UpdateAllSignalValues()
        {
            try
            {
                if (_waterAndAirSignals != null)
                {
                    foreach (WaterAndAirSignal sSignal in _waterAndAirSignals)
                    {
                        sSignal.UpdateValue();
                    }
                }

                if (_gunSignals != null)
                {
                    foreach (GunSignal sSignal in _gunSignals)
                    {
                        sSignal.UpdateValue();
                    }
                }

                if (_statusSignals != null)
                {
                    foreach (StatusSignal sSignal in _statusSignals)
                    {
                        sSignal.UpdateValue();
                    }
                }

                if (_processCabinetSignals != null)
                {
                    foreach (ProcessCabinetSignal sSignal in _processCabinetSignals)
                    {
                        sSignal.UpdateValue();
                    }
                }

                if (_groupSignals != null)
                {
                    foreach (SpotGroupSignal sSignal in _groupSignals)
                    {
                        sSignal.UpdateValue();
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The flag is set before the loop, so a later call returns at once even if an earlier
        /// Subscribe threw partway through.
        /// </summary>
        public void SubscribeStatusSignals()
        {
            try
            {
                if (!_isSubscribingStatus)
                {
                    _isSubscribingStatus = true;

                    if (_statusSignals != null)
                    {
                        foreach (StatusSignal sSignal in _statusSignals)
                        {
                            sSignal.Subscribe();
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Subscribes every list except the status one, which has its own pair of methods.
        /// </summary>
        public void SubscribeEquipmentSignals()
        {
            try
            {
                if (!_isSubscribingEq)
                {
                    if (_waterAndAirSignals != null)
                    {
                        foreach (WaterAndAirSignal sSignal in _waterAndAirSignals)
                        {
                            sSignal.Subscribe();
                        }
                    }

                    if (_gunSignals != null)
                    {
                        foreach (GunSignal sSignal in _gunSignals)
                        {
                            sSignal.Subscribe();
                        }
                    }

                    if (_groupSignals != null)
                    {
                        foreach (SpotGroupSignal sSignal in _groupSignals)
                        {
                            sSignal.Subscribe();
                        }
                    }

                    if (_processCabinetSignals != null)
                    {
                        foreach (ProcessCabinetSignal sSignal in _processCabinetSignals)
                        {
                            sSignal.Subscribe();
                        }
                    }

                    // Set only after all four lists are done; if a Subscribe throws, the flag
                    // stays false.
                    _isSubscribingEq = true;
                }

            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Does nothing unless SubscribeStatusSignals ran; clearing the flag lets status signals be
        /// subscribed again.
        /// </summary>
        public void UnsubscribeStatusSignals()
        {
            try
            {
                if (_isSubscribingStatus)
                {
                    if (_statusSignals != null)
                    {
                        foreach (StatusSignal sSignal in _statusSignals)
                        {
                            sSignal.Unsubscribe();
                        }
                    }

                    _isSubscribingStatus = false;
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Mirrors SubscribeEquipmentSignals; the flag is cleared only after all four lists, so a
        /// throw leaves it set.
        /// </summary>
        public void UnsubscribeEquipmentSignals()
        {
            try
            {
                if (_isSubscribingEq)
                {
                    if (_waterAndAirSignals != null)
                    {
                        foreach (WaterAndAirSignal sSignal in _waterAndAirSignals)
                        {
                            sSignal.Unsubscribe();
                        }
                    }

                    if (_gunSignals != null)
                    {
                        foreach (GunSignal sSignal in _gunSignals)
                        {
                            sSignal.Unsubscribe();
                        }
                    }

                    if (_groupSignals != null)
                    {
                        foreach (SpotGroupSignal sSignal in _groupSignals)
                        {
                            sSignal.Unsubscribe();
                        }
                    }

                    if (_processCabinetSignals != null)
                    {
                        foreach (ProcessCabinetSignal sSignal in _processCabinetSignals)
                        {
                            sSignal.Unsubscribe();
                        }
                    }

                    _isSubscribingEq = false;
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        // Implement IDisposable.
        public void Dispose()
        {
            // Disposal runs at most once; later calls return at once because of _disposed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribing must come first: a disposed signal has dropped its controller signal, so
        /// its Unsubscribe would no longer remove the handler. Each list is then disposed, cleared
        /// and set to null, and the IOSystem is disposed last because the signals were created from
        /// it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    try
                    {
                        UnsubscribeEquipmentSignals();
                        UnsubscribeStatusSignals();

                        if (_waterAndAirSignals != null)
                        {
                            foreach (WaterAndAirSignal sSignal in _waterAndAirSignals)
                            {
                                sSignal.Dispose();
                            }
                            _waterAndAirSignals.Clear();
                            // Once null, the Update and Subscribe methods skip this list and the
                            // property returns null.
                            _waterAndAirSignals = null;
                        }

                        if (_gunSignals != null)
                        {
                            foreach (GunSignal sSignal in _gunSignals)
                            {
                                sSignal.Dispose();
                            }
                            _gunSignals.Clear();
                            _gunSignals = null;
                        }

                        if (_statusSignals != null)
                        {
                            foreach (StatusSignal sSignal in _statusSignals)
                            {
                                sSignal.Dispose();
                            }
                            _statusSignals.Clear();
                            _statusSignals = null;
                        }

                        if (_groupSignals != null)
                        {
                            foreach (SpotGroupSignal sSignal in _groupSignals)
                            {
                                sSignal.Dispose();
                            }
                            _groupSignals.Clear();
                            _groupSignals = null;
                        }

                        if (_processCabinetSignals != null)
                        {
                            foreach (ProcessCabinetSignal sSignal in _processCabinetSignals)
                            {
                                sSignal.Dispose();
                            }
                            _processCabinetSignals.Clear();
                            _processCabinetSignals = null;
                        }

                        // _ioConfig is static, so this clears it for every Equipment, not just
                        // this one.
                        if (_ioConfig != null)
                        {
                            _ioConfig = null;
                        }

                        if (_ioSystem != null)
                        {
                            _ioSystem.Dispose();
                            _ioSystem = null;
                        }

                        if (_processSignalsCaptions != null)
                        {
                            _processSignalsCaptions.Clear();
                            _processSignalsCaptions = null;
                        }

                        _resourceManager = null;
                    }
                    catch (System.Exception)
                    {
                        throw;
                    }
                }// disposing

                // If any step above throws, this is not reached and a later Dispose call runs all
                // steps again.
                _disposed = true;
            }// _disposed
        }
    }//class
}//namespace
