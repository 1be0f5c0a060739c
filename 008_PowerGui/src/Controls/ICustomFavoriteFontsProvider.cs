using System;

namespace PowerGui.Controls
{
	/// <summary>
	/// Holds the favourite font names of a <see cref="ComboFont"/>, oldest first.
	/// </summary>
	public interface ICustomFavoriteFontsProvider
	{
		string[] FavoriteFonts { get; set; }
		event EventHandler FavoriteFontsChanged;
	}
}
