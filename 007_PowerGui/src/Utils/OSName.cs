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

            // Version 4 and below all map to NT; the checks run from oldest to newest, so order
            // matters.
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

            else if (major == 6 && minor == 0)
            {
                return "Microsoft Windows Vista";
            }
            else if (major == 6 && minor == 1)
            {
                return "Microsoft Windows 7";
            }
            else if (major == 6)
            {
                return minor == 2 ? "Microsoft Windows 8" : "Microsoft Windows 8.1";
            }
            else if (major >= 10)
            {
                // Windows 11 still reports 10.0; its builds start at 22000.
                return os.Version.Build >= 22000 ? "Microsoft Windows 11" : "Microsoft Windows 10";
            }
            else
            {
                return os.ToString();
            }
}
    }
}
