using PowerGui.Controls;

namespace MineTro
{
    /// <summary>
    /// The start-up splash screen: whoever shows one sets SplashScreen; the application closes it
    /// once its first window is up or a licence dialog must show.
    /// </summary>
    public static class AppMain
    {
        public static SplashForm SplashScreen { get; set; }

        public static void CloseSplashScreen()
        {
            SplashForm splash = SplashScreen;
            SplashScreen = null;
            if (splash != null) splash.HideSplash();
        }
    }
}
