// Stand-in for the DevComponents WPF ribbon, written for this project from its callers (MineTro's WPF application).
// RibbonWindow: the window that hosts a ribbon; here a plain Window.
using System.Windows;

namespace DevComponents.WpfRibbon
{
	/// <summary>A window holding a Ribbon; it draws its frame as any Window does.</summary>
	public class RibbonWindow : Window
	{
	}
}
