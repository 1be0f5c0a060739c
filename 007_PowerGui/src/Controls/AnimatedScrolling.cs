/*
 * Animates scrolling one rectangle of a control. The new content is painted once into an
 * off-screen bitmap through the paint delegate. A blocking loop then shifts the on-screen pixels
 * by pps each step and draws a growing band of that bitmap into the edge left free. Each step
 * sleeps 20 ms on the calling thread, so a scroll of dPix pixels takes dPix / pps frames.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace PowerGui.Controls {
	public class AnimatedScrolling {
		private Control control;
		private OnPaintDelegate paint;
		/// <summary>
		/// Step size in pixels; the three-argument constructor raises any value below 1 to 1.
		/// </summary>
		private int pps = 1; //pixel per step

		public AnimatedScrolling(Control control, OnPaintDelegate paint) {
			this.control = control;
			this.paint = paint;
			if (control == null || paint == null) {
				throw new ArgumentNullException();
			}
		}

		public AnimatedScrolling(Control control, OnPaintDelegate paint, int pps) : this(control, paint) {
			if (pps < 1) {
				pps = 1;
			}
			this.pps = pps;
		}

	
		/// <summary>
		/// The bitmap is as large as the whole control, so its coordinates match control
		/// coordinates; the area is passed to the delegate only as the clip rectangle. The caller
		/// disposes the bitmap.
		/// </summary>
		private Bitmap Snapshot(Rectangle area) {
			Bitmap bitmap = new Bitmap(control.Width, control.Height);
			using (Graphics graphics = Graphics.FromImage(bitmap)) {
				using (PaintEventArgs graphicsEvent = new PaintEventArgs(graphics, area)) {
					paint(graphicsEvent);
				}
			}
			return bitmap;
		}

		public void MoveDown(Rectangle area) {
			MoveDown(area, area.Height);
		}

		public void MoveDown(Rectangle area, int dPix) {
			if (dPix > area.Height) {
				dPix = area.Height ; 
			}

			using (Bitmap bitmap = Snapshot(area))	{
				using (Graphics graphics = control.CreateGraphics()) {
					graphics.Clip = new Region(area);
					Rectangle region;

					// With pps 2 and dPix 10, y runs 2, 4, 6, 8, 10, giving five frames; y stops
					// at the last multiple of pps not above dPix.
					for (int y = pps; y <= dPix; y += pps) {
						// Moves the area's screen pixels down by pps rows each frame.
						region = new Rectangle(area.X, area.Y + y - pps, area.Width, area.Height);
						region = control.RectangleToScreen(region);
						graphics.CopyFromScreen(
							region.Location,
							new Point(area.X, area.Y + y),
							region.Size
						);
						Region clip = graphics.Clip;
						// Only the top y rows are redrawn from the snapshot, which is offset up by
						// dPix - y so its lower edge slides in; at y = dPix the offset is 0.
						graphics.Clip = new Region(new Rectangle(area.X, area.Y, area.Width, y));
						graphics.DrawImageUnscaled(bitmap, 0, -(dPix - y));
						graphics.Clip = clip;
						Thread.Sleep(20);
					}
				}
			}
		}

		public void MoveUp(Rectangle area) {
			MoveUp(area, area.Height);
		}
		
		public void MoveUp(Rectangle area, int dPix) {
			if (dPix > area.Height) {
				dPix = area.Height ;
			}

			using (Bitmap bitmap = Snapshot(area)) {
				using (Graphics graphics = control.CreateGraphics()) {
					graphics.Clip = new Region(area);
					Rectangle region;

					for (int y = pps; y <= dPix; y += pps) {
						// Shifts the still-visible rows up by pps, shrinking by pps each frame.
						region = new Rectangle(area.X, area.Y + pps, area.Width, dPix - y);
						region = control.RectangleToScreen(region);
						graphics.CopyFromScreen(
							region.Location,
							area.Location,
							region.Size
						);
						Region clip = graphics.Clip;
						// Repaints the growing bottom band; the snapshot is offset down by dPix -
						// y and reaches its real place when y = dPix.
						graphics.Clip = new Region(new Rectangle(area.X, area.Y + dPix - y, area.Width, area.Height - dPix + y));
						graphics.DrawImageUnscaled(bitmap, 0, dPix - y);
						graphics.Clip = clip;
						Thread.Sleep(20);
					}
				}
			}
		}

	}

}
