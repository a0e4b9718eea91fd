// Stand-in for the robot controller SDK: the one in-process virtual controller that every
// Controller object reads. It is loaded from a plain text file (path from the environment
// variable SPOT_CONTROLLER, default Sample/controller.txt beside this assembly).
//
// Controller file: one line each; blank lines and lines starting with # are ignored. Keywords
// and enum words are case-insensitive, names are case-sensitive. The same lines can be applied
// to the live controller with VirtualController.Apply(line), which raises the change events a
// controller raises. VirtualController.Load(path) replaces the whole state; Controller objects
// made before keep the state they were made on. Unless the file says otherwise: mode manual,
// execution stopped, state motorson, every grant granted, no mechanical units.
//
//   env <NAME> <folder>
//       environment variable (HOME, SYSTEM) mapped to a folder relative to the controller file
//       env HOME HOME
//   mode auto|manual|manualreducedspeed|manualfullspeed|manualfullspeedchange
//       mode manual                      (manual = ManualReducedSpeed) raises OperatingModeChanged
//   execution running|stopped
//       execution stopped                raises ExecutionStatusChanged
//   state motorson|motorsoff
//       state motorson
//   mechunit <name> calibrated|uncalibrated
//       mechunit ROB_1 calibrated
//   grant ModifyRapidDataValue|WriteIO granted|denied
//       grant WriteIO denied             (a grant not listed is granted)
//   task <name> [program=<name>] [type=normal|serviceroutine] [pp=<module>]
//        [start=ok|notstartedatroutine|notstartedatbreakpoint|notmoved|<error code>]
//       task T_ROB1 program=SpotProg1 type=normal pp=SpotUser start=Ok
//       pp= (empty) means no program pointer; start= is what CallRoutine answers when called
//       without a regain mode (with a regain mode it answers Ok); a number instead makes that
//       call throw the general exception with that code. On a known task only the given
//       options change.
//   module <task> <name> [readonly] [hidden] [systemmodule]
//       module T_ROB1 SpotUser
//   record <type> <task>/<module>[,<task>/<module>...] <component>:<num|dnum|bool|string> ...
//       record simdata T_ROB1/SWDEFUSR,T_ROB2/SWDEFUSR sim_type:num sim_time:num a:bool b:bool
//   PERS|VAR [<task>/<module>] <type> <name>[{n}] := <RAPID literal>[;]
//       PERS T_ROB1/SWBAS_I string curr_spot_name{2} := ["spot10","spot20"];
//       PERS num GUIGunState{2} := [3,1];      (no task/module: global data)
//       An array is marked by {..} after the name; its length is the literal's item count.
//       On known data it sets the whole value and raises ValueChanged.
//   set [<task>/<module>/]<name>[{<item>}] := <RAPID literal>
//       set T_ROB1/SWBAS_I/curr_target := "p30"
//       set GUIGunState{2} := 4                (array items are 1-based)
//       raises ValueChanged
//   signal <name> [DigitalInput|DigitalOutput|GroupInput|GroupOutput] <value> [max=<n>] [quality=Good|Bad|Unknown]
//       signal go_gun1_force GroupOutput 3 max=15   (max defaults to 255, quality to Good)
//       signal di_gun1_equipment_ok 0              (known signal, type left out: raises Changed)
//   cfg <domain>/<type>/<instance>/<attribute> = <value>
//       cfg PROC/SPOT_GUI/spot_gui/spot_system_type = Servo
//   event <Process|Common> <number> <Error|Warning|Information> <yyyy-MM-ddTHH:mm:ss|now> <seq|next> <title> | <xml body>
//       event Process 601 Error 2024-05-02T08:15:00 11 Weld current low | <Message>...</Message>
//       raises MessageWritten
//   include <file>
//       applies every line of another controller file (relative to the loaded file's folder)
//       include controller.txt
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics.Controllers.EventLogDomain;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.Controllers
{
    public static class VirtualController
    {
        internal static readonly object Sync = new object();
        private static VirtualState _current;

        internal static VirtualState Current
        {
            get
            {
                lock (Sync)
                {
                    if (_current == null)
                    {
                        _current = ReadFile(DefaultPath());
                    }
                    return _current;
                }
            }
        }

        public static void Load(string path)
        {
            VirtualState state = ReadFile(path);
            lock (Sync)
            {
                _current = state;
            }
        }

        public static void Apply(string line)
        {
            VirtualState state = Current;
            Action raise;
            lock (Sync)
            {
                raise = state.ApplyLine(line);
            }
            if (raise != null)
            {
                raise();
            }
        }

        internal static void Print(string text)
        {
            Console.WriteLine("[controller] " + text);
        }

        private static string DefaultPath()
        {
            string path = Environment.GetEnvironmentVariable("SPOT_CONTROLLER");
            if (!string.IsNullOrEmpty(path))
            {
                return path;
            }
            string dir = Path.GetDirectoryName(new Uri(typeof(VirtualController).Assembly.CodeBase).LocalPath);
            return Path.Combine(Path.Combine(dir, "Sample"), "controller.txt");
        }

        private static VirtualState ReadFile(string path)
        {
            VirtualState state = new VirtualState(Path.GetDirectoryName(Path.GetFullPath(path)));
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                try
                {
                    state.ApplyLine(lines[i]);
                }
                catch (Exception ex)
                {
                    throw new GeneralException(string.Format("{0}({1}): {2}", path, i + 1, ex.Message));
                }
            }
            return state;
        }
    }

    internal class TaskInfo
    {
        public string Name;
        public string ProgramName = string.Empty;
        public string PpModule = string.Empty;
        public ExecutionType Type = ExecutionType.Normal;
        public StartResult Start = StartResult.Ok;
        public int StartError;
        public List<ModuleInfo> Modules = new List<ModuleInfo>();
    }

    internal class ModuleInfo
    {
        public string Task;
        public string Name;
        public ModuleAttributes Attributes;
    }

    internal class RecordInfo
    {
        public string Name;
        public List<string> Scopes = new List<string>();
        public List<string> Names = new List<string>();
        public List<string> Kinds = new List<string>();
    }

    internal class DataInfo
    {
        public string Task;
        public string Module;
        public string Name;
        public string Type;
        public bool IsPers;
        public bool IsArray;
        public string Literal;
        public DataValueChangedEventHandler Changed;

        public string Path
        {
            get { return Module == null ? Name : Task + "/" + Module + "/" + Name; }
        }
    }

    internal class SignalInfo
    {
        public string Name;
        public SignalType Type;
        public uint Value;
        public uint Max = 255;
        public SignalQuality Quality = SignalQuality.Good;
        public SignalChangedEventHandler Changed;
    }

    internal class CfgEntry
    {
        public string[] Path;
        public string Value;
    }

    internal class VirtualState
    {
        private readonly string _dir;
        public Dictionary<string, string> Env = new Dictionary<string, string>();
        public ControllerOperatingMode Mode = ControllerOperatingMode.ManualReducedSpeed;
        public ExecutionStatus Execution = ExecutionStatus.Stopped;
        public ControllerState State = ControllerState.MotorsOn;
        public List<KeyValuePair<string, bool>> MechUnits = new List<KeyValuePair<string, bool>>();
        public Dictionary<Grant, bool> Grants = new Dictionary<Grant, bool>();
        public List<TaskInfo> Tasks = new List<TaskInfo>();
        public List<RecordInfo> Records = new List<RecordInfo>();
        public List<DataInfo> Data = new List<DataInfo>();
        public Dictionary<string, SignalInfo> Signals = new Dictionary<string, SignalInfo>();
        public List<CfgEntry> Cfg = new List<CfgEntry>();
        public List<EventLogMessage> Messages = new List<EventLogMessage>();
        public OperatingModeChangedEventHandler OperatingModeChanged;
        public ExecutionStatusChangedEventHandler ExecutionStatusChanged;
        public EventHandler<MessageWrittenEventArgs> MessageWritten;

        public VirtualState(string dir)
        {
            _dir = dir;
        }

        public TaskInfo FindTask(string name)
        {
            lock (VirtualController.Sync)
            {
                return Tasks.FirstOrDefault(t => t.Name == name);
            }
        }

        public RecordInfo FindRecord(string type)
        {
            lock (VirtualController.Sync)
            {
                return Records.FirstOrDefault(r => r.Name == type);
            }
        }

        public DataInfo FindData(string task, string module, string name)
        {
            lock (VirtualController.Sync)
            {
                return Data.FirstOrDefault(d => d.Task == task && d.Module == module && d.Name == name);
            }
        }

        public void RaiseValueChanged(DataInfo data, object sender)
        {
            DataValueChangedEventHandler handler = data.Changed;
            if (handler != null)
            {
                handler(sender, new DataValueChangedEventArgs());
            }
        }

        public void RaiseSignalChanged(SignalInfo signal, object sender)
        {
            SignalChangedEventHandler handler = signal.Changed;
            if (handler != null)
            {
                handler(sender, new SignalChangedEventArgs(new SignalState(signal)));
            }
        }

        // Applies one controller-file line; returns the event raise to run outside the lock.
        public Action ApplyLine(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
            {
                return null;
            }
            int space = line.IndexOfAny(new char[] { ' ', '\t' });
            string keyword = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            string[] w = rest.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            switch (keyword)
            {
                case "env":
                    Env[w[0]] = System.IO.Path.GetFullPath(System.IO.Path.Combine(_dir, w[1]));
                    return null;
                case "mode":
                    Mode = w[0].ToLowerInvariant() == "manual" ? ControllerOperatingMode.ManualReducedSpeed : Parse<ControllerOperatingMode>(w[0]);
                    return RaiseOperatingModeChanged;
                case "execution":
                    Execution = Parse<ExecutionStatus>(w[0]);
                    return RaiseExecutionStatusChanged;
                case "state":
                    State = Parse<ControllerState>(w[0]);
                    return null;
                case "mechunit":
                    MechUnits.RemoveAll(m => m.Key == w[0]);
                    MechUnits.Add(new KeyValuePair<string, bool>(w[0], w[1].ToLowerInvariant() == "calibrated"));
                    return null;
                case "grant":
                    Grants[Parse<Grant>(w[0])] = w[1].ToLowerInvariant() == "granted";
                    return null;
                case "task":
                    ApplyTask(w);
                    return null;
                case "module":
                    ApplyModule(w);
                    return null;
                case "record":
                    ApplyRecord(w);
                    return null;
                case "pers":
                case "var":
                    return ApplyData(keyword == "pers", rest);
                case "set":
                    return ApplySet(rest);
                case "signal":
                    return ApplySignal(w);
                case "cfg":
                    ApplyCfg(rest);
                    return null;
                case "event":
                    return ApplyEvent(rest);
                case "include":
                    Action raise = null;
                    foreach (string included in File.ReadAllLines(System.IO.Path.Combine(_dir, rest)))
                    {
                        raise += ApplyLine(included);
                    }
                    return raise;
            }
            throw new GeneralException("unknown line: " + line);
        }

        private void RaiseOperatingModeChanged()
        {
            OperatingModeChangedEventHandler handler = OperatingModeChanged;
            if (handler != null)
            {
                handler(this, new OperatingModeChangedEventArgs(Mode));
            }
        }

        private void RaiseExecutionStatusChanged()
        {
            ExecutionStatusChangedEventHandler handler = ExecutionStatusChanged;
            if (handler != null)
            {
                handler(this, new ExecutionStatusChangedEventArgs(Execution));
            }
        }

        private static T Parse<T>(string word)
        {
            return (T)Enum.Parse(typeof(T), word, true);
        }

        private void ApplyTask(string[] w)
        {
            TaskInfo task = FindTask(w[0]);
            if (task == null)
            {
                task = new TaskInfo { Name = w[0] };
                Tasks.Add(task);
            }
            foreach (string option in w.Skip(1))
            {
                int eq = option.IndexOf('=');
                string value = option.Substring(eq + 1);
                switch (option.Substring(0, eq).ToLowerInvariant())
                {
                    case "program":
                        task.ProgramName = value;
                        break;
                    case "type":
                        task.Type = Parse<ExecutionType>(value);
                        break;
                    case "pp":
                        task.PpModule = value;
                        break;
                    case "start":
                        int.TryParse(value, out task.StartError);
                        if (task.StartError == 0)
                        {
                            task.Start = Parse<StartResult>(value);
                        }
                        break;
                    default:
                        throw new GeneralException("unknown task option: " + option);
                }
            }
        }

        private void ApplyModule(string[] w)
        {
            TaskInfo task = FindTask(w[0]);
            if (task == null)
            {
                throw new GeneralException("unknown task: " + w[0]);
            }
            ModuleInfo module = task.Modules.FirstOrDefault(m => m.Name == w[1]);
            if (module == null)
            {
                module = new ModuleInfo { Task = w[0], Name = w[1] };
                task.Modules.Add(module);
            }
            module.Attributes = ModuleAttributes.None;
            foreach (string attribute in w.Skip(2))
            {
                module.Attributes |= Parse<ModuleAttributes>(attribute);
            }
        }

        private void ApplyRecord(string[] w)
        {
            RecordInfo record = new RecordInfo { Name = w[0] };
            record.Scopes.AddRange(w[1].Split(','));
            foreach (string component in w.Skip(2))
            {
                string[] parts = component.Split(':');
                record.Names.Add(parts[0]);
                record.Kinds.Add(parts[1].ToLowerInvariant());
            }
            Records.Add(record);
        }

        private Action ApplyData(bool isPers, string rest)
        {
            int eq = rest.IndexOf(":=", StringComparison.Ordinal);
            string[] head = rest.Substring(0, eq).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string literal = LiteralAfter(rest, eq);
            string task = null;
            string module = null;
            if (head.Length == 3)
            {
                string[] scope = head[0].Split('/');
                task = scope[0];
                module = scope[1];
            }
            string name = head[head.Length - 1];
            bool isArray = name.EndsWith("}", StringComparison.Ordinal);
            if (isArray)
            {
                name = name.Substring(0, name.IndexOf('{'));
            }
            DataInfo data = FindData(task, module, name);
            if (data != null)
            {
                data.Literal = literal;
                return () => RaiseValueChanged(data, new RapidData(this, data));
            }
            Data.Add(new DataInfo
            {
                Task = task,
                Module = module,
                Name = name,
                Type = head[head.Length - 2],
                IsPers = isPers,
                IsArray = isArray,
                Literal = literal
            });
            return null;
        }

        private Action ApplySet(string rest)
        {
            int eq = rest.IndexOf(":=", StringComparison.Ordinal);
            string target = rest.Substring(0, eq).Trim();
            string literal = LiteralAfter(rest, eq);
            int item = 0;
            if (target.EndsWith("}", StringComparison.Ordinal))
            {
                int brace = target.IndexOf('{');
                item = int.Parse(target.Substring(brace + 1, target.Length - brace - 2), CultureInfo.InvariantCulture);
                target = target.Substring(0, brace);
            }
            string[] path = target.Split('/');
            DataInfo data = path.Length == 3 ? FindData(path[0], path[1], path[2]) : FindData(null, null, path[0]);
            if (data == null)
            {
                throw new GeneralException("unknown data: " + target);
            }
            if (item > 0)
            {
                List<string> items = RapidLiteral.SplitItems(data.Literal);
                items[item - 1] = literal;
                data.Literal = RapidLiteral.Join(items);
            }
            else
            {
                data.Literal = literal;
            }
            return () => RaiseValueChanged(data, new RapidData(this, data));
        }

        private static string LiteralAfter(string rest, int eq)
        {
            string literal = rest.Substring(eq + 2).Trim();
            return literal.EndsWith(";", StringComparison.Ordinal) ? literal.Substring(0, literal.Length - 1).Trim() : literal;
        }

        private Action ApplySignal(string[] w)
        {
            SignalInfo signal;
            bool known = Signals.TryGetValue(w[0], out signal);
            int i = 1;
            if (!char.IsDigit(w[1][0]))
            {
                if (!known)
                {
                    signal = new SignalInfo { Name = w[0] };
                    Signals.Add(w[0], signal);
                }
                signal.Type = Parse<SignalType>(w[1]);
                i = 2;
            }
            else if (!known)
            {
                throw new GeneralException("unknown signal: " + w[0]);
            }
            signal.Value = uint.Parse(w[i], CultureInfo.InvariantCulture);
            foreach (string option in w.Skip(i + 1))
            {
                string value = option.Substring(option.IndexOf('=') + 1);
                if (option.StartsWith("max=", StringComparison.OrdinalIgnoreCase))
                {
                    signal.Max = uint.Parse(value, CultureInfo.InvariantCulture);
                }
                else
                {
                    signal.Quality = Parse<SignalQuality>(value);
                }
            }
            if (!known)
            {
                return null;
            }
            return () => RaiseSignalChanged(signal, IOSystem.MakeSignal(this, signal));
        }

        private void ApplyCfg(string rest)
        {
            int eq = rest.IndexOf('=');
            string[] path = rest.Substring(0, eq).Trim().Split('/');
            string value = rest.Substring(eq + 1).Trim();
            CfgEntry entry = Cfg.FirstOrDefault(c => c.Path.SequenceEqual(path));
            if (entry == null)
            {
                Cfg.Add(new CfgEntry { Path = path, Value = value });
            }
            else
            {
                entry.Value = value;
            }
        }

        private Action ApplyEvent(string rest)
        {
            int bar = rest.IndexOf('|');
            string head = bar < 0 ? rest : rest.Substring(0, bar);
            string[] w = head.Trim().Split(new char[] { ' ', '\t' }, 6, StringSplitOptions.RemoveEmptyEntries);
            int sequence = w[4].ToLowerInvariant() == "next"
                ? Messages.Select(m => m.SequenceNumber).DefaultIfEmpty(0).Max() + 1
                : int.Parse(w[4], CultureInfo.InvariantCulture);
            EventLogMessage message = new EventLogMessage(
                Parse<CategoryType>(w[0]),
                int.Parse(w[1], CultureInfo.InvariantCulture),
                Parse<EventLogEntryType>(w[2]),
                w[3].ToLowerInvariant() == "now" ? DateTime.Now : DateTime.Parse(w[3], CultureInfo.InvariantCulture),
                sequence,
                w.Length > 5 ? w[5].Trim() : string.Empty,
                bar < 0 ? null : rest.Substring(bar + 1).Trim());
            Messages.Add(message);
            return () =>
            {
                EventHandler<MessageWrittenEventArgs> handler = MessageWritten;
                if (handler != null)
                {
                    handler(this, new MessageWrittenEventArgs(message.Copy()));
                }
            };
        }
    }

    internal static class RapidLiteral
    {
        // Splits "[a,[b,c],"d,e"]" into its top-level items: a, [b,c], "d,e".
        public static List<string> SplitItems(string literal)
        {
            List<string> items = new List<string>();
            string text = literal.Trim();
            if (text.StartsWith("[", StringComparison.Ordinal) && text.EndsWith("]", StringComparison.Ordinal))
            {
                text = text.Substring(1, text.Length - 2);
            }
            if (text.Trim().Length == 0)
            {
                return items;
            }
            int depth = 0;
            bool quoted = false;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (!quoted && c == '[')
                {
                    depth++;
                }
                else if (!quoted && c == ']')
                {
                    depth--;
                }
                else if (!quoted && depth == 0 && c == ',')
                {
                    items.Add(text.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            items.Add(text.Substring(start).Trim());
            return items;
        }

        public static string Join(IEnumerable<string> items)
        {
            return "[" + string.Join(",", items) + "]";
        }
    }
}
