namespace PowerGui.Text  {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Drawing.Drawing2D;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Windows.Forms;
	using PowerGui.Text;
	using System.Runtime.Serialization.Formatters;
	
	using ND = MineTro.Utils;
#if	!PUBLIC
	using Properties = PowerGui.Properties;
#endif

    public class Credits : Control {
       /*
        * Fields
        */
        private Document document;
        private DocumentUI docUI;
        private float origin;
        private System.Windows.Forms.Timer scrollTimer;
        private float deplacement = -1;
        /*
        * Constructor
        */
        public Credits() {
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			
			BackColor = Color.White;

            docUI = new DocumentUI(DocumentUI.GetSource(this));
            docUI.DocumentChanged += new EventHandler<DocumentUIEventArgs>(HDocumentChanged);
            
            docUI.WordWrap = true;
            docUI.LineWidth = Width;
            origin = 0;
            scrollTimer = new System.Windows.Forms.Timer();
            scrollTimer.Interval = 25; //in ms
            scrollTimer.Tick +=new EventHandler(scrollTimer_Tick);
            MouseDown +=new MouseEventHandler(Credits_MouseDown);
            MouseUp += new MouseEventHandler(Credits_MouseUp);
        }
        /*
        * Events
        */
		private void Credits_MouseUp(object sender, MouseEventArgs e) {
			scrollTimer.Start();
		}

		private void Credits_MouseDown(object sender, MouseEventArgs e) {
			scrollTimer.Stop();
			}
		
		/*
		* Properties
		*/
        [Browsable(false), DefaultValue(null)]
        public byte[] DocumentData {
			get {
				if	(	Document == null
					||	Document.Length == 0
					)
					{
					return null;
					}
				using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
					{
					using (ICSharpCode.SharpZipLib.GZip.GZipOutputStream gzos = new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(ms))
						{
						new BinaryFormatter { AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple,
						                      FilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low }.Serialize(gzos, Document);
						gzos.Finish();
						return ms.ToArray();
						}
					}
				}
			set {
				if	(	value == null
					||	value.Length == 0
					)
					{
					Document = null;
					}
				else
					{
					using (System.IO.Stream stream = new System.IO.MemoryStream(value))
						{
						using (ICSharpCode.SharpZipLib.GZip.GZipInputStream gzis = new ICSharpCode.SharpZipLib.GZip.GZipInputStream(stream))
							{
							BinaryFormatter fmrt = new BinaryFormatter();
							fmrt.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
							fmrt.FilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
							Document = (Document)fmrt.Deserialize(gzis);
							}
						}
					}
                }
            }

		[Browsable(false), DefaultValue(null)]
        public virtual Document Document {
			get {
				return document;
				}
            set {
                if (IsDisposed || Disposing) return;

                if (value == null) {
                    value = new Document(null, null);
                }

                if (document == value) return;

                origin = 0;
                document = value;
                docUI.Document = value;
                Invalidate();
            }
        }

		void HDocumentChanged(object sender, DocumentUIEventArgs e)
			{
			Invalidate();
			}
        [Description("The time interval (in ms.) between each (scrolled) repaint.")]
        [Browsable(true), DefaultValue(25)]
        [Category("Appearance")]
		public	int Interval
			{
			get
				{
				return scrollTimer.Interval;
				}
			set
				{
				scrollTimer.Interval = value;
				}
			}

        [Browsable(true), Description("How much it move every Interval."), DefaultValue(-1)]
        [Category("Appearance")]
        public float Deplacement {
            get { return deplacement; }
            set { deplacement = value; }
        }

        /*
        * Overrides
        */
        protected override void OnSizeChanged(System.EventArgs e) {
            base.OnSizeChanged(e);

            ResizeText();
        }

        protected override void OnPaddingChanged(System.EventArgs e) {
            base.OnPaddingChanged(e);

            ResizeText();
        }

        private void scrollTimer_Tick(object sender, System.EventArgs e) {
			scrollTimer.Stop();
            origin += deplacement;
            float DH = docUI.DocumentHeight;
            if (DH < 1) origin = 0;
            else
                origin -= DH * (float)Math.Ceiling((origin / DH));
            Invalidate();
        }

        private void ResizeText() {
            
            int W = Width - Padding.Horizontal;
            if (W < 1)
                W = 1;
            docUI.LineWidth = W;
            
            Invalidate();
        }

        /*
         * Overrides
         */

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);

            if (Document == null || Document.Length == 0) {
                return;
            }
            scrollTimer.Start();
            float DocHeight = docUI.DocumentHeight;
            if( DocHeight <= 0 ){
                return;
            }
            RectangleF r = new RectangleF( new PointF() , new SizeF(docUI.LineWidth, DocHeight) );
            float o = origin % DocHeight;
            
            while (o > 0) {
                o -= DocHeight;
            }
            while( o < Height ){
				e.Graphics.ResetTransform();
				e.Graphics.TranslateTransform(Padding.Left, o + Padding.Top);
				RectangleF cr = e.ClipRectangle;
				cr.Y -= o;
				cr.Intersect(r);
				if( cr.Width > 0 && cr.Height > 0 )
					{
					docUI.Paint(new PaintUIEventArg(e.Graphics, cr));
					}
				o += DocHeight;
            }
            
        }
    }

}
