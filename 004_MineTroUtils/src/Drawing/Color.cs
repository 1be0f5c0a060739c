using System;
using System.Drawing;

namespace MineTro.Utils.Drawing
{
  public static class Color
  {
    public static System.Drawing.Color ToColor(System.Windows.Media.Color color)
    {
      return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
    }

    public static System.Windows.Media.Color ToColor(System.Drawing.Color color)
    {
      return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
    }

    /// <summary>
    /// Method takes a Color and returns a new Color with the R, G, B inverted.
    /// </summary>
    public static System.Drawing.Color Invert (System.Drawing.Color color)
    {
      // Each channel is flipped bitwise, e.g. 0x12 becomes 0xED. FromArgb with three values
      // returns an opaque colour, so the input alpha is dropped.
      byte x = (byte)~color.R;
      byte y = (byte)~color.G;
      byte z = (byte)~color.B;

      return System.Drawing.Color.FromArgb(x, y, z);
    }
    
    /// <summary>
    /// Converts the Color to a html color representation.
    /// </summary>
    public static string ColorToHtmlString(System.Drawing.Color color)
    {
      return ColorToHtmlString(color, false);
    }

    public static string ColorToHtmlString(System.Drawing.Color color, bool includeAlpha)
    {
      // Alpha goes last, giving #RRGGBBAA, e.g. half-transparent red is "#FF000080".
      if (includeAlpha)
        return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.R, color.G, color.B, color.A);

      return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
    }
    /// <summary>
    /// Finds the nearest known color and return it.
    /// </summary>
    /// <param name="color">The color to find the nearest known color for</param>
    /// <returns>The nearsest color (from System.Drawing.KnownColor) which is not a SystemColor</returns>
    public static KnownColor GetNearestKnownColor(System.Drawing.Color color)
    {
      // -1 marks that no candidate has been measured yet. White is returned if no known colour
      // passes the filter.
      int minDist = -1;
      KnownColor nearest = KnownColor.White;

      foreach (KnownColor knowColor in Enum.GetValues(typeof(KnownColor)))
      {
        System.Drawing.Color c = System.Drawing.Color.FromKnownColor(knowColor);
        string  colorName   = ColorTranslator.ToHtml(c);

        // ColorTranslator.ToHtml gives system colours lowercase names, so this first-letter check
        // skips them. A "#" hex result passes because "#" is unchanged by ToUpper.
        if (!string.IsNullOrEmpty(colorName) && colorName[0] == colorName.ToUpper()[0])
        {
          int r = color.R - c.R;
          int g = color.G - c.G;
          int b = color.B - c.B;
          // Squared RGB distance, ignoring alpha, e.g. (10,0,0) against Red (255,0,0) gives 245² =
          // 60025. The strict < keeps the earlier enum member on ties.
          int dist = r * r + g * g + b * b;

          if (dist == 0)
            return knowColor;

          if (minDist == -1) { // Initial round
            minDist = dist;
            nearest = knowColor;
          } else if (dist < minDist) {
            minDist = dist;
            nearest = knowColor;
          }
        }
      }

      return nearest;
    }

    public static string GetColorName(System.Drawing.Color color)
    {
      return GetColorName(System.Threading.Thread.CurrentThread.CurrentUICulture, color);
    }

    /// <summary>
    /// Returns the converter's name for the nearest known colour, not for the exact input colour,
    /// formatted for the given culture.
    /// </summary>
    public static string GetColorName(System.Globalization.CultureInfo ci, System.Drawing.Color color)
    {
      ColorConverter converter = new ColorConverter();
      return converter.ConvertToString(null, ci, System.Drawing.Color.FromKnownColor(GetNearestKnownColor(color)));
    }
  }
}
