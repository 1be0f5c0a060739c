/*
 * Lays out and paints a Document as a list of measured line runs, one per logical line, each
 * optionally split into wrapped sub-lines. When a document is assigned, GetLineRuns builds every
 * line: it itemizes the text by script, applies text styles and embedded graphics, then shapes and
 * measures the runs. Lines are then wrapped if the effective WordWrap is on, and
 * UpdateLineYOffsets gives them cumulative Y and text offsets. Document change events rebuild only
 * the affected line range and splice it into the buffer. Hit-testing, caret geometry and painting
 * find lines by binary search over those offsets.
 */
using System;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Collections.Generic;

using MineTro.Utils;
using MineTro.Utils.Drawing;
using MineTro.Utils.Drawing.Drawing2D;
using MineTro.Utils.Collections.Generic;
using Color = System.Drawing.Color;
using Image = System.Drawing.Image;

namespace PowerGui.Text
{
	/// <summary>
	/// Holds the layout state for one Document. The layout setters clear any WYSIWYG model link,
	/// and they rewrap or re-offset the buffered lines when the effective layout changes.
	/// </summary>
	public class DocumentUI : IDocumentUI, IDisposable
	{
		public DocumentUI(IGraphicSource gs)
			: this(gs, null, null)
		{ }

		/// <summary>
		/// Only the graphic source is required. A null settings object is replaced with defaults,
		/// and a null font cache source makes FontCache fall back to a cache this instance creates.
		/// </summary>
		public DocumentUI(IGraphicSource gs, ScriptSettings ss, IFontCacheSource fc)
		{
			if (gs == null)
				throw new ArgumentNullException("GraphicSource");

			this.gSource = gs;

			this.settings = ss;
			if (this.settings == null)
				this.settings = new ScriptSettings();

			this.fontCacheSource = fc;
		}

		public void Dispose()
		{
			if (this.fontCache != null)
				this.fontCache.Dispose();

			// Assigning null unsubscribes from the document's change event, clears the buffered
			// lines and raises DocumentChanged once more before the handlers are dropped below.
			this.Document = null;

			this.DocumentChanged = null;
		}

		private ScriptSettings settings;
		private Document document;
		private IGraphicSource gSource;
		private IFontCacheSource fontCacheSource;
		private FontCache fontCache;
		/// <summary>
		/// One LineRun per logical document line, in document order, and null while no document is
		/// set. YOffset and TextOffset increase down the list, which the binary searches rely on.
		/// </summary>
		private List<LineRun> bufferedLines;

		public IGraphicSource GraphicSource { get { return this.gSource; } }
		/// <summary>
		/// The external source's cache is preferred on every call and is never stored here. Only
		/// the lazily created private cache is disposed by Dispose.
		/// </summary>
		public FontCache FontCache
		{
			get
			{
				FontCache sourceCache = this.fontCacheSource != null ? this.fontCacheSource.FontCache : null;
				if (sourceCache != null)
					return sourceCache;
				if (this.fontCache == null)
					this.fontCache = new FontCache();
				return this.fontCache;
			}
		}
		public ScriptSettings Settings { get { return this.settings; } }

		private LineBreak lineBreak = LineBreak.Word | LineBreak.AtLeastOneCharFlag;
		/// <summary>
		/// The WYSIWYG link is cleared even when the value is unchanged, and rewrapping happens
		/// only on a real change.
		/// </summary>
		public LineBreak LineBreak
		{
			get { return this.lineBreak; }
			set
			{
				this.wysiwygModel = null;
				if (this.lineBreak != value)
				{
					this.lineBreak = value;
					this.LineWrap();
				}
			}
		}
		/// <summary>
		/// A value of -1 means no width limit. Any negative assignment is normalized to -1, and the
		/// effective WordWrap needs a value above -1.
		/// </summary>
		private float lineWidth = -1;
		public float LineWidth
		{
			get { return this.lineWidth; }
			set
			{
				this.wysiwygModel = null;
				// For example, assigning -5 stores -1, which turns the effective WordWrap off
				// unless a curve path is set.
				if (value < 0)
					value = -1;
				if (this.lineWidth != value)
				{
					this.lineWidth = value;
					if (this.WordWrap)
						this.LineWrap();
				}
			}
		}
		private bool wordWrap = true;
		public bool WordWrap
		{
			// This is the effective wrap state, not the stored flag. With wordWrap true but
			// lineWidth -1 and no path it reports false, and any curve path forces it true.
			get { return (this.lineWidth > -1 && this.wordWrap) || this.gPath != null; }
			set
			{
				this.wysiwygModel = null;
				// The effective value is compared before and after, so the lines are rewrapped
				// only when wrapping actually switches on or off.
				bool wordWrapBefore = this.WordWrap;
				this.wordWrap = value;
				if (this.WordWrap != wordWrapBefore)
					this.LineWrap();
			}
		}
		private float curveOffset;
		/// <summary>
		/// Shifts each line horizontally in Paint and GetSelectionRegion, but only while a curve
		/// path is set. Lines are not rewrapped.
		/// </summary>
		public float CurveOffset
		{
			get { return this.curveOffset; }
			set
			{
				this.wysiwygModel = null;
				this.curveOffset = value;
			}
		}
		private GraphicsPath gPath;
		#region public GraphicsPath CurvePath { get; set; }
		public GraphicsPath CurvePath
		{
			get { return this.gPath; }
			set
			{
				this.wysiwygModel = null;
				if (Object.Equals(this.gPath, value))
					return;

				// The path is passed through PathCrawler.MoveTo with the origin before it is
				// stored. The previous path is disposed, so this instance takes ownership of the
				// path it is given.
				if (value != null)
					value = PathCrawler.MoveTo(value, new PointF(0, 0));

				if (this.gPath != null)
					this.gPath.Dispose();

				this.gPath = value;

				// The wrap width becomes the path's width, so text wraps to fit the curve.
				// Clearing the path leaves the last computed width in place.
				if (this.gPath != null)
					this.lineWidth = PathCrawler.GetWidth(value);

				this.LineWrap();
			}
		}
		#endregion
		private TextPosition vPathPosition;
		public TextPosition TextPosition
		{
			get { return this.vPathPosition; }
			set
			{
				this.wysiwygModel = null;
				if (this.vPathPosition == value)
					return;

				this.vPathPosition = value;

				// The position only affects where lines sit on the curve, so offsets are
				// recomputed only when a path exists.
				if (this.gPath != null)
					this.UpdateLineYOffsets();
			}
		}
		public List<LineRun> LogicalLines { get { return this.bufferedLines; } }
		public IEnumerable<LineRun> VisualLines { get { return new VisualLineEnumerator(this.LogicalLines, this.WordWrap); } }

