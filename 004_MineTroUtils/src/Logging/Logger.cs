/*
 * Fans log messages out to a list of sinks, each filtering by its own severity threshold, and
 * always includes an in-memory sink for errors. Nested log groups are tracked per thread in a
 * thread data slot, so one thread's BeginGroup and EndGroup do not move another thread's current
 * group. Log wraps each message in a fresh group under the current one, writes it to the sinks
 * that accept its severity, then raises LogWritten.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Reflection;

namespace MineTro.Utils.Logging
{
    public class Logger
    {
        LocalDataStoreSlot currentGroupSlot;
        List<LogSink> _sinks = new List<LogSink>();
        MemorySink _errors;

        public Logger() : this(new MemorySink()) { }

        public Logger(LogSink sink)
        {
            if (sink != null)
            {
                _sinks.Add(sink);
            }

            // A null sink is skipped but Errors is always added, so the parameterless constructor
            // yields two MemorySinks.
            _sinks.Add(Errors);

            // A slot per logger keeps current groups apart both between threads and between logger
            // instances.
            currentGroupSlot = Thread.AllocateDataSlot();
        }

        private static Logger _shared;
        public static Logger Shared
        {
            get { return _shared ?? (_shared = new Logger()); }
            set { _shared = value; }
        }

        public static string LogFilePath
        {
            get
            {
                string localAppPath = MineTro.Utils.IO.Path.GetLocalAppPath();
                string appName = System.IO.Path.GetFileName(Assembly.GetEntryAssembly().Location);
                // The entry executable's file name plus .log, so App.exe logs to App.exe.log in
                // the local application folder.
                return System.IO.Path.Combine(localAppPath, string.Format("{0}.log", appName));
            }
        }

        /// <summary>
        /// Will return the Error-Sink (even of none is defined previously)
        /// </summary>
        public MemorySink Errors
        {
            get
            {
                if (_errors == null)
                {
                    _errors = new MemorySink();
                    _errors.SeverityTreshHold = LogSeverity.O5_Error;
                }

                return _errors;
            }
        }

        public LogGroup BeginGroup()
        {
            return BeginGroup(null);
        }

        public LogGroup BeginGroup(object category)
        {
            // The new group's parent is the current one, building the chain that EndGroup walks
            // back up.
            LogGroup newGroup = new LogGroup(this, CurrentGroup);

            if (category != null)
            {
                newGroup.Category = category;
            }

            CurrentGroup = newGroup;

            return newGroup;
        }

        public void EndGroup()
        {
            EndGroup(CurrentGroup);
        }

        internal void EndGroup(LogGroup group)
        {
            LogGroup current = CurrentGroup;
            //scroll down to the right log-group
            while (current != group && current != null)
            {
                // Ending an outer group also closes every group nested in it: with chain A, B, C,
                // ending A makes A's parent current.
                current = current.Parent;
            }

            if (current == null)
            {
                // A group not on this thread's chain is ignored and the current group stays as it
                // is.
                return;
            }

            CurrentGroup = current.Parent;
        }

        public LogGroup CurrentGroup
        {
            get { return (LogGroup)Thread.GetData(currentGroupSlot); }
            set { Thread.SetData(currentGroupSlot, value); }
        }

        public ICollection<LogSink> Sinks
        {
            get { return _sinks; }
        }

        public void Log(LogSeverity severity, params object[] messages)
        {
            Log(new LogMessage(severity, messages));
        }

        public void Log(LogMessage message)
        {
            using (LogGroup group = BeginGroup())
            {
                // Context is the group opened just for this message, nested under the thread's
                // current group.
                message.Context = group;

                foreach (LogSink s in Sinks)
                {
                    // Sinks whose threshold the message does not meet are skipped; LogWritten
                    // still fires below.
                    if (message.IsSeverity(s.SeverityTreshHold))
                    {
                        s.Write(message);
                    }
                }
            }
            OnLogWritten(message);
        }

        /// <summary>
        /// will write the string UNFORMATTED to all sinks 
        /// 
        /// --> so this method should only be used in sinks
        /// </summary>
        /// <param name="str"></param>
        public void Write(string str)
        {
            // Write and WriteLine bypass severity thresholds and groups and reach every sink.
            foreach (LogSink s in Sinks)
            {
                s.Write(str);
            }
        }
        /// <summary>
        /// will write the string UNFORMATTED to all sinks 
        /// 
        /// --> so this method should only be used in sinks
        /// </summary>
        /// <param name="str"></param>
        public void WriteLine(string str)
        {
            //it is NOT allowed to change the write line with FormatString for hierarchical loggings!
            foreach (LogSink s in Sinks)
            {
                s.WriteLine(str);
            }
        }

        /// <summary>
        /// raised after a message has been logged
        /// </summary>
        public event EventHandler<GenericEventArgs<LogMessage>> LogWritten;
        protected virtual void OnLogWritten(LogMessage entry)
        {
            if (LogWritten != null)
            {
                LogWritten(this, new GenericEventArgs<LogMessage>(entry));
            }
        }

        //force a flush of all sinks
        public void Flush()
        {
            // Logged first, so sinks that accept status messages record the flush before being
            // flushed.
            Log(LogSeverity.O3_Status, "flushing log entries");

            foreach (LogSink s in Sinks)
            {
                // Each flush runs while holding a lock on that sink object.
                lock (s)
                {
                    s.Flush();
                }
            }
        }
    }
}
