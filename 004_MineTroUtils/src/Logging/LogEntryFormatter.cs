using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MineTro.Utils.Logging
{
    /// <summary>
    /// Turns a log message into one text line: time, severity, the categories of the groups it was
    /// logged in (outermost first) and the logged objects.
    /// </summary>
    public class LogEntryFormatter
    {
        public LogEntryFormatter() { }

        public virtual string ToString(LogMessage entry)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1}", entry.Time, entry.Severity);

            List<string> categories = new List<string>();
            for (LogGroup g = entry.Context; g != null; g = g.Parent)
            {
                if (g.Category != null)
                    categories.Insert(0, g.Category.ToString());
            }
            if (categories.Count > 0)
                sb.AppendFormat(" [{0}]", string.Join("/", categories.ToArray()));

            foreach (object message in entry.Messages)
            {
                sb.Append(' ');
                sb.Append(message == null ? "(null)" : message.ToString());
            }
            return sb.ToString();
        }
    }
}
