/*
 * Publishes status messages through a static event and keeps each one in a shared history list in
 * the order raised. The SetMessage and SetUserMessage overloads build a StatusMessage and pass it
 * to one method that first appends it to History and then notifies subscribers, so a handler finds
 * the message already in History. StatusMessage records its creation time, and
 * StatusMessageEventArgs carries it to handlers.
 */
using System;
using System.Collections.Generic;

namespace MineTro.Utils
{
    public enum StatusMessagePriority
    {
        Normal = 0,
        /// <summary>
        /// Aliases share values: MaximumPriority equals VeryHigh and MinimumPriority equals
        /// VeryLow, so each pair counts as one priority.
        /// </summary>
        VeryHigh = 1,
        MaximumPriority = 1,
        High = 2,
        Low = 8,
        VeryLow = 9,
        MinimumPriority = 9
    }

    public enum StatusMessageType
    {
        SystemMessage,
        UserMessage,
        Warning,
        Error,
        Success,
    }

    public static class StatusMessageProvider
    {
        public static void SetMessage(string message, StatusMessagePriority priority, StatusMessageType type)
        {
            FireStatusMessageEvent(new StatusMessage(message, priority, type));
        }

        public static void SetUserMessage(string message, StatusMessagePriority priority)
        {
            FireStatusMessageEvent(new StatusMessage(message, priority));
        }

        public static void SetUserMessage(string message)
        {
            FireStatusMessageEvent(new StatusMessage(message));
        }

        public static event EventHandler<StatusMessageEventArgs> StatusMessage;

        private static void FireStatusMessageEvent(StatusMessage message)
        {
            //add message to history
            _history.Add(message);

            //notify subscribers
            if (StatusMessage != null)
            {
                // There is no instance, so the sender is the provider's Type.
                StatusMessage(typeof(StatusMessageProvider), new StatusMessageEventArgs(message));
            }
        }

        private static List<StatusMessage> _history=new List<StatusMessage>();
        /// <summary>
        /// The list itself is returned, so callers can read or change the history directly.
        /// </summary>
        public static List<StatusMessage> History
        {
            get { return _history; }
        }
    }

    public class StatusMessage
    {
        /// <summary>
        /// Shorter overloads default to Normal priority and the UserMessage type.
        /// </summary>
        public StatusMessage(string msg) : this(msg, StatusMessagePriority.Normal) { }
        public StatusMessage(string msg, StatusMessagePriority priority) : this(msg, priority, StatusMessageType.UserMessage) { }
        public StatusMessage(string msg, StatusMessagePriority priority, StatusMessageType type)
        {
            _message = msg;
            _messageType = type;
            _messagePriority = priority;

            // Stamped with local time when the object is built, not when it is published.
            _time = DateTime.Now;
        }

        private DateTime _time;
        public DateTime Time
        {
            get { return _time; }
            set { _time = value; }
        }

        private string _message;
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        private StatusMessageType _messageType;
        public StatusMessageType MessageType
        {
            get { return _messageType; }
            set { _messageType = value; }
        }

        private StatusMessagePriority _messagePriority;
        public StatusMessagePriority Priority
        {
            get { return _messagePriority; }
            set { _messagePriority = value; }
        }
    }

    public class StatusMessageEventArgs : EventArgs
    {
        public StatusMessageEventArgs(StatusMessage message)
        {
            _message = message;
        }

        private StatusMessage _message;
        public StatusMessage Message
        {
            get { return _message; }
            set { _message = value; }
        }
    }
}
