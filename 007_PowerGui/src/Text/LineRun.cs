/*
 * Holds one paragraph as a fragment with per-character widths and break attributes, and wraps,
 * paints and hit-tests it. LineWrap splits it into SubLines, each built by Subline with clipped
 * ScriptRunSummary entries, aligned by Align, and linked back through LogicalLine; summary offsets
 * stay paragraph-relative and GetVisualFragOffset converts them per subline. Painting, selection
 * and position conversion walk e.VisiRuns left to right, summing widths after Indent. GetLogAttr
 * must run before cluster or word moves, and LogWidths and Style must be set before LineWrap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Threading;
using MineTro.Utils.Drawing.Drawing2D;
using NScribe;
using MineTro.Utils;

namespace PowerGui.Text
{
	/// <summary>
	/// A line of text with its layout information.
	/// </summary>
	public class LineRun
	{
		#region What to display/measure
		/// <summary>
		/// Formatting runs of the line; their FragOffset values are positions in the fragment of
		/// the line they were cut from.
		/// </summary>
		public ScriptRunSummary[] LogicalSummary;
		public Fragment Frag;
		/// <summary>
		/// Per-character break attributes filled by GetLogAttr and read by the cluster and word
		/// moves of NextOffset.
		/// </summary>
		public ScriptLogAttr[] LogAttrs;
		/// <summary>
		/// Per-character advance widths; TabsSetup rewrites the entries of tab characters.
		/// </summary>
		public float[] LogWidths;
		#endregion

		#region Layout stuff
		public float YOffset;
		public int TextOffset; // The position of the Fragment in the paragraph. Muste be maintained in all cases. Includes the run's Para terminator. Important though - no padding at the ends of the run!
		public LineStyle Style;
		public float Above;
		public float Below;
		/// <summary>
		/// The width of the text rendered starting at the TextOffset, including any trailing space or para terminator.
		/// </summary>            
		public float Width;
		/// <summary>
		/// Typographic Extent Accounting
		/// In some context the space after the last word on a line,
		/// and before the EOL character,
		/// has a particular meaning.
		/// We account this trailing width.
		/// </summary>
		public float TailWidth;
		/// <summary>
		/// Typographic Extent Accounting
		/// Used for alignment
		/// </summary>
		public float LineStart;

		public GraphicsPath MidPath;
		#endregion

		#region Misc Layout stuff
		/// <summary>
		/// Wrapped lines produced by LineWrap; when nothing wrapped it holds only this line itself.
		/// </summary>
		public LineRun[] SubLines;
		/// <summary>
		/// The paragraph line a subline was cut from; null or this for the paragraph itself.
		/// </summary>
		public LineRun LogicalLine;

		#endregion

		#region Properties
		/// <summary>
		/// Returns the larger ascender of the line, and the larger descender of the line - the line height.
		/// </summary>
		public float LineHeight { get { return Above + Below; } }
		/// <summary>
		/// Text width without any tail space.
		/// </summary>
		public float TightWidth { get { return Width - TailWidth; } }
		/// <summary>
		/// True for the paragraph line itself, for a line whose paragraph has no sublines, and for
		/// the first subline; Indent uses it to pick the first-line indent.
		/// </summary>
		public bool IsFirstParagraphLine
		{
			get
			{
				if (LogicalLine == null || LogicalLine == this)
					return true;
				if (LogicalLine.SubLines == null || LogicalLine.SubLines[0] == this)
					return true;
				return false;
			}
		}
		/// <summary>
		/// The line's own Style wins, else the paragraph's; with neither the indent is 0.
		/// </summary>
		public float Indent
		{
			get
			{
				LineStyle ls = Style;
				if (ls == null && LogicalLine != null)
					ls = LogicalLine.Style;
				if (ls == null)
					return 0f;
				if (IsFirstParagraphLine)
					return ls.FirstLineIndent;
				else
					return ls.LineIndent;
			}
		}
		#endregion

		#region Constructors
		public LineRun(Fragment frag)
			: this(frag, false)
		{
		}
		/// <summary>
		/// With lw set, allocates one zeroed width per character; otherwise LogWidths stays null,
		/// and LineWrap, Subline and TabsSetup need it.
		/// </summary>
		public LineRun(Fragment frag, bool lw)
		{
			Frag = frag;
			if (lw)
				LogWidths = new float[frag.Length];
		}
		#endregion

		#region Copying
		/// <summary>
		/// Gives the copy its own widths array and its own sublines; a subline that is this line
		/// maps to the copy, and each copied subline's LogicalLine is repointed to the copy. The
		/// fragment, summaries, attributes, style and MidPath stay shared with the source.
		/// </summary>
		public LineRun Copy()
		{
			LineRun nLine = (LineRun)this.MemberwiseClone();
			if (LogWidths != null)
				nLine.LogWidths = (float[])LogWidths.Clone();
			if (SubLines != null)
			{
				nLine.SubLines = new LineRun[SubLines.Length];
				for (int i = 0; i < SubLines.Length; i++)
				{
					if (SubLines[i] == this)
						nLine.SubLines[i] = nLine;
					else
						nLine.SubLines[i] = SubLines[i].Copy();
					nLine.SubLines[i].LogicalLine = nLine;
				}
			}
			return nLine;
		}
		#endregion

		#region Layout

		public void GetLogAttr(ScriptAnalysisEventArgs e)
		{
			// Attributes are computed once; later calls return at once, whatever their settings.
			if (LogAttrs != null)
				return;
			LogAttrs = new ScriptLogAttr[Frag.Length];


			// Itemize fills e.sItems with script items; each item's length is the distance to the
			// next item's start, and Break writes that item's attributes into LogAttrs at its
			// fragment-relative start.
			Script.Itemize(Frag.Array, Frag.Offset, Frag.Length, e.Settings.Control, e.Settings.State, e.sItems);
			for (int i = 0; i < e.sItems.Length; i++)
			{
				int iChar = e.sItems[i].CharPos;
				int cChars = (e.sItems[i + 1].CharPos) - (e.sItems[i].CharPos);
				ScriptAnalysis sa = e.sItems[i].A;
				Script.Break(Frag.Array, e.sItems[i].CharPos + Frag.Offset, cChars, sa, LogAttrs, iChar);
			}
		}

		public void LineWrap(ScriptAnalysisEventArgs e, float maxwidth, LineBreak lb)
		{
			// Measures with LogWidths and the Style indents; a negative maxwidth counts as zero.
			if (e == null) { throw new ArgumentNullException("e"); }
			if (maxwidth < 0f) { maxwidth = 0f; }

			e.Line = this;

			// Wrap at word boundaries. For now, no changes to the ScriptAnalysis.

			List<LineRun> sublines = new List<LineRun>();
			// badMove is the usual break unit, word or cluster in Char mode; nextCharMove is used
			// when a line has no space to break at, and the at-least-one flags override it.
			ScriptMove badMove = ScriptMove.Word;
			if ((lb & LineBreak.MaskValue) == LineBreak.Char)
			{
				badMove = ScriptMove.Cluster;
			}
			ScriptMove nextCharMove = badMove;
			if ((lb & LineBreak.MaskFlag) == LineBreak.AtLeastOneCharFlag)
			{
				nextCharMove = ScriptMove.Cluster;
			}
			else if ((lb & LineBreak.MaskFlag) == LineBreak.AtLeastOneWordFlag)
			{
				nextCharMove = ScriptMove.Word;
			}

			int lineStart = 0;
			float lineWidth = 0f;
			// Despite its name this holds the width available for text: maxwidth less the
			// first-line indent, e.g. 200 - 20 = 180; later lines use LineIndent.
			float indent = maxwidth - Style.FirstLineIndent;

			int iChar;
			for (iChar = 0; iChar < LogWidths.Length; iChar++)
			{
				float charWidth = LogWidths[iChar];

				// Adding this character would exceed the available width, so a break goes before
				// or just after it.
				if (lineWidth + charWidth > indent) // next char doesn't fit.
				{
					char c = Frag[iChar];
					if (char.IsWhiteSpace(c))
					{
						// An overflowing space stays at the end of the current line, so the next
						// line starts after it.
						iChar++;
					}
					else
					{
						int spaceCheck;
						// Scans back for the last whitespace after lineStart; spaceCheck ends just
						// after it, so the line breaks after that space.
						for (spaceCheck = iChar; spaceCheck > lineStart; spaceCheck--)
						{
							if (char.IsWhiteSpace(Frag[spaceCheck - 1]))
							{
								break;
							}
						}
						// No space in this line: a word move pushes the break to the next word
						// boundary, keeping the whole word on this line even though it overflows;
						// char and cluster moves break right before the overflowing character.
						if (spaceCheck == lineStart)
						{
							switch (nextCharMove)
							{
								case ScriptMove.Char:
									break;
								case ScriptMove.Cluster:
									break;
								case ScriptMove.Word:
									iChar = NextOffset(iChar, true, nextCharMove);
									break;
							}
						}
						else
						{
							iChar = spaceCheck;
						}
					}

					// The subline covers lineStart up to, but not including, iChar.
					LineRun aLine = Align(e, Subline(e, lineStart, iChar - lineStart), indent);
					sublines.Add(aLine);

					// Tab widths are recomputed from each given start to the fragment's end, so
					// the remaining text's tabs are measured from the new line's start.
					TabsSetup(e, lineStart);
					TabsSetup(e, iChar);

					lineStart = iChar;
					lineWidth = 0f;
					// Reloads the first character of the new line, whose width TabsSetup may have
					// changed; the addition below counts it toward the new line.
					if (iChar < Frag.Length)
						charWidth = LogWidths[iChar];

					indent = maxwidth - Style.LineIndent;
				}
				lineWidth += charWidth;
			}

			if (sublines.Count == 0)
			{
				// Nothing wrapped, so the line is its own single subline; Copy relies on this
				// case.
				SubLines = new LineRun[] { Align(e, this, indent) };
			}
			else
			{
				// Adds the text left after the last break, aligned to the later-line width.
				if (lineStart < Frag.Length)
				{
					LineRun aLine = Align(e, Subline(e, lineStart), indent);
					sublines.Add(aLine);
					TabsSetup(e, lineStart);
				}

				SubLines = sublines.ToArray();
			}
		}

		/// <summary>
		/// Steps one position at a time and returns the next stop, or a position outside the
		/// fragment (-1 or Frag.Length) once it leaves it; a char move stops after a single step.
		/// </summary>
		public int NextOffset(int iChar, bool forward, ScriptMove move)
		{
			while (true)
			{
				iChar += (forward ? 1 : -1);
				if (iChar < 0 || iChar >= Frag.Length)
				{
					return iChar;
				}

				switch (move)
				{
					case ScriptMove.Char:
						{
							break;
						}
					case ScriptMove.Cluster:
						{
							// Skips characters that have no char stop, soft break, whitespace or
							// invalid mark.
							if (!char.IsWhiteSpace(Frag[iChar]) &&
								!LogAttrs[iChar].SoftBreak &&
								!LogAttrs[iChar].WhiteSpace &&
								!LogAttrs[iChar].Invalid &&
								(!LogAttrs[iChar].CharStop))
							{
								continue;
							}
							return iChar;
						}
					case ScriptMove.Word:
						{
							if (forward)
							{
								// Forward word moves stop at a boundary whose previous character
								// is not whitespace, that is, just after a word.
								if (WordBoundary(Frag[iChar - 1], Frag[iChar], LogAttrs[iChar]) &&
									(!char.IsWhiteSpace(Frag[iChar - 1])))
								{
									return iChar;
								}
								continue;
							}
							else if (iChar > 0)
							{
								// Backward word moves stop at a boundary whose own character is
								// not whitespace, the start of a word; position 0 always stops.
								if (WordBoundary(Frag[iChar - 1], Frag[iChar], LogAttrs[iChar]) &&
									(!char.IsWhiteSpace(Frag[iChar])))
								{
									return iChar;
								}
								continue;
							}
							return iChar;
						}
				}

				break;
			}
			return iChar;
		}

		public bool WordBoundary(char curMinus1, char cur, ScriptLogAttr logAttrCur)
		{
			// Categories are compared after lowercasing, so upper and lower case letters count as
			// one category; a category change is a boundary only where the current character is a
			// char stop or soft break.
			UnicodeCategory c1 = char.GetUnicodeCategory(char.ToLowerInvariant(curMinus1));
			UnicodeCategory c2 = char.GetUnicodeCategory(char.ToLowerInvariant(cur));
			if (c2 == c1)
				return false;
			if (!(logAttrCur.CharStop || logAttrCur.SoftBreak))
				return false;
			return true;
		}

		public LineRun Align(ScriptAnalysisEventArgs e, LineRun aLine, float width)
		{
			// Sets aLine.LineStart from the spare width, using the paragraph's style when aLine
			// has a logical line. Example: width 180 and line width 150 leave 30; Right starts at
			// 30, Center at 15. Natural moves the line only under an RTL bidi level; other cases
			// leave LineStart unchanged. Clearing MidPath makes the line paint straight.
			LineRun line = aLine;
			line.MidPath = null;
			if (line.LogicalLine != null)
				line = line.LogicalLine;

			float extra = width - aLine.Width;
			// A line wider than the space gets no offset rather than a negative one.
			if (extra < 0f)
			{
				extra = 0f;
			}
			switch (line.Style.ParagraphStyle)
			{
				case TextAlignment.Right:
					aLine.LineStart = extra;
					break;
				case TextAlignment.Center:
					aLine.LineStart = (extra / 2f);
					break;
				case TextAlignment.Justified:
					{
						Console.WriteLine("Unsupported Justified alignment");
						break;
					}
				case TextAlignment.Natural:
					if (e.Settings.State.BidiLevel == BidiLevel.Rtl)
					{
						aLine.LineStart = extra;
					}
					break;
			}
			return aLine;
		}

		#endregion

		#region Public Access
		public LineRun Subline(ScriptAnalysisEventArgs e, int pos, int len)
		{
			// Each overlapping summary is kept when fully inside pos..pos+len, or shallow-copied
			// and clipped, keeping this line's positions. Example: a run at 5 of length 10, with
			// pos 10 and len 20, becomes offset 10 and length 5.
			if (pos < 0 || len < 0 || pos + len > Frag.Length)
				throw new ArgumentOutOfRangeException();
			LineRun ret = new LineRun(new Fragment(Frag, pos, len));
			List<ScriptRunSummary> newRuns = new List<ScriptRunSummary>(LogicalSummary.Length);
			for (int rcnt = 0; rcnt < LogicalSummary.Length; rcnt++)
			{
				ScriptRunSummary r = LogicalSummary[rcnt];
				if (r.FragNext > pos && r.FragOffset < pos + len)
				{
					int lr = pos;
					if (lr < r.FragOffset)
						lr = r.FragOffset;
					int rr = pos + len;
					if (rr > r.FragNext)
						rr = r.FragNext;
					int newLen = rr - lr;
					if (newLen == r.FragLength)
					{
						newRuns.Add(r);
					}
					else
					{
						r = r.Copy();
						r.FragOffset = lr;
						r.FragLength = newLen;
						newRuns.Add(r);
					}
					// The subline's width is the sum of the widths of the characters it keeps.
					for (int i = 0; i < r.FragLength; i++)
					{
						ret.Width += LogWidths[r.FragOffset + i];
					}
				}
			}
			ret.LogicalSummary = newRuns.ToArray();
			ret.GetHeight();
			ret.LogicalLine = this;
			return ret;
		}

		public LineRun Subline(ScriptAnalysisEventArgs e, int pos)
		{
			return Subline(e, pos, Frag.Length - pos);
		}

		public int GetVisualFragOffset(ScriptRun run)
		{
			if (run == null)
			{
				throw new System.ArgumentNullException("run");
			}

			// Subtracting the lengths of earlier sublines makes the offset subline-relative, e.g.
			// sublines of 12 and 8 characters and a run at 15 on the second give 3.
			int result = run.FragOffset;

			if (LogicalLine != null && LogicalLine != this)
			{
				foreach (LineRun l in LogicalLine.SubLines)
				{
					if (l == this)
						break;
					result -= l.Frag.Length;
				}
			}
			return result;
		}

		/// <summary>
		/// Browses the lineRun's VisiRuns
		/// Should be faster than paint if nothing has to be drawn.
		/// </summary>
		/// <remarks>
		/// To call when selAnchor!=-1
		/// </remarks>
		/// <param name="e"> </param>
		/// <param name="x"> </param>
		/// <param name="y"> </param>
		/// <param name="selAnchor"> </param>
		/// <param name="selLead"> </param>
		/// <param name="reg"> </param>
		public void GetSelectionRegion(ScriptAnalysisEventArgs e, float x, float y, int selAnchor, int selLead, TextSelectionArea reg)
		{
			// Anchor and lead may come in either order; after the swap the anchor is the smaller.
			// Both are positions inside this line.
			if (selAnchor > selLead)
			{
				int swap = selAnchor;
				selAnchor = selLead;
				selLead = swap;
			}
			x += Indent;
			// Lines laid along a path add no selection area.
			if (MidPath != null)
			{
				return;
			}
			if (selAnchor < Frag.Length && selLead >= 0)
			{
				if (selAnchor != selLead)
				{
					for (int i = 0; i < e.VisiRuns.Length; i++)
					{
						ScriptRun srun = e.VisiRuns[i];
						float runwidth = srun.Width;
						int runroffset = GetVisualFragOffset(srun);
						// A run ending in a paragraph terminator is widened by one average
						// character, so the terminator shows as selected space.
						if (srun.FragLength > 0 && srun.LogicalLine.Frag[runroffset + srun.FragLength - 1] == '\n')
						{
							runwidth += srun.AvgCharWidth;
						}

						RectangleF lhRect = new RectangleF(x, y, runwidth, LineHeight);

						if (selAnchor < runroffset + srun.FragLength && selLead >= runroffset)
						{
							if (selAnchor != selLead)
							{
								// Clamps the selection to this run, then turns both ends into x
								// offsets within it.
								int runrs = selAnchor - runroffset;
								int runre = selLead - runroffset;


								runrs = runrs < 0 ? 0 : runrs;
								runre = runre > srun.FragLength ? srun.FragLength : runre;

								float px1 = srun.CPToX(runrs);
								float px2 = srun.CPToX(runre);

								float dpx = 0f;
								if (srun.FragLength > 0 && runre == srun.FragLength && srun.LogicalLine.Frag[runroffset + srun.FragLength - 1] == '\n')
								{
									dpx = srun.AvgCharWidth;
								}
								float swap;
								// When x falls as position rises the ends are swapped, and the
								// terminator extra goes on the left instead of the right.
								if (px2 < px1)
								{
									swap = px1;
									px1 = px2;
									px2 = swap;
									px1 -= dpx;
								}
								else
								{
									px2 += dpx;
								}
								RectangleF runRect = new RectangleF(x + px1, y, px2 - px1, LineHeight);
								runRect.Intersect(lhRect);
								reg.AddRectangle(runRect);
							}
						}
						x += runwidth;
					}
				}
			}
		}

		public void Paint(ScriptAnalysisEventArgs e, float x, float y, RectangleF clipRect, int selAnchor, int selLead, Color selBackground)
		{
			// Paints in two passes over the visual runs, first the selection fills and then the
			// text, so the text lies over the fill. Runs outside clipRect are skipped but still
			// advance x.
			if (selAnchor > selLead)
			{
				int swap = selAnchor;
				selAnchor = selLead;
				selLead = swap;
			}
			x += Indent;
			float startX = x;

			if (MidPath != null)
			{
				PaintWavy(e, x);
				return;
			}
			if (selAnchor < Frag.Length && selLead >= 0)
			{
				if (selAnchor != selLead)
				{
					for (int i = 0; i < e.VisiRuns.Length; i++)
					{
						ScriptRun srun = e.VisiRuns[i];
						float runwidth = srun.Width;
						int runroffset = GetVisualFragOffset(srun);
						if (srun.FragLength > 0 && srun.LogicalLine.Frag[runroffset + srun.FragLength - 1] == '\n')
						{
							runwidth += srun.AvgCharWidth;
						}

						RectangleF lhRect = new RectangleF(x, y, runwidth, LineHeight);

						if (clipRect.IntersectsWith(lhRect))
						{
							if (selAnchor < runroffset + srun.FragLength && selLead >= runroffset)
							{
								if (selAnchor != selLead)
								{
									int runrs = selAnchor - runroffset;
									int runre = selLead - runroffset;
									runrs = runrs < 0 ? 0 : runrs;
									runre = runre > srun.FragLength ? srun.FragLength : runre;
									float px1 = srun.CPToX(runrs);
									float px2 = srun.CPToX(runre);
									float dpx = 0f;
									if (srun.FragLength > 0 && runre == srun.FragLength && srun.LogicalLine.Frag[runroffset + srun.FragLength - 1] == '\n')
									{
										dpx = srun.AvgCharWidth;
									}
									float swap;
									if (px2 < px1)
									{
										swap = px1;
										px1 = px2;
										px2 = swap;
										px1 -= dpx;
									}
									else
									{
										px2 += dpx;
									}
									RectangleF runRect = new RectangleF(x + px1, y, px2 - px1, LineHeight);
									runRect.Intersect(lhRect);
									Brush tmp = e.DocumentUI.DrawCache.GetBrush(selBackground);
									e.Graphics.Graphics.FillRectangle(tmp, runRect);
								}
							}
						}
						x += runwidth;
					}
				}
			}
			x = startX;

			for (int i = 0; i < e.VisiRuns.Length; i++)
			{
				ScriptRun srun = e.VisiRuns[i];

				float runwidth = srun.Width;
				int runroffset = GetVisualFragOffset(srun);
				if (srun.FragLength > 0 && srun.LogicalLine.Frag[runroffset + srun.FragLength - 1] == '\n')
				{
					runwidth += srun.AvgCharWidth;
				}
				// Aligns baselines: the run is lowered by the line's ascent minus its own, e.g. 12
				// - 9 = 3 pixels.
				float ypos = y + Above - srun.Above;

				RectangleF lhRect = new RectangleF(x, y, runwidth, LineHeight);
				bool sel = (selAnchor != selLead) && (selAnchor < runroffset + srun.FragLength &&
					selLead >= runroffset);
				if (clipRect.IntersectsWith(lhRect))
				{
					srun.Paint(e, x, ypos);
					if (sel)
					{
						// Selected embedded objects get a checkerboard in the selection colour at
						// half alpha, e.g. 200 becomes 100, over the whole run box.
						if (srun.DocObject != null)
						{
							int newA = selBackground.A;
							newA = newA / 2;
							Color newcol = Color.FromArgb(newA, selBackground);

							Brush tmp = e.DocumentUI.DrawCache.GetBrush(HatchStyle.SmallCheckerBoard, newcol, Color.Transparent);
							e.Graphics.Graphics.FillRectangle(tmp, lhRect);
						}
					}
				}
				x += runwidth;
			}
		}

		private void PaintWavy(ScriptAnalysisEventArgs e, float x)
		{
			// Moves a crawler along MidPath to x, then each run paints along the path, shifted by
			// its height relative to the line's middle.
			PathCrawler crawler = new PathCrawler(MidPath);
			crawler.MoveNext(0f);
			crawler.MoveNext(x);
			float midYDiff = LineHeight / 2f;
			for (int i = 0; i < e.VisiRuns.Length; i++)
			{
				ScriptRun srun = e.VisiRuns[i];
				srun.PaintWavy(e, crawler, LineHeight - srun.LineHeight - midYDiff);
			}
		}
		#endregion

		#region Pos translation

		public ScriptRun CPToRun(ScriptAnalysisEventArgs e, ref int cp)
		{
			// Walks e.Runs subtracting lengths; on return cp is relative to the found run.
			// Example: runs of 4 and 6 with cp 7 give the second run and cp 3. A cp equal to the
			// total length returns null.
			if (cp < 0 || cp > Frag.Length)
				throw new ArgumentOutOfRangeException();
			for (int i = 0; i < e.VisiRuns.Length; i++)
			{
				ScriptRun r = e.Runs[i];
				if (cp < r.FragLength)
					return r;
				cp = cp - r.FragLength;
			}
			return null;
		}

		public ScriptRun CPToRun(ScriptAnalysisEventArgs e, int cp)
		{
			return CPToRun(e, ref cp);
		}

		public int XToCP(ScriptAnalysisEventArgs e, int x)
		{
			int trailing;
			// The trailing count from the float overload is added to the position it returns.
			int res = XToCP(e, (float)x, out trailing);
			return res + trailing;
		}

		public int XToCP(ScriptAnalysisEventArgs e, float x, out int trailing)
		{
			trailing = 0;
			// -2 marks that x lay beyond every visual run.
			int ret = -2;
			x -= Indent;
			for (int i = 0; i < e.VisiRuns.Length; i++)
			{
				ScriptRun r = e.VisiRuns[i];
				if (x < r.Width)
				{
					ret = GetVisualFragOffset(r) + r.XToCP(x, out trailing);
					break;
				}
				x -= r.Width;
			}
			// Beyond the runs, or at the fragment end, the result snaps to the line end:
			// LastLineOffset for LTR, 0 for RTL. The direction comes from the paragraph style,
			// else the current UI culture.
			if (ret == Frag.Length || ret == -2)
			{
				//for RTL lines, the end of line occurs at off=0
				LineRun ln = this;
				if (LogicalLine != null)
					ln = LogicalLine;
				BidiLevel bl = (ln.Style != null) ? ln.Style.BidiLevel :
				  Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft ?
						 BidiLevel.Rtl : BidiLevel.Ltr;
				switch (bl)
				{
					case BidiLevel.Ltr:
						return LastLineOffset;
					case BidiLevel.Rtl:
						return 0;
				}
				return LastLineOffset;
			}
			else
				return ret;
		}

		/// <summary>
		/// The point of the cursor after the last cluster of a non-terminated paragraph, excluding everything except \r\n.
		/// For use by line functions.
		/// </summary>
		public int LastLineOffset
		{
			get
			{
				// Trailing CR and LF are skipped, e.g. "abc\r\n" gives 3; a fragment of only line
				// breaks gives 0.
				if (Frag.Length == 0)
					return 0;
				int off = Frag.Length - 1;
				for (; off > -1; off--)
				{
					if (Frag[off] != '\r' && Frag[off] != '\n')
						break;
				}
				return off + 1;
			}
		}

		public float CPToX(ScriptAnalysisEventArgs e, int cp)
		{
			// Adds Indent and the widths of the runs before the one holding cp; a cp in no run,
			// such as the end, gives the right edge of the last run.
			float x = Indent;
			for (int i = 0; i < e.VisiRuns.Length; i++)
			{
				ScriptRun r = e.VisiRuns[i];
				int runroffset = GetVisualFragOffset(r);
				if (cp >= runroffset && cp < runroffset + r.FragLength)
				{
					return x + r.CPToX(cp - runroffset);
				}
				x += r.Width;
			}
			return x;
		}

		public void GetCharBoxInfo(ScriptAnalysisEventArgs e, int cp, out float x,
		  out float width, out float dh, out float runheight)
		{
			// dh is the run's baseline drop as in Paint; when cp lies in no run, x is the full
			// width plus indent and dh and runheight come from the last run.
			x = 0;
			width = 0;
			dh = 0f;
			runheight = LineHeight;
			for (int i = 0; i < e.VisiRuns.Length; i++)
			{
				ScriptRun r = e.VisiRuns[i];
				runheight = r.LineHeight;
				dh = Above - r.Above;
				int runroffset = GetVisualFragOffset(r);
				if (cp >= runroffset && cp < runroffset + r.FragLength)
				{
					float xOffset;
					r.GetCharBoxInfo(cp - runroffset, out xOffset, out width);
					x += xOffset;
					break;
				}
				x += r.Width;
			}
			x += Indent;
		}

		#endregion

		public void GetHeight()
		{
			// Ascent and descent are the largest over the summaries; an empty list gives 0 for
			// both.
			Above = 0f;
			Below = 0f;
			for (int i = 0; i < LogicalSummary.Length; i++)
			{
				ScriptRunSummary r = LogicalSummary[i];
				float above = r.Above;
				float below = r.Below;
				if (above > Above)
					Above = above;
				if (below > Below)
					Below = below;
			}
		}

		public void TabsSetup(ScriptAnalysisEventArgs e, int iChar)
		{
			// From iChar to the end, each tab is sized to reach Style.NextTab of the width before
			// it, counting from iChar as 0, and Width changes by the difference. Example: if
			// NextTab(30) is 48, a tab at 30 gets 18; a former width of 10 adds 8.
			float spaceSoFar = 0;
			for (; iChar < LogWidths.Length; iChar++)
			{
				if (Frag[iChar] == '\t')
				{
					float nextTab = Style.NextTab(spaceSoFar);
					float myWidth = LogWidths[iChar];
					float setTo = nextTab - spaceSoFar;

					LogWidths[iChar] = setTo;
					spaceSoFar = nextTab;
					Width = Width + (setTo - myWidth);
				}
				else
				{
					spaceSoFar += LogWidths[iChar];
				}
			}
		}
	}


	/// <summary>
	/// These runs aren't used for layout, measuring and displaying. They're used for formatting and storing formatting info.
	/// </summary>
	public class ScriptRunSummary
	{
		// We don't need to have a ScriptProperties, ControlRun or CharRun here, cause that's stored in the StringRuns elsewhere.
		public TextStyle Style;
		public int NumGlyphs;
		public ScriptAnalysis Analysis;
		public LineRun LogicalLine;
		public int FragOffset;
		public int FragLength;
		/// <summary>
		/// Exclusive end of the run in the fragment.
		/// </summary>
		public int FragNext { get { return FragOffset + FragLength; } }

		/// <summary>
		/// Returns a shallow copy of this summary.
		/// </summary>
		/// <returns></returns>
		public ScriptRunSummary Copy()
		{
			// Only the fields are copied; objects they refer to are shared with the copy.
			ScriptRunSummary r = (ScriptRunSummary)this.MemberwiseClone();
			return r;
		}

		public ScriptRun ToRun(ScriptAnalysisEventArgs e)
		{
			// LogicalLine must be set, since the new run reads its fragment; ShapePlace runs after
			// every field it may use is filled in.
			ScriptRun ret = new ScriptRun(LogicalLine);
			ret.A = Analysis;
			ret.LogicalLine = LogicalLine;
			ret.FragOffset = FragOffset;
			ret.FragLength = FragLength;
			ret.Style = Style;
			ret.NumGlyphs = NumGlyphs;
			ret.ControlRun = Analysis.ScriptProperties.Control;

			ret.DocObject = DocObject;

			ret.ShapePlace(e);
			// Only the run's first character is tested.
			ret.IsComplex = Script.IsComplex(LogicalLine.Frag.Array, FragOffset, 1, SicFlag.Neutral);
			return ret;
		}

		public LocatedGraphic DocObject;

		/// <summary>
		/// Ascent and descent of the run, read by GetHeight.
		/// </summary>
		public float Above;
		public float Below;
	}
}
