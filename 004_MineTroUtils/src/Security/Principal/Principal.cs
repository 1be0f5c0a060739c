/*
 * Reports whether the current Windows identity is in the built-in Administrators role, by wrapping
 * it in a WindowsPrincipal and calling IsInRole.
 */
using System.Security.Principal;

namespace MineTro.Utils.Security.Principal
{
    public static class Principal
    {
        public static bool IsUserAdministrator()
        {
            //bool value to hold our return value
            bool isAdmin;
            WindowsIdentity user = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(user);
            isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
		
            return isAdmin;
        }
    }
}