		#region public DrawCache DrawCache { get; set; }
		private Controls.DrawCache drawCache;
		private bool drawCacheOwner = false;
		/// <summary>
		/// A cache created here because none existed or the current one was disposed is owned and
		/// is disposed when replaced. An assigned cache is never owned, so it is never disposed by
		/// this class.
		/// </summary>
		public Controls.DrawCache DrawCache
		{
			get
			{
				if ((this.drawCache == null) || (this.drawCache.IsDisposed))
				{
					this.drawCache = new PowerGui.Controls.DrawCache();
					this.drawCacheOwner = true;
				}
				return this.drawCache;
			}
			set
			{
				if (this.drawCache == value)
					return;

				if ((this.drawCache != null) && (this.drawCacheOwner))
					this.drawCache.Dispose();

				this.drawCache = value;
				this.drawCacheOwner = false;
			}
		}
		#endregion

		#region public DocumentUI WysiwygUI { get; set; }
		private DocumentUI wysiwygModel;
		/// <summary>
		/// Detaches from the current document first, then mirrors the model's settings, layout
		/// fields and document, and deep-copies its line runs so this instance can change line
		/// state independently. The curve path object itself is shared. Any later layout change or
		/// document edit clears the link, and Paint then stops applying logical widths.
		/// </summary>
		public DocumentUI WysiwygUI
		{
			get { return this.wysiwygModel; }
			set
			{
				this.Document = null;

				this.wysiwygModel = value;
				if (value != null)
				{
					this.settings = value.settings;
					this.lineBreak = value.lineBreak;

					this.lineWidth = value.lineWidth;

					this.document = value.document;
					// Subscribing directly to the field bypasses the Document setter, so the
					// model's lines are copied instead of rebuilt.
					this.document.DocumentChanged += new EventHandler<DocumentEventArgs>(document_DocumentChanged);
					this.wordWrap = value.wordWrap;
					this.gPath = value.gPath;
					this.curveOffset = value.curveOffset;
					this.vPathPosition = value.vPathPosition;

					this.bufferedLines = new List<LineRun>(value.bufferedLines.Count);
					foreach (LineRun lr in value.bufferedLines)
						this.bufferedLines.Add(lr.Copy());
				}
			}
		}
		#endregion

		#region IDocument Members

		#region public Document Document { get; set; }

		public Document Document
		{
			get { return this.document; }
			set
			{
				this.wysiwygModel = null;

				if (this.document == value)
					return;

				// The old extent is captured before the swap so the raised update area covers both
				// the old and the new layout.
				RectangleF oldRect = new RectangleF(new PointF(), this.DocumentSize);
				if (this.document != null)
					this.document.DocumentChanged -= new EventHandler<DocumentEventArgs>(document_DocumentChanged);
				this.document = value;
				if (this.document != null)
				{
					this.document.DocumentChanged += new EventHandler<DocumentEventArgs>(document_DocumentChanged);
					using (ScriptAnalysisEventArgs ea = new ScriptAnalysisEventArgs(this.GraphicSource, this))
					{
						// One analysis context is shared by building the lines and wrapping them,
						// so both use the same graphics and font cache.
						this.bufferedLines = DocumentUI.GetLineRuns(ea, this.document, 0, this.document.LineCount);

						this.LineWrap(ea);
					}
				}
				else
					this.bufferedLines = null;


				if (this.DocumentChanged != null)
				{
					RectangleF newRect = new RectangleF(new PointF(), this.DocumentSize);
					newRect = RectangleF.Union(oldRect, newRect);
					this.DocumentChanged(this, new DocumentUIEventArgs(newRect));
				}
			}
		}
		void document_DocumentChanged(object sender, DocumentEventArgs e)
		{
			this.wysiwygModel = null;

			RectangleF oldRect = new RectangleF((PointF)new Point(), this.DocumentSize);

			using (ScriptAnalysisEventArgs ea = new ScriptAnalysisEventArgs(this.GraphicSource, this))
			{
				int lines1 = e.LineEndBefore - e.LineStart + 1;
				int lines2 = e.LineEndAfter - e.LineStart + 1;

				List<LineRun> changedLines = DocumentUI.GetLineRuns(ea, this.document, e.LineStart, lines2);

				if (this.WordWrap)
				{
					foreach (LineRun lr in changedLines)
						lr.LineWrap(ea, this.lineWidth, this.lineBreak);
				}

				// Removing and then inserting keeps the buffer index-aligned with the document's
				// lines, which the line-index lookups require.
				this.bufferedLines.RemoveRange(e.LineStart, lines1);
				this.bufferedLines.InsertRange(e.LineStart, changedLines);
				// Offsets are recomputed from the changed line onward, because every later line's
				// Y and text offset shifts with it.
				this.UpdateLineYOffsets(e.LineStart);
			}

			if (this.DocumentChanged != null)
			{
				RectangleF newRect = new RectangleF(new PointF(), this.DocumentSize);
				newRect = RectangleF.Union(oldRect, newRect);
				// The update area runs from the top of the first changed line down to the bottom
				// of the union of the old and new sizes, across the full width.
				float updateY = this.bufferedLines[e.LineStart].YOffset;
				RectangleF updateRect = new RectangleF(0, updateY, newRect.Width, newRect.Bottom - updateY);
				this.DocumentChanged(this, new DocumentUIEventArgs(e, updateRect));
			}
		}
		#endregion

