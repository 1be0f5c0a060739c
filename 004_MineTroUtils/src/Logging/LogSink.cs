/*
 * Abstract base for log outputs: subclasses supply raw text writing, and Write(LogMessage) turns
 * an entry into one line through a lazily created LogEntryFormatter. It follows the dispose
 * pattern, with a finalizer calling Dispose(false).
 */
using System;

namespace MineTro.Utils.Logging
{
    public abstract class LogSink : IDisposable
    {
        public LogSink()
        {

        }

        ~LogSink()
        {
            Dispose(false);
        }

        private LogEntryFormatter _formatter = null;
        public LogEntryFormatter Formatter
        {
            get
            {
                // Created on first read, so setting null brings back a default formatter on the
                // next access.
                if (_formatter == null)
                {
                    _formatter = new LogEntryFormatter();
                }
                return _formatter;
            }
            set { _formatter = value; }
        }

        private LogSeverity _severityTreshhold = LogSeverity.O2_Info;
        public LogSeverity SeverityTreshHold
        {
            get { return _severityTreshhold; }
            set { _severityTreshhold = value; }
        }

        public abstract void Write(string s);

        public abstract void WriteLine(string s);

        /// <summary>
        /// Subclasses may override this to keep the structured entry instead of text, as MemorySink
        /// does.
        /// </summary>
        public virtual void Write(LogMessage entry)
        {
            WriteLine(Formatter.ToString(entry));
        }

        public virtual void Flush() { }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing) { }
    }
}
