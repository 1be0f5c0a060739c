#region Using Directives

using System;

#endregion

namespace MineTro.Utils
{
    /// <summary>
    /// An advanced converter for numerics that can handle any numeric value as source and any numeric value as
    /// target. 
    /// </summary>
    /// <remarks>
    /// Additional handling of nullable types makes this not much faster (I think) than the built-in mechanisms, but much
    /// more flexible. 
    /// 
    /// Additionally, numbers as strings can be converted. Empty or null strings are treated as "0"
    /// </remarks>
    public static class NumericConverter
    {
        #region Static methods (2) 

        /// <summary>
        /// Converts any value to the target type.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <returns></returns>
        public static object ConvertTo(object value, Type targetType)
        {

            // Nullable targets are detected here so that null can become an empty nullable instead
            // of zero.
            bool targetTypeNullable = targetType.IsGenericType && targetType.GetGenericTypeDefinition() == typeof(Nullable<>);

            if (value == null)
            {
                if (targetTypeNullable)
                {
                    // Creating an instance of a nullable type gives a null value, so null maps to
                    // null for Nullable targets.
                    return Activator.CreateInstance(targetType);
                }
                else
                {
                    // For non-nullable targets null is treated as the int 0.
                    value = 0;
                }
            }

            if (value is string)
            {
                // Numeric strings are parsed through decimal with the invariant culture; a string
                // that does not parse throws ArgumentException.
                value = Converter.ToValue<decimal>(value);
            }

            Type sourceType = value.GetType();

            // An exact type match is returned as is, without conversion.
            if (sourceType == targetType)
            {
                return value;
            }

            bool sourceTypeNullable = sourceType.IsGenericType && sourceType.GetGenericTypeDefinition() == typeof(Nullable<>);

            if (sourceTypeNullable)
            {
                // A boxed nullable has its underlying type at run time, so this branch matters
                // only for types that report themselves as Nullable.
                value = Convert.ChangeType(value, Nullable.GetUnderlyingType(sourceType));
            }

            if (targetTypeNullable)
            {
                // Convert.ChangeType throws OverflowException when the value does not fit, for
                // example 300 into a byte.
                value = Convert.ChangeType(value, Nullable.GetUnderlyingType(targetType));
                return Activator.CreateInstance(targetType, value);
            }
            else
            {
                // ChangeType rounds to even when converting to an integer type, so 2.5 becomes 2.
                return Convert.ChangeType(value, targetType);
            }
        }

        /// <summary>
        /// Converts a value to the target type <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The target type.</typeparam>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        /// <remarks>Also callable as an extension: <c>value.ConvertTo&lt;long&gt;()</c>.</remarks>
        public static T ConvertTo<T>(this object value)
        {
            return (T)ConvertTo(value, typeof(T));
        }
        #endregion
    }

}