		public event EventHandler<DocumentUIEventArgs> DocumentChanged;

		/// <summary>
		/// With wrapping on, the width is the widest visual line including its indent and
		/// LineStart, and the height comes from DocumentHeight. With wrapping off, the preferred
		/// size is returned.
		/// </summary>
		public SizeF DocumentSize
		{
			get
			{
				if (this.bufferedLines == null)
					return new Size();

				if (!this.WordWrap)
					return this.DocumentPreferredSize;

				float w = 0;

				float thisW;
				foreach (LineRun lr in this.VisualLines)
				{
					thisW = lr.Width + lr.Indent;
					if (this.WordWrap)
						thisW += lr.LineStart;

					if (thisW > w)
						w = thisW;
				}
				return new SizeF(w, this.DocumentHeight);

			}
		}

		/// <summary>
		/// The unwrapped size: the sum of the logical line heights, and the widest logical line
		/// without indent.
		/// </summary>
		public SizeF DocumentPreferredSize
		{
			get
			{
				if (this.bufferedLines == null)
					return new Size();

				float height = 0;
				float width = 0;
				foreach (LineRun lr in this.LogicalLines)
				{
					height += lr.LineHeight;

					if (lr.Width > width)
						width = lr.Width;
				}
				return new SizeF(width, height);
			}
		}

		/// <summary>
		/// The height is the last line's YOffset plus its height, which is the sum of its sub-lines
		/// when wrapped, so it depends on UpdateLineYOffsets having run.
		/// </summary>
		public float DocumentHeight
		{
			get
			{
				if (this.bufferedLines == null)
					return 0;

				LineRun lr = this.bufferedLines[this.bufferedLines.Count - 1];

				float subBit = 0;

				if ((this.WordWrap) && (lr.SubLines != null))
				{
					foreach (LineRun slr in lr.SubLines)
						subBit += slr.LineHeight;
				}
				else
					subBit = lr.LineHeight;

				return lr.YOffset + subBit;
			}
		}
		#endregion

		#region Line Word Wrap functions

		private void LineWrap()
		{
			using (ScriptAnalysisEventArgs ea = new ScriptAnalysisEventArgs(this.GraphicSource, this))
				this.LineWrap(ea);
		}
		/// <summary>
		/// Each logical line is wrapped into sub-lines only while the effective WordWrap is on.
		/// When wrapping is off, old SubLines remain but the lookups ignore them because they test
		/// WordWrap.
		/// </summary>
		private void LineWrap(ScriptAnalysisEventArgs ea)
		{
			this.wysiwygModel = null;

			if ((this.WordWrap) && (this.bufferedLines != null))
			{
				foreach (LineRun lr in this.bufferedLines)
					lr.LineWrap(ea, this.lineWidth, this.lineBreak);
			}
			// Offsets are always recomputed because wrapping changes line heights.
			this.UpdateLineYOffsets();
		}
		private void UpdateLineYOffsets()
		{
			this.UpdateLineYOffsets(0);
		}
		private void UpdateLineYOffsets(int startOffset)
		{
			this.wysiwygModel = null;

			if (this.bufferedLines == null)
				return;

			// Starts one line earlier because line N's offsets come from line N-1. For example, a
			// start of 5 begins the loop at 4. With a curve path the whole list is recomputed,
			// since every MidPath depends on the total height.
			startOffset--;
			if (startOffset < 0)
				startOffset = 0;

			if (this.gPath != null)
				startOffset = 0;

			for (int idx = startOffset; idx < this.bufferedLines.Count; idx++)
			{
				LineRun lr = this.bufferedLines[idx];
				float height = 0;
				int cpOffset = 0;
				if ((this.WordWrap) && (lr.SubLines != null))
				{
					foreach (LineRun slr in lr.SubLines)
					{
						height += slr.LineHeight;
						// Each sub-line's text offset is its parent's offset plus the lengths of
						// the sub-lines before it. For sub-lines of length 10 and 7 on a line at
						// 100, they get 100 and 110, and the next line gets 117.
						slr.TextOffset = lr.TextOffset + cpOffset;
						cpOffset += slr.Frag.Length;
					}
				}
				else
				{
					height = lr.LineHeight;
					cpOffset = lr.Frag.Length;
				}

				if (idx < this.bufferedLines.Count - 1)
				{
					LineRun lrNext = this.bufferedLines[idx + 1];
					lrNext.YOffset = lr.YOffset + height;
					lrNext.TextOffset = lr.TextOffset + cpOffset;
				}
			}

			if (this.gPath != null)
			{
				float yOffset;
				switch (this.vPathPosition)
				{
					case TextPosition.Above:
						yOffset = -this.DocumentHeight;
						break;
					case TextPosition.Middle:
						yOffset = -this.DocumentHeight / 2;
						break;
					case TextPosition.Below:
					default:
						yOffset = 0;
						break;
				}
				foreach (LineRun _line in this.bufferedLines)
					foreach (LineRun _vline in _line.SubLines)
					{
						float matrixOffset = yOffset + this.GetYOffset(_vline) + _vline.LineHeight / 2;
						_vline.MidPath = PathCrawler.Offset(this.gPath, matrixOffset);
					}
			}
		}
		#endregion

