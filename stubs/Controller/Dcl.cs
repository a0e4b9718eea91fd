// Stand-in for the robot controller SDK: the RAPID data type definitions (component names of a
// record type declared on the shared virtual controller).
using System;
using System.Linq;
using DRAVEVIO.Robotics.Controllers;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    public class RapidData : IDisposable
    {
        private readonly string _typeName;

        public RapidData(string typeName)
        {
            _typeName = typeName;
        }

        public RapidDataTypeDefinition GetDataTypeDefinition()
        {
            RecordInfo record = VirtualController.Current.FindRecord(_typeName);
            if (record == null)
            {
                throw new GeneralException("no record type " + _typeName);
            }
            return new RapidDataTypeDefinition(record.Names.Select(n => new RapidDataDefinition(n)).ToArray());
        }

        public void Dispose()
        {
        }
    }

    public class RapidDataTypeDefinition
    {
        internal RapidDataTypeDefinition(RapidDataDefinition[] components)
        {
            Components = components;
        }

        public RapidDataDefinition[] Components { get; private set; }
    }

    public class RapidDataDefinition
    {
        internal RapidDataDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
