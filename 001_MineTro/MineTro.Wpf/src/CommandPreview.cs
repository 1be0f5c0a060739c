using System;

namespace MineTro.Wpf
{
    /// <summary>
    /// The preview commands of the WPF controls, as static ICommand properties. A tool window
    /// enumerates these by reflection (DocumentWindow.SetupPropertyWindowCommmandBindings) to pass
    /// them on to its owner. The controls of this assembly preview through CommandTool and the
    /// undo source instead, so the class declares none yet.
    /// </summary>
    public static class CommandPreview
    {
    }
}
