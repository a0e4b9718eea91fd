#region
using DRAVEVIO.Robotics.Tps.Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.ConfigurationDomain;
using Attribute = DRAVEVIO.Robotics.Controllers.ConfigurationDomain.Attribute;
#endregion

namespace DRAVEVIO.Robotics.Processes.Spot
{
    /// <summary>
    /// Represents the weldgun system.
    /// </summary>
    public class SpotSystem : IDisposable
    {
        #region Constants
        /// <summary>
        /// Only tasks that contain a module with this name are treated as spot tasks.
        /// </summary>
        private const string _baseModule = "SWBAS";
        #endregion
        #region Fields
        /// <summary>
        /// Static, so every SpotSystem shares one controller. Constructing another instance
        /// replaces it, and disposing any instance sets it to null for all.
        /// </summary>
        private static Controller _controller;
        private GlobalState _globalState;
        private ArrayList _equipments;
        private ArrayList _spotTasks;
        private int _noOfEquipments;
        private int _noOfSpotTasks;
        /// <summary>
        /// Static, so one setting affects this system's background init and every SpotTask's data
        /// reads. While it is true, read failures are swallowed instead of rethrown.
        /// </summary>
        private static bool _abortInit;
        /// <summary>
        /// Static and recreated by each constructor, so a new SpotSystem drops the guns seen by
        /// earlier instances.
        /// </summary>
        private static Dictionary<string, Gun> _globalGuns;
        private SpotSystemType _systemType;
        private bool _ready = false;
        private bool _disposed;
        // Permission/Grant
        private static bool _modRapdidDataValueGrant = false;
        private static bool _writeIOGrant = false;
        #endregion

