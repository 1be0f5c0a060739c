/*
 * Turns a TabItem into a Z-index that falls as its position in the owning control rises, so
 * earlier tabs stack above later ones where they overlap; any other value gets 0.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;
using System.Windows;

namespace MineTro.Controls
{
    public class TabItemZIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TabItem)
            {
                TabItem item = value as TabItem;
                ItemsControl tabControl = ItemsControl.ItemsControlFromItemContainer(item);
                int index = tabControl.ItemContainerGenerator.IndexFromContainer(item);

                // Index 0 gives 500 and index 3 gives 497; past index 500 the values turn negative
                // but keep falling.
                return 500 - index;
            }

            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
