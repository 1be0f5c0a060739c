// Stand-in for DevComponents DotNetBar, written for this project from its callers (PowerGui ControlUserSettings).
// Colour tables of the colour schemes: one background colour per scheme, optionally mixed with a tint.
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar.Rendering;

namespace DevComponents.DotNetBar.Rendering
{
	public class LinearGradientColorTable
	{
		public Color Start { get; set; }
	}

	public class Office2007ItemGroupColorTable
	{
		public LinearGradientColorTable TopBackground { get; set; }
	}

	public class Office2007ColorTable
	{
		public Office2007ColorTable(eOffice2007ColorScheme scheme) : this(scheme, Color.Empty) { }

		/// <summary>The scheme's background colour, half mixed with tint unless tint is empty.</summary>
		public Office2007ColorTable(eOffice2007ColorScheme scheme, Color tint)
		{
			Color c;
			switch (scheme)
			{
				case eOffice2007ColorScheme.Silver: c = Color.FromArgb(221, 224, 230); break;
				case eOffice2007ColorScheme.Black: c = Color.FromArgb(83, 83, 83); break;
				default: c = Color.FromArgb(191, 219, 255); break;
			}
			if (!tint.IsEmpty)
				c = Color.FromArgb((c.R + tint.R) / 2, (c.G + tint.G) / 2, (c.B + tint.B) / 2);
			ItemGroup = new Office2007ItemGroupColorTable();
			ItemGroup.TopBackground = new LinearGradientColorTable();
			ItemGroup.TopBackground.Start = c;
		}

		public Office2007ItemGroupColorTable ItemGroup { get; private set; }
	}
}

namespace DevComponents.DotNetBar
{
	public static class RibbonPredefinedColorSchemes
	{
		/// <summary>Gives the form the scheme's background colour.</summary>
		public static void ChangeOffice2007ColorTable(Form form, eOffice2007ColorScheme scheme)
		{
			ChangeOffice2007ColorTable(form, scheme, Color.Empty);
		}

		public static void ChangeOffice2007ColorTable(Form form, eOffice2007ColorScheme scheme, Color tint)
		{
			form.BackColor = new Office2007ColorTable(scheme, tint).ItemGroup.TopBackground.Start;
		}
	}
}
