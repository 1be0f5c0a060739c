using System;
using System.Drawing;
using System.Windows.Forms;

namespace PowerGui.Controls
{
	/// <summary>
	/// A slim slider: a line with evenly spaced markers and a thumb. The value is a decimal
	/// rounded to DecimalPrecision places; the int properties show it rounded to a whole number.
	/// Clicking or dragging moves the thumb, the arrow keys step it.
	/// </summary>
	public class ThinTrackBar : Control
	{
		const int ThumbHalf = 4;

		decimal minimum;
		decimal maximum = 100;
		decimal value;
		int precision;
		int maxMarkers = 11;
		bool vertical;

		public ThinTrackBar()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
				| ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.Selectable, true);
		}

		protected override Size DefaultSize
		{
			get { return new Size(100, 20); }
		}

		/// <summary>
		/// Raising Minimum above the value moves the value up to it.
		/// </summary>
		public decimal DecimalMinimum
		{
			get { return minimum; }
			set
			{
				minimum = value;
				if (maximum < minimum)
					maximum = minimum;
				DecimalValue = this.value;
				Invalidate();
			}
		}

		/// <summary>
		/// Lowering Maximum below the value moves the value down to it.
		/// </summary>
		public decimal DecimalMaximum
		{
			get { return maximum; }
			set
			{
				maximum = value;
				if (minimum > maximum)
					minimum = maximum;
				DecimalValue = this.value;
				Invalidate();
			}
		}

		/// <summary>
		/// Rounded to DecimalPrecision places and kept between the bounds; ValueChanged is raised
		/// when the stored value changes.
		/// </summary>
		public decimal DecimalValue
		{
			get { return value; }
			set
			{
				value = Math.Round(value, precision);
				if (value < minimum)
					value = minimum;
				if (value > maximum)
					value = maximum;
				if (this.value == value)
					return;
				this.value = value;
				Invalidate();
				OnValueChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// The number of decimal places of the value, 0 to 28.
		/// </summary>
		public int DecimalPrecision
		{
			get { return precision; }
			set
			{
				if (value < 0 || value > 28)
					throw new ArgumentOutOfRangeException("value");
				precision = value;
				DecimalValue = this.value;
			}
		}

		public int Minimum
		{
			get { return (int)Math.Round(minimum); }
			set { DecimalMinimum = value; }
		}

		public int Maximum
		{
			get { return (int)Math.Round(maximum); }
			set { DecimalMaximum = value; }
		}

		public int Value
		{
			get { return (int)Math.Round(value); }
			set { DecimalValue = value; }
		}

		/// <summary>
		/// How many markers are drawn along the line, ends included; fewer than 2 draws none.
		/// </summary>
		public int MaxMarkers
		{
			get { return maxMarkers; }
			set
			{
				maxMarkers = value;
				Invalidate();
			}
		}

		/// <summary>
		/// A vertical bar has its minimum at the bottom.
		/// </summary>
		public bool Vertical
		{
			get { return vertical; }
			set
			{
				vertical = value;
				Invalidate();
			}
		}

		public event EventHandler ValueChanged;

		protected virtual void OnValueChanged(EventArgs e)
		{
			if (ValueChanged != null)
				ValueChanged(this, e);
		}

		int TrackLength
		{
			get { return Math.Max(1, (vertical ? Height : Width) - 2 * ThumbHalf - 1); }
		}

		/// <summary>
		/// The pixel offset along the track of a value, from the minimum end.
		/// </summary>
		int Offset(decimal v)
		{
			if (maximum == minimum)
				return 0;
			return (int)Math.Round((v - minimum) / (maximum - minimum) * TrackLength);
		}

		/// <summary>
		/// The value under a point of the control. With a width of 109 and the range 0..100, x 54
		/// gives 50.
		/// </summary>
		decimal ValueAt(Point p)
		{
			int pos = vertical ? Height - 1 - ThumbHalf - p.Y : p.X - ThumbHalf;
			decimal t = (decimal)Math.Max(0, Math.Min(TrackLength, pos)) / TrackLength;
			return minimum + (maximum - minimum) * t;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			int across = (vertical ? Width : Height) / 2;
			Pen line = Enabled ? SystemPens.ControlDarkDark : SystemPens.ControlDark;
			DrawAlong(g, line, 0, TrackLength, across, across);
			if (maxMarkers >= 2)
			{
				for (int i = 0; i < maxMarkers; i++)
				{
					int at = i * TrackLength / (maxMarkers - 1);
					DrawAlong(g, SystemPens.ControlDark, at, at, across + 3, across + 5);
				}
			}
			int thumb = Offset(value);
			Rectangle r = vertical
				? new Rectangle(across - 5, Height - 1 - 2 * ThumbHalf - thumb, 10, 2 * ThumbHalf)
				: new Rectangle(thumb, across - 5, 2 * ThumbHalf, 10);
			g.FillRectangle(Focused ? SystemBrushes.Highlight : SystemBrushes.ControlDark, r);
			g.DrawRectangle(SystemPens.ControlDarkDark, r);
		}

		void DrawAlong(Graphics g, Pen pen, int from, int to, int a1, int a2)
		{
			if (vertical)
				g.DrawLine(pen, a1, Height - 1 - ThumbHalf - from, a2, Height - 1 - ThumbHalf - to);
			else
				g.DrawLine(pen, ThumbHalf + from, a1, ThumbHalf + to, a2);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			if (e.Button == MouseButtons.Left)
				DecimalValue = ValueAt(e.Location);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (e.Button == MouseButtons.Left)
				DecimalValue = ValueAt(e.Location);
		}

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData)
			{
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		/// <summary>
		/// Up and Right step up, Down and Left step down, by one unit of the last decimal place.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			decimal step = 1m;
			for (int i = 0; i < precision; i++)
				step /= 10;
			switch (e.KeyCode)
			{
				case Keys.Right:
				case Keys.Up:
					DecimalValue = value + step;
					e.Handled = true;
					break;
				case Keys.Left:
				case Keys.Down:
					DecimalValue = value - step;
					e.Handled = true;
					break;
			}
			base.OnKeyDown(e);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			Invalidate();
		}
	}
}
