/*
 * Holds one shaped piece of a line's text, FragLength characters starting at FragOffset within
 * LogicalLine.Frag, or a single embedded graphic when DocObject is set. ShapePlace must run first:
 * it shapes the characters into glyphs through Script.Shape, trying fallback fonts if needed, then
 * places them to fill advances, offsets, metrics and Width. XToCP and CPToX use those arrays to
 * map between x positions and character positions. Paint draws the run on a straight baseline,
 * while PaintWavy draws it cluster by cluster along a path from a PathCrawler. GetLogicalWidths
 * writes per-character widths into the line's LogWidths, which ShapePlace reads for tabs in
 * control runs and when ApplyLogicalWidth is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Security.Permissions;
using System.ComponentModel.Design;
using System.Drawing.Design;
using MineTro.Utils.Drawing.Drawing2D;
using NScribe;
using PowerGui.Utils;
namespace PowerGui.Text {
public class ScriptRun {
	#region Fields
		
	public LineRun LogicalLine;
	public int FragOffset, FragLength;
	/// <summary>
	/// -1 means the glyph count is not yet known; ShapePlace uses any value of 0 or less as a cue
	/// to guess a buffer size, then stores the real count here.
	/// </summary>
	public int NumGlyphs = -1;
	public LocatedGraphic DocObject;
	public bool ControlRun;
	public TextStyle Style;
	public GdiFont SelectedFont;

	public ScriptAnalysis A;
	public bool IsComplex = true;
	/// <summary>
	/// Glyphs stays null until ShapePlace runs, and ShapePlace returns early once it is non-null,
	/// so a run is shaped only once.
	/// </summary>
	public SizedArray<ushort> Glyphs, LogClusts;
	public SizedArray<ScriptVisattr> VisualAttribs;
	/// <summary>
	/// Justify starts as a copy of the kerned Advances; Paint passes it to TextOut alongside
	/// Advances.
	/// </summary>
	public SizedArray<float> Advances, Justify;
	public SizedArray<GOffset> GOffsets;
	public float Above, Below;
	public ABC ABC;
	public float Width;
	public float AvgCharWidth, StrikeThickness, StrikeOffset, UnderlineOffset;
	public int ItalicAngle;
	#endregion
	public ScriptRun(LineRun line) {
		this.LogicalLine = line; 
	}
	public int FragNext { get { return FragOffset + FragLength; } }
	public Fragment Frag { get { return LogicalLine.Frag; } }
	public float LineHeight { get { return Above + Below; } }
	public override string ToString() {
		// FragOffset is relative to the fragment's own Offset, so both are added to index the
		// shared character array.
		return new string(LogicalLine.Frag.Array, LogicalLine.Frag.Offset + FragOffset, FragLength);
	}
	public ScriptRunSummary ToSummary() {
		return new ScriptRunSummary() {Style = Style, NumGlyphs = NumGlyphs,
			Analysis = A, LogicalLine = LogicalLine,
			FragOffset = FragOffset, FragLength = FragLength, DocObject = DocObject,
			Above = Above, Below = Below
		};
	}
	#region Geometry
	/// <summary>
	/// For a graphic, any dx past half its width counts as after it; for example, with width 20, dx
	/// 12 gives 1 and dx 8 gives 0.
	/// </summary>
	public int XToCP(float dx) { // assumes layout is valid and that dx is already relative to RTL
		if (dx <= 0) return 0;
		if (DocObject != null) {
			if (dx > DocObject.Graphic.Size.Width / 2)
				return 1;
			return 0;
		}

		int trail;
		Script.XToCP(dx, LogClusts, VisualAttribs, Advances, A, out int cpos, out trail);
		return cpos + trail;
	}
	
	/// <summary>
	/// For a graphic the position is always 0, and trailing becomes 1 once x passes the graphic's
	/// midpoint.
	/// </summary>
	public int XToCP(float x, out int trailing) {
		if (DocObject != null) {
			trailing = 0;
			if (x > DocObject.Graphic.Size.Width / 2)
				trailing = 1;
			return 0;
		}
		trailing = 0;
		Script.XToCP(x, LogClusts, VisualAttribs, Advances, A, out int cpos, out trailing);
		return cpos;
	}
	
	public float CPToX(int cp) {
		// For a graphic, cp <= 0 and cp >= 1 together cover every integer, so the Script call
		// below is reached only for text.
		if (DocObject != null) {
			if (cp <= 0) return 0;
			if (cp >= 1) return DocObject.Graphic.Size.Width;
		}
		Script.CPToX(cp, false, LogClusts, VisualAttribs, Advances, A, out float ret);
		return ret;
	}

	public void GetCharBoxInfo(int cp, out float x, out float width) {
		x = CPToX(cp);
		// The width is the gap between consecutive caret positions; if cp 3 is at x 10 and cp 4 at
		// x 17, width is 7.
		width = CPToX(cp+1) - x;
	}
	
	#endregion
	#region Rendering
	public void Paint(ScriptAnalysisEventArgs e, float x, float y) {

		MultiGraphics mg = e.Graphics;
		if (DocObject != null) {
			DocObject.Graphic.Paint(mg, new RectangleF(new PointF(x, y), DocObject.Graphic.Size));
			return;
		}
		if (ControlRun)
			return;
		float dy = 0;
		// A negative offset moves the glyphs down; an offset of -3 makes dy 3. A positive offset
		// leaves dy at 0 because ShapePlace already added it to Above.
		if (Style.BaseLineOffset < 0) dy -= Style.BaseLineOffset;

		mg.Select( Style.ForeColor );
		mg.Select( SelectedFont );
		
		Script.TextOut(mg.GdiGraphics, SelectedFont.ScriptCache, x, y + dy, A,
			Glyphs, 0, Glyphs.Length, Advances, Justify, GOffsets);

		// With a positive offset, this cancels what ShapePlace added to Above, so yy resolves to y
		// + Ascent - UnderlineOffset and the lines stay on the glyph baseline.
		if (Style.BaseLineOffset > 0) dy -= Style.BaseLineOffset;

		if (Style.Underline > 0) {
			Pen pen = e.DocumentUI.DrawCache.GetPen(Style.ActiveUnderlineColor, StrikeThickness);
			float yy = y + dy + Above - UnderlineOffset;
			// A value of 1 draws one line; any other positive value draws two lines, one
			// StrikeThickness above and one below the position.
			if (Style.Underline == 1) {
				mg.Graphics.DrawLine(pen, x, yy, x + Width, yy);
			}
			else {
				mg.Graphics.DrawLine(pen, x, yy - StrikeThickness, x + Width, yy - StrikeThickness);
				mg.Graphics.DrawLine(pen, x, yy + StrikeThickness, x + Width, yy + StrikeThickness);
			}
		}
		if (Style.Strikeout > 0) {
			Pen pen = e.DocumentUI.DrawCache.GetPen(Style.ActiveStrikeoutColor, StrikeThickness);
			float yy = y + dy + Above - StrikeOffset;
			if (Style.Strikeout == 1) {
				mg.Graphics.DrawLine(pen, x, yy, x + Width, yy);
			}
			else {
				mg.Graphics.DrawLine(pen, x, yy - StrikeThickness, x + Width, yy - StrikeThickness);
				mg.Graphics.DrawLine(pen, x, yy + StrikeThickness, x + Width, yy + StrikeThickness);
			}
		}
	}
	/// <summary>
	/// AvgCharWidth adds horizontal slack beyond the placed width.
	/// </summary>
	public SizeF DrawingBounds { get { return new SizeF(Width + AvgCharWidth, LineHeight); } }
	Matrix WavyTransform(MultiGraphics gr, SizeF tangentStart, PointF start, PointF next, float dy) {
		var dest = new SizeF(next.X - start.X, next.Y - start.Y);

		// A squared length below 0.1, meaning a step shorter than about 0.32, is too short to give
		// a stable direction, so the crawler's tangent is used instead.
		if (dest.Width * dest.Width + dest.Height * dest.Height < 0.1f)
			dest = tangentStart;
		else
			dest = PathCrawler.Normalise(dest, 1);

		var ortho = new SizeF(-dest.Height, dest.Width);
		// The matrix rotates local x onto the unit direction and puts the origin at start; the dy
		// translation is prepended, so it moves along the local perpendicular.
		var mat = new Matrix(dest.Width, -ortho.Width, -dest.Height, ortho.Height, start.X, start.Y);
		mat.Translate(0, dy);

		gr.Graphics.MultiplyTransform(mat);

		return mat;
	}
	internal void PaintWavy(ScriptAnalysisEventArgs e, PathCrawler crawler, float dy) {
		MultiGraphics mg = e.Graphics;
		var oldTransform = mg.Graphics.Transform;
		if (DocObject != null) {
			var start = crawler.CurrentPoint;
			var tangentStart = crawler.CurrentTangent;
			crawler.MoveNext(Width);
			var next = crawler.CurrentPoint;
			WavyTransform(mg, tangentStart, start, next, dy);
			DocObject.Graphic.Paint(mg, new Rectangle(new Point(0, 0), DocObject.Graphic.Size));
			mg.Graphics.Transform = oldTransform;
			return;
		}
		if (ControlRun)
			return;

		// The walk below assumes glyphs are stored in visual order.
		if (A.LogicalOrder)
			throw new InvalidOperationException("A.LogicalOrder not supported");
		
		
		bool rtl = A.RTL;
		// Characters are walked in visual order, backward for RTL. Each outer pass consumes the
		// consecutive characters that share the first glyph index i, which makes up one cluster.
		for(int ww = rtl ? LogClusts.Length-1 : 0; ww > -1 && ww < LogClusts.Length; ) {
			int i = LogClusts[ww];
			int ww0 = ww;
			for(ww = ww; rtl ? ww > -1 : ww < LogClusts.Length; ww += rtl ? -1 : 1) {
				if (LogClusts[ww] != i)
					break;
			}
			// The cluster's glyph count is the next cluster's first glyph minus i, or runs to the
			// end of Glyphs. With LTR LogClusts [0,0,1,3] and 5 glyphs, the clusters get 1, 2 and
			// 2 glyphs.
			int ww_glyphlen = ww == LogClusts.Length || ww == -1 ? Glyphs.Length - i : LogClusts[ww] - i;

			int clustlen;
			if (rtl)
				clustlen = ww0 - ww;
			else
				clustlen = ww - ww0;

			int ww1 = ww;

			float clustW = 0;
			int j = 0;
			while (j < ww_glyphlen) {
				clustW += Advances[i + j];
				j++;
			}

			var start = crawler.CurrentPoint;
			var tangentStart = crawler.CurrentTangent;
			// The crawler advances by the cluster's total advance, so the next cluster starts
			// where this one ends on the path.
			crawler.MoveNext(clustW);
			var next = crawler.CurrentPoint;

			var mat = WavyTransform(mg, tangentStart, start, next, dy);
	
			DrawWavyCluster(e, ww0, clustlen, i, ww_glyphlen, clustW, mat);

			ww = ww1;

			// The transform is restored after each cluster so the per-cluster matrices do not
			// build on one another.
			mg.Graphics.Transform = oldTransform;
		}
		mg.Graphics.Transform = oldTransform;
	}
	public bool ShapePlace(ScriptAnalysisEventArgs e) {
		return ShapePlace(e, out var ranges);
	}
	/// <summary>
	/// Returns false whenever the first shaping attempt fails, even if a fallback font later
	/// succeeds. Indexes then lists runs of glyphs that alternate between zero and nonzero, taken
	/// from the failed attempt.
	/// </summary>
	public bool ShapePlace(ScriptAnalysisEventArgs e, out Range[] indexes) {
		indexes = null;
		bool ok = true;
		if (Glyphs != null)
			return ok;

		// The default capacity is 1.5 glyphs per character plus 16; with 10 characters it is 31.
		int num = NumGlyphs <= 0 ? (3 * FragLength / 2 + 16) : NumGlyphs;

		Glyphs = new SizedArray<ushort>(num);
		LogClusts = new SizedArray<ushort>(num);
		VisualAttribs = new SizedArray<ScriptVisattr>(num);

		SelectedFont = e.FontCache.GetFont( e.Graphics.GdiGraphics, Style);
		e.Graphics.Select(SelectedFont);
		
		if (!Script.Shape(e.Graphics.GdiGraphics, SelectedFont.ScriptCache,
			LogicalLine.Frag.Array, FragOffset, FragLength, ref A,
			Glyphs, LogClusts, VisualAttribs)) {
			
			ok = false;
			var ranges = new List<Range>();
			int i;
			for(int j = 0; j < Glyphs.Length; j = i) {
				bool zero = Glyphs[j] == 0;
				i = j + 1;
				while (i < Glyphs.Length) {
					if (zero != (Glyphs[i]== 0))
						break;
					i++;
				}
				// Ranges are inclusive. Glyphs [5,0,0,7] yield (0,0), (1,2) and (3,3).
				ranges.Add(new Range(j, i-1));
			}

			indexes = ranges.ToArray();

			// The first fallback is chosen from the run's first character only; if that still
			// fails, the second fallback is chosen from the whole run.
			var newFont = e.FontCache.GetFallbackFont(
				Style, e.Graphics.GdiGraphics, LogicalLine.Frag.Array[FragOffset]);
			if (newFont != null) {
				// try font fallback
				SelectedFont = newFont;
				e.Graphics.Select(SelectedFont);
				if (!Script.Shape(e.Graphics.GdiGraphics, SelectedFont.ScriptCache,
						LogicalLine.Frag.Array, FragOffset, FragLength, ref A,
						Glyphs, LogClusts, VisualAttribs)) {
					newFont = e.FontCache.GetFallbackFont(
						Style, e.Graphics.GdiGraphics, this);
					if (newFont != null) {
						SelectedFont = newFont;
						e.Graphics.Select(SelectedFont);
						if (!Script.Shape(e.Graphics.GdiGraphics, SelectedFont.ScriptCache,
								LogicalLine.Frag.Array, FragOffset, FragLength, ref A,
								Glyphs, LogClusts, VisualAttribs)) {
							//failed (bizarre!)
							A.IsUndefinedScript = true;
						}
					}
				}
			}
		}
		this.NumGlyphs = Glyphs.Length;
		
		OutlineTextMetric styleMetrics = SelectedFont.GetOutlineMetric(e.Graphics.GdiGraphics);

		Above = styleMetrics.TextMetrics.Ascent;
		Below = styleMetrics.TextMetrics.Descent;
		StrikeThickness = styleMetrics.UnderscoreSize;
		StrikeOffset = styleMetrics.StrikeoutPosition;
		UnderlineOffset = styleMetrics.UnderscorePosition;
		ItalicAngle = styleMetrics.ItalicAngle;
		
		Advances = new SizedArray<float>(Glyphs.Length);
		GOffsets = new SizedArray<GOffset>(Glyphs.Length);
		
		Script.Place(e.Graphics.GdiGraphics, SelectedFont.ScriptCache, Glyphs,
			VisualAttribs, ref A, Advances, GOffsets, out ABC);
		
		// Tab characters take their advance from the line's LogWidths at the matching character
		// offset.
		if (ControlRun) {
			// layout is already done we just need to apply the tabs
			// and set the logical widths
			for(int i = 0; i < FragLength; i++) {
				if (Frag.Array[FragOffset+i] == '\t')
					Advances[i] = LogicalLine.LogWidths[FragOffset+i];
			}
		}

		float kerning = Style.Kerning;
		Width = 0;
		if (ControlRun) {
			for(int i = 0; i < Advances.Length; i++) {
				Width += Advances[i];
			}
		}
		else if (kerning == 0) {
			Width = ABC.A + ABC.B + ABC.C;
		}
		else {
			for(int i = 0; i < Advances.Length; i++) {
				if (VisualAttribs[i].ClusterStart) {
					Advances[i] += kerning;
					if (Advances[i] < 0)
						Advances[i] = 0;
				}
				Width += Advances[i];
			}
		}

		Justify = new SizedArray<float>(Glyphs.Length);
		Justify.Length = Advances.Length;

		Advances.BlockCopy(0, Advances.Length, Justify, 0);

		// Logical widths are applied into Justify, which is then copied back over Advances, and
		// Width is recomputed from the result.
		if (e.ApplyLogicalWidth) {
			Script.ApplyLogicalWidth(LogicalLine.LogWidths, FragOffset, LogClusts, VisualAttribs, Advances, ref A, Justify);
			Justify.BlockCopy(0, Advances.Length, Advances, 0);
			Width = 0;
			for(int i = 0; i < Advances.Length; i++) {
				Width += Advances[i];
			}
		}

		TextMetric metric = SelectedFont.GetMetric(e.Graphics.GdiGraphics);
		AvgCharWidth = metric.AveCharWidth;
		
		// A graphic overrides the font metrics. It sits entirely above the baseline, and its width
		// still includes kerning.
		if (DocObject != null) {
			Above = DocObject.Graphic.Size.Height;
			Below = 0;
			Width = DocObject.Graphic.Size.Width + kerning;
		}
		if (Style.BaseLineOffset != 0) {
			// these cause Above to be different than Ascent which is not what we really want
			if (Style.BaseLineOffset > 0) {
				Above += Style.BaseLineOffset;
			}
			else {
				Below -= Style.BaseLineOffset;
			}
		}
		return ok;
	}
	public void GetLogicalWidths() {
		// A graphic occupies one character, so its slot in LogWidths is overwritten with the
		// graphic's width.
		Script.GetLogicalWidths(A, LogClusts, Advances, VisualAttribs, LogicalLine.LogWidths, FragOffset);

		if (DocObject != null)
			LogicalLine.LogWidths[FragOffset] = DocObject.Graphic.Size.Width;
	}
	/// <summary>
	/// Draws one cluster's glyphs and lines at the local origin, relying on the transform the
	/// caller set up with WavyTransform; the lines span only the cluster width clustW.
	/// </summary>
	void DrawWavyCluster(ScriptAnalysisEventArgs e, int clustPos, int clustLen, int glyphPos,
		int glyphLen, float clustW, Matrix mat) {
		MultiGraphics mg = e.Graphics;
		int y = 0;

		mg.Select(Style.ForeColor );
		mg.Select(SelectedFont );
		
		Script.TextOut(mg.GdiGraphics, SelectedFont.ScriptCache, 0, y, A,
			Glyphs, glyphPos, glyphLen, Advances, null, GOffsets);
		if (Style.Underline > 0) {
			Pen pen = e.DocumentUI.DrawCache.GetPen(Style.ActiveUnderlineColor, StrikeThickness);
			float yy = Above - UnderlineOffset;
			if (Style.Underline == 1) {
				mg.Graphics.DrawLine(pen, 0, yy, clustW, yy);
			}
			else {
				mg.Graphics.DrawLine(pen, 0, yy - StrikeThickness, clustW, yy - StrikeThickness);
				mg.Graphics.DrawLine(pen, 0, yy + StrikeThickness, clustW, yy + StrikeThickness);
			}
		}
		if (Style.Strikeout > 0) {
			Pen pen = e.DocumentUI.DrawCache.GetPen(Style.ActiveStrikeoutColor, StrikeThickness);
			float yy = Above - StrikeOffset;
			if (Style.Strikeout == 1) {
				mg.Graphics.DrawLine(pen, 0, yy, clustW, yy);
			}
			else {
				mg.Graphics.DrawLine(pen, 0, yy - StrikeThickness, clustW, yy - StrikeThickness);
				mg.Graphics.DrawLine(pen, 0, yy + StrikeThickness, clustW, yy + StrikeThickness);
			}
		}
	}
	#endregion
}
}
