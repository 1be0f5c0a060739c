using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PowerGui.Text
{
	/// <summary>
	/// Represents text selection area
	/// </summary>
	public class TextSelectionArea
	{
		/// <summary>
		/// Rectangles are kept exactly as added; they may overlap and are never merged.
		/// </summary>
		List<RectangleF> rectangles = new List<RectangleF>();

		/// <summary>
		/// Add selection rectangle
		/// </summary>
		/// <param name="rect"></param>
		public void AddRectangle(Rectangle rect)
		{
			AddRectangle((RectangleF)rect);
		}

		/// <summary>
		/// Add selection rectangle
		/// </summary>
		/// <param name="rect"></param>
		public void AddRectangle(RectangleF rect)
		{
			rectangles.Add(rect);
		}

		/// <summary>
		/// Checks for given point is within rectangles
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
		public bool Contains(Point p)
		{
			return Contains((PointF)p);
		}

		/// <summary>
		/// Checks for given point is within rectangles
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
		public bool Contains(PointF p)
		{
			foreach (RectangleF r in rectangles)
				if (r.Contains(p))
					return true;

			return false;
		}

		/// <summary>
		/// Converts to graphics path
		/// </summary>
		/// <returns></returns>
		public GraphicsPath ToPath()
		{
			// The caller owns the returned path and must dispose it.
			GraphicsPath path = new GraphicsPath();
			// Winding fill makes overlapping rectangles fill as a union. Alternate fill would
			// leave the overlaps unfilled.
			path.FillMode = FillMode.Winding;
			path.AddRectangles(rectangles.ToArray());

			return path;
		}

		/// <summary>
		/// Gets area bounding box
		/// </summary>
		/// <returns></returns>
		public Rectangle GetBounds()
		{
			// Left and top round down, right and bottom round up, so the box covers the whole area.
			RectangleF b = GetBoundsF();
			return Rectangle.FromLTRB((int)Math.Floor(b.Left), (int)Math.Floor(b.Top),
				(int)Math.Ceiling(b.Right), (int)Math.Ceiling(b.Bottom));
		}

		/// <summary>
		/// Gets area bounding box (floating point version)
		/// </summary>
		public RectangleF GetBoundsF()
		{
			// An empty area yields an empty rectangle at the origin.
			if (rectangles.Count == 0)
				return new RectangleF();

			// Seeded with the first rectangle rather than an empty one, so the origin is not
			// pulled into the union.
			RectangleF result = rectangles[0];
			foreach (RectangleF f in rectangles)
				result = RectangleF.Union(result, f);

			return result;
		}
	}
}
