// Stand-in for the Xceed WPF DataGrid, written for this project from its callers (MineTro's WPF application).
// The application uses none of the grid; it only hands over its licence key at start.
namespace Xceed.Wpf.DataGrid
{
	/// <summary>Holds the licence key the application sets; the key is stored and unlocks nothing.</summary>
	public static class Licenser
	{
		public static string LicenseKey { get; set; }
	}
}
