using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
namespace PowerGui.Utils {
    /// <summary>
    /// Util for images
    /// </summary>
    public static class ImageUtil {
        
        /// <summary>
        /// Saves and image in stream applying the compress algorithm of the original.
        /// </summary>
        public static void Save(Stream s, Image img) {
            // RawFormat describes the format the image was decoded from. For an image created in
            // memory it matches neither PNG nor GIF, so it falls to the JPEG branch.
            ImageFormat f = img.RawFormat;
           
            //find the encoder to use
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            ImageCodecInfo codec = null;
            EncoderParameters ep = null;
            if(f.Equals(ImageFormat.Png)) {
                for(int i = 0; i < encoders.Length; i++) {
                    if(encoders[i].FormatDescription == "PNG")
                        codec = encoders[i];
                }
            }
            else if(f.Equals(ImageFormat.Gif)) {
                for(int i = 0; i < encoders.Length; i++) {
                    if(encoders[i].FormatDescription == "GIF")
                        codec = encoders[i];
                }
            }
            // Any format other than PNG or GIF is re-encoded as JPEG at quality 80. encoders[0] is
            // used only if no encoder is described as "JPEG".
            if(codec == null) {
                codec = encoders[0];
                for(int i = 0; i < encoders.Length; i++) {
                    if(encoders[i].FormatDescription == "JPEG")
                        codec = encoders[i];
                }
                ep = new EncoderParameters();
                ep.Param[0] = new EncoderParameter(Encoder.Quality, 80L);
                img.Save(s, codec, ep);
            }
            else {
                // PNG and GIF keep their own format and are written with the encoder's default
                // parameters.
                img.Save(s, codec, null);
            }
            // Flush is needed because Save writes to the stream without closing it.
            s.Flush();
        }
       

        /// <summary>The image the bytes hold; null when there are none or they are no image.</summary>
        public static Image GetImage(byte[] data)
        {
            if (data == null || data.Length == 0) return null;
            try
            {
                using (MemoryStream ms = new MemoryStream(data))
                using (Image img = Image.FromStream(ms))
                    return new Bitmap(img);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>The image read from the rest of the stream; null when it holds no image.</summary>
        public static Image GetImage(Stream s)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return GetImage(ms.ToArray());
            }
        }

        static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".jpe", ".gif", ".bmp", ".tif", ".tiff", ".ico", ".wmf", ".emf" };

        /// <summary>True when the file name has the extension of an image format GDI+ reads.</summary>
        public static bool IsImage(string file)
        {
            string ext = Path.GetExtension(file ?? "").ToLowerInvariant();
            return Array.IndexOf(ImageExtensions, ext) >= 0;
        }

        /// <summary>Writes the image to the file as JPEG at the given quality (0-100).</summary>
        public static void SaveJpeg(string file, Image img, int quality)
        {
            ImageCodecInfo codec = Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid);
            EncoderParameters ep = new EncoderParameters(1);
            ep.Param[0] = new EncoderParameter(Encoder.Quality, (long)Math.Max(0, Math.Min(100, quality)));
            img.Save(file, codec, ep);
        }

        /// <summary>The image as PNG bytes; null for no image.</summary>
        public static byte[] GetData(Image img)
        {
            if (img == null) return null;
            using (MemoryStream ms = new MemoryStream())
            {
                img.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>The size of the image in points (1/72 inch), from its resolution.</summary>
        public static SizeF GetPointSize(Image img)
        {
            float dpiX = img.HorizontalResolution > 0 ? img.HorizontalResolution : 72f;
            float dpiY = img.VerticalResolution > 0 ? img.VerticalResolution : 72f;
            return new SizeF(img.Width * 72f / dpiX, img.Height * 72f / dpiY);
        }
    }
}
