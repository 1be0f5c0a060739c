using System;
using System.Drawing;
using System.Windows.Forms;
using MineTro.Utils.Drawing;
using Color = System.Drawing.Color;

namespace PowerGui.Controls
{
	/// <summary>
	/// Picks a colour with a <see cref="ColorWheel"/> beside <see cref="ColorSliders"/>; a colour
	/// picked on either is shown on the other and reported through SelectedColorChanged.
	/// </summary>
	public class ColorPicker : UserControl
	{
		ColorWheel wheel;
		ColorSliders sliders;
		Color selectedColor;
		bool updating;

		public ColorPicker()
		{
			wheel = new ColorWheel();
			sliders = new ColorSliders();
			wheel.Bounds = new Rectangle(0, 0, 150, 150);
			sliders.Location = new Point(wheel.Right + 4, 0);
			Size = new Size(sliders.Right, Math.Max(wheel.Bottom, sliders.Bottom));
			Controls.Add(wheel);
			Controls.Add(sliders);
			SelectedColor = wheel.SelectedColor;
			wheel.SelectedColorChanged += HPartColorChanged;
			sliders.SelectedColorChanged += HPartColorChanged;
		}

		/// <summary>
		/// Setting it shows the colour on the wheel and sliders without raising SelectedColorChanged.
		/// </summary>
		public Color SelectedColor
		{
			get { return selectedColor; }
			set
			{
				selectedColor = value;
				Show((HsvaColor)value);
			}
		}

		public event EventHandler<ColorEventArgs> SelectedColorChanged;

		protected virtual void OnSelectedColorChanged(ColorEventArgs e)
		{
			if (SelectedColorChanged != null)
				SelectedColorChanged(this, e);
		}

		void Show(HsvaColor color)
		{
			updating = true;
			try
			{
				wheel.SelectedColor = color;
				sliders.SelectedColor = color;
			}
			finally
			{
				updating = false;
			}
		}

		void HPartColorChanged(object sender, SelectedColorChangedEventArgs e)
		{
			if (updating)
				return;
			selectedColor = e.Color;
			Show(e.Color);
			OnSelectedColorChanged(new ColorEventArgs(selectedColor));
		}
	}
}
