// Stand-in for the robot controller SDK: RAPID values. Each value keeps its RAPID literal text;
// ToString gives it back and FillFromString parses it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    public interface IRapidData
    {
        void FillFromString(string value);
    }

    public class Num : IRapidData
    {
        private double _value;
        private string _text;

        public Num(double value)
        {
            _value = value;
            _text = value.ToString(CultureInfo.InvariantCulture);
        }

        public void FillFromString(string value)
        {
            _text = value.Trim();
            _value = double.Parse(_text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return _text;
        }

        public static explicit operator double(Num num)
        {
            return num._value;
        }
    }

    internal class Dnum : Num
    {
        public Dnum()
            : base(0)
        {
        }
    }

    public class Bool : IRapidData
    {
        private bool _value;

        public Bool(bool value)
        {
            _value = value;
        }

        public void FillFromString(string value)
        {
            _value = bool.Parse(value.Trim());
        }

        public override string ToString()
        {
            return _value ? "TRUE" : "FALSE";
        }
    }

    public class UserDefined : IRapidData, IDisposable
    {
        private readonly RecordInfo _record;
        private IRapidData[] _components = new IRapidData[0];

        public UserDefined()
        {
        }

        public UserDefined(RapidDataType type)
            : this(type.Record)
        {
        }

        internal UserDefined(RecordInfo record)
        {
            _record = record;
            if (record != null)
            {
                _components = record.Kinds.Select(RapidValue.Empty).ToArray();
            }
        }

        public IRapidData[] Components
        {
            get { return _components; }
        }

        public void FillFromString(string value)
        {
            List<string> items = RapidLiteral.SplitItems(value);
            if (_record == null)
            {
                _components = items.Select(RapidValue.Infer).ToArray();
                return;
            }
            if (items.Count != _record.Kinds.Count)
            {
                throw new GeneralException(string.Format("{0} has {1} components, not {2}: {3}", _record.Name, _record.Kinds.Count, items.Count, value));
            }
            IRapidData[] components = _record.Kinds.Select(RapidValue.Empty).ToArray();
            for (int i = 0; i < items.Count; i++)
            {
                components[i].FillFromString(items[i]);
            }
            _components = components;
        }

        public override string ToString()
        {
            return RapidLiteral.Join(_components.Select(c => c.ToString()));
        }

        public void Dispose()
        {
        }
    }

    internal class RapidArray : IRapidData
    {
        private readonly List<IRapidData> _items;

        public RapidArray(IEnumerable<IRapidData> items)
        {
            _items = items.ToList();
        }

        public void FillFromString(string value)
        {
            List<string> items = RapidLiteral.SplitItems(value);
            for (int i = 0; i < _items.Count; i++)
            {
                _items[i].FillFromString(items[i]);
            }
        }

        public override string ToString()
        {
            return RapidLiteral.Join(_items.Select(i => i.ToString()));
        }
    }

    internal static class RapidValue
    {
        // The RAPID string value; its class name must be String.
        private class String : IRapidData
        {
            private string _text = "\"\"";

            public void FillFromString(string value)
            {
                _text = value.Trim();
            }

            public override string ToString()
            {
                return _text;
            }
        }

        // An empty value of a record component kind: num, dnum, bool or string.
        public static IRapidData Empty(string kind)
        {
            switch (kind)
            {
                case "num":
                    return new Num(0);
                case "dnum":
                    return new Dnum();
                case "bool":
                    return new Bool(false);
                case "string":
                    return new String();
            }
            throw new GeneralException("unknown component kind " + kind);
        }

        public static IRapidData Create(VirtualState state, string type, string literal)
        {
            IRapidData value;
            RecordInfo record = state.FindRecord(type);
            if (record != null)
            {
                value = new UserDefined(record);
            }
            else if (type == "num" || type == "dnum" || type == "bool" || type == "string")
            {
                value = Empty(type);
            }
            else
            {
                return Infer(literal);
            }
            value.FillFromString(literal);
            return value;
        }

        // The value of an undeclared type, its kind taken from the literal.
        public static IRapidData Infer(string literal)
        {
            string text = literal.Trim();
            IRapidData value;
            if (text.StartsWith("[", StringComparison.Ordinal))
            {
                value = new UserDefined();
            }
            else if (text.StartsWith("\"", StringComparison.Ordinal))
            {
                value = new String();
            }
            else if (text == "TRUE" || text == "FALSE")
            {
                value = new Bool(false);
            }
            else
            {
                value = new Num(0);
            }
            value.FillFromString(text);
            return value;
        }
    }
}
