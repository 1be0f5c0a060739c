using System;
using System.Drawing;

namespace PowerGui.Controls
{
	/// <summary>
	/// Holds the user's custom colours.
	/// </summary>
	public interface ICustomColorsProvider
	{
		Color[] CustomColors { get; set; }
		event EventHandler<EventArgs> CustomColorsChanged;
	}
}
