/*
 * Turns a Windows version into a name. Major 4 or below gives NT, 5.0 gives 2000, 5.1 gives XP,
 * and 5.2 or above gives 2003. GetOS() applies this to the running system.
 */
using System;

namespace PowerGui.Utils
{
    public class OSName
    {
        public static string GetOS()
        {
            return GetOS(Environment.OSVersion);

        }

        public static string GetOS(OperatingSystem os)
        {
            int major = os.Version.Major;
            int minor = os.Version.Minor;

            if (major <= 4 )
            {
                return "Microsoft Windows NT";
            }
            else if (major ==5 && minor == 0)
            {
                return "Microsoft Windows 2000";
            }
            else if (major == 5 && minor == 1)
            {
                return "Microsoft Windows XP";
            }

            else if ((major == 5 && minor >= 2))
            {
                return "Microsoft Windows 2003";
            }

            else if ((major >= 6))
            {
                return "Microsoft Windows Vista";
            }
            else
            {
                return os.ToString();
            }
}
    }
}
