using System;

namespace MineTro.Utils
{
    /// <summary>
    /// By setting values in this attribute,if Array( instance) value is null, it uses the values.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = false)]
    public sealed class DefaultArrayValueAttribute : Attribute
    {
        private object[] _value;

        // This is a positional argument
        public DefaultArrayValueAttribute(params object[] value)
        {
            this.Value = value;
        }

        /// <summary>
        /// Value is null when the attribute is used as [DefaultArrayValue((object[])null)].
        /// </summary>
        public object[] Value
        {
            get { return _value; }
            private set { _value = value; }
        }
    }
}
