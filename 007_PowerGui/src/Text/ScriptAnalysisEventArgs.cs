using System;
using NScribe;
using System.Drawing;

namespace PowerGui.Text
{
	/// <summary>
	/// Script analysis event data
	/// </summary>
	public class ScriptAnalysisEventArgs :
        EventArgs,
		IDisposable
	{
		private LineRun line = null;
		public NScribe.SizedArray<ScriptItem> sItems = new NScribe.SizedArray<ScriptItem>();
		private ScriptRun[] runs = null;
		private ScriptRun[] visiRuns = null;

		/// <summary>
		/// Gets graphics source
		/// </summary>
		public readonly IGraphicSource GraphicSource;

		/// <summary>
		/// Gets graphics
		/// </summary>
		public readonly MultiGraphics Graphics;

		/// <summary>
		/// Gets script settings
		/// </summary>
		public readonly ScriptSettings Settings;

		/// <summary>
		/// Gets font cache
		/// </summary>
		public readonly FontCache FontCache;

		public readonly DocumentUI DocumentUI;

		/// <summary>
		/// If true, then the logical widths will be applied so the entire drawing
		/// string occupies the same logical space as Win32 GDI displaying it. This
		/// only affects scripts with JUSTIFY_RESIDUAL and glyph to character
		/// relationships.
		/// </summary>
		public bool ApplyLogicalWidth;
        public float Tail; //the amt of blank space after EOF marker and before end of line

		/// <summary>
		/// C-tor
		/// </summary>
		public ScriptAnalysisEventArgs(IGraphicSource gr, DocumentUI docUI)
		{
			this.GraphicSource = gr;
			// gr and docUI must be non-null, since both are dereferenced here. Dispose later
			// disposes this wrapper and releases the graphics back to the source.
			Graphics = new MultiGraphics(gr.GetGraphics());
			Graphics.FontQuality = gr.FontQuality;
			Settings = docUI.Settings;
			FontCache = docUI.FontCache;
            this.DocumentUI = docUI;
		}

		#region IDisposable Members

		/// <summary>
		/// IDisposable implementation
		/// </summary>
		public void Dispose()
		{
			Graphics.Dispose();
			if (GraphicSource != null)
				GraphicSource.ReleaseGraphics();
		}

		#endregion

		/// <summary>
		/// Gets or sets line
		/// </summary>
		public LineRun Line
		{
			get { return line; }
			set 
			{
				// A different line drops both run caches so they are rebuilt. Assigning the same
				// line keeps them.
				if (line == value) return;
				line = value;
				runs = null;
				visiRuns = null;
			}
		}

		/// <summary>
		/// Returns the runs.
		/// </summary>
        public ScriptRun[] Runs
		{
			get 
			{
				// Built lazily once per line from LogicalSummary; Line must be set before the
				// first read.
				if (runs == null)
				{
					runs = new ScriptRun[line.LogicalSummary.Length];
					for (int i = 0; i < runs.Length; i++)
					{
						ScriptRun run = line.LogicalSummary[i].ToRun(this);
						runs[i] = run;

                        #region Workaround to handle control characters

                        // A control run's width is the sum of its glyph advances.
                        if (run.ControlRun)
                        {
                            float[] tmp1 = line.LogWidths;
                            if (line.LogicalLine != null)
                            {
                                float[] tmp2 = line.LogicalLine.LogWidths;
                            }

                            run.Width = 0;
                            for(int k = 0; k < run.Advances.Length; k++)
                                run.Width += run.Advances[k];
                        }

                        #endregion
                        #region Workaround to handle InlineDocumentObject

						// An inline object's run takes its width from the object's graphic,
						// overriding the shaped width.
						if (run.DocObject != null)
						{
							run.Width = run.DocObject.Graphic.Size.Width;
						}

						#endregion
					}
				}

				return runs;
			}
			set
			{
				// An assigned array replaces the cache until Line changes.
				runs = value;
			}
		}
		
		/// <summary>
		/// Gets or sets cached visual runs: the runs in the order they are displayed, left to right
		/// </summary>
        public ScriptRun[] VisiRuns
		{
			get
			{
				// Built lazily from Runs as Uniscribe's ScriptLayout does: from the highest bidi
				// level down to the lowest odd one, every sequence of runs at that level or above
				// is reversed. Left to right text keeps the logical order.
				if (visiRuns == null)
				{
					ScriptRun[] logical = Runs;
					visiRuns = (ScriptRun[])logical.Clone();
					int[] levels = new int[logical.Length];
					int highest = 0, lowestOdd = int.MaxValue;
					for (int i = 0; i < levels.Length; i++)
					{
						levels[i] = (int)logical[i].A.S.BidiLevel;
						highest = Math.Max(highest, levels[i]);
						if ((levels[i] & 1) != 0)
							lowestOdd = Math.Min(lowestOdd, levels[i]);
					}
					for (int level = highest; level >= lowestOdd; level--)
					{
						for (int start = 0; start < levels.Length; start++)
						{
							if (levels[start] < level)
								continue;
							int end = start;
							while (end + 1 < levels.Length && levels[end + 1] >= level)
								end++;
							Array.Reverse(visiRuns, start, end - start + 1);
							Array.Reverse(levels, start, end - start + 1);
							start = end;
						}
					}
				}
				return visiRuns;
			}
            // An assigned array replaces the cache until Line changes.
            set { visiRuns = value; }
		}
	}
}
