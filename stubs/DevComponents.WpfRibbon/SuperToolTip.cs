// Stand-in for the DevComponents WPF ribbon, written for this project from its callers (MineTro's WPF application).
// SuperToolTip: the ribbon's tool tip, here a plain ToolTip that an application style can target.
using System.Windows.Controls;

namespace DevComponents.WpfRibbon
{
	/// <summary>A tool tip of the ribbon's controls.</summary>
	public class SuperToolTip : ToolTip
	{
	}
}
