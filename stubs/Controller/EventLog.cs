// Stand-in for the robot controller SDK: the event log with its categories and messages, read
// from the shared virtual controller. Each read hands out new message objects, as a controller
// does; a message read after its Dispose throws ObjectDisposedException.
using System;
using System.Linq;

namespace DRAVEVIO.Robotics.Controllers.EventLogDomain
{
    public enum CategoryType
    {
        Common,
        Process
    }

    public enum EventLogEntryType
    {
        Information,
        Warning,
        Error
    }

    public class MessageWrittenEventArgs : EventArgs
    {
        internal MessageWrittenEventArgs(EventLogMessage message)
        {
            Message = message;
        }

        public EventLogMessage Message { get; private set; }
    }

    public class EventLog
    {
        private readonly VirtualState _state;

        internal EventLog(VirtualState state)
        {
            _state = state;
        }

        public event EventHandler<MessageWrittenEventArgs> MessageWritten
        {
            add { lock (VirtualController.Sync) { _state.MessageWritten += value; } }
            remove { lock (VirtualController.Sync) { _state.MessageWritten -= value; } }
        }

        public EventLogCategory GetCategory(CategoryType category)
        {
            lock (VirtualController.Sync)
            {
                return new EventLogCategory(_state.Messages.Where(m => m.CategoryType == category).OrderBy(m => m.SequenceNumber).Select(m => m.Copy()).ToArray());
            }
        }
    }

    public class EventLogCategory : IDisposable
    {
        internal EventLogCategory(EventLogMessage[] messages)
        {
            Messages = messages;
        }

        // Oldest first.
        public EventLogMessage[] Messages { get; private set; }

        public void Dispose()
        {
        }
    }

    public class EventLogMessage : IDisposable
    {
        private readonly int _number;
        private readonly EventLogEntryType _type;
        private readonly DateTime _timeStamp;
        private readonly int _sequenceNumber;
        private readonly string _title;
        private readonly string _body;
        private bool _disposed;

        internal EventLogMessage(CategoryType category, int number, EventLogEntryType type, DateTime timeStamp, int sequenceNumber, string title, string body)
        {
            CategoryType = category;
            _number = number;
            _type = type;
            _timeStamp = timeStamp;
            _sequenceNumber = sequenceNumber;
            _title = title;
            _body = body;
        }

        public CategoryType CategoryType { get; private set; }

        public int Number { get { return Live(_number); } }

        public EventLogEntryType Type { get { return Live(_type); } }

        public DateTime TimeStamp { get { return Live(_timeStamp); } }

        public int SequenceNumber { get { return Live(_sequenceNumber); } }

        public string Title { get { return Live(_title); } }

        public string Body { get { return Live(_body); } }

        internal EventLogMessage Copy()
        {
            return new EventLogMessage(CategoryType, _number, _type, _timeStamp, _sequenceNumber, _title, _body);
        }

        private T Live<T>(T value)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("EventLogMessage");
            }
            return value;
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
