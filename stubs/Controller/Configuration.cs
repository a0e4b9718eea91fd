// Stand-in for the robot controller SDK: the configuration database (domain, type, instance,
// attribute = value), read from the shared virtual controller.
using System;
using System.Linq;

namespace DRAVEVIO.Robotics.Controllers.ConfigurationDomain
{
    public class Configuration
    {
        private readonly VirtualState _state;

        internal Configuration(VirtualState state)
        {
            _state = state;
        }

        public Domain GetDomain(string name)
        {
            if (!_state.Cfg.Any(c => c.Path[0] == name))
            {
                throw new GeneralException("no configuration domain " + name);
            }
            return new Domain(_state, name);
        }
    }

    public class Domain : IDisposable
    {
        private readonly VirtualState _state;
        private readonly string _name;

        internal Domain(VirtualState state, string name)
        {
            _state = state;
            _name = name;
        }

        public Type GetType(string name)
        {
            if (!_state.Cfg.Any(c => c.Path[0] == _name && c.Path[1] == name))
            {
                throw new GeneralException(string.Format("no configuration type {0}/{1}", _name, name));
            }
            return new Type(_state, new string[] { _name, name });
        }

        public void Dispose()
        {
        }
    }

    public class Type : IDisposable
    {
        private readonly VirtualState _state;
        private readonly string[] _path;

        internal Type(VirtualState state, string[] path)
        {
            _state = state;
            _path = path;
        }

        // Gives null for an unknown instance.
        public Instance GetInstance(string name)
        {
            if (!_state.Cfg.Any(c => c.Path[0] == _path[0] && c.Path[1] == _path[1] && c.Path[2] == name))
            {
                return null;
            }
            return new Instance(_state, new string[] { _path[0], _path[1], name });
        }

        public void Dispose()
        {
        }
    }

    public class Instance : IDisposable
    {
        private readonly VirtualState _state;
        private readonly string[] _path;

        internal Instance(VirtualState state, string[] path)
        {
            _state = state;
            _path = path;
        }

        public Attribute GetAttribute(string name)
        {
            CfgEntry entry = _state.Cfg.FirstOrDefault(c => c.Path.Take(3).SequenceEqual(_path) && c.Path[3] == name);
            if (entry == null)
            {
                throw new GeneralException(string.Format("no configuration attribute {0}/{1}", string.Join("/", _path), name));
            }
            return new Attribute(entry);
        }

        public Attribute[] GetAttributes()
        {
            return _state.Cfg.Where(c => c.Path.Take(3).SequenceEqual(_path)).Select(c => new Attribute(c)).ToArray();
        }

        public void Dispose()
        {
        }
    }

    public class Attribute : IDisposable
    {
        private readonly CfgEntry _entry;

        internal Attribute(CfgEntry entry)
        {
            _entry = entry;
        }

        public string GetName()
        {
            return _entry.Path[3];
        }

        public string GetValue()
        {
            return _entry.Value;
        }

        public void Dispose()
        {
        }
    }
}
