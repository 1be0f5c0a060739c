using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace PowerGui.Controls {
	/// <summary>
	/// Provides methods for take snapshots of a control
	/// </summary>
	public class Snapshot {
		/// <summary>
		/// One hidden control is shared by all calls, because InvokePaint and InvokePaintBackground
		/// are protected members that only a Control subclass can call.
		/// </summary>
		static readonly SnapshotControl snapshotMaker = new SnapshotControl();
		/// <summary>
		/// Take a snapshot of an control
		/// </summary>
		/// <param name="c">window or control</param>
		public static Bitmap GetSnapshot(Control c) {
			if( c == null )
				return null;
			return GetSnapshot(c, true);
		}
		/// <summary>
		/// Take a snapshot of an control from an rectangle in the control coordinates
		/// </summary>
		/// <param name="c">window or control</param>
		/// <param name="area">rectangle in the control coordinates</param>
		public static Bitmap GetSnapshot(Control c, Rectangle area) {
			if( c == null )
				return null;
			// A zero or negative width or height makes the Bitmap constructor throw.
			Bitmap result = new Bitmap(area.Width, area.Height);
			GetSnapshot(result, c, true, area);
			return result;
		}
		/// <summary>
		/// Take a snapshot of the whole control
		/// </summary>
		/// <param name="c">window or control</param>
		/// <param name="withBackground">true if the background paint should be included</param>
		public static Bitmap GetSnapshot(Control c, bool withBackground) {
			if( c == null )
				return null;
			Bitmap result = new Bitmap(c.Width, c.Height);
			GetSnapshot(result, c, withBackground, new Rectangle(0,0,c.Width,c.Height));
			return result;
		}
		/// <summary>
		/// Take a snapshot of an control from an rectangle in the control coordinates
		/// </summary>
		/// <param name="c">window or control</param>
		/// <param name="rect">source rectangle of the control</param>
		/// <param name="withBackground">true if the background paint should be included</param>
		public static Bitmap GetSnapshot(Control c, Rectangle rect, bool withBackground) {
			if( c == null )
				return null;
			Bitmap result = new Bitmap(rect.Width, rect.Height);
			GetSnapshot(result, c, withBackground, rect);
			return result;
		}
		/// <summary>
		/// Take a snapshot of an control from an rectangle in the control coordinates
		/// </summary>
		/// <param name="dst">destination image</param>
		/// <param name="c">window or control</param>
		/// <param name="withBackground">true if the background paint should be included</param>
		/// <param name="area">rectangle in the control coordinates</param>
		public static void GetSnapshot(Image dst, Control c, bool withBackground, Rectangle area) {
			if( c == null || dst == null )
				return;
			// The destination must match the source area exactly: no scaling is done, so a 10x20
			// area needs a 10x20 image.
			if( dst.Size != area.Size )
				throw new ArgumentException("Image Size and Area size differs");
			snapshotMaker.Snapshot(c, dst, withBackground, area);
		}
		class SnapshotControl : Control {
			public void Snapshot(Control c, Image b, bool background, Rectangle area) {
				using (Graphics g = Graphics.FromImage(b)) {
					// Shifting by the area's offset puts the area's top-left corner at image pixel
					// (0,0). For an area at (30,40), control point (30,40) lands on (0,0).
					g.TranslateTransform(-area.X,-area.Y);
					System.Drawing.Drawing2D.GraphicsContainer gs = g.BeginContainer();
					try {
						// The clip rectangle is in control coordinates, so it matches the
						// translated graphics.
						using (PaintEventArgs e = new PaintEventArgs(g, area)) {
							// The background is painted first so that the foreground paint draws
							// over it.
							if( background )
								InvokePaintBackground(c, e);
							InvokePaint(c, e);
						}
					} finally {
						// Ending the container restores the graphics state even if a paint handler
						// throws.
						g.EndContainer(gs);
					}
				}
			}
		}
	}
}
