using System.Collections.Generic;

namespace GNUstep.Foundation
{
    /// <summary>
    /// Attributed string of the GNUstep port: the attributes of each range of the string.
    /// </summary>
    public class NSAttributedString
    {
        protected Dictionary<NSRange, Dictionary<string, object>> _formatTags = new Dictionary<NSRange, Dictionary<string, object>>();
    }
}
