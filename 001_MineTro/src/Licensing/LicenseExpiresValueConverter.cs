/*
 * Turns a nullable license expiry date into display text for a WPF binding: a date that is set
 * becomes its long date string, and anything else becomes the localized never text. Converting
 * back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MineTro;

namespace MineTro.Licensing
{
	internal class LicenseExpiresValueConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A null boxed value fails this type test, so a missing date also falls through to the
			// never text.
			if (value is DateTime?)
			{
				DateTime? date = (DateTime?)value;

				if (date.HasValue == true)
					return date.Value.ToLongDateString();
			}

			return MsgStr.Never;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
