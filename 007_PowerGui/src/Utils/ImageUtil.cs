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
       
    }
}
