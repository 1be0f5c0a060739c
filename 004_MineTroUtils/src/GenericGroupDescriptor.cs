/*
 * Adapts a typed delegate to WPF's GroupDescription, so items are grouped by the name it computes.
 */
using System.ComponentModel;
using System.Globalization;

namespace MineTro.Utils
{
    /// <summary>
    /// WPF's group descripion class
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class GenericGroupDescriptor<T> : GroupDescription
    {
        public delegate string NameFromItem(T item, int level, CultureInfo culture);

        private NameFromItem _evaluator;

        public GenericGroupDescriptor(NameFromItem obj)
        {
            _evaluator = obj;
        }

        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
        {
            // Items that are not T, including null, or a missing delegate give a null group name.
            if (item is T && _evaluator != null)
            {
                return _evaluator((T)item, level, culture);
            }
            return null;
        }
    }
}
