/*
 * Turns a result count into display text for a WPF binding. Exactly 1 uses the singular format
 * string, and every other int, including 0, uses the plural one.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MineTro.Find
{
    class ResultsStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                int n = (int)value;
                if (n == 1)
                    return string.Format(MineTro.MsgStr.XResult, n);
                else
                    return string.Format(MineTro.MsgStr.XResults, n);
            }
            // Any value that is not an int produces null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion is one-way only, so converting back throws.
            throw new NotSupportedException();
        }

        #endregion
    }
}