		public LineRun GetLineRun(int offset)
		{
			if (this.bufferedLines == null)
				return null;

			return this.bufferedLines[this.GetLogicalLineIndex(offset)];
		}

		/// <summary>
		/// A binary search for the line with TextOffset &lt;= offset and the next line's TextOffset
		/// greater than offset. Here high is the lower bound and low the upper bound. With lines at
		/// 0, 10 and 25, offset 12 gives mid 1 and returns 1. A negative offset returns 0 and an
		/// offset past the last start returns the last line.
		/// </summary>
		public int GetLogicalLineIndex(int offset)
		{
			if (this.bufferedLines == null)
				return -1;
			int high = 0, low = this.bufferedLines.Count - 1;
			int mid = low / 2;
			while (low > high)
			{
				if (offset < this.bufferedLines[mid].TextOffset)
					low = mid - 1;
				else if ((mid < this.bufferedLines.Count - 1) && (offset >= this.bufferedLines[mid + 1].TextOffset))
					high = mid + 1;
				else
					return mid;

				mid = (high + low) / 2;
			}

			return high;
		}

		/// <summary>
		/// The same search as GetLogicalLineIndex, over YOffset. It returns 0 without a document
		/// and the last line for positions below the layout.
		/// </summary>
		public int GetLineNumber(float yPos)
		{
			if (this.bufferedLines == null)
				return 0;
			int high = 0, low = this.bufferedLines.Count - 1;
			int mid = low / 2;
			while (low > high)
			{
				if (yPos < this.bufferedLines[mid].YOffset)
					low = mid - 1;
				else if ((mid < this.bufferedLines.Count - 1) && (yPos >= this.bufferedLines[mid + 1].YOffset))
					high = mid + 1;
				else
					return mid;

				mid = (high + low) / 2;
			}

			return high;
		}

		public LineRun GetLogicalLineRun(float yPos)
		{
			if (this.bufferedLines == null)
				return null;

			return this.bufferedLines[this.GetLineNumber(yPos)];
		}

		/// <summary>
		/// Walks the sub-lines, adding up their heights, and returns the first one whose bottom
		/// lies below yPos, or the last one. For a line at 100 with two sub-lines of 20, yPos 125
		/// passes 120 and stops at 140, so the second sub-line is returned.
		/// </summary>
		public LineRun GetVisualLineRun(float yPos)
		{
			if (this.bufferedLines == null)
				return null;

			LineRun lr = this.GetLogicalLineRun(yPos);
			float height = lr.YOffset;
			if ((this.WordWrap) && (lr.SubLines != null))
			{
				foreach (LineRun subLr in lr.SubLines)
				{
					height += subLr.LineHeight;
					lr = subLr;
					if (yPos < height)
						break;
				}
			}
			return lr;
		}

		/// <summary>
		/// For a sub-line, the result is its logical line's YOffset plus the heights of the
		/// sub-lines before it. For a logical line, or with wrapping off, it is the stored YOffset.
		/// </summary>
		public float GetYOffset(LineRun lr)
		{
			if ((!this.WordWrap) || (lr.LogicalLine == null))
				return lr.YOffset;

			LineRun lln = lr.LogicalLine;
			float height = lln.YOffset;
			foreach (LineRun subLr in lln.SubLines)
			{
				if (subLr == lr)
					break;
				height += subLr.LineHeight;
			}
			return height;
		}

		/// <summary>
		/// The trailing count from the hit test is added, so the result is a caret position rather
		/// than the index of the hit character.
		/// </summary>
		public virtual int HitTest(PointF p)
		{
			int addCP;
			int cp = this.HitTest(p, out addCP);
			return cp + addCP;
		}

		public int HitTest(PointF p, out int trailing)
		{
			trailing = 0;
			if (this.bufferedLines == null)
				return 0;
			using (ScriptAnalysisEventArgs ea = new ScriptAnalysisEventArgs(this.GraphicSource, this))
			{
				LineRun lr = this.GetVisualLineRun(p.Y);
				ea.Line = lr;
				int _cp = lr.TextOffset;
				// Subtracts the same wrap-mode LineStart that Paint uses as the line's x offset.
				if (this.WordWrap)
					p.X -= lr.LineStart;
				return _cp + lr.XToCP(ea, p.X, out trailing);
			}
		}

