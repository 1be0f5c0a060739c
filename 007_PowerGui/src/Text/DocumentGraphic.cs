using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace PowerGui.Text
{
	/// <summary>
	/// A graphic placed in a document, where it stands for one character
	/// (<see cref="Document.OBJECT_REPLACEMENT_CHARACTER"/>) sitting on the baseline.
	/// </summary>
	[Serializable]
	public abstract class DocumentGraphic
	{
		/// <summary>
		/// Size in the units of the layout.
		/// </summary>
		public abstract Size Size { get; }

		public abstract void Paint(MultiGraphics g, RectangleF bounds);
	}

	/// <summary>
	/// An image in a document. It is kept as the bytes of its file, which is what serialization
	/// and RTF export write.
	/// </summary>
	[Serializable]
	public class ImageGraphic : DocumentGraphic
	{
		byte[] imageData;
		string filename;
		[NonSerialized]
		Image image;

		public ImageGraphic(Image image)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				image.Save(stream, ImageFormat.Png);
				imageData = stream.ToArray();
			}
			this.image = image;
		}

		public ImageGraphic(byte[] data)
		{
			imageData = data;
			// Reading the image now rejects data that is not an image.
			image = Image.FromStream(new MemoryStream(data));
		}

		public ImageGraphic(string file)
			: this(File.ReadAllBytes(file))
		{
			filename = Path.GetFileName(file);
		}

		public string Filename
		{
			get { return filename; }
			set { filename = value; }
		}

		public byte[] ImageData
		{
			get { return imageData; }
		}

		public Image Image
		{
			get
			{
				// The stream stays open for as long as the image lives, as GDI+ requires.
				if (image == null)
					image = Image.FromStream(new MemoryStream(imageData));
				return image;
			}
		}

		public override Size Size
		{
			get { return Image.Size; }
		}

		public override void Paint(MultiGraphics g, RectangleF bounds)
		{
			g.Graphics.DrawImage(Image, bounds);
		}
	}

	/// <summary>
	/// A graphic of a document together with its offset in the document.
	/// </summary>
	public class LocatedGraphic
	{
		public readonly DocumentGraphic Graphic;
		public readonly int Offset;

		public LocatedGraphic(RangedObject.InnerObject obj)
		{
			Graphic = (DocumentGraphic)obj.Value;
			Offset = obj.Location;
		}
	}
}
