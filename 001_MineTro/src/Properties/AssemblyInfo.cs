using System.Reflection;

// Read by the program: the window caption (AppInfo.AssemblyTitle), the registry path of the
// licence data (Application.CompanyName and ProductName) and the About box.
[assembly: AssemblyTitle("MineTro")]
[assembly: AssemblyProduct("MineTro")]
[assembly: AssemblyCompany("MineTro")]
[assembly: AssemblyCopyright("Copyright © MineTro")]
[assembly: AssemblyVersion("4.0.0.0")]
[assembly: AssemblyFileVersion("4.0.0.0")]
