using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PowerGui.Controls
{
	/// <summary>
	/// Keeps the brushes and pens asked for, one per distinct set of arguments, until it is
	/// disposed. Callers must not dispose what it hands out.
	/// </summary>
	public class DrawCache : IDisposable
	{
		Dictionary<object, Brush> brushes = new Dictionary<object, Brush>();
		Dictionary<object, Pen> pens = new Dictionary<object, Pen>();
		bool isDisposed;

		public bool IsDisposed
		{
			get { return isDisposed; }
		}

		public Brush GetBrush(Color color)
		{
			Brush brush;
			if (!brushes.TryGetValue(color, out brush))
				brushes[color] = brush = new SolidBrush(color);
			return brush;
		}

		/// <summary>
		/// A linear gradient from color1 at point1 to color2 at point2.
		/// </summary>
		public Brush GetBrush(Point point1, Point point2, Color color1, Color color2)
		{
			object key = Tuple.Create(point1, point2, color1, color2);
			Brush brush;
			if (!brushes.TryGetValue(key, out brush))
				brushes[key] = brush = new LinearGradientBrush(point1, point2, color1, color2);
			return brush;
		}

		public Brush GetBrush(HatchStyle hatch, Color foreColor, Color backColor)
		{
			object key = Tuple.Create(hatch, foreColor, backColor);
			Brush brush;
			if (!brushes.TryGetValue(key, out brush))
				brushes[key] = brush = new HatchBrush(hatch, foreColor, backColor);
			return brush;
		}

		public Pen GetPen(Color color, float width)
		{
			object key = Tuple.Create(color, width);
			Pen pen;
			if (!pens.TryGetValue(key, out pen))
				pens[key] = pen = new Pen(color, width);
			return pen;
		}

		public Pen GetPen(Color color, DashStyle dashStyle)
		{
			object key = Tuple.Create(color, dashStyle);
			Pen pen;
			if (!pens.TryGetValue(key, out pen))
			{
				pen = new Pen(color);
				pen.DashStyle = dashStyle;
				pens[key] = pen;
			}
			return pen;
		}

		public void Dispose()
		{
			foreach (Brush brush in brushes.Values)
				brush.Dispose();
			foreach (Pen pen in pens.Values)
				pen.Dispose();
			brushes.Clear();
			pens.Clear();
			isDisposed = true;
		}
	}
}
