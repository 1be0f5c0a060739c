/*
 * Holds a piece of rich text as a map graphic and keeps its size in step with that text. Replacing
 * the text re-hooks its change event and fires the handler at once. On each change, the branch
 * re-lays itself out when this is its enclosed text area. Any other text area that has a branch
 * takes the unwrapped size of its text. The two sizing methods add up measured line sizes, one
 * unwrapped and one wrapped to a given width.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using MineTro.Utils;

namespace MineTro.Data.Graphics
{
    /// <summary>
    /// A graphic holding rich text: a branch's label, an outline number or a text attachment.
    /// A branch's label is laid out by the branch; other text areas take the size of their text.
    /// </summary>
    public class NMTextArea : NMGraphic
    {
        /// <summary>
        /// Created lazily through the Text setter, so the change handler is always attached before
        /// the text is handed out.
        /// </summary>
        private NMRichText _text;

        public NMTextArea() : this(RectangleF.Empty)
        {
        }

        public NMTextArea(RectangleF bounds) : base(bounds)
        {
            // The NMGraphic default draws a stroke; text areas start without an outline.
            DrawsStroke = false;
        }

        public override GRAPHIC_CLASS GraphicClass
        {
            get { return GRAPHIC_CLASS.TEXT; }
        }

        public override NMMapBranch Branch
        {
            get { return base.Branch; }
            internal set
            {
                // The text's owner follows the branch so the two stay in step when the area is
                // moved to another branch.
                base.Branch = value;
                if (_text != null) _text.Owner = value;
            }
        }

        public NMRichText Text
        {
            get
            {
                // Going through the setter rather than the field hooks TextChanged and sizes the
                // area for the new empty text.
                if (_text == null) Text = new NMRichText(Branch);
                return _text;
            }
            set
            {
                // Unhooks the old text first so its later edits no longer resize this area.
                if (_text != null) _text.TextChanged -= _text_TextChanged;
                _text = value ?? new NMRichText(Branch);
                if (Branch != null) _text.Owner = Branch;
                _text.TextChanged += _text_TextChanged;
                // Fired by hand so layout or size follows the newly assigned text at once, not
                // only after its next edit.
                _text_TextChanged(this, new GenericEventArgs<NMRichText>(_text));
            }
        }

        private void _text_TextChanged(object sender, GenericEventArgs<NMRichText> e)
        {
            // With no branch, the size is left as it is.
            if (Branch != null && Branch.EnclosedTextArea == this)
                Branch.EnclosedText_Changed();
            else if (Branch != null)
                Size = GetSizeForText();
            if (TextChanged != null) TextChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<NMRichText>> TextChanged;

        /// <summary>The size of the text laid out without wrapping.</summary>
        public SizeF GetSizeForText()
        {
            float width = 0, height = 0;
            foreach (SizeF line in Text.MeasureLines())
            {
                width = Math.Max(width, line.Width);
                height += line.Height;
            }
            // Example: lines measuring 40.3×12 and 25×12 give Ceiling(40.3)+2 = 43 wide and 24
            // high; the 2 matches the margin RequiredSize takes off.
            return new SizeF((float)Math.Ceiling(width) + 2f, (float)Math.Ceiling(height));
        }

        /// <summary>The size of the text wrapped to the given width.</summary>
        public SizeF RequiredSize(float width)
        {
            float used = 0, height = 0;
            // Clamped to 1 so a width of 2 or less cannot divide by zero or go negative.
            float inner = Math.Max(1f, width - 2f);
            foreach (SizeF line in Text.MeasureLines())
            {
                // An empty line still counts as one row. Example: width 22 gives inner 20, and a
                // 45×12 line needs Ceiling(2.25) = 3 rows, so it adds 36 to the height and 20 to
                // the used width.
                int rows = Math.Max(1, (int)Math.Ceiling(line.Width / inner));
                used = Math.Max(used, Math.Min(line.Width, inner));
                height += rows * line.Height;
            }
            return new SizeF((float)Math.Ceiling(used) + 2f, (float)Math.Ceiling(height));
        }

        /// <summary>True while the text fits unwrapped within the branch's maximum text width.</summary>
        public bool IsHorizontallyResizable()
        {
            // Without a branch there is no limit, so the area always counts as resizable.
            return Branch == null || GetSizeForText().Width <= Branch.TextMaxWidth;
        }

        public override void WriteAdditionalXmlData(XmlWriter writer)
        {
            Text.WriteXml(writer);
        }

        public override void ReadXml(XPathNavigator navigator)
        {
            // The base reads the shared graphic fields; the rich text sits beside them inside the
            // NMGraphic element.
            base.ReadXml(navigator);
            XPathNavigator node = navigator.SelectSingleNode("NMGraphic/richText");
            if (node != null)
            {
                NMRichText text = new NMRichText(Branch);
                text.ReadXml(node);
                // If there is no richText element, the current text is kept.
                Text = text;
            }
        }
    }
}
