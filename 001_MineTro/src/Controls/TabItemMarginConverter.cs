/*
 * Gives tab headers a margin string based on where their tab sits in its control. The value's
 * visual parent is looked up; if it is a TabItem, the first tab gets "0" and every later tab gets
 * "-15,0,0,0", which pulls it 15 units left over its neighbour.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;

namespace MineTro.Controls
{
    public class TabItemMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return "0";

            // The visual parent must be the TabItem, not the value itself; anything else falls
            // through to "0".
            value = VisualTreeHelper.GetParent(value as System.Windows.DependencyObject);
            if (value is TabItem)
            {
                TabItem item = value as TabItem;
                ItemsControl tabControl = ItemsControl.ItemsControlFromItemContainer(item);
                if (tabControl.ItemContainerGenerator.IndexFromContainer(item) == 0)
                {
                    return "0";
                }
                // Any index other than 0 takes the overlap, including -1 when the generator does
                // not know the container.
                return "-15,0,0,0";
            }
            return "0";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
