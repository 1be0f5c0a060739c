using System;

namespace MineTro.GUI
{
    /// <summary>Clipboard and drag-and-drop format names of the application's image data.</summary>
    public static class NMDataTypes
    {
        /// <summary>A NamedImageData: an image file's name and bytes.</summary>
        public const string NamedImageData = "MineTro.NamedImageData";
        /// <summary>A NamedImageData dragged from the adornments library.</summary>
        public const string AdornmentData = "MineTro.AdornmentData";
        /// <summary>The bytes of an image file.</summary>
        public const string ImageData = "MineTro.ImageData";
    }

    /// <summary>An image file's name and bytes, as put on the clipboard or dragged.</summary>
    [Serializable]
    public class NamedImageData
    {
        public NamedImageData(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; private set; }
        public byte[] Data { get; private set; }
    }
}
