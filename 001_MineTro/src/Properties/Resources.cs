using System.Drawing;

namespace MineTro.Properties
{
    /// <summary>
    /// The application's images for its WinForms parts, embedded in its assembly.
    /// </summary>
    internal static class Resources
    {
        static Image expandOverlayImage;

        /// <summary>
        /// The small arrow on the outline format panel's add button.
        /// </summary>
        internal static Image ExpandOverlayImage
        {
            get
            {
                if (expandOverlayImage == null)
                    expandOverlayImage = Image.FromStream(typeof(Resources).Assembly.GetManifestResourceStream("MineTro.Properties.ExpandOverlayImage.png"));
                return expandOverlayImage;
            }
        }
    }
}
