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
                            int[] tmp1 = line.LogWidths;
                            if (line.LogicalLine != null)
                            {
                                int[] tmp2 = line.LogicalLine.LogWidths;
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
		/// Sets cached visual runs
		/// </summary>
        public ScriptRun[] VisiRuns
		{
            // Write-only cache; cleared whenever Line changes.
            set { visiRuns = value; }
		}
	}
}
