using System;
using System.Collections.Generic;
using System.Windows.Forms.Integration;
using MineTro.GUI;
using MineTro.Resources;
using MineTro.Utils;

namespace MineTro.ImageLibrary
{
    /// <summary>
    /// A side panel's image library: the WinForms ImageGallery holding the graphics library (the
    /// built-in graphics, the library archives and the user's image folders, as ThreadedImageLoader
    /// loads them) or the adornments.
    /// </summary>
    public class WpfImageLibrary : WindowsFormsHost
    {
        public enum LibraryType
        {
            GraphicsLibrary,
            AdornmentLibrary
        }

        readonly ImageGallery gallery = new ImageGallery();
        LibraryType contentType = LibraryType.GraphicsLibrary;

        public WpfImageLibrary()
        {
            Child = gallery;
            // The loader raises these on its own thread as libraries and folders come and go.
            ThreadedImageLoader.ImagesLoaded += loader_ImagesChanged;
            ThreadedImageLoader.ImagesReset += loader_ImagesChanged;
            Reload();
        }

        public LibraryType ContentType
        {
            get { return contentType; }
            set
            {
                if (contentType == value) return;
                contentType = value;
                gallery.DragType = value == LibraryType.AdornmentLibrary ? NMDataTypes.AdornmentData : NMDataTypes.NamedImageData;
                Reload();
            }
        }

        void Reload()
        {
            Dictionary<string, LibImage> images = contentType == LibraryType.AdornmentLibrary ? Images.Adornments : ThreadedImageLoader.AllImages;
            gallery.MasterCollection = ImageGallery.GetModel(images);
        }

        void loader_ImagesChanged(object sender, EventArgs e)
        {
            if (contentType == LibraryType.GraphicsLibrary)
                Dispatcher.BeginInvoke(new SimpleAction(Reload));
        }
    }
}
