using System;

namespace MineTro.Utils.Logging
{
    /// <summary>
    /// A nesting level of a Logger's per-thread group chain. Disposing it ends the group (and any
    /// group still open inside it).
    /// </summary>
    public class LogGroup : IDisposable
    {
        private Logger _logger;

        public LogGroup(Logger logger, LogGroup parent)
        {
            _logger = logger;
            Parent = parent;
        }

        public LogGroup Parent { get; private set; }

        public object Category { get; set; }

        public void Dispose()
        {
            _logger.EndGroup(this);
        }
    }
}
