using System;

namespace MineTro.Data
{
    /// <summary>
    /// Outline formats as they are stored: by the names of OutlineFormat's members.
    /// </summary>
    public class OutlineFormatEnumHelper
    {
        public static readonly OutlineFormatEnumHelper Instance = new OutlineFormatEnumHelper();

        private OutlineFormatEnumHelper()
        {
        }

        public bool IsDefined(string value)
        {
            return !string.IsNullOrEmpty(value) && Enum.IsDefined(typeof(OutlineFormat), value);
        }

        public OutlineFormat FromString(string value)
        {
            return (OutlineFormat)Enum.Parse(typeof(OutlineFormat), value);
        }

        public string ToString(OutlineFormat format)
        {
            return format.ToString();
        }
    }
}