        #region Events
        /// <summary>
        /// This event publishes when the <see cref="P:global::SpotSystem.Ready"/> property changed.
        /// </summary>
        public event EventHandler ReadyChanged;
        /// <summary>
        /// Passes the boxed Ready value as the sender, not this object. Handlers must cast the
        /// sender to bool.
        /// </summary>
        private void _ready_Changed(object sender, DRAVEVIO.Robotics.Controllers.IOSystemDomain.SignalChangedEventArgs e)
        {
            try
            {
                if (ReadyChanged != null)
                    ReadyChanged(Ready, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SpotSystem"/> class.
        /// </summary>
        /// <param name="resourceManager">Resource Manager <see cref="TpsResourceManager"/></param>
        public SpotSystem(TpsResourceManager resourceManager)
        {
            // Order matters: the controller must exist before tasks are found, and tasks must
            // exist before the global state and equipments, which read from them.
            _controller = new Controller();
            _globalGuns = new Dictionary<string, Gun>();
            _spotTasks = new ArrayList();
            _equipments = new ArrayList();
            CreatSpotTasks();
            // Uses the first spot task found. If no task qualifies, the index throws and
            // construction fails.
            string taskName = ((SpotTask)_spotTasks[0]).TaskName;
            _globalState = new GlobalState(taskName);
            // Equipments are built from the guns of all spot tasks, so this must run after
            // CreatSpotTasks.
            CreateEquipments(resourceManager);

            // defines what SystemType our are using (single/multi)
            SystemType = (SpotSystemType)Enum.Parse(typeof(SpotSystemType), GetCfgAttributeValue("PROC", "SPOT_GUI", "spot_gui", "spot_system_type"), true);
            // Grants are read once here and cached in statics. They are not refreshed if access
            // rights change later.
            _modRapdidDataValueGrant = _controller.AuthorizationSystem.CheckDemandGrant(Grant.ModifyRapidDataValue);
            _writeIOGrant = _controller.AuthorizationSystem.CheckDemandGrant(Grant.WriteIO);

            // Initialize the equipments on a pool thread
            ThreadPool.QueueUserWorkItem(new WaitCallback(initEquipmentThread));
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the global guns relationship object.
        /// </summary>
        /// <value>Global guns relationship object <see cref="Gun"/>.</value>
        public static Dictionary<string, Gun> GlobalGuns
        {
            get
            {
                return _globalGuns;
            }
        }

        /// <summary>
        /// Gets the robot controller.
        /// </summary>
        /// <value>Robot <see cref="Controller"/> object.</value>
        public static Controller Controller
        {
            get
            {
                return _controller;
            }
        }

        /// <summary>
        /// Gets the total number of equipments.
        /// </summary>
        /// <value>Total number of equipments <see cref="Equipment"/>.</value>
        public int NoOfEquipments
        {
            get
            {
                return _noOfEquipments;
            }
        }

        /// <summary>
        /// Gets total number of spotTasks.
        /// </summary>
        /// <value>Total number of spotTasks <see cref="SpotTask"/>.</value>
        public int NoOfSpotTasks
        {
            get
            {
                return _noOfSpotTasks;
            }
        }

        /// <summary>
        /// Gets the global state for the spot system
        /// </summary>
        /// <value>Spot system's global state relationship object
        /// <see cref="GlobalState"/>.</value>
        public GlobalState GlobalState
        {
            get
            {
                return _globalState;
            }
        }

        /// <summary>
        /// Gets and array of all equipment objects.
        /// </summary>
        /// <value>Spot system's equipment relationship objects
        /// <see cref="ArrayList"/>.</value>
        public ArrayList Equipments
        {
            get
            {
                return _equipments;
            }
        }

        /// <summary>
        /// Gets and array of all spotTask objects.
        /// </summary>
        /// <value>Spot system's spotTask relationship objects
        /// <see cref="ArrayList"/>.</value>
        public ArrayList SpotTasks
        {
            get
            {
                return _spotTasks;
            }
        }

        /// <summary>
        /// Gets or sets a Boolean value indicating whether to abort
        /// the init programs in the system.
        /// </summary>
        /// <value><b>true</b> if system cancels the init program; otherwise, <b>false</b>.</value>

        public static bool AbortInit
        {
            get { return _abortInit; }
            set { _abortInit = value; }
        }

        /// <summary>
        /// Gets a Boolean value indicating modrapiddatavalue grant.
        /// To write value of rapid data/symbol on the controller. 
        /// </summary>
        /// <value><b>false</b> no grant available; otherwise, <b>true</b>.</value>        
        public static bool ModRapdidDataValueGrant
        {
            get
            {
                return _modRapdidDataValueGrant;
            }
        }

        /// <summary>
        /// Gets a Boolean value indicating write IO grant.
        /// To write signal values on the controller. 
        /// </summary>
        /// <value><b>false</b> no grant available; otherwise, <b>true</b>.</value>
        public static bool WriteIOGrant
        {
            get
            {
                return _writeIOGrant;
            }
        }
        /// <summary>
        /// Gets and sets the system type
        /// Multi mode or Single Mode.
        /// </summary>
        /// <value>Spot's system type <see cref=" SpotSystemType"/>.</value>
        public SpotSystemType SystemType
        {
            get
            {
                return _systemType;
            }
            set
            {
                _systemType = value;
            }
        }

        /// <summary>
        /// Gets and sets the ready state of all the spotTasks in the system.
        /// </summary>
        /// <value><b>true</b> if all spotTasks are ready; otherwise, <b>false</b>.</value>
        public bool Ready
        {
            get
            {
                return _ready;
            }
            set
            {
                _ready = value;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Gets the value of the given attribute.
        /// </summary>
        /// <param name="domainName">Domain where the requested attribute is located.</param>
        /// <param name="domainType">Type of the requested attribute.</param>
        /// <param name="instanceName">Instance name of the given attribute type.</param>
        /// <param name="attributeName">Name of the requested attribute.</param>
        /// <returns>Value of the attribute in string form.</returns>
        public string GetCfgAttributeValue(string domainName, string domainType, string instanceName, string attributeName)
        {
            // Each configuration object is disposed in reverse order once the value has been read.
            // The string is returned before any of them is released.
            using (Domain domain = _controller.Configuration.GetDomain(domainName))
            {
                using (global::DRAVEVIO.Robotics.Controllers.ConfigurationDomain.Type type = domain.GetType(domainType))
                {
                    using (Instance instance = type.GetInstance(instanceName))
                    {
                        using (Attribute attribute = instance.GetAttribute(attributeName))
                        {
                            return attribute.GetValue();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pool-thread worker. Ready becomes true only if every equipment initialises. An abort
        /// returns early without setting Ready or raising ReadyChanged.
        /// </summary>
        private void initEquipmentThread(object state)
        {
            try
            {
                foreach (Equipment equipment in _equipments)
                {
                    // Checked before each equipment, so an abort stops after the current equipment
                    // and leaves the rest uninitialised.
                    if (AbortInit)
                    {
                        return;
                    }
                    equipment.InitSignals();
                }
                this.Ready = true;
                // Informs system controller that the system is ready
                EventHandler readyChanged = ReadyChanged;
                if (readyChanged != null)
                    readyChanged(this.Ready, null);
            }
            catch (Exception)
            {
                // On failure Ready stays false. Listeners are told only when the failure was not
                // caused by an abort. Exceptions never leave the pool thread.
                if (AbortInit == false)
                {
                    EventHandler readyChanged = ReadyChanged;
                    if (readyChanged != null)
                        readyChanged(this.Ready, null);
                }

            }
        }

        /// <summary>
        /// Builds one Equipment per distinct gun. A gun listed by several tasks gives a single
        /// equipment, keyed on number, name and type together.
        /// </summary>
        private void CreateEquipments(TpsResourceManager resourceManager)
        {
            try
            {
                for (int i = 0; i < _spotTasks.Count; i++)
                {
                    SpotTask tempSpotTask = _spotTasks[i] as SpotTask;
                    List<Gun> availableGuns = tempSpotTask.AvailableGuns;

                    // add guns to guns list
                    foreach (Gun gun in availableGuns)
                    {
                        bool isEquipmentAlreadyExist = false;
                        //see if this gun is already in the list
                        foreach (Equipment tempEquip in _equipments)
                        {
                            // All three values must match. Two guns sharing a number but differing
                            // in name or type get separate equipments.
                            if (gun.GunNumber == tempEquip.GunNumber &&
                                gun.RapidName == tempEquip.GunName &&
                                gun.GunType == tempEquip.GunType)
                            {
                                isEquipmentAlreadyExist = true;
                                break;
                            }
                        }
                        if (isEquipmentAlreadyExist == false)
                        {
                            Equipment tempEquip = new Equipment(_controller, resourceManager,
                                gun.GunNumber, gun.RapidName, gun.GunType);
                            _equipments.Add(tempEquip);
                            _noOfEquipments++;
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
        /// Keeps tasks whose name starts with T_ROB, compared ordinally and case-sensitively, and
        /// which contain the base module. A kept task is owned by its SpotTask. Every other task is
        /// disposed here.
        /// </summary>
        private void CreatSpotTasks()
        {
            try
            {
                _noOfSpotTasks = 0;
                // locate all spotTasks in the system 
                foreach (global::DRAVEVIO.Robotics.Controllers.RapidDomain.Task task in _controller.Rapid.GetTasks())
                {
                    if (task.Name.StartsWith("T_ROB", StringComparison.Ordinal))
                    {
                        using (global::DRAVEVIO.Robotics.Controllers.RapidDomain.Module module = task.GetModule(_baseModule))
                        {
                            if (module != null)
                            {
                                SpotTask tempSPotTask = new SpotTask(_controller, task);
                                _spotTasks.Add(tempSPotTask);
                                _noOfSpotTasks++;
                            }
                            else
                            {
                                // A null module is allowed in the using block. The unused task is
                                // released because nothing else will hold it.
                                task.Dispose();
                            }
                        }
                    }
                    else
                    {
                        task.Dispose();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Releases all unmanaged resources used by the <see cref="System.Object"/>.
        /// </summary>
        /// <remarks>
        /// This method frees unmanaged resource that used in <see cref="SpotSystem"/>,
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
            // Guns, equipments, global state and tasks are released before the controller they
            // were created from. Static fields are set to null, which affects every other user of
            // GlobalGuns and Controller.
            if (!_disposed)
            {
                if (disposing)
                {
                    try
                    {
                        if (_globalGuns != null)
                        {
                            foreach (KeyValuePair<string, Gun> g in _globalGuns)
                                if (g.Value != null)
                                    g.Value.Dispose();
                            _globalGuns.Clear();
                            _globalGuns = null;
                        }
                        if (_equipments != null)
                        {
                            foreach (Equipment e in _equipments)
                                e.Dispose();
                            _equipments = null;
                        }
                        if (_globalState != null)
                        {
                            _globalState.Dispose();
                            _globalState = null;
                        }
                        if (_spotTasks != null)
                        {
                            foreach (SpotTask s in _spotTasks)
                                s.Dispose();
                            _spotTasks = null;
                        }
                        if (_controller != null)
                        {
                            _controller.Dispose();
                            _controller = null;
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
