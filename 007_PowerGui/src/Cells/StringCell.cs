/*
 * Renders a grid cell's value as text: the value goes through a composite format string, then is
 * either wrapped into the cell rectangle or drawn on one line at an offset taken from the
 * horizontal alignment. Measure uses the same format and the host control's font, so the sizes it
 * reports match what Render draws. NumCell adds a borderless NumTextBox editor holding a nullable
 * decimal: Enter on the cell starts editing, Enter in the editor commits and Escape cancels.
 */
using PowerGui.Controls;
using PowerGui.Utils;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PowerGui.Cells
{
	/// <summary>
	/// Represents grid cell that renders formatted text.
	/// </summary>
	public class StringCell : Cell
	{
		#region Fields

		private Boolean multiline;

		private String format;

		private StringAlignment horizontalAlignment;
		private StringAlignment verticalAlignment;

		#endregion

		#region Props


		/// <summary>
		/// Allow multiline text editing
		/// </summary>
		public virtual Boolean Multiline
		{
			get { return multiline; }
			set { multiline = value; }
		}

		/// <summary>
		/// Display format
		/// </summary>
		public virtual String Format
		{
			get { return format; }
			set { format = value; }
		}

		/// <summary>
		/// Display format
		/// </summary>
		public virtual String UsedFormat
		{
			// An empty or null Format falls back to "{0}", which shows the value's plain text; a
			// custom Format reaches the value only through {0}.
			get { return !String.IsNullOrEmpty(Format) ? Format : "{0}"; }
		}

		public virtual StringAlignment HorizontalAlignment
		{
			get { return horizontalAlignment; }
			set { horizontalAlignment = value; }
		}

		public virtual StringAlignment VerticalAlignment
		{
			get { return verticalAlignment; }
			set { verticalAlignment = value; }
		}

		/// <summary>
		/// Display format
		/// </summary>
		public virtual StringFormat DisplayFormat
		{
			// Builds a new StringFormat on each read, based on the typographic default and
			// carrying both alignments.
			get { return new StringFormat(StringFormat.GenericTypographic) { Alignment = HorizontalAlignment, LineAlignment = VerticalAlignment }; }
		}

		#endregion

		#region Public methods

		public override void Render(CellPaintEventArgs e)
		{
			RenderBackground(e);

			// A null value formats as an empty string under "{0}", so only the background is
			// drawn.
			Render(e, string.Format(null, UsedFormat, e.Value));
		}

		public virtual void Render(CellPaintEventArgs e, String str)
		{
			if (String.IsNullOrEmpty(str))
			{
				return;
			}

			StringFormat sf = DisplayFormat;
			Rectangle textRect = e.CellInfo.ClientCellRect;
			// Multiline text wraps inside the cell using DisplayFormat, which applies both
			// alignments; single-line text is placed by hand and uses only the horizontal
			// alignment.
			if (Multiline)
			{
				e.Graphics.DrawString(str, e.CellInfo.HostControl.Font, Brushes.Black, textRect, sf);
			}
			else
			{
				Rectangle cellRect = e.CellInfo.ClientCellRect;
				// The offset below uses the measured width of the formatted value held in
				// CellInfo.
				Size size = Measure(e.CellInfo, CellMeasuringMode.Preferred);

				// Horizontally position content in a cell.
				int widthPos = 0;

				switch (HorizontalAlignment)
				{
					case StringAlignment.Center:
						// Example: a 100-pixel cell and 60-pixel text give an offset of 20; text
						// wider than the cell gives a negative offset.
						widthPos = (cellRect.Width - size.Width) / 2;
						break;
					case StringAlignment.Far:
						widthPos = cellRect.Width - size.Width;
						break;
					case StringAlignment.Near:
						break;
				}

				// Drawn one pixel below the top, matching the two pixels Measure adds to the
				// height.
				e.Graphics.DrawString(str, e.CellInfo.HostControl.Font, Brushes.Black, cellRect.X + widthPos, cellRect.Y + 1);
			}
		}

		public override Size Measure(ICellInfo info, CellMeasuringMode mode)
		{
			String str = String.Format(null, UsedFormat, info.Value);
			// Empty text measures as zero size.
			if (str == "")
			{
				return new Size();
			}

			SizeF size;

			switch (mode)
			{
				// These modes, and any other, measure the text unwrapped on one line.
				case CellMeasuringMode.Preferred:
				case CellMeasuringMode.FixedHeight:
				default:
					using (ScreenGraphics g = new ScreenGraphics())
					{
						size = g.Graphics.MeasureString(str, info.HostControl.Font);
					}
					break;
				// Wraps at the control cell's width with DisplayFormat, so the height grows with
				// the number of wrapped lines.
				case CellMeasuringMode.FixedWith:
					using (ScreenGraphics g = new ScreenGraphics())
					{
						size = g.Graphics.MeasureString(str, info.HostControl.Font, info.ControlCellRect.Width, DisplayFormat);
					}
					break;
			}

			// Rounds up, e.g. 41.3 x 13.2 becomes 42 x 14, before the two pixels of height are
			// added.
			Size result = Size.Ceiling(size);

			result.Height += 2;

			return result;
		}

		#endregion
	}

	public class NumCell : StringCell
	{
		private NumTextBox textBox;

		public NumCell()
			: base()
		{
			// The editor must exist before HorizontalAlignment is set below, because that setter
			// writes the editor's TextAlign.
			textBox = new NumTextBox();
			textBox.BorderStyle = BorderStyle.None;
			textBox.Margin = new Padding(0);
			textBox.KeyDown += new KeyEventHandler(text_KeyDown);
			textBox.ValueChanged += new EventHandler(textBox_ValueChanged);
			HorizontalAlignment = StringAlignment.Far;
			EditorType = EditorType.Bulk;
		}
		public virtual BorderStyle BorderStyle
		{
			get { return textBox.BorderStyle; }
			set { textBox.BorderStyle = value; }
		}
		public override StringAlignment HorizontalAlignment
		{
			get { return base.HorizontalAlignment; }
			set
			{
				base.HorizontalAlignment = value;

				// Keeps the editor's text alignment in step with the drawn alignment; Far maps to
				// Right, Center to Center, anything else to Left.
				switch (HorizontalAlignment)
				{
					case StringAlignment.Center:
						textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
						break;
					case StringAlignment.Far:
						textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
						break;
					case StringAlignment.Near:
					default:
						textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
						break;
				}
			}
		}

		#region Props
		public virtual decimal? EditingDecimal
		{
			get { return textBox.Value; }
			set { textBox.Value = value; }
		}

		public override Control EditingControl
		{
			get { return textBox; }
		}

		public NumTextBox NumEditor
		{
			get { return textBox; }
		}

		public override object EditingControlValue
		{
			get { return EditingDecimal; }
			set
			{
				// Values that are neither null nor decimal are converted; a value Convert cannot
				// handle (not a number, or of a type it cannot convert) leaves the editor empty.
				if (value == null)
				{
					EditingDecimal = null;
				}
				else if (value is decimal?)
				{
					// A boxed decimal passes the test above and is unboxed directly.
					EditingDecimal = (decimal?)value;
				}
				else
				{
					try
					{
						EditingDecimal = Convert.ToDecimal(value);
					}
					catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is InvalidCastException || ex is OverflowException)
					{
						EditingDecimal = null;
					}
				}
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Enter on the cell opens the editor and reports the key as handled; other keys go to the
		/// base cell.
		/// </summary>
		public override Boolean ProcessDialogKey(CellKeyEventArgs e)
		{
			if (e.KeyData == Keys.Enter)
			{
				StartEditing(e);

				return true;
			}

			return base.ProcessDialogKey(e);
		}

		#endregion

		#region Private methods

		private void textBox_ValueChanged(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Inside the editor Enter commits and Escape cancels; marking the key handled keeps the
		/// text box from acting on it too.
		/// </summary>
		private void text_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Enter:
					e.Handled = true;
					StopEditing();
					break;
				case Keys.Escape:
					e.Handled = true;
					CancelEditing();
					break;
			}
		}

		#endregion
	}
}
