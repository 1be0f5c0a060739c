/*
 * A one-way WPF value converter that shows a culture by its display name, or shows the localized
 * default label when it equals the configured default culture.
 */
using System;
using System.Windows.Data;
using Xceed.Wpf.DataGrid;
using MineTro.GUI;
using System.Globalization;

namespace MineTro.Panels
{
	public class PreferencesCultureInfoToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CultureInfo cInfo = value as CultureInfo;
			if (cInfo != null)
			{
				// CultureInfo has no == overload, so the cultures are compared by value.
				if (cInfo.Equals(WindowSettings.Shared.DefaultCulture))
						return MsgStr.Default;
				else
					return cInfo.DisplayName;
			}
			// Any value that is not a CultureInfo, including null, becomes null.
			return null;
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
		{
			throw new System.NotSupportedException();
		}
	}
}
