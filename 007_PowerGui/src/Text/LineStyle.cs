using System;
using System.Collections;
using NScribe;

namespace PowerGui.Text
{
	/// <summary>
	/// The formatting of a paragraph as public fields, the counterpart of <see cref="TextStyle"/>
	/// for line styles, whose keys are <see cref="LineStyleFlag"/> values. A zero or default value
	/// means "not set".
	/// </summary>
	[Serializable]
	public class LineStyle
	{
		/// <summary>
		/// Distance between default tab stops when DefaultTabInterval is not set.
		/// </summary>
		const float DefaultTab = 48f;

		public TextAlignment ParagraphStyle;
		/// <summary>
		/// Tab stops in increasing order; past the last one the default interval applies.
		/// </summary>
		public float[] TabStops;
		public float DefaultTabInterval;
		public float FirstLineIndent;
		public float LineIndent;
		public BidiLevel BidiLevel;

		public LineStyle()
		{
		}

		/// <summary>
		/// Only keys that are present are copied.
		/// </summary>
		public LineStyle(IDictionary dict)
		{
			if (dict.Contains(LineStyleFlag.ParagraphStyle)) ParagraphStyle = (TextAlignment)dict[LineStyleFlag.ParagraphStyle];
			if (dict.Contains(LineStyleFlag.TabStops)) TabStops = (float[])dict[LineStyleFlag.TabStops];
			if (dict.Contains(LineStyleFlag.DefaultTabInterval)) DefaultTabInterval = Convert.ToSingle(dict[LineStyleFlag.DefaultTabInterval]);
			if (dict.Contains(LineStyleFlag.FirstLineIndent)) FirstLineIndent = Convert.ToSingle(dict[LineStyleFlag.FirstLineIndent]);
			if (dict.Contains(LineStyleFlag.LineIndent)) LineIndent = Convert.ToSingle(dict[LineStyleFlag.LineIndent]);
			if (dict.Contains(LineStyleFlag.BidiLevel)) BidiLevel = (BidiLevel)dict[LineStyleFlag.BidiLevel];
		}

		/// <summary>
		/// Copies only the fields whose LineStyleFlag bits are set in flags.
		/// </summary>
		public Hashtable ToHashtable(LineStyleFlag flags)
		{
			Hashtable dict = new Hashtable();
			if ((flags & LineStyleFlag.ParagraphStyle) != 0) dict[LineStyleFlag.ParagraphStyle] = ParagraphStyle;
			if ((flags & LineStyleFlag.TabStops) != 0) dict[LineStyleFlag.TabStops] = TabStops;
			if ((flags & LineStyleFlag.DefaultTabInterval) != 0) dict[LineStyleFlag.DefaultTabInterval] = DefaultTabInterval;
			if ((flags & LineStyleFlag.FirstLineIndent) != 0) dict[LineStyleFlag.FirstLineIndent] = FirstLineIndent;
			if ((flags & LineStyleFlag.LineIndent) != 0) dict[LineStyleFlag.LineIndent] = LineIndent;
			if ((flags & LineStyleFlag.BidiLevel) != 0) dict[LineStyleFlag.BidiLevel] = BidiLevel;
			return dict;
		}

		/// <summary>
		/// The first tab stop after x.
		/// </summary>
		public float NextTab(float x)
		{
			if (TabStops != null)
			{
				foreach (float stop in TabStops)
				{
					if (stop > x)
						return stop;
				}
			}
			float interval = DefaultTabInterval > 0 ? DefaultTabInterval : DefaultTab;
			return ((float)Math.Floor(x / interval) + 1) * interval;
		}
	}
}