		/// <summary>
		/// Validates the offset, returns the document ends unchanged at the boundaries, and
		/// delegates to the containing logical line using a line-relative offset.
		/// </summary>
		public int NextOffset(int offset, bool forward, ScriptMove move)
		{
			if (this.LogicalLines == null)
				return 0;

			if ((offset < 0) || (offset > this.document.Length))
				throw new ArgumentOutOfRangeException();
			if ((forward) && (offset == this.document.Length))
				return this.document.Length;
			if ((!forward) && (offset == 0))
				return 0;

			LineRun lr = this.GetLineRun(offset);
			int offsetInLR = offset - lr.TextOffset;
			int newOffset = lr.NextOffset(offsetInLR, forward, move);
			// The line's answer is converted back to a document offset. For a line at 100, offset
			// 105 and a line result of 8, the move is 8 - 5 = 3, giving 108. The result is clamped
			// at 0.
			int off = offset + (newOffset - offsetInLR);
			if (off < 0)
				off = 0;
			return off;
		}

		public TextSelectionArea GetSelectionRegion(PaintUIEventArg e)
		{
			using (GraphicSource gs = new GraphicSource(e.Graphics))
			{
				using (ScriptAnalysisEventArgs ea = new ScriptAnalysisEventArgs(gs, this))
					return this.GetSelectionRegion(ea, e.SelectionStart, e.SelectionEnd);
			}
		}

		/// <summary>
		/// Both ends are clamped to [0, Length] and ordered, and an empty selection gives an empty
		/// area. The method then walks the visual lines from the anchor's line to the lead's,
		/// passing line-relative bounds that may be negative or past the line end to each LineRun.
		/// </summary>
		public TextSelectionArea GetSelectionRegion(ScriptAnalysisEventArgs ea, int selAnchor, int selLead)
		{
			TextSelectionArea tsa = new TextSelectionArea();

			if ((this.Document == null) || (this.Document.Length == 0))
				return tsa;

			if (selAnchor < 0)
				selAnchor = 0;
			if (selAnchor > this.document.Length)
				selAnchor = this.document.Length;

			if (selLead < 0)
				selLead = 0;
			if (selLead > this.document.Length)
				selLead = this.document.Length;

			if (selAnchor > selLead)
			{
				int tmp = selAnchor;
				selAnchor = selLead;
				selLead = tmp;
			}

			if (selAnchor == selLead)
				return tsa;

			// The line indices come from the document text, so they must match the buffered line
			// order that the document change handler maintains.
			int lineStart = this.document.Text.GetLineIndex(selAnchor);
			int lineEnd = this.document.Text.GetLineIndex(selLead);

			float yOffset = this.bufferedLines[lineStart].YOffset;
			List<LineRun> lineArray = new List<LineRun>();
			// A single-element list is reused so the enumerator yields one logical line's visual
			// lines at a time while y keeps accumulating.
			lineArray.Add(null);
			for (int idx = lineStart; idx <= lineEnd; idx++)
			{
				lineArray[0] = this.bufferedLines[idx];

				foreach (LineRun lr in new VisualLineEnumerator(lineArray, this.WordWrap))
				{
					float height = lr.LineHeight;
					float lineOffset = this.WordWrap ? lr.LineStart : 0;
					if (this.gPath != null)
						lineOffset += this.CurveOffset;

					ea.Line = lr;
					lr.GetSelectionRegion(ea, lineOffset, yOffset, selAnchor - lr.TextOffset, selLead - lr.TextOffset, tsa);

					yOffset += height;
				}
			}
			return tsa;
		}

		public virtual float Paint(PaintUIEventArg e)
		{
			using (GraphicSource gs = new GraphicSource(e.Graphics))
			{
				using (ScriptAnalysisEventArgs ea = new ScriptAnalysisEventArgs(gs, this))
				{
					ea.Graphics.FontQuality = e.FontQuality;
					return this.Paint(ea, e.Rectangle, e.WholeLine, e.SelectionStart, e.SelectionEnd, e.SelectionBack);
				}
			}
		}

		private float Paint(ScriptAnalysisEventArgs ea, RectangleF rect, bool wholeLine, int selAnchor, int selLead, Color selBackground)
		{
			// Logical widths apply only while a WYSIWYG model is linked. The flag is set before
			// the empty check.
			ea.ApplyLogicalWidth = (this.WysiwygUI != null);

			if (this.bufferedLines == null)
				return rect.Y;

			// The search looks one unit outside the rectangle on each side, so lines touching its
			// edges are included.
			int lineIdx = this.GetLineNumber(rect.Y - 1);
			int lineEnd = this.GetLineNumber(rect.Bottom + 1);

			float yPos = this.bufferedLines[lineIdx].YOffset;
			List<LineRun> lineArray = new List<LineRun>();
			lineArray.Add(null);
			for (int idx = lineIdx; idx <= lineEnd; idx++)
			{
				lineArray[0] = this.bufferedLines[idx];
				foreach (LineRun lr in new VisualLineEnumerator(lineArray, this.WordWrap))
				{
					float lineHeight = lr.LineHeight;
					float lineOffset = this.WordWrap ? lr.LineStart : 0;
					if (this.gPath != null)
						lineOffset += this.CurveOffset;

					ea.Line = lr;
					bool doPaint = true;
					if ((wholeLine) && (this.gPath == null))
					{
						if (yPos < rect.Y - 1)
							doPaint = false;
						if (yPos + lineHeight > rect.Bottom + 1)
							return yPos;
					}
					// With a curve path, text is not drawn at its Y position, so vertical culling
					// and early exit are disabled.
					if (yPos >= rect.Bottom && this.gPath == null)
						doPaint = false;
					if (doPaint)
						lr.Paint(ea, lineOffset, yPos, rect, selAnchor - lr.TextOffset, selLead - lr.TextOffset, selBackground);

					yPos += lineHeight;

					if (yPos > rect.Bottom && this.gPath == null)
						return yPos;
				}
			}
			return yPos;
		}

