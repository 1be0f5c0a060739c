// Stand-in for the DevComponents WPF ribbon, written for this project from its callers (MineTro's WPF application).
// ApplicationMenu: the ribbon's application button; its items drop down as a ButtonDropDown's do.
namespace DevComponents.WpfRibbon
{
	/// <summary>The menu at the start of the ribbon's tab row.</summary>
	public class ApplicationMenu : ButtonDropDown
	{
		public ApplicationMenu()
		{
			Header = "File";
		}
	}
}
