// Stand-in for the robot controller SDK: the event log with its categories and messages, read
// from the shared virtual controller. Messages stay readable after Dispose.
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
                return new EventLogCategory(_state.Messages.Where(m => m.CategoryType == category).OrderBy(m => m.SequenceNumber).ToArray());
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
        internal EventLogMessage(CategoryType category, int number, EventLogEntryType type, DateTime timeStamp, int sequenceNumber, string title, string body)
        {
            CategoryType = category;
            Number = number;
            Type = type;
            TimeStamp = timeStamp;
            SequenceNumber = sequenceNumber;
            Title = title;
            Body = body;
        }

        public CategoryType CategoryType { get; private set; }

        public int Number { get; private set; }

        public EventLogEntryType Type { get; private set; }

        public DateTime TimeStamp { get; private set; }

        public int SequenceNumber { get; private set; }

        public string Title { get; private set; }

        public string Body { get; private set; }

        public void Dispose()
        {
        }
    }
}
