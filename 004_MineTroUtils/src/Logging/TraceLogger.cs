/*
 * Bridges System.Diagnostics tracing into a Logger: as a trace listener it passes Write text
 * straight through and wraps each WriteLine in a group named "System.Diagnostic.Trace".
 */
using System;
using MineTro.Utils.Configuration;
using System.Diagnostics;

namespace MineTro.Utils.Logging
{
    public class TraceLogger : TraceListener
    {
        #region Constructors

        public TraceLogger(Logger output)
        {
            if (output == null)
                throw new ArgumentNullException("output");
            this.Logger = output;
        }

        #endregion

        #region Properties
        public Logger Logger
        {
            get;
            private set;
        }

        #endregion
        #region Override Methods

        public override void Write(string message)
        {
            Logger.Write(message);
        }

        public override void WriteLine(string message)
        {
            // The using block ends the group right after the single line is written.
            using (var sev = Logger.BeginGroup("System.Diagnostic.Trace"))
                Logger.WriteLine(message);
        }

        #endregion

    }


}
