using System;
using System.Drawing;
using System.Windows.Forms;

namespace PowerGui.Controls
{
    /// <summary>
    /// A control that shows the chosen font and lets the user pick another one.
    /// </summary>
    public class FontDisplay : UserControl
    {
        private System.ComponentModel.IContainer components;
        private Button button1;
        private Font drawFont;

        #region Constructors
        /// <summary>
        /// Creates a new FontDisplay instance
        /// </summary>
        public FontDisplay()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the button exists; this assignment also fixes the
            // initial height and raises DisplayFontChanged before any listener can subscribe.
            DisplayFont = this.Font; // sets height

            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

            button1.Dock = DockStyle.Right; // the button will resize and stay right.
        }

        #endregion // Constructors

        /// <summary>
        /// Releases the resources used by the control.
        /// </summary>
        /// <param name="disposing">true to release managed resources</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FontDisplay));
            this.button1 = new Button();
            this.SuspendLayout();
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // FontDisplay
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.button1);
            this.Name = "FontDisplay";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Gets/sets the font in use
        /// </summary>
        public Font DisplayFont
        {
            get
            {
                // Reading while no font is set stores the default through the setter, so a plain
                // read can redraw, resize and raise DisplayFontChanged.
                if (drawFont == null)
                    DisplayFont = SystemFonts.DefaultFont;
                return drawFont;
            }
            set
            {
                // Compared by reference, so assigning a different but equal Font still redraws,
                // resizes and raises the event.
                if (ReferenceEquals(drawFont, value))
                    return;
                drawFont = value;
                Invalidate(); // cause a redraw
                // The field keeps null; only the height measurement falls back to the default
                // font.
                if (value == null)
                    value = SystemFonts.DefaultFont;
                int height = TextRenderer.MeasureText("abc", value).Height;
                // The height never drops below 22 pixels, whatever the font measures.
                if (height < 22) // need space to show '...' button.
                    height = 22;
                this.Height = height;

                OnDisplayFontChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Event to allow other objects to react to changes in the display font.
        /// </summary>
        public event EventHandler DisplayFontChanged;

        /// <summary>
        /// The DisplayFontChanged event
        /// </summary>
        /// <param name="e">The event arguments</param>
        protected virtual void OnDisplayFontChanged(EventArgs e)
        {
            if (DisplayFontChanged != null)
                DisplayFontChanged(this, e);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Font newFont = MineTro.Utils.Drawing.Font.GetFont(DisplayFont);
            // A null result leaves the current font unchanged.
            if (newFont != null)
                DisplayFont = newFont;
        }

        /// <summary>
        /// Paints the values onto the FontDisplay.
        /// Enforces flickerless display (if double buffering supported).
        /// </summary>
        /// <param name="e">The painting parameters</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e); // do standard painting (backcolor etc) first

            // The button is docked right, so its left edge less 2 leaves a 2-pixel gap before the
            // text box.
            int inset = this.button1.Location.X - 2;

            // Height - 1 because DrawRectangle draws one pixel past the given height.
            e.Graphics.DrawRectangle(System.Drawing.Pens.DarkGray, new System.Drawing.Rectangle(0, 0, inset, Height - 1));

            string fontText = DisplayFont.Name + ", " + DisplayFont.SizeInPoints;

            e.Graphics.DrawString(fontText, DisplayFont, System.Drawing.Brushes.Black,
                new System.Drawing.RectangleF(1, 1, inset - 2, Height - 2));
        }

    }
}
