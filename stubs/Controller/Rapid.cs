// Stand-in for the robot controller SDK: the RAPID domain (tasks, modules, data, symbol search,
// program start), read from and written to the shared virtual controller.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    public enum ExecutionStatus
    {
        Stopped,
        Running
    }

    public enum ExecutionType
    {
        Normal,
        ServiceRoutine
    }

    public enum ExecutionMode
    {
        Continuous
    }

    public enum RegainMode
    {
        None,
        RegainFromRoutine,
        ClearPath
    }

    public enum StartResult
    {
        Ok,
        NotStartedAtRoutine,
        NotStartedAtBreakpoint,
        NotMoved
    }

    [Flags]
    public enum ModuleAttributes
    {
        None = 0,
        ReadOnly = 1,
        Hidden = 2,
        SystemModule = 4
    }

    [Flags]
    public enum SymbolTypes
    {
        None = 0,
        PersistentVariable = 1,
        VariableInModule = 2,
        PersistentVariableData = 4,
        StaticVariableData = 8
    }

    public enum SymbolSearchMethod
    {
        Block,
        Name
    }

    public delegate void ExecutionStatusChangedEventHandler(object sender, ExecutionStatusChangedEventArgs e);

    public class ExecutionStatusChangedEventArgs : EventArgs
    {
        internal ExecutionStatusChangedEventArgs(ExecutionStatus status)
        {
            NewStatus = status;
        }

        public ExecutionStatus NewStatus { get; private set; }
    }

    public delegate void DataValueChangedEventHandler(object sender, DataValueChangedEventArgs e);

    public class DataValueChangedEventArgs : EventArgs
    {
        internal DataValueChangedEventArgs()
        {
        }
    }

    public class Rapid : IDisposable
    {
        private readonly VirtualState _state;

        internal Rapid(VirtualState state)
        {
            _state = state;
        }

        public ExecutionStatus ExecutionStatus
        {
            get { return _state.Execution; }
        }

        public event ExecutionStatusChangedEventHandler ExecutionStatusChanged
        {
            add { lock (VirtualController.Sync) { _state.ExecutionStatusChanged += value; } }
            remove { lock (VirtualController.Sync) { _state.ExecutionStatusChanged -= value; } }
        }

        public Task[] GetTasks()
        {
            lock (VirtualController.Sync)
            {
                return _state.Tasks.Select(t => new Task(_state, t)).ToArray();
            }
        }

        public Task GetTask(string name)
        {
            TaskInfo task = _state.FindTask(name);
            if (task == null)
            {
                throw new GeneralException("no task " + name);
            }
            return new Task(_state, task);
        }

        // One name: global data; three names: task, module, data name.
        public RapidData GetRapidData(params string[] path)
        {
            DataInfo data = path.Length == 3 ? _state.FindData(path[0], path[1], path[2]) : _state.FindData(null, null, path[0]);
            if (data == null)
            {
                throw new GeneralException("no RAPID data " + string.Join("/", path));
            }
            return new RapidData(_state, data);
        }

        /// <summary>
        /// In this stub Start only prints the regain and execution modes and always returns Ok,
        /// whereas on a controller the call starts RAPID program execution.
        /// </summary>
        public StartResult Start(RegainMode regainMode, ExecutionMode executionMode)
        {
            VirtualController.Print(string.Format("Rapid.Start regain={0} mode={1}", regainMode, executionMode));
            return StartResult.Ok;
        }

        public void Dispose()
        {
        }
    }

    public class Task : IDisposable
    {
        private readonly VirtualState _state;
        private readonly TaskInfo _task;

        internal Task(VirtualState state, TaskInfo task)
        {
            _state = state;
            _task = task;
        }

        public string Name
        {
            get { return _task.Name; }
        }

        public string ProgramName
        {
            get { return _task.ProgramName; }
        }

        public ExecutionType ExecutionType
        {
            get { return _task.Type; }
        }

        public ProgramPointer ProgramPointer
        {
            get { return new ProgramPointer(_task.PpModule); }
        }

        public Module GetModule(string name)
        {
            ModuleInfo module = _task.Modules.FirstOrDefault(m => m.Name == name);
            return module == null ? null : new Module(_state, module);
        }

        public Module[] GetModules()
        {
            lock (VirtualController.Sync)
            {
                return _task.Modules.Select(m => new Module(_state, m)).ToArray();
            }
        }

        // dataType is a type name or "RAPID/<task>/<module>/<type>" (the type must be declared in
        // that module); an empty dataType or symbolName matches any.
        public RapidSymbol[] SearchRapidSymbol(RapidSymbolSearchProperties properties, string dataType, string symbolName)
        {
            string type = dataType ?? string.Empty;
            lock (VirtualController.Sync)
            {
                if (type.StartsWith("RAPID/", StringComparison.Ordinal))
                {
                    string[] parts = type.Split('/');
                    if (parts.Length != 4 || !_state.Records.Any(r => r.Name == parts[3] && r.Scopes.Contains(parts[1] + "/" + parts[2])))
                    {
                        throw new GeneralException("no type " + type);
                    }
                    type = parts[3];
                }
                return _state.Data
                    .Where(d => d.Task == _task.Name
                        && (type.Length == 0 || d.Type == type)
                        && (string.IsNullOrEmpty(symbolName) || d.Name == symbolName)
                        && (properties.SymbolType & (d.IsPers ? SymbolTypes.PersistentVariable : SymbolTypes.VariableInModule)) != 0)
                    .Select(d => (RapidSymbol)new RapidData(_state, d))
                    .ToArray();
            }
        }

        public StartResult CallRoutine(string routine, RegainMode regainMode)
        {
            VirtualController.Print(string.Format("{0} CallRoutine {1} regain={2}", _task.Name, routine, regainMode));
            if (regainMode == RegainMode.None && _task.StartError != 0)
            {
                throw new GeneralException(routine + " was not called", _task.StartError);
            }
            return regainMode == RegainMode.None ? _task.Start : StartResult.Ok;
        }

        public void CancelRoutine()
        {
            VirtualController.Print(_task.Name + " CancelRoutine");
            _task.Type = ExecutionType.Normal;
        }

        public void Dispose()
        {
        }
    }

    public class ProgramPointer
    {
        internal ProgramPointer(string module)
        {
            Module = module;
        }

        public string Module { get; private set; }
    }

    public class Module : IDisposable
    {
        private readonly VirtualState _state;
        private readonly ModuleInfo _module;

        internal Module(VirtualState state, ModuleInfo module)
        {
            _state = state;
            _module = module;
        }

        public string Name
        {
            get { return _module.Name; }
        }

        public ModuleAttributes Attributes
        {
            get { return _module.Attributes; }
        }

        /// <summary>
        /// This stub writes only the module's VAR and PERS data declarations between MODULE and
        /// ENDMODULE, creating the folder first, whereas a controller saves the module's full
        /// program text, routines included.
        /// </summary>
        public void SaveToFile(string path)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("MODULE " + _module.Name);
            lock (VirtualController.Sync)
            {
                foreach (DataInfo d in _state.Data.Where(d => d.Task == _module.Task && d.Module == _module.Name))
                {
                    sb.AppendFormat("    {0} {1} {2}{3} := {4};", d.IsPers ? "PERS" : "VAR", d.Type, d.Name,
                        d.IsArray ? "{" + RapidLiteral.SplitItems(d.Literal).Count + "}" : string.Empty, d.Literal);
                    sb.AppendLine();
                }
            }
            sb.AppendLine("ENDMODULE");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, sb.ToString());
            VirtualController.Print(string.Format("{0} SaveToFile {1} {2}", _module.Task, _module.Name, path));
        }

        public void Dispose()
        {
        }
    }

    public class RapidSymbolSearchProperties
    {
        private RapidSymbolSearchProperties()
        {
        }

        public SymbolSearchMethod SearchMethod { get; set; }

        public SymbolTypes SymbolType { get; set; }

        public bool Recursive { get; set; }

        public bool GlobalRapidSymbol { get; set; }

        public bool LocalRapidSymbol { get; set; }

        public bool IsInUse { get; set; }

        public static RapidSymbolSearchProperties CreateDefault()
        {
            return new RapidSymbolSearchProperties
            {
                SymbolType = SymbolTypes.PersistentVariable | SymbolTypes.VariableInModule
            };
        }
    }

    public class RapidSymbol : IDisposable
    {
        internal readonly VirtualState _state;
        internal readonly DataInfo _data;

        internal RapidSymbol(VirtualState state, DataInfo data)
        {
            _state = state;
            _data = data;
        }

        public string Name
        {
            get { return _data.Name; }
        }

        public string[] Scope
        {
            get { return _data.Module == null ? new string[] { _data.Name } : new string[] { _data.Task, _data.Module, _data.Name }; }
        }

        public SymbolTypes Type
        {
            get { return _data.IsPers ? SymbolTypes.PersistentVariableData : SymbolTypes.StaticVariableData; }
        }

        public void Dispose()
        {
        }
    }

    public class RapidData : RapidSymbol
    {
        internal RapidData(VirtualState state, DataInfo data)
            : base(state, data)
        {
        }

        public bool IsArray
        {
            get { return _data.IsArray; }
        }

        public string RoutineName
        {
            get { return string.Empty; }
        }

        public RapidDataType DataType
        {
            get { return new RapidDataType(_state.FindRecord(_data.Type), _data.Type); }
        }

        public event DataValueChangedEventHandler ValueChanged
        {
            add { lock (VirtualController.Sync) { _data.Changed += value; } }
            remove { lock (VirtualController.Sync) { _data.Changed -= value; } }
        }

        public IRapidData Value
        {
            get
            {
                string literal = _data.Literal;
                if (_data.IsArray)
                {
                    return new RapidArray(RapidLiteral.SplitItems(literal).Select(i => RapidValue.Create(_state, _data.Type, i)));
                }
                return RapidValue.Create(_state, _data.Type, literal);
            }
            set
            {
                _data.Literal = value.ToString();
                VirtualController.Print(_data.Path + " := " + _data.Literal);
                _state.RaiseValueChanged(_data, this);
            }
        }

        public IRapidData ReadItem(params int[] index)
        {
            List<string> items = RapidLiteral.SplitItems(_data.Literal);
            if (index[0] < 1 || index[0] > items.Count)
            {
                throw new GeneralException(string.Format("{0}{{{1}}} is outside the array", _data.Path, index[0]));
            }
            return RapidValue.Create(_state, _data.Type, items[index[0] - 1]);
        }

        public void WriteItem(IRapidData value, params int[] index)
        {
            lock (VirtualController.Sync)
            {
                List<string> items = RapidLiteral.SplitItems(_data.Literal);
                if (index[0] < 1 || index[0] > items.Count)
                {
                    throw new GeneralException(string.Format("{0}{{{1}}} is outside the array", _data.Path, index[0]));
                }
                items[index[0] - 1] = value.ToString();
                _data.Literal = RapidLiteral.Join(items);
            }
            VirtualController.Print(string.Format("{0}{{{1}}} := {2}", _data.Path, index[0], value));
            _state.RaiseValueChanged(_data, this);
        }
    }

    public class RapidDataType : IDisposable
    {
        internal readonly RecordInfo Record;

        internal RapidDataType(RecordInfo record, string name)
        {
            Record = record;
            Name = name;
        }

        public string Name { get; private set; }

        public void Dispose()
        {
        }
    }
}
