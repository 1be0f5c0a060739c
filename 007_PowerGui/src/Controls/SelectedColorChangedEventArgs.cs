using System;
using MineTro.Utils.Drawing;

namespace PowerGui.Controls
{
	/// <summary>
	/// The colour a colour control now has selected.
	/// </summary>
	public class SelectedColorChangedEventArgs : EventArgs
	{
		HsvaColor color;

		public SelectedColorChangedEventArgs(HsvaColor color)
		{
			this.color = color;
		}

		public HsvaColor Color
		{
			get { return color; }
		}
	}
}
