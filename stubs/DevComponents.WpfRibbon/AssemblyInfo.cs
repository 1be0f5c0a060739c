// Stand-in for the DevComponents WPF ribbon, written for this project from its callers (MineTro's WPF application).
// The controls' plain look lives in Themes/Generic.xaml.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
