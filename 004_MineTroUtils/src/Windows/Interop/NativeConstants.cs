namespace MineTro.Utils.Windows.Interop
{
    internal static class NativeConstants
    {
        internal const int GWL_EXSTYLE = -20;
        internal const uint WS_EX_LAYERED = 0x00080000;
        internal const uint LWA_ALPHA = 0x00000002;
    }
}
