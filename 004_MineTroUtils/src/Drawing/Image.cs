/*
 * Static GDI+ helpers that derive new images from existing ones and draw images into rectangles.
 * GetTranslucent and GetGrayScaleImage redraw the source through a ColorMatrix into a fresh
 * bitmap, AutoCropBitmap trims a bitmap to the box around its non-background pixels, and
 * To32bppArgb converts the pixel format. DrawSizedImage and DrawSizedIcon share the same placement
 * arithmetic for PictureBoxSizeMode values. A null input gives null, and To32bppArgb may hand back
 * the input itself, so callers cannot assume every result is a new object.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MineTro.Utils.Drawing
{
  public static class Image
  {
    /// <summary>
    /// Returns translucent version of the image
    /// </summary>
    public static System.Drawing.Image GetTranslucent(System.Drawing.Image img, float opacity)
    {
      if (img == null)
        return null; // OOPS! Null image

      // At or above full opacity a clone is returned rather than img itself, so the result is
      // still a separate object from the input.
      if (opacity >= 1.0f)
        return (System.Drawing.Image)img.Clone(); // No need for translucency

      int width  = img.Width;
      int height = img.Height;
      if (width == 0 || height == 0)
        return (System.Drawing.Image)img.Clone(); // No need for processing

      // The bitmap is created before the opacity check so that opacity 0 or below returns a blank,
      // fully transparent bitmap of the same size.
      Bitmap translucent = new Bitmap(width,height);
      if (opacity <= 0.0f)
        return translucent; // Fully transparent image

      // Identity matrix except the alpha diagonal, which scales each pixel's alpha; e.g. opacity
      // 0.5 turns an opaque pixel (A=255) into A of about 128 while R, G and B stay unchanged.
      ColorMatrix translucentMatrix = new ColorMatrix(
        new float[][]
        {
          new float[]{1f,0f,0f,0f, 0f},
          new float[]{0f,1f,0f,0f, 0f},
          new float[]{0f,0f,1f,0f, 0f},
          new float[]{0f,0f,0f,opacity, 0f},
          new float[]{0f, 0f, 0f, 0f, 1f}
        });

      using (ImageAttributes translucentAttributes = new ImageAttributes())
      {
        translucentAttributes.SetColorMatrix(translucentMatrix);

        using (Graphics g = Graphics.FromImage(translucent))
          g.DrawImage(img, new Rectangle(0, 0, width, height), 
            0, 0, width, height, GraphicsUnit.Pixel, translucentAttributes);
      }

      return translucent;
    }

    public static System.Drawing.Image GetGrayScaleImage(System.Drawing.Image img)
    {
      if (img == null)
        return null; // OOPS! Null image

      // Each of the first three rows feeds one source channel into all three output channels with
      // equal weights, so every output pixel gets R=G=B; the fifth row adds a constant 0.2 offset
      // to each colour channel.
      ColorMatrix colorMatrix = new ColorMatrix(new float[][]{
        new float[] {.2125f, .2125f, .2125f, 0, 0},
        new float[] {.5f, .5f, .5f, 0, 0},
        new float[] {.0361f, .0361f, .0361f, 0, 0},
        new float[] {0, 0, 0, 1, 0},
        new float[] {.2f, .2f, .2f, 0, 1}});

      ImageAttributes imgatr = new ImageAttributes();
      imgatr.SetColorMatrix(colorMatrix);

      // The copy has the source's size and is drawn 1:1, so only the colours change.
      System.Drawing.Image newImage = new Bitmap(img.Width, img.Height);

      using (Graphics g = Graphics.FromImage(newImage))
      {
        Rectangle rc = new Rectangle(0, 0, newImage.Width, newImage.Height);
        g.DrawImage(img, rc, 0, 0, newImage.Width, newImage.Height, GraphicsUnit.Pixel, imgatr);
      }

      return newImage;
    }

    public static Bitmap AutoCropBitmap(Bitmap bmp)
    {
      return AutoCropBitmap(bmp, System.Drawing.Color.Transparent);
    }

    /// <summary>
    /// Scans every pixel to find the smallest rectangle holding all pixels that differ from
    /// backgroundColor, then copies that rectangle into a new bitmap.
    /// </summary>
    public static Bitmap AutoCropBitmap(Bitmap bmp, System.Drawing.Color backgroundColor)
    {
      if (bmp == null)
        return null; // OOPS! Null image

      Point start = Point.Empty;
      Point end = Point.Empty;
      bool found = false;

      int width  = bmp.Width;
      int height = bmp.Height;

      unsafe
      {
        // Locking as Format32bppArgb makes every pixel readable as 4 bytes in B, G, R, A order,
        // whatever the bitmap's own format.
        BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

        byte* ptr = (byte*)data.Scan0;

        for (int y = 0; y < height; y++)
        {
          for (int x = 0; x < width; x++)
          {
            // Rows are addressed with Stride rather than width * 4 because rows may be padded.
            byte* pixel = ptr + y * data.Stride + x * 4;;

            byte b = pixel[0];
            byte g = pixel[1];
            byte r = pixel[2];
            byte a = pixel[3];

            if ( 
                backgroundColor.A != a ||
                backgroundColor.B != b ||
                backgroundColor.R != r ||
                backgroundColor.G != g
                ) { // Meaningful pixel
              // With a transparent background, any pixel whose alpha is 0 is treated as background
              // even if its RGB differs.
              if (! (backgroundColor.A == 0 && a == 0))
              {
                if (!found)
                {
                  start = new Point(x,y);
                  end   = new Point(x,y);
                  found = true;
                }
                else
                {
                  if (start.X > x)
                    start.X = x;
                  if (start.Y > y)
                    start.Y = y;
                  if (end.X < x)
                    end.X = x;
                  if (end.Y < y)
                    end.Y = y;
                }
              }
            }
          }
        }

        bmp.UnlockBits(data);
      }

      // The bounds are inclusive, hence +1; e.g. start (2,3) and end (5,3) give a 4x1 result. If
      // no pixel counted, start and end stay at (0,0) and the result is a 1x1 copy of the top-left
      // pixel.
      int trimWidth  = end.X - start.X + 1;
      int trimHeight = end.Y - start.Y + 1;

      Bitmap result = new Bitmap(trimWidth, trimHeight);

      using (Graphics g = Graphics.FromImage(result)) {
        g.CompositingQuality = CompositingQuality.HighQuality;
        g.SmoothingMode      = SmoothingMode.HighQuality;
        g.DrawImage(bmp, new Rectangle(0, 0, trimWidth, trimHeight), new Rectangle(start.X, start.Y, trimWidth, trimHeight), GraphicsUnit.Pixel);
      }

      return result;
    }

    public static void DrawSizedImage(Graphics g, System.Drawing.Image img, Rectangle dst, PictureBoxSizeMode sizeMode)
    {
      Size sourceSize = img.Size;
      // Slack between target and image; it is negative when the image is larger than dst.
      Size area = dst.Size - sourceSize; 
      // Any other mode, such as StretchImage, matches no case, so dst is unchanged and the image
      // is stretched to fill it.
      switch (sizeMode) {
        case PictureBoxSizeMode.Normal:
        case PictureBoxSizeMode.AutoSize:
          dst.Size = sourceSize;
          break;
        case PictureBoxSizeMode.CenterImage:
          // Half the slack centres the image; e.g. dst 100x50 with a 40x20 image moves the origin
          // by (30,15).
          dst.Location += new Size (area.Width/2, area.Height/2);
          dst.Size = sourceSize;
          break;
        case PictureBoxSizeMode.Zoom:
          float factorX = (float)dst.Width  / sourceSize.Width;
          float factorY = (float)dst.Height / sourceSize.Height;
          // The smaller factor keeps the aspect ratio; e.g. dst 200x100 with a 50x50 image gives
          // factors 4 and 2, so the image becomes 100x100 and is shifted by (50,0).
          float factor = factorX < factorY ? factorX : factorY;
          sourceSize = Size.Round(new System.Drawing.SizeF(sourceSize.Width * factor, sourceSize.Height * factor));
          area = dst.Size - sourceSize; 
          dst.Size = sourceSize;
          dst.Location += new Size (area.Width/2, area.Height/2);
          break;
      }

      g.DrawImage(img, dst, new Rectangle (new Point(), img.Size), GraphicsUnit.Pixel);
    }

    /// <summary>
    /// Uses the same placement rules as DrawSizedImage, with icon.Size as the source size.
    /// </summary>
    public static void DrawSizedIcon(Graphics g, Icon icon, Rectangle dst, PictureBoxSizeMode sizeMode)
    {
      Size sourceSize = icon.Size;
      Size area = dst.Size - sourceSize; 
      switch (sizeMode) {
        case PictureBoxSizeMode.Normal:
        case PictureBoxSizeMode.AutoSize:
          dst.Size = sourceSize;
          break;
        case PictureBoxSizeMode.CenterImage:
          dst.Location += new Size (area.Width/2, area.Height/2);
          dst.Size = sourceSize;
          break;
        case PictureBoxSizeMode.Zoom:
          float factorX = (float)dst.Width  / sourceSize.Width;
          float factorY = (float)dst.Height / sourceSize.Height;
          float factor = factorX < factorY ? factorX : factorY;
          sourceSize = Size.Round(new System.Drawing.SizeF(sourceSize.Width * factor, sourceSize.Height * factor));
          area = dst.Size - sourceSize; 
          dst.Size = sourceSize;
          dst.Location += new Size (area.Width/2, area.Height/2);
          break;
      }

      g.DrawIcon(icon, dst);
    }

    /// <summary>
    /// Converts the image to 32bppArgb image
    /// </summary>
    /// <param name="img">The image to convert</param>
    /// <returns>The 32bppArgb Image</returns>
    public static System.Drawing.Image To32bppArgb(System.Drawing.Image img)
    {
      if (img == null)
        return null;
      
      // An image already in 32bpp ARGB is returned as the same instance.
      if (img.PixelFormat == PixelFormat.Format32bppArgb) 
        return img;
      
      Bitmap bmp = new Bitmap(img.Width, img.Height, PixelFormat.Format32bppArgb);
      using(Graphics g = Graphics.FromImage(bmp))
      {
        // Draws at the source's pixel size into a bitmap of the same size, so only the pixel
        // format changes.
        g.DrawImage(img, new Rectangle(0,0,img.Width, img.Height));
      }
      return bmp;
    }
  }
}
