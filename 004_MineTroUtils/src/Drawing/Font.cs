using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace MineTro.Utils.Drawing
{
    /// <summary>
    /// Font helpers: asking the user for a font, and one sample font per installed family.
    /// </summary>
    public static class Font
    {
        /// <summary>
        /// Shows the font dialog starting at font; returns the chosen font, or null when the user
        /// cancels.
        /// </summary>
        public static System.Drawing.Font GetFont(System.Drawing.Font font)
        {
            using (FontDialog dialog = new FontDialog())
            {
                if (font != null)
                    dialog.Font = font;
                if (dialog.ShowDialog() != DialogResult.OK)
                    return null;
                return dialog.Font;
            }
        }

        /// <summary>
        /// A regular font of the given point size for every installed family that has a regular
        /// style, in the families' order.
        /// </summary>
        public static System.Drawing.Font[] GetFontSamples(float size)
        {
            List<System.Drawing.Font> fonts = new List<System.Drawing.Font>();
            using (InstalledFontCollection installed = new InstalledFontCollection())
            {
                foreach (FontFamily family in installed.Families)
                {
                    if (family.IsStyleAvailable(FontStyle.Regular))
                        fonts.Add(new System.Drawing.Font(family, size, FontStyle.Regular));
                }
            }
            return fonts.ToArray();
        }
    }
}