		/// <summary>
		/// Returns the boxes of the character after the offset: its glyph box and the full-line
		/// box.
		/// </summary>
		public void GetNextChar(int offset, out RectangleF tightBounds, out RectangleF lineBounds)
		{
			int startOffset;
			int len;
			OffsetUIInfo oui = this.GetOffsetLocation(offset, out startOffset, out len);
			tightBounds = oui.NextChar;
			lineBounds = oui.NextLine;
		}
		public void GetLineInfo(int offset, out int startOffset, out int len)
		{
			this.GetOffsetLocation(offset, out startOffset, out len);
		}

		protected class OffsetUIInfo
		{
			public RectangleF NextChar;
			public RectangleF NextLine;
			public RectangleF PreviousChar;
			public RectangleF PreviousLine;
		}

		/// <summary>
		/// Finds the visual line holding the offset, using the first sub-line unconditionally and
		/// later ones while the offset reaches their TextOffset, and adds up y along the way. It
		/// then measures the next-character box there and a previous-character box, reporting the
		/// line's TextOffset and LastLineOffset.
		/// </summary>
		protected virtual OffsetUIInfo GetOffsetLocation(int offset, out int startOffset, out int len)
		{
			startOffset = len = 0;

			if (this.bufferedLines == null)
				return new OffsetUIInfo();

			int logLineIdx = this.GetLogicalLineIndex(offset);

			LineRun logicalLr = this.bufferedLines[logLineIdx];

			LineRun lr = logicalLr;

			float y = lr.YOffset;

			LineRun prevSubLr = null;
			if ((this.WordWrap) && (lr.SubLines != null))
			{
				foreach (LineRun subLr in lr.SubLines)
				{
					if (prevSubLr == null)
						lr = subLr;
					else
					{
						if (offset < subLr.TextOffset)
							break;

						y += prevSubLr.LineHeight;
						lr = subLr;
					}
					prevSubLr = subLr;
				}
			}

			int sOffset = offset - lr.TextOffset;

			float lOffset = this.WordWrap ? lr.LineStart : 0;
			lOffset += lr.Indent;

			LineRun prevlr;
			float prevY = y;
			// Inside a line, the previous character is on the same line. At a logical line start
			// with no sub-lines, it is on the last visual line of the preceding logical line, with
			// y moved up by that line's height.
			if (sOffset > 0)
				prevlr = lr;
			else
			{
				if (prevSubLr != null)
				{
					prevlr = prevSubLr;
					prevY -= prevlr.LineHeight;
				}
				else if (logLineIdx > 0)
				{
					List<LineRun> linearray = new List<LineRun>(new LineRun[] { this.bufferedLines[logLineIdx - 1] });

					prevlr = null; // the last of the sublines from the last line of the linearray

					foreach (LineRun _lr in new VisualLineEnumerator(linearray, this.WordWrap))
						prevlr = _lr;

					prevY -= prevlr.LineHeight;
				}
				else
					prevlr = lr;
			}

			startOffset = lr.TextOffset;
			len = lr.LastLineOffset;
			using (ScriptAnalysisEventArgs ea = new ScriptAnalysisEventArgs(this.GraphicSource, this))
			{
				OffsetUIInfo oui = new OffsetUIInfo();

				ea.Line = lr;
				float x;
				float cw;
				float dh;
				float rh;
				lr.GetCharBoxInfo(ea, sOffset, out x, out cw, out dh, out rh);
				x += lOffset;

				DocumentUI.GetRectangles(y, lr.LineHeight, x, cw, dh, rh, out oui.NextChar, out oui.NextLine);

				if (prevlr != null)
				{
					ea.Line = prevlr;
					// The index of the character before the offset, relative to that line, is
					// clamped at 0. x is moved to the character's right edge and the width
					// negated, so the box extends leftward from the caret.
					prevlr.GetCharBoxInfo(ea, Math.Max(0, offset - 1 - prevlr.TextOffset), out x, out cw, out dh, out rh);
					x += (this.WordWrap ? prevlr.LineStart : 0) + prevlr.Indent;
					x += cw;
					cw = -cw;
					DocumentUI.GetRectangles(prevY, prevlr.LineHeight, x, cw, dh, rh, out oui.PreviousChar, out oui.PreviousLine);
				}
				else
					DocumentUI.GetRectangles(y, lr.LineHeight, x, 0, dh, rh, out oui.PreviousChar, out oui.PreviousLine);

				return oui;
			}
		}

		/// <summary>
		/// Both rectangles share x and width, which can be negative. The character box starts dh
		/// below the line top and is the run's height tall, while the line box spans the whole line
		/// height.
		/// </summary>
		private static void GetRectangles(float yPos, float height, float x, float width, float dh, float runheight, out RectangleF charRect, out RectangleF lineRect)
		{
			charRect = new RectangleF();
			charRect.X = x;
			charRect.Width = width;
			charRect.Y = yPos + dh;
			charRect.Height = runheight;

			lineRect = new RectangleF();
			lineRect.X = x;
			lineRect.Width = width;
			lineRect.Y = yPos;
			lineRect.Height = height;
		}

		public static IGraphicSource GetSource(Control ctrl) { return new GraphicSource(ctrl); }
		public static IGraphicSource GetSource(Graphics gr) { return new GraphicSource(gr); }
		public static IGraphicSource GetSource(Image img) { return new GraphicSource(img); }

