/*
 * Screen-capture helpers that copy desktop pixels into new 32bpp ARGB bitmaps. Every capture goes
 * through CaptureScreenPortion, which copies a rectangle given in screen coordinates. The other
 * methods only choose the rectangles: a control's client area, the primary screen, the virtual
 * screen, or each monitor's working area. CaptureScreen and CaptureAllScreens wrap any failure in
 * an Exception whose inner exception is the original.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace MineTro.Utils.Windows.Forms
{
  public static class Screen
  {
    public static Bitmap CaptureControl (Control window)
    {
      // DisplayRectangle is in client coordinates, so it is converted to screen coordinates before
      // copying.
      Rectangle r = window.RectangleToScreen(window.DisplayRectangle);
      return CaptureScreenPortion(r); 
    }
    
    /// <summary>
    /// Captures a screen shot of the working area or the virtual screen.
    /// </summary>
    /// <param name="typeOfCapture">VirtualScreen or WorkingArea to indicate desired capture</param>
    /// <returns>
    /// The captured image
    /// </returns>
    public static Bitmap CaptureScreen(CaptureType typeOfCapture)
    {
      Bitmap bmpScreenshot;
      try
      {
        System.Windows.Forms.Screen[] allScreens = System.Windows.Forms.Screen.AllScreens;

        // Every branch of the switch overwrites this value, but AllScreens[0] is still read first.
        Rectangle rc = allScreens[0].WorkingArea; // default screen (first)

        switch (typeOfCapture)
        {
          case CaptureType.PrimaryScreen:
            rc = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            break;
          case CaptureType.VirtualScreen:
            rc = SystemInformation.VirtualScreen;
            break;
          case CaptureType.WorkingArea:
            rc = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            break;
          // Any value not listed falls back to the whole virtual screen.
          default:
            rc = SystemInformation.VirtualScreen;
            break;
        }

        bmpScreenshot = CaptureScreenPortion(rc);
      }
      catch (Exception exc)
      {
        throw new Exception("Screencapture failed!", exc);
      }

      return bmpScreenshot;
    }

    public static Bitmap CaptureScreenPortion (Rectangle rc)
    {
      Bitmap bmpScreenshot;
      Graphics gfxScreenshot;

      // Create the Bitmap to the known size of the screen
      bmpScreenshot = new Bitmap(rc.Width, rc.Height, PixelFormat.Format32bppArgb);

      // Create a graphics object from the Bitmap
      using (gfxScreenshot = Graphics.FromImage(bmpScreenshot)) {
        // Copies from (rc.X, rc.Y) on screen to the bitmap's origin; rc may have negative
        // coordinates on a virtual screen that extends left of or above the primary monitor.
        gfxScreenshot.CopyFromScreen(rc.X, rc.Y, 0, 0, rc.Size, CopyPixelOperation.SourceCopy);
      }

      return bmpScreenshot;
    }

    public static Bitmap[] CaptureAllScreens()
    {
      Bitmap[] bmpScreenshots;
      try
      {
        System.Windows.Forms.Screen[] allScreens = System.Windows.Forms.Screen.AllScreens;

        Rectangle rc = allScreens[0].WorkingArea; // default screen (first)

        bmpScreenshots = new Bitmap[allScreens.Length];
        for (int i = 0; i < allScreens.Length; i++) {
          // Index 0 keeps the first screen's working area set above, and later indices replace it,
          // so element i always matches AllScreens[i].
          if (i > 0)
            rc = allScreens[i].WorkingArea;

          var bmp = CaptureScreenPortion(rc);
          bmpScreenshots[i] = bmp;
        }
      }
      catch (Exception exc)
      {
        throw new Exception("Screencapture failed!", exc);
      }

      return bmpScreenshots;
    }
  }
}
