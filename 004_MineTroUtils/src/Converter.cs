#region Using Directives

using System;
using System.ComponentModel;
using MineTro.Utils.Logging;

#endregion

namespace MineTro.Utils
{
    /// <summary>
    /// Container for extension methods related to conversion.
    /// </summary>
    public static class Converter
    {
        #region Static Methods (6) 

        /// <summary>
        /// Converts the value to a string using the invariant culture.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="val">TThe target value.</param>
        /// <returns></returns>
        public static string ToString<T>(T val)
        {
            string str;

            if (!TryGetStringValue<T>(val, out str))
                throw new ArgumentException("val");

            return str;
        }

        /// <summary>
        /// Converts an object to the given type. If this is not possible an
        /// <see cref="ArgumentException"/> is thrown.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T ToValue<T>(object obj)
        {
            T val;
            if (!TryGetTValue<T>(obj, out val))
                throw new ArgumentException("obj");

            return val;
        }

        private static TypeConverter GetConverter(Type typeT)
        {
            // Enums get an EnumConverter directly, so name strings convert to and from enum
            // values.
            if (typeT.IsEnum)
                return new EnumConverter(typeT);

            return TypeDescriptor.GetConverter(typeT);
        }

        /// <summary>
        /// Tries to convert 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="val"></param>
        /// <param name="ret"></param>
        public static bool TryGetStringValue<T>(object val, out string ret)
        {
            // if val is string return val as the return value (no conversion needed)...
            if (val is string)
            {
                // Strings are returned unchanged whatever T is.
                ret = (string)val;

                return true;
            }

            // ... else use type converter
            TypeConverter converter = GetConverter(typeof(T));
            if (converter == null)
            {
                Logger.Shared.Log(LogSeverity.O5_Error, "No type converter for type", typeof(T));
                // This dereferences val, so a null value with no converter throws here instead of
                // returning false.
                ret = val.ToString();

                return false;
            }

            try
            {
                // The conversion uses the invariant culture, so numbers and dates do not depend on
                // the user's regional settings.
                ret = converter.ConvertToInvariantString(val);
                return true;
            }
            catch(Exception exc)
            {
                Logger.Shared.Log(LogSeverity.O4_Warning, string.Format("can't convert object '{0}' to string",val),exc);
            }

            // On failure the result is still filled with val.ToString(), or null for a null value,
            // but false is returned.
            if (val == null)
            {
                ret = null;
                return false;
            }

            ret = val.ToString();
            return false;
        }

        /// <summary>
        /// Tries to convert 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="val"></param>
        /// <param name="tval"></param>
        public static bool TryGetTValue<T>(object val, out T tval)
        {
            // if val is already of type T return val as the return value (no conversion needed)...
            if (val is T)
            {
                // Values that are already a T are passed through without conversion.
                tval = (T)val;
                return true;
            }

            TypeConverter converter = GetConverter(typeof(T));
            if (converter == null)
            {
                Logger.Shared.Log(LogSeverity.O5_Error, "No type converter for type", typeof(T));
                tval = default(T);

                return false;
            }

            try
            {
                if (val is string)
                {
                    // Strings are parsed with the invariant culture; other sources use the
                    // converter's ConvertFrom.
                    tval = (T)converter.ConvertFromInvariantString((string)val);
                }
                else
                {
                    tval = (T)converter.ConvertFrom(val);
                }
                return true;
            }
            catch (Exception exc)
            {
                Logger.Shared.Log(LogSeverity.O4_Warning, string.Format("can't convert object '{0}' to type '{1}'", val, typeof(T)), exc);
            }

            // On failure the output is default(T) and only a warning is logged.
            tval = default(T);

            return false;
        }

    #endregion
    }
}
