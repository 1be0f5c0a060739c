// Stand-in for the DevComponents WPF ribbon, written for this project from its callers (MineTro's WPF application).
// RibbonBarPanel: the content of a ribbon tab, its bars side by side.
using System.Windows.Controls;

namespace DevComponents.WpfRibbon
{
	/// <summary>Lays out a tab's bars and controls in a row.</summary>
	public class RibbonBarPanel : StackPanel
	{
		public RibbonBarPanel()
		{
			Orientation = Orientation.Horizontal;
		}
	}
}
