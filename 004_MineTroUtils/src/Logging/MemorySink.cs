/*
 * Log sink that keeps entries in memory as LogMessage objects instead of text; plain string writes
 * are discarded, and additions are serialized by locking the list.
 */
using System.Collections.Generic;

namespace MineTro.Utils.Logging
{
    public class MemorySink : LogSink
    {
        List<LogMessage> _entries = new List<LogMessage>();
        public IList<LogMessage> Entries
        {
            get { return _entries; }
        }

        public override void  Write(LogMessage entry)
        {
            lock (_entries)
                _entries.Add(entry);
        }

        public override void  Write(string s) { }

        public override void  WriteLine(string s) { }
    }
}
