/*
 * Log sink that forwards raw text to System.Diagnostics.Debug output, which only appears in builds
 * defining DEBUG.
 */
using System.Diagnostics;

namespace MineTro.Utils.Logging
{
    public class DebugSink : LogSink
    {
        public override void Write(string s)
        {
            Debug.Write(s);
        }

        public override void WriteLine(string s)
        {
            Debug.WriteLine(s);
        }

    }
}
