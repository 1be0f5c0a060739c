using System;

namespace MineTro.Utils.Logging
{
    /// <summary>
    /// One log entry: its severity, the objects logged, the time and the group it was logged in.
    /// </summary>
    public class LogMessage
    {
        public LogMessage(LogSeverity severity, object[] messages)
        {
            Severity = severity;
            Messages = messages ?? new object[0];
            Time = DateTime.Now;
        }

        public LogSeverity Severity { get; private set; }

        public object[] Messages { get; private set; }

        public DateTime Time { get; private set; }

        public LogGroup Context { get; set; }

        /// <summary>
        /// True when this message is at least as important as the threshold.
        /// </summary>
        public bool IsSeverity(LogSeverity threshold)
        {
            return Severity >= threshold;
        }
    }
}