		/// <summary>
		/// Selects which RunInfo fields Apply takes from the model.
		/// </summary>
		[Flags]
		private enum RunInfoFlag
		{
			Analysis = 1,
			Style = 2,
			Object = 4
		}

		/// <summary>
		/// Attributes for a character range: the script analysis, the text style and an embedded
		/// graphic. Equals and GetHashCode compare all three.
		/// </summary>
		private class RunInfo : IStyle, ICloneable
		{
			public NScribe.ScriptAnalysis A;
			public TextStyle Style;
			public LocatedGraphic Object;

			public RunInfo() { }
			public RunInfo(TextStyle style)
				: this()
			{
				this.Style = style;
			}

			#region ICloneable Members

			public object Clone()
			{
				return this.MemberwiseClone();
			}
			
			/// <summary>
			/// A shallow copy: Style and Object references are shared. GetLineRuns mutates a single
			/// RunInfo between calls, so each SetStyle receives its own copy.
			/// </summary>
			public RunInfo Copy()
			{
				return (RunInfo)this.MemberwiseClone();
			}
			#endregion

			#region IStyle Members

			public override int GetHashCode()
			{
				int hash = this.A.GetHashCode();
				if (this.Style != null)
					hash ^= this.Style.GetHashCode();
				if (this.Object != null)
					hash ^= this.Object.GetHashCode();
				return hash;
			}

			public override bool Equals(object obj)
			{
				if (obj is RunInfo)
				{
					RunInfo ri = (RunInfo)obj;
					if (!this.A.Equals(ri.A))
						return false;
					if (!object.Equals(this.Style, ri.Style))
						return false;
					if (!object.Equals(this.Object, ri.Object))
						return false;
					return true;
				}
				return false;
			}

			/// <summary>
			/// Returns a clone of this range's info with only the flagged fields taken from the
			/// model. For example, with A=x and Style=s1 here, a model Style=s2 and the Style flag,
			/// the result is A=x and Style=s2.
			/// </summary>
			public IStyle Apply(IStyle model, object flag)
			{
				RunInfo ri = (RunInfo)model;
				RunInfo ret = (RunInfo)this.MemberwiseClone();
				RunInfoFlag rf = (RunInfoFlag)flag;

				if ((rf & RunInfoFlag.Analysis) != 0)
					ret.A = ri.A;
				if ((rf & RunInfoFlag.Object) != 0)
					ret.Object = ri.Object;
				if ((rf & RunInfoFlag.Style) != 0)
					ret.Style = ri.Style;

				return ret;
			}

			public void Write(Stream s)
			{
			}
			public void Read(Stream s)
			{
			}
			#endregion
		}

