/*
 * A one-way binding converter that gives true only for a Style whose ID the theme provider does
 * not report as read-only, so it can drive whether deletion is allowed.
 */
using System;
using System.Windows.Data;

namespace MineTro {
  public class StyleToCanDeleteStyleConverter : IValueConverter {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      if (value is MineTro.Data.Styles.Style) {
        return !MineTro.Data.Styles.ThemeStyleProvider.IsStyleReadonly(((MineTro.Data.Styles.Style)value).ID);
      }
      return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      // Converting back is not supported, so bindings using this converter must be one-way.
      throw new NotImplementedException();
    }
  }
}
