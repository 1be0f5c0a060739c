using System;
using System.Drawing;
using System.Windows.Forms;
using NScribe;

namespace PowerGui.Text
{
	/// <summary>
	/// Hands out a Graphics to measure and draw on: a given one, or one made for a control or an
	/// image while calls to GetGraphics are not matched by ReleaseGraphics.
	/// </summary>
	public class GraphicSource : IGraphicSource
	{
		Control control;
		Image image;
		Graphics graphics;
		// Number of GetGraphics calls not yet released; a made Graphics is disposed at 0.
		int users;
		bool owned;
		GraphicsUnit pageUnit = GraphicsUnit.Display;

		public GraphicSource(Control control)
		{
			if (control == null)
				throw new ArgumentNullException("control");
			this.control = control;
			owned = true;
		}

		public GraphicSource(Graphics graphics)
		{
			if (graphics == null)
				throw new ArgumentNullException("graphics");
			this.graphics = graphics;
			pageUnit = graphics.PageUnit;
		}

		public GraphicSource(Image image)
		{
			if (image == null)
				throw new ArgumentNullException("image");
			this.image = image;
			owned = true;
		}

		public Graphics GetGraphics()
		{
			if (graphics == null)
				graphics = control != null ? control.CreateGraphics() : Graphics.FromImage(image);
			users++;
			graphics.PageUnit = pageUnit;
			return graphics;
		}

		public void ReleaseGraphics()
		{
			if (users > 0)
				users--;
			if (users == 0 && owned && graphics != null)
			{
				graphics.Dispose();
				graphics = null;
			}
		}

		public FontQuality FontQuality
		{
			get { return FontQuality.HintedAntialias; }
		}

		public GraphicsUnit PageUnit
		{
			get { return pageUnit; }
			set
			{
				pageUnit = value;
				if (graphics != null)
					graphics.PageUnit = value;
			}
		}

		public void Dispose()
		{
			if (owned && graphics != null)
				graphics.Dispose();
			graphics = null;
			users = 0;
		}
	}
}