		/// <summary>
		/// Builds one measured LineRun per line fragment, starting at lineStart. cp tracks the
		/// document offset of the current fragment's first character.
		/// </summary>
		public static List<LineRun> GetLineRuns(ScriptAnalysisEventArgs ea, Document doc, int lineStart, int lineCount)
		{
			List<LineRun> lines = new List<LineRun>();

			List<Fragment> frags = doc.Text.GetLineFragments(lineStart, lineCount);

			int cp = doc.Text.GetLineOffset(lineStart);
			int lineIndex = lineStart;

			foreach (Fragment frag in frags)
			{

				// lineIndex advances once per fragment, so each line's style matches its fragment.
				LineStyle lineStyle = new LineStyle(doc.LineStyle.GetAttributes(lineIndex).Attributes);
				lineIndex++;

				// The range starts as one blank RunInfo covering the whole fragment, and script
				// items, styles and graphics are then layered onto it.
				StyleRange<RunInfo> styleRange = new StyleRange<RunInfo>(new RunInfo(), frag.Length);

				// An empty line has nothing to shape, so its height and width come from the
				// default font's ascent, descent and half the average character width. Skipping
				// the cp increment is harmless because the length is zero.
				if (frag.Length == 0)
				{
					LineRun emptyLine = new LineRun(frag, true);
					emptyLine.Style = lineStyle;
					lines.Add(emptyLine);
					emptyLine.LogicalSummary = new ScriptRunSummary[0];
					emptyLine.LogAttrs = new NScribe.ScriptLogAttr[0];
					NScribe.TextMetric fm = ea.FontCache.GetFont(ea.Graphics.GdiGraphics, new TextStyle()).GetMetric(ea.Graphics.GdiGraphics);
					emptyLine.Above = fm.Ascent;
					emptyLine.Below = fm.Descent;
					emptyLine.TailWidth = fm.AveCharWidth / 2;
					emptyLine.Width = fm.AveCharWidth / 2;
					continue;
				}

				RunInfo ri = new RunInfo(new TextStyle());

				#region Calculate ScriptItemize

				// The shared analysis state is modified in place, and its direction is reset on
				// every line from that line's bidi level. Right-to-left also turns on the Arabic
				// number context.
				NScribe.ScriptState ss = ea.Settings.State;
				switch (lineStyle.BidiLevel)
				{
					case NScribe.BidiLevel.LeftToRight:
					default:
						ss.BidiLevel = NScribe.BidiLevel.LeftToRight;
						ss.ArabicNumContext = false;
						break;
					case NScribe.BidiLevel.RightToLeft:
						ss.BidiLevel = NScribe.BidiLevel.RightToLeft;
						ss.ArabicNumContext = true;
						break;
				}
				// itemize:

				NScribe.Script.Itemize(frag.Array, frag.Offset, frag.Length, ea.Settings.Control, ss, ea.sItems);

				// Each script item's length is taken as the gap to the following item's CharPos.
				for (int idx = 0; idx < ea.sItems.Length; idx++)
				{
					ri.A = ea.sItems[idx].A;
					styleRange.SetStyle(ri.Copy(), ea.sItems[idx].CharPos, ea.sItems[idx + 1].CharPos - ea.sItems[idx].CharPos);
				}
				#endregion

				#region Process styleRange

				// prepare style

				int styleIdx = doc.TextStyle.IndexAtOffset(cp);
				// Finds the style items covering the fragment's first and last characters.
				int styleEnd = doc.TextStyle.IndexAtOffset(cp + frag.Length - 1);
				for (int idx = styleIdx; idx <= styleEnd; idx++)
				{
					AttributedRange.AttributedItem item = doc.TextStyle[idx];
					if (item.Length == 0)
						continue;
					// Each style item is clipped to the fragment. With cp 100 and length 20, an
					// item spanning 95–109 gives index 0 and end 9, so 10 characters. An item
					// spanning 115–129 gives index 15 and end 19, so 5 characters.
					int itemIndex = item.Location - cp;

					int itemEnd = item.NextLocation - cp - 1; // offset of the last char

					if (itemIndex < 0)
						itemIndex = 0;
					if (itemEnd >= frag.Length) // paragraph incorrect length
						itemEnd = frag.Length - 1;

					ri.Style = new TextStyle(item.Attributes);
					styleRange.Apply(itemIndex, 1 + itemEnd - itemIndex, ri, RunInfoFlag.Style);
				}

				#region graphics/object/ole

				// prepare objects
				int objIdx = doc.Graphics.IndexAtOffset(cp);
				int objEnd = doc.Graphics.IndexAtOffset(cp + frag.Length - 1);
				for (int idx = objIdx; idx <= objEnd; idx++)
				{
					// An index of -1 means no graphic at that position. Each graphic then covers
					// the one character at its offset, and graphics starting before this line are
					// skipped.
					if (idx == -1)
						continue;
					ri.Object = new LocatedGraphic(doc.Graphics[idx]);
					if (ri.Object.Offset >= cp)
						styleRange.Apply(ri.Object.Offset - cp, 1, ri, RunInfoFlag.Object);
				}

				#endregion

				// Moves cp to the first character of the next fragment.
				cp += frag.Length;
				#endregion

				// logical line create and push
				LineRun lr = new LineRun(frag, true);
				lr.Style = lineStyle;
				lines.Add(lr);
				ea.Line = lr;

				#region Setup LogicalClusters/Runs Array, Measure, and calculate line width

				//init array

				List<ScriptRun> logicalLr = new List<ScriptRun>();
				List<ScriptRun> tmp = new List<ScriptRun>();
				List<ScriptRunSummary> summ = new List<ScriptRunSummary>();

				float widthAvg = 0;

				for (int idx = 0; idx < styleRange.Count; idx++)
				{
					StyleItem<RunInfo> item = styleRange[idx];
					ScriptRun lrun = new ScriptRun(lr);
					lrun.FragOffset = item.Location;
					lrun.FragLength = item.Length;
					lrun.DocObject = item.Style.Object;
					lrun.Style = item.Style.Style;
					lrun.A = item.Style.A;

					// Runs of control characters are flagged so later layout can treat them
					// specially.
					if (item.Style.A.ScriptProperties.Control)
						lrun.ControlRun = true;

					tmp.Clear();

					PowerGui.Utils.Range[] ranges;
					// When ShapePlace returns false, its ranges are relative to the run. Each
					// range becomes its own run that copies the parent's attributes and is shaped
					// separately.
					if (lrun.ShapePlace(ea, out ranges))
						tmp.Add(lrun);
					else
					{
						for (int ridx = 0; ridx < ranges.Length; ++ridx)
						{
							ScriptRun lrunc = new ScriptRun(lr);
							lrunc.FragOffset = lrun.FragOffset + ranges[ridx].Minimum;
							lrunc.FragLength = ranges[ridx].Length;
							lrunc.DocObject = lrun.DocObject;
							lrunc.Style = lrun.Style;
							lrunc.A = lrun.A;
							lrunc.ControlRun = lrun.ControlRun;
							lrunc.ShapePlace(ea);
							tmp.Add(lrunc);
						}
					}

					for (int ridx = 0; ridx < tmp.Count; ++ridx)
					{
						lrun = tmp[ridx];
						lrun.GetLogicalWidths();
						// The line width is the sum of the run widths, and widthAvg ends as the
						// last run's average character width.
						lr.Width += lrun.Width;
						widthAvg = lrun.AvgCharWidth;

						logicalLr.Add(lrun);
						summ.Add(lrun.ToSummary());
					}
				}

				// ea.Line and ea.Runs are assigned before the calls below that take ea.
				ea.Runs = logicalLr.ToArray();

				lr.LogicalSummary = summ.ToArray();

				#endregion

				//#Tabs
				lr.Width += widthAvg / 2;
				// A tail of half an average character width is added, as for empty lines.
				lr.TailWidth = widthAvg / 2;

				// Tab setup, logical attributes and height come last, after all runs are measured.
				lr.TabsSetup(ea, 0);

				lr.GetLogAttr(ea);

				lr.GetHeight();
			}

			return lines;
		}
	}
}
