/*
 * A rich-text editing control on a zoomable scroll view: it holds a Document, hands layout, hit
 * testing and painting to an IDocumentUI, and keeps the selection as two Position objects, an
 * anchor and a leading end. Keyboard, mouse, multi-click, drag and drop and clipboard input all
 * end in Select, the SelectionAnchor/SelectionLeading setters or ReplaceSelection, and edits go to
 * the document. The document reports changes back through HDocumentChanged, which repaints the
 * dirty area, resizes the scroll range and raises the content and selection events. A current text
 * style follows the selection start, is used for newly typed or pasted text, and is merged with
 * every style applied through the formatting properties. Values move between control pixels and
 * zoomed client units through ToControl and ToClient, and a timer started once the window exists
 * makes the caret blink.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using PowerGui.Controls;
using PowerGui.Properties;
using PowerGui.Text;
using PowerGui.Utils;



namespace PowerGui.Text {

    /// <summary>
    /// Implements IEditTarget so generic edit commands can reach the view; its Delete member only
    /// forwards to SelectionDelete.
    /// </summary>
    public class TextView : ScrollView, IEditTarget {

        #region Init and Destroy

        public TextView() {
            BackColor = SystemColors.Window;
            HorizontalAlignment = Alignment.Left;
            VerticalAlignment = Alignment.Top;

            // The layout object must exist before Document is assigned below, because the Document
            // setter writes the new document into _docUI.
            _docUI = new DocumentUI(PowerGui.Text.DocumentUI.GetSource(this));
            _docUI.DocumentChanged += new EventHandler<DocumentUIEventArgs>(HDocumentChanged);

            // A WinForms timer raises Tick on the UI thread; it stays off until OnCreateControl
            // turns it on, and 500 ms matches the CaretPeriod default of .5 seconds.
            _caretTimer = new System.Windows.Forms.Timer();
            _caretTimer.Interval = 500;
            // Each tick flips visibility, but the CaretVisible setter forces false without focus
            // or with a non-empty selection, so only an empty selection in a focused view blinks.
            _caretTimer.Tick += delegate(object sender, EventArgs e) {
                                    CaretVisible = !CaretVisible;
                                };
            Cursor = Cursors.IBeam;
            IsMouseScroll = false;
            IsKeyNavigate = false;

            // At this point _currentTextStyle is still null, so the overridden Font getter falls
            // back to base.Font and the default style is built from the control's own font.
            _defaultStyle = new TextStyle(Font).ToHashtable();
            _currentTextStyle = new ReadonlyHashtable();
            // Set returns the table to keep, so its result is assigned back rather than relying on
            // the call to change the empty table.
            _currentTextStyle = _currentTextStyle.Set(_defaultStyle);

            // Assigned through the property, not the field, so the setter builds both selection
            // positions at offset 0, takes the current style from the first style run and raises
            // the change events.
            Document = new Document(_defaultStyle, null);
            AllowDrop = true;
            // The counter watches this control's mouse input and reports completed multi-clicks to
            // clickCounter_Clicked, which turns them into word or line selections.
            _clickCounter = new ClickCounter();
            _clickCounter.Control = this;
            _clickCounter.Clicked += new EventHandler<ClickEventArgs>(clickCounter_Clicked);
        }

        protected override void OnCreateControl() {
            base.OnCreateControl();
            // Blinking starts only once the window handle exists, so a view that is never shown
            // never ticks.
            _caretTimer.Enabled = true;
        }

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if (disposing) {
                Document = null;
                if (_docUI != null) {
                    // The handler is detached before the layout object is disposed so it keeps no
                    // reference back to this view.
                    _docUI.DocumentChanged -= new EventHandler<DocumentUIEventArgs>(HDocumentChanged);
                    _docUI.Dispose();
                }
                _docUI = null;
                _caretTimer.Dispose();
                _clickCounter.Dispose();
            }
        }

        #endregion


        #region Document and Document event

        /// <summary>
        /// Raised when a different Document object is assigned; DocumentContentChanged below is
        /// raised for edits inside the current one, and both also raise TextChanged.
        /// </summary>
        public event EventHandler DocumentChanged;
        public event EventHandler DocumentContentChanged;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual IDictionary DefaultStyle {
            get { return _defaultStyle; }
            set { _defaultStyle = value; }
        }

        /// <summary>
        /// Reading flattens the document to plain text; writing replaces the whole document with a
        /// new one in DefaultStyle, which resets the selection to offset 0 and raises
        /// DocumentChanged.
        /// </summary>
        public override string Text {
            get { return Document.ToString(); }
            set { Document = new Document(_defaultStyle, null, value); }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual Document Document {
            get { return _document; }
            set {
                // Assignments during or after disposal are ignored, so Dispose leaves the document
                // in place.
                if (IsDisposed || Disposing) {
                    return;
                }
                if (value == null) {
                    value = new Document(_defaultStyle, null);
                }
                // Reassigning the same object does nothing, so no change events fire and the
                // selection is kept.
                if (ReferenceEquals(_document, value))
                    return;
                _document = value;
                _docUI.Document = value;
                // The hovered link and its tooltip belong to the old document's offsets, so they
                // are cleared first.
                MouseHoveredLink = null;
                // Lays out the new document at the current line width and recomputes the scroll
                // range before positions are created.
                OnLineWidthChanged();
                if (_document == null) {
                    _selectionAnchor = _selectionLeading = null;
                } else {
                    // Anchor and leading are two distinct Position objects at offset 0, so the
                    // selection starts empty at the beginning of the new document.
                    _selectionAnchor = _document.CreatePosition(0);
                    _selectionLeading = _document.CreatePosition(0);
                }

                // The current style is taken from the attributes of the document's first
                // text-style run, so typing into a fresh document uses that style.
                _currentTextStyle = _document.TextStyle[0].Attributes;
                OnDocumentChanged(EventArgs.Empty);
                OnSelectionChanged(EventArgs.Empty);
                // Reports a selection offset change only if the offsets differ from the last
                // reported ones, e.g. from 12..12 in the old document to 0..0.
                CheckNewSelectionOffset();
            }
        }

        protected virtual void OnDocumentChanged(EventArgs e) {
            if (DocumentChanged != null)
                DocumentChanged(this, e);
            OnTextChanged(e);
        }

        protected virtual void OnDocumentContentChanged(DocumentEventArgs e) {
            if (DocumentContentChanged != null)
                DocumentContentChanged(this, e);
            OnTextChanged(e);
        }

        void HDocumentChanged(object sender, DocumentUIEventArgs e) {
            // The dirty rectangle arrives in client units; it is converted to control pixels and
            // widened by one pixel on each side so rounding at the edges leaves no stale pixels.
            RectangleF dirty = e.Dirty;
            Rectangle clientDirty = ToControl(dirty);
            clientDirty.Inflate(1, 1);
            Invalidate(clientDirty);
            // An edit can add or remove lines, so the scroll range is recomputed on every layout
            // change.
            UpdateHeight();
            // DocumentEvent is null when only layout changed, so content and selection events fire
            // only for real edits.
            if (e.DocumentEvent != null) {
                DocumentEventArgs de = e.DocumentEvent;
                OnDocumentContentChanged(de);
                // Selection events fire only when the edited range [Offset, Offset + LengthBefore)
                // overlaps the selection: with selection 5..10 an edit removing 3 chars at 8 fires
                // (5 < 11 and 10 > 8), but an edit at 10 does not (10 > 10 fails).
                if (SelectionStart < de.Offset + de.LengthBefore && SelectionEnd > de.Offset) {
                    OnSelectionChanged(EventArgs.Empty);
                }
                CheckNewSelectionOffset();
            }
        }

        #endregion


        #region TextView size and preferred size

        /// <summary>
        /// proposedSize is ignored: the result is the document's preferred size converted to
        /// control pixels plus 4 pixels in each dimension.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize) {
            SizeF docSize = _docUI.DocumentPreferredSize;
            Size docSizeInControl = ToControl(docSize);
            docSizeInControl.Width += 4;
            docSizeInControl.Height += 4;
            return docSizeInControl;
        }

        protected void UpdateHeight() {
            // The scroll range follows the laid-out document size rounded up, e.g. 120.2 x 300.7
            // becomes 121 x 301.
            AutoScrollMinSize = Size.Ceiling(_docUI.DocumentSize);
        }

        #endregion


        #region WordWrap and LayOut

        /// <summary>
        /// Null restores the default layout object; otherwise the old one is detached, the new one
        /// gets the current document, the old WordWrap value and the current LineWidth, then the
        /// scroll range and display are refreshed.
        /// </summary>
        protected IDocumentUI DocumentUI {
            get { return _docUI; }
            set {
                if (value == null) {
                    value = new DocumentUI(PowerGui.Text.DocumentUI.GetSource(this));
                }
                if (_docUI == value)
                    return;
                IDocumentUI oldUI = _docUI;
                _docUI.DocumentChanged -= new EventHandler<DocumentUIEventArgs>(HDocumentChanged);
                _docUI = value;
                _docUI.Document = Document;
                _docUI.DocumentChanged += new EventHandler<DocumentUIEventArgs>(HDocumentChanged);
                _docUI.WordWrap = oldUI.WordWrap;
                _docUI.LineWidth = LineWidth;
                UpdateHeight();
                Invalidate();
            }
        }

        [DefaultValue(true)]
        public bool WordWrap {
            get { return _docUI.WordWrap; }
            set {
                bool old = WordWrap;
                _docUI.WordWrap = value;
                if (WordWrap == old)
                    return;
                UpdateHeight();
                Invalidate();
            }
        }

        [DefaultValue(false)]
        public virtual bool ReadOnly {
            get { return readOnly; }
            set {
                if (readOnly == value)
                    return;
                readOnly = value;
                InvalidateCaret();
            }
        }

        /// <summary>
        /// Reading converts the display rectangle's pixel width into client units, the 1-pixel
        /// height serving only to make a size for the conversion.
        /// </summary>
        public virtual float LineWidth {
            get {
                Size vsize = new Size(DisplayRectangle.Width, 1);
                SizeF v = ToClient(vsize);
                return v.Width;
            }
            // Resizes the whole control so its display area equals value in client units while
            // keeping the non-display margin: Width 300 with a 283-pixel display area gives rem
            // 17, and a value converting to 400 pixels sets Width to 417.
            set {
                int rem = this.Width - DisplayRectangle.Width;
                int cdis = ToControl(new SizeF(value, 1)).Width;
                this.Width = cdis + rem;
            }
        }

        /// <summary>
        /// The stored Zoom is compared after assignment, not the requested value, so relayout
        /// happens only when the effective zoom changed.
        /// </summary>
        public override float Zoom {
            set {
                float oldZoom = Zoom;
                base.Zoom = value;
                if (oldZoom != Zoom)
                    OnLineWidthChanged();
            }
        }

        /// <summary>
        /// Keeps the text at the top of the view in place across a relayout by remembering the top
        /// offset and its distance from the scroll position, then restoring that distance: char top
        /// 120 and scroll Y 115 give dis -5, and if the char moves to 180 the view scrolls to 175.
        /// </summary>
        protected virtual void OnLineWidthChanged() {
            if (_document == null) {
                return;
            }
            // The control's origin converted to client units is the top-left visible point, so
            // this finds the offset shown at the top of the view.
            int offset = HitTest(ToClient(new Point()));
            float dis = AutoScrollPosition.Y - GetOffsetLocation(offset).NextChar.Y;
            _docUI.LineWidth = LineWidth;
            UpdateHeight();
            Invalidate();
            AutoScrollPosition = new PointF(0, GetOffsetLocation(offset).NextChar.Y + dis);
        }

        /// <summary>
        /// Size and layout changes both alter DisplayRectangle, and with it LineWidth, so each
        /// forces the document to be laid out again.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e) {
            base.OnSizeChanged(e);
            OnLineWidthChanged();
        }

        protected override void OnLayout(LayoutEventArgs levent) {
            base.OnLayout(levent);
            OnLineWidthChanged();
        }

        #endregion


        #region Selection and SelectionEvent

        public event EventHandler SelectionChanged;

        /// <summary>
        /// Stores the vertical middle of the caret cell at offset; MoveKeys starts Up, Down and
        /// page moves from this point, so the horizontal position comes from here.
        /// </summary>
        void SetLeadingLocation(int offset) {
            TextView.NextBound p = GetOffsetLocation(offset);
            clientLeadingPoint = new PointF(p.NextChar.X, p.NextChar.Y + p.NextChar.Height/2.0f);
        }

        /// <summary>
        /// The anchor may lie after the leading end for a backward selection, so End, Start and
        /// Length are derived from both offsets; each returns 0 without a document.
        /// </summary>
        public int SelectionEnd {
            get {
                if (_document == null) {
                    return 0;
                }
                int apos = SelectionAnchor.Offset;
                int lpos = SelectionLeading.Offset;
                if (apos > lpos)
                    return apos;
                return lpos;
            }
        }

        public int SelectionStart {
            get {
                if (_document == null) {
                    return 0;
                }
                int apos = SelectionAnchor.Offset;
                int lpos = SelectionLeading.Offset;
                if (apos < lpos)
                    return apos;
                return lpos;
            }
        }

        public int SelectionLength {
            get {
                if (_document == null) {
                    return 0;
                }
                int apos = SelectionAnchor.Offset;
                int lpos = SelectionLeading.Offset;
                if (apos > lpos)
                    return apos - lpos;
                return lpos - apos;
            }
        }

        /// <summary>
        /// Start and end are each clamped into [0, Length] and a negative len gives a backward
        /// selection: with Length 10, Select(8, 5) sets anchor 8 and leading 10, and Select(5, -3)
        /// sets anchor 5 and leading 2.
        /// </summary>
        public void Select(int start, int len) {
            if (_document == null) {
                return;
            }
            int s = start;
            int e = start + len;
            s = (s < 0 ? 0 : (s > _document.Length ? _document.Length : s));
            e = (e < 0 ? 0 : (e > _document.Length ? _document.Length : e));
            // An unclamped start equal to Length uses the document's LastPosition instead of a new
            // position at that offset.
            Position p = (start == _document.Length) ? _document.LastPosition : _document.CreatePosition(s);
            SelectionAnchor = p;
            // Setting the anchor already collapses the leading end onto it, so a zero length needs
            // no second assignment.
            if (len == 0)
                return;
            p = _document.CreatePosition(e);
            SelectionLeading = p;
        }

        public void SelectWordAtOffset(int offset) {
            if (_document == null) {
                return;
            }
            // Asks the layout object for the word boundary before and after offset and selects the
            // span between them.
            int spos = _docUI.NextOffset(offset, false, ScriptMove.Word);
            int epos = _docUI.NextOffset(offset, true, ScriptMove.Word);
            Select(spos, epos - spos);
        }

        public void SelectLineAtOffset(int offset) {
            if (_document == null) {
                return;
            }
            // Selects the text of the logical line containing offset, from the line's start offset
            // for the length GetLine returns.
            int i = _document.Text.GetLineIndex(offset);
            int spos = _document.Text.GetLineOffset(i);
            int epos = spos + _document.Text.GetLine(i).Length;
            Select(spos, epos - spos);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual Position SelectionAnchor {
            get { return _selectionAnchor; }
            set {
                if (_document == null || value == null) {
                    return;
                }
                InvalidateSelection();
                _selectionAnchor = value;
                ScrollToVisible(GetCaretBounds(_selectionAnchor.Offset));
                SelectionLeading = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual Position SelectionLeading {
            get { return _selectionLeading; }
            set {
                if (_document == null || value == null) {
                    return;
                }
                if (_selectionLeading != null && _selectionLeading.Equals(value)) {
                    return;
                }
                if (CaretVisible)
                    InvalidateCaret();
                InvalidateSelection();
                // This is an ugly little lock to prevent the caret from
                // blinking when moved quickly through text.
                bool wasEnabled = _caretTimer.Enabled;
                // Re-enabling a stopped WinForms timer restarts its interval, so a full period
                // passes before the next blink after each move.
                _caretTimer.Enabled = false;
                _selectionLeading = value;
                ScrollToVisible(GetCaretBounds(_selectionLeading.Offset));
                // The current style is read at SelectionStart, the lower end, not at the leading
                // offset, so a backward selection uses the style at its start too.
                _currentTextStyle = _document.TextStyle.GetAttributes(SelectionStart).Attributes;
                SetLeadingLocation(value.Offset);
                InvalidateSelection();
                if (wasEnabled) {
                    _caretTimer.Enabled = true;
                }
                // The CaretVisible setter still forces false for a non-empty selection or an
                // unfocused view, so this only shows the caret where it may appear.
                CaretVisible = true;
                if (_caretVisible)
                    InvalidateCaret();
                OnSelectionChanged(EventArgs.Empty);
                CheckNewSelectionOffset();
            }
        }

        protected virtual void OnSelectionChanged(EventArgs e) {
            if (SelectionChanged != null)
                SelectionChanged(this, e);
        }

        #endregion


        #region Selection changed offset check

        /// <summary>
        /// Compares the current anchor and leading offsets with the last reported pair and raises
        /// SelectionOffsetChanged with old and new ranges only when either differs; a missing
        /// position counts as offset 0.
        /// </summary>
        void CheckNewSelectionOffset() {
            int sao = SelectionAnchor == null ? 0 : SelectionAnchor.Offset;
            int slo = SelectionLeading == null ? 0 : SelectionLeading.Offset;
            if (sao == _oldSelectionAnchorOffset && slo == _oldSelectionLeadingOffset)
                return;
            // The old values start at -1, so the first check after construction always reports,
            // with an old range of -1..-1.
            Range os = new Range(_oldSelectionAnchorOffset, _oldSelectionLeadingOffset);
            Range ns = new Range(sao, slo);
            OnSelectionOffsetChanged(new ChangedEventArgs<Range>(os, ns));
            _oldSelectionAnchorOffset = sao;
            _oldSelectionLeadingOffset = slo;
        }

        protected virtual void OnSelectionOffsetChanged(ChangedEventArgs<Range> e) {
            if (SelectionOffsetChanged != null)
                SelectionOffsetChanged(this, e);
        }

        public event EventHandler<ChangedEventArgs<Range>> SelectionOffsetChanged;

        #endregion



        #region Text style and paragraph style

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ReadonlyHashtable CurrentTextStyle {
            get {
                if (_currentTextStyle == null)
                    return new ReadonlyHashtable();
                return _currentTextStyle;
            }
            set {
                _currentTextStyle = value;
                if (SelectionLength > 0) {
                    _document.SetTextStyles(SelectionStart, SelectionLength, _currentTextStyle);
                }
                OnSelectionChanged(EventArgs.Empty);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ReadonlyHashtable CurrentLineStyle {
            get { return _document.LineStyle.GetAttributes(_document.Text.GetLineIndex(SelectionStart)).Attributes; }
            set { _document.SetLineStyles(SelectionStart, SelectionLength, value); }
        }

        #endregion


        #region Appearance

        /// <summary>
        /// Repaints only when focused, because an unfocused view paints the selection with a
        /// translucent form of this color computed at paint time.
        /// </summary>
        public Color HighlightColor {
            get { return highLightColor; }
            set {
                if (highLightColor.Equals(value))
                    return;
                highLightColor = value;
                if (ContainsFocus)
                    InvalidateSelection();
            }
        }

        [DefaultValue(false)]
        public bool HideSelection {
            get { return hideSelection; }
            set {
                if (hideSelection == value)
                    return;
                hideSelection = value;
                if (!ContainsFocus)
                    InvalidateSelection();
            }
        }

        [DefaultValue(true)]
        public bool CaretVisible {
            get { return _caretVisible; }
            set {
                if (!Focused || _document == null || !ContainsFocus) {
                    value = false;
                }
                if (SelectionAnchor.Offset != SelectionLeading.Offset) {
                    value = false;
                }
                if (_caretVisible == value)
                    return;
                if (_caretVisible)
                    InvalidateCaret();
                _caretVisible = value;
                if (_caretVisible)
                    InvalidateCaret();
            }
        }

        [DefaultValue(.5)]
        public double CaretPeriod {
            get { return _caretTimer.Interval*.001; }
            set {
                int v = (int)(value*1000);
                if (v < 50)
                    v = 50;
                _caretTimer.Interval = v;
            }
        }

        #endregion


        #region Geomerty of character and caret

        /// <summary>
        /// The point is rounded to whole client units before hit testing; the result is -1 without
        /// a document.
        /// </summary>
        public int HitTest(PointF clientPoint) {
            return HitTest(System.Drawing.Point.Round(clientPoint));
        }

        public int HitTest(System.Drawing.Point clientPoint) {
            if (_document == null) {
                return -1;
            }
            return _docUI.HitTest(clientPoint);
        }

        /// <summary>
        /// Returns the rectangle of the character cell at offset and of the line holding it, both
        /// in client units.
        /// </summary>
        public TextView.NextBound GetOffsetLocation(int offset) {
            RectangleF nextChar, nextLine;
            _docUI.GetNextChar(offset, out nextChar, out nextLine);
            return new TextView.NextBound(nextChar, nextLine);
        }

        /// <summary>
        /// Returns the first offset and length of the laid-out line containing offset.
        /// </summary>
        public void GetOffsetLocation(int offset, out int firstOffset, out int len) {
            _docUI.GetLineInfo(offset, out firstOffset, out len);
        }

        public RectangleF GetCaretBounds() {
            return GetCaretBounds(SelectionLeading.Offset);
        }

        /// <summary>
        /// The caret is a rectangle one client unit wide at the left edge of the character cell, as
        /// tall as that cell; an empty rectangle is returned without a document.
        /// </summary>
        public RectangleF GetCaretBounds(int offset) {
            if (_document == null) {
                return new Rectangle();
            }
            TextView.NextBound nb = GetOffsetLocation(offset);
            return new RectangleF(nb.NextChar.X, nb.NextChar.Y, 1.0f, nb.NextChar.Height);
        }

        #endregion


        #region Selection Region

        /// <summary>
        /// A Graphics is created only to measure the selection shape; its PageUnit is copied from
        /// the view so the region matches painted units, and it is disposed before returning.
        /// </summary>
        public TextSelectionArea GetSelectionRegion() {
            using (Graphics g = CreateGraphics()) {
                g.PageUnit = PageUnit;
                PaintUIEventArg pe = new PaintUIEventArg(g, new RectangleF(), SelectionStart, SelectionEnd);
                TextSelectionArea area = _docUI.GetSelectionRegion(pe);
                return area;
            }
        }

        public bool IsInSelection(PointF clientPoint) {
            return GetSelectionRegion().Contains(clientPoint);
        }

        public bool IsMouseHoverSelection() {
            // The mouse position goes from screen to control pixels and then to client units
            // before testing.
            return IsInSelection(ToClient(PointToClient(Control.MousePosition)));
        }

        #endregion


        #region Access to Document

        /// <summary>
        /// Gets the specified subdocument or document part.
        /// </summary>
        /// <returns>A subdocument.</returns>
        public Document Selection() {
            if (_document == null) {
                return null;
            }
            return _document.Subdocument(SelectionStart, SelectionLength);
        }

        /// <summary>
        /// Copies the style with FontFamily and EmSize replaced by the resolved ActualFamily name
        /// and ActualEmSize, so inserted text carries explicit font values whatever the dictionary
        /// held for them.
        /// </summary>
        Hashtable GetSafeTextStyle(IDictionary dict) {
            TextStyle oldTs = new TextStyle(dict);
            oldTs.FontFamily = oldTs.ActualFamily.Name;
            oldTs.EmSize = oldTs.ActualEmSize;
            return oldTs.ToHashtable();
        }


        /// <summary>
        /// 用给定文本替换选中范围的内容。
        /// </summary>
        public void ReplaceSelection(string text) {
            if (_document == null || ReadOnly) {
                return;
            }
            Document doc = null;
            // Null or empty text leaves doc null, and replacing with null deletes the selected
            // range.
            if (text != null && text != "") {
                doc = new Document(GetSafeTextStyle(CurrentTextStyle), CurrentLineStyle, text);
            }
            ReplaceSelection(doc);
        }

        /// <summary>
        /// 用给定文档图片替换选中范围的内容。
        /// </summary>
        public void ReplaceSelection(DocumentGraphic dg) {
            if (dg == null) {
                return;
            }
            // A graphic is inserted as a one-character document holding U+FFFC, the object
            // replacement character, with the graphic attached at offset 0.
            Document doc = new Document(GetSafeTextStyle(CurrentTextStyle), CurrentLineStyle, new string('\uFFFC', 1));
            doc.SetGraphic(0, dg);
            ReplaceSelection(doc);
        }

        /// <summary>
        /// 用给定文档替换选中范围的内容。
        /// </summary>
        public void ReplaceSelection(Document doc) {
            // A null doc only removes the range. The selection is not set here: where the caret
            // ends up comes from how the document treats the existing Position objects during
            // Replace.
            if (_document == null || ReadOnly) {
                return;
            }

            int apos = SelectionAnchor.Offset;
            int lpos = SelectionLeading.Offset;
            int tmp;
            if (lpos < apos) {
                tmp = apos;
                apos = lpos;
                lpos = tmp;
            }
            int length = lpos - apos;
            _document.Replace(apos, length, doc);
            ScrollToVisible(GetCaretBounds());
        }

        #endregion


        #region Find and Replace

        /// <summary>
        /// 查找文本，并返回起始位置
        /// </summary>
        /// <param name="options"></param>
        /// <param name="text">要查找匹配项的文本。</param>
        public int Find(string text, RichTextBoxFinds options) {
            if (_document == null || text == null || text == "") {
                return -1;
            }
            bool forward = (options & RichTextBoxFinds.Reverse) == 0;
            bool matchCase = (options & RichTextBoxFinds.MatchCase) != 0;
            // The third argument is ignoreCase, so without MatchCase the comparison ignores case.
            bool sameasselection = string.Compare(Selection().ToString(), text, !matchCase) == 0;
            int start = forward ? SelectionStart : SelectionEnd;
            if (sameasselection)
                start += forward ? 1 : -2;
            FindOption fo = new FindOption(start);
            fo.Forward = forward;
            fo.WholeWord = (options & RichTextBoxFinds.WholeWord) != 0;
            fo.MatchCase = matchCase;
            // The match is selected unless NoHighlight is set.
            return Find(text, fo, (options & RichTextBoxFinds.NoHighlight) != RichTextBoxFinds.NoHighlight);
        }

        /// <summary>
        /// 查找匹配的字符串使用指定的参数。
        /// </summary>
        public virtual int Find(string text, FindOption option, bool select) {
            if (_document == null || text == null || text == "") {
                return -1;
            }
            int ret = _document.Text.Find(text, option);

            if (ret > -1) {
                if (select) {
                    Select(ret, text.Length);
                }
            }
            return ret;
        }

        #endregion


        #region Invalidate

        /// <summary>
        /// Repaints the band covering the selection; an empty selection is skipped because the
        /// caret is repainted separately.
        /// </summary>
        public void InvalidateSelection() {
            if (_document == null || SelectionAnchor == null || SelectionLeading == null) {
                return;
            }
            int apos = SelectionAnchor.Offset;
            int lpos = SelectionLeading.Offset;
            if (apos == lpos)
                return;
            InvalidateRange(apos, lpos);
        }

        /// <summary>
        /// Negative offsets are clamped to 0 and the pair is put in order, but an offset past the
        /// document length throws ArgumentOutOfRangeException.
        /// </summary>
        public void InvalidateRange(int pos0, int pos1) {
            if (_document == null) {
                return;
            }
            if (pos0 < 0)
                pos0 = 0;
            if (pos1 < 0)
                pos1 = 0;
            if (pos0 > pos1) {
                int tmp = pos0;
                pos0 = pos1;
                pos1 = tmp;
            }
            if (pos0 > _document.Length || pos1 > _document.Length)
                throw new ArgumentOutOfRangeException();
            TextView.NextBound nb0 = GetOffsetLocation(pos0);
            TextView.NextBound nb1 = GetOffsetLocation(pos1);
            // The band spans from the top of pos0's line to the bottom of pos1's line and, after
            // conversion, the full control width from X 0.
            RectangleF ri =
                new RectangleF(0, nb0.NextLine.Y, Width, nb1.NextLine.Bottom - nb0.NextLine.Y);
            ri.Inflate(1, 1);
            Rectangle ir = ToControl(ri);
            ir.X = 0;
            ir.Width = Width;
            Invalidate(ir);
        }

        /// <summary>
        /// Repaints from the top of offset's line to the bottom of the control; out-of-range
        /// offsets are ignored.
        /// </summary>
        public void InvalidateFrom(int offset) {
            if (_document == null) {
                return;
            }
            if (offset < 0 || offset > _document.Length)
                return;
            TextView.NextBound nl = GetOffsetLocation(offset);
            PointF lp = nl.NextLine.Location;
            Point dp = ToControl(new PointF(0, lp.Y));
            // A line top above the visible area converts to a negative Y, so the whole control is
            // repainted instead.
            if (dp.Y >= 0) {
                Rectangle r = new Rectangle(0, dp.Y, Width, Height);
                Invalidate(r);
            } else {
                Invalidate();
            }
        }

        /// <summary>
        /// Repaints the caret at the leading end, where the caret is drawn.
        /// </summary>
        void InvalidateCaret() {
            if (_document == null) {
                return;
            }
            InvalidateCaret(SelectionLeading.Offset);
        }

        void InvalidateCaret(int offset) {
            if (_document == null) {
                return;
            }
            RectangleF ri = GetCaretBounds(offset);
            ri.Inflate(1, 1);
            Rectangle ir = ToControl(ri);
            Invalidate(ir);
        }

        #endregion

        #region Define

        /// <summary>
        /// Mutable holder for the two rectangles GetOffsetLocation returns: the character cell at
        /// an offset and the line containing it.
        /// </summary>
        public class NextBound {
            public RectangleF NextChar;
            public RectangleF NextLine;

            public NextBound(RectangleF rChar, RectangleF rLine) {
                NextChar = rChar;
                NextLine = rLine;
            }
        }

        #endregion

        #region Paint

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);

            // The clip rectangle is converted to client units so the layout object paints only
            // what is needed.
            RectangleF r = ToClient(e.ClipRectangle);
            if (Document == null) {
                return;
            }

            Color hlcolor = HighlightColor;
            int apos = SelectionAnchor.Offset;
            int lpos = SelectionLeading.Offset;
            if (HideSelection && !ContainsFocus) {
                // -1 for both ends means no selection is painted while HideSelection is set and
                // the view has no focus.
                apos = lpos = -1;
            }
            if (!ContainsFocus) {
                // Without focus the highlight is drawn with alpha 96 of 255, about 38 percent
                // opacity.
                hlcolor = Color.FromArgb(96, hlcolor);
            }
            PaintUIEventArg peua = new PaintUIEventArg(e.Graphics, r, apos, lpos, hlcolor);
            _docUI.Paint(peua);
            // Both the caret and the drop indicator are one-pixel black lines along the left edge
            // of their character cell; the drop indicator shows while DropOffset is not -1.
            if (_caretVisible) {
                RectangleF caret = GetCaretBounds();
                e.Graphics.DrawLine(Pens.Black, caret.Location, new PointF(caret.X, caret.Bottom));
            }
            if (_dropOffset > -1) {
                RectangleF caret = GetCaretBounds(_dropOffset);
                e.Graphics.DrawLine(Pens.Black, caret.Location, new PointF(caret.X, caret.Bottom));
            }

            // The draw cache is disposed after each paint, so cached drawing objects last for one
            // paint pass.
            if (_docUI is DocumentUI) {
                ((DocumentUI)_docUI).DrawCache.Dispose();
            }
        }

        #endregion

        #region ContextMenu

        /// <summary>
        /// Places the menu at the bottom-left of the visible part of the caret, or at the center of
        /// the display area when the caret is scrolled out, e.g. (100, 50) for a display area at
        /// 0,0 sized 200 x 100.
        /// </summary>
        public virtual Point ContextMenuDefaultLocation {
            get {
                Point menuLocation;
                Rectangle caret = ToControl(GetCaretBounds());
                Rectangle displayRectangle = DisplayRectangle;
                if (caret.IntersectsWith(displayRectangle)) {
                    caret.Intersect(displayRectangle);
                    menuLocation = new Point(caret.X, caret.Bottom);
                } else {
                    //if no part of the caret is visible, show the menu in the center of the control
                    menuLocation = new Point(displayRectangle.X + displayRectangle.Width / 2, displayRectangle.Y + displayRectangle.Height / 2);
                }
                return menuLocation;
            }
        }

        /// <summary>
        /// Raised for right clicks and the Apps key; this class builds no menu itself.
        /// </summary>
        public event EventHandler<ContextMenuEventArgs> ContexMenuEvent;

        protected virtual void OnContextMenuEvent(ContextMenuEventArgs cmea) {
            if (ContexMenuEvent != null)
                ContexMenuEvent(this, cmea);
        }

        #endregion

        #region Mouse event

        /// <summary>
        /// A left press records the hit offset; a press inside a non-empty selection is deferred
        /// because it may start a drag, otherwise the selection starts at once.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            if (_document == null) {
                return;
            }
            if (e.Button == MouseButtons.Left) {
                _mouseIsSelecting = true;
                _mouseDownOffset = HitTest(ToClient(e.Location));
                // Both bounds are inclusive, so a press exactly at SelectionEnd counts as inside
                // the selection.
                _mouseDownInSelection = _mouseDownOffset >= SelectionStart
                    && _mouseDownOffset <= SelectionEnd
                    && SelectionLength > 0;
                _mouseDragged = false;
                if (_mouseDownInSelection) return;
                MouseDragSelection(e);
            } else {
                _mouseIsSelecting = false;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            if (_document == null) {
                return;
            }
            if (_mouseIsSelecting) {
                // While the click counter reports the move could still belong to a multi-click,
                // the selection is not extended.
                if (!_clickCounter.CouldBeMultiClick(e)) {
                    MouseDragSelection(e);
                }
            } else {
                // Without a button held, the link under the pointer is tracked for the hand cursor
                // and Ctrl+click.
                if (Document != null) {
                    int offset = HitTest(ToClient(e.Location));
                    RectangleF nextChar, nextLine;
                    _docUI.GetNextChar(offset, out nextChar, out nextLine);
                    string hoverText = null;
                    // The nearest offset is not enough; the pointer must be inside that
                    // character's cell, so empty space after a line shows no link.
                    if (nextChar.Contains(ToClient(e.Location))) {
                        int i = _document.TextStyle.IndexAtOffset(offset);
                        if (i != -1) {
                            TextStyle ts = new TextStyle(_document.TextStyle[i].ToHashtable());
                            hoverText = ts.Link;
                        }
                    }
                    MouseHoveredLink = hoverText;
                }
            }
        }

        protected override void OnMouseLeave(EventArgs e) {
            base.OnMouseLeave(e);
            MouseHoveredLink = null;
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            // A press inside the selection that never moved is treated as a plain click: the
            // in-selection flag is cleared and the selection collapses to the release point.
            if (!_mouseDragged) {
                _mouseDownInSelection = false;
                MouseDragSelection(e);
            }
            base.OnMouseUp(e);
            _mouseIsSelecting = false;

        }

        /// <summary>
        /// Sets _mouseDragged first, so a press outside the selection counts as handled and
        /// OnMouseUp does not repeat the selection.
        /// </summary>
        void MouseDragSelection(MouseEventArgs e) {
            _mouseDragged = true;
            if (_document == null) {
                return;
            }
            if (_mouseDownInSelection) {
                // A drag out of the selection starts only once the pointer has left the selection
                // region.
                if (!IsMouseHoverSelection() && SelectionLength > 0) {
                    Position start = _document.CreatePosition(SelectionStart);
                    // The end position is the last selected character, so the removal length is
                    // end - start + 1: selection 4..9 gives start 4, end 8 and removes 5
                    // characters.
                    Position end = _document.CreatePosition(SelectionEnd - 1);
                    DragingForm.Image = DocExchange.ToImage(Document, SelectionStart, SelectionLength);
                    
                    DragDropEffects retEffect = StartDraging(
                        DragDropEffects.All, DocExchange.GetData(GetSelection()));
                    switch (retEffect) {
                        case DragDropEffects.Move:
                            // The offsets are read from the Position objects after the drag
                            // returns, not from values captured before it.
                            _document.Remove(start.Offset, end.Offset - start.Offset + 1);
                            break;
                        default:
                            break;
                    }
                }
            } else {
                int offset = HitTest(ToClient(e.Location));
                if (_mouseIsSelecting && !_mouseDownInSelection) {
                    int startp = _mouseDownOffset;
                    // With Ctrl or Shift held the selection extends from the existing anchor
                    // instead of from the press offset.
                    if ((ModifierKeys & (Keys.Control | Keys.Shift)) != 0)
                        startp = SelectionAnchor.Offset;
                    // Dragging above the press point gives a negative length and so a backward
                    // selection.
                    Select(startp, offset - startp);
                }
            }
        }

        /// <summary>
        /// A right click only raises the context menu event and skips the base handler; Ctrl+click
        /// on a hovered link opens it.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e) {
            if (e.Button == MouseButtons.Right) {
                OnContextMenuEvent(new ContextMenuEventArgs(ContextMenuReason.RightClick, this, e.Location));
                return;
            }
            if (MouseHoveredLink != null && (ModifierKeys & Keys.Control) != 0) {
                try {
                    Uri linkUri;
                    // Only absolute http, https, ftp or mailto links are passed to the shell; any
                    // other text, and launch failures from the shell, show the link text in an
                    // error box.
                    if (TryGetOpenableLink(MouseHoveredLink, out linkUri)) {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(linkUri.AbsoluteUri) { UseShellExecute = true });
                    } else {
                        MessageBoxEx.Show(MouseHoveredLink, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                } catch (System.ComponentModel.Win32Exception) {
                    MessageBoxEx.Show(MouseHoveredLink, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                } catch (System.InvalidOperationException) {
                    MessageBoxEx.Show(MouseHoveredLink, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            base.OnMouseClick(e);
        }

        static bool TryGetOpenableLink(string link, out Uri uri) {
            if (!Uri.TryCreate(link, UriKind.Absolute, out uri)) {
                return false;
            }
            return uri.Scheme == Uri.UriSchemeHttp
                || uri.Scheme == Uri.UriSchemeHttps
                || uri.Scheme == Uri.UriSchemeFtp
                || uri.Scheme == Uri.UriSchemeMailto;
        }

        /// <summary>
        /// Handles left multi-clicks without Ctrl or Shift; (count - 1) % 2 alternates, so 2 clicks
        /// select a word, 3 a line, 4 a word again and 5 a line.
        /// </summary>
        void clickCounter_Clicked(object sender, ClickEventArgs e) {
            if (_document == null) {
                return;
            }
            if (e.MouseUpEventArgs.Button != MouseButtons.Left)
                return;
            if ((ModifierKeys & (Keys.Control | Keys.Shift)) != 0)
                return;
            if (_clickCounter.ClickCount < 2)
                return;
            int offset = HitTest(ToClient(e.MouseUpEventArgs.Location));
            switch ((_clickCounter.ClickCount - 1) % 2) {
                case 0:
                    SelectLineAtOffset(offset);
                    break;
                case 1:
                    SelectWordAtOffset(offset);
                    break;
            }
        }

        #endregion

        #region Key and Focus

        /// <summary>
        /// Selection painting depends on focus, through the translucent highlight and
        /// HideSelection, so the selection is repainted on gaining and losing focus.
        /// </summary>
        protected override void OnGotFocus(EventArgs e) {
            base.OnGotFocus(e);
            InvalidateSelection();
        }

        protected override void OnLostFocus(EventArgs e) {
            base.OnLostFocus(e);
            // Losing focus hides the caret and ends any mouse selection still in progress.
            CaretVisible = false;
            _mouseIsSelecting = false;
            InvalidateSelection();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TextViewShortcut Shortcut {
            get {
                if (shortcut == null) {
                    shortcut = new TextViewShortcut();
                }
                return shortcut;
            }
            set {
                shortcut = value;
            }
        }

        /// <summary>
        /// The shortcut table is tried first, then caret movement; true means the key was consumed.
        /// </summary>
        protected virtual bool HandleKey(Keys keyData) {
            if (Shortcut.HandleKey(keyData, this))
                return true;
            if (MoveKeys(keyData))
                return true;
            return false;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            if (_document == null) {
                return base.ProcessCmdKey(ref msg, keyData);
            }
            // The Apps key raises the context menu event at the caret position instead of a mouse
            // location.
            if (keyData == Keys.Apps)
            {
                OnContextMenuEvent(new ContextMenuEventArgs(ContextMenuReason.MenuKeyPressed, this, ContextMenuDefaultLocation));
                return true;
            }
            if (HandleKey(keyData))
                return true;
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Every character reaches KeyPress; OnKeyPress decides which ones are inserted.
        /// </summary>
        protected override bool IsInputChar(char charCode) {
            return true;
        }

        protected override bool IsInputKey(Keys keyData) {
            // Tab, Enter and the plain arrow keys are kept from dialog navigation so the editor
            // receives them; the match is on the whole keyData, so modified keys go to the base
            // class.
            switch (keyData) {
                case Keys.Tab:
                case Keys.Enter:
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    return true;
                default:
                    return base.IsInputKey(keyData);
            }
        }

        protected override bool ProcessDialogKey(Keys keyData) {
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Before each key message the IME composition window is moved to the caret, using the
        /// selection's font scaled by Zoom so composed text matches the displayed size.
        /// </summary>
        protected override bool ProcessKeyEventArgs(ref Message m) {
            Font rFont = SelectionFont;
            using (Font font = new Font(rFont.FontFamily, rFont.SizeInPoints * Zoom, rFont.Style)) {
                ImeWin.SetIMEWindow(this, ToControl(GetCaretBounds().Location), font);
            }
            // Returning false keeps this message from raising KeyPress here, so each IME character
            // is inserted once through the ordinary character messages.
            if (m.Msg == 0x0286) { // WM_IME_CHAR
                return false;
            }
            return base.ProcessKeyEventArgs(ref m);
        }

        /// <summary>
        /// Plain arrow keys not already marked handled are routed to HandleKey here as well.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e) {
            if (!e.Handled) {
                switch (e.KeyData) {
                    case Keys.Left:
                    case Keys.Up:
                    case Keys.Right:
                    case Keys.Down:
                        if (HandleKey(e.KeyData)) {
                            e.Handled = true;
                        }
                        break;
                    default:
                        break;
                }
            }
            base.OnKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e) {
            base.OnKeyPress(e);
            if (_document == null || ReadOnly) {
                return;
            }
            char ch = e.KeyChar;
            switch (ch) {
                // Backspace with an empty selection removes the character before the caret and
                // does nothing at offset 0; with a selection it deletes the selection.
                case '\u0008': //backspace
                    if (SelectionLength == 0) {
                        int pos = SelectionStart;
                        if (pos > 0)
                            _document.Replace(pos - 1, 1, "");
                    } else {
                        ReplaceSelection("");
                    }
                    return;
                case '\r':
                    // Enter's carriage return is stored as a newline in the document.
                    ch = '\n';
                    break;
            }
            // Control characters other than tab and newline, such as those from Ctrl+letter, are
            // dropped.
            if (char.IsControl(ch)) {
                switch (ch) {
                    case '\t':
                    case '\n':
                        break;
                    default:
                        return;
                }
            }
            // The character replaces the selection with the current text and line style.
            ReplaceSelection(new string(ch, 1));
        }

        #endregion

        #region Attributes

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string MouseHoveredLink {
            get { return _currentLink; }
            protected set {
                if (value != null) {
                    value = value.Trim();
                    if (value == "")
                        value = null;
                }
                if (_currentLink == value) return;
                _currentLink = value;
                if (value == null) {
                    Cursor = Cursors.Default;
                    if (_linkTip != null) {
                        _linkTip.Hide(this);
                    }
                } else {
                    Cursor = Cursors.Hand;
                    if (_linkTip == null) {
                        _linkTip = new ToolTip();
                    }
                    _linkTip.Show(string.Format(PowerGui.Properties.Resources.ControlClickColumnValue, value), this, PointToClient(Control.MousePosition + new Size(16, 8)), 2500);
                }
            }
        }

        /// <summary>
        /// Opens the modal link dialog for this view and disposes it afterwards; nothing happens
        /// when read-only.
        /// </summary>
        public void SetSelectionLink() {
            if (ReadOnly) return;
            using (LinkWindow lw = new LinkWindow()) {
                lw.ShowSetLink(this);
            }
        }

        #endregion

        #region Moving cursor with key

        /// <summary>
        /// Shift extends the selection and Control moves by word or to the document ends; only the
        /// key code takes part in the switch, and false means the key is not a movement key.
        /// </summary>
        public virtual bool MoveKeys(Keys k) {
            if (_document == null) {
                return false;
            }
            bool select = (k & Keys.Shift) == Keys.Shift;
            bool word = (k & Keys.Control) == Keys.Control;
            bool selected = SelectionAnchor.Offset != SelectionLeading.Offset;
            k &= Keys.KeyCode;
            switch (k) {
                case Keys.Prior:
                case Keys.Next:
                case Keys.End:
                case Keys.Home:
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    int offset = SelectionLeading.Offset;
                    // Without Shift a non-empty selection collapses to its end in the key's
                    // direction without moving further: for selection 3..8, Right gives 8 and Left
                    // gives 3.
                    if (selected && !select) {
                        int start = SelectionAnchor.Offset;
                        int end = SelectionLeading.Offset;
                        if (start > end) {
                            int tmp = start;
                            start = end;
                            end = tmp;
                        }
                        switch (k) {
                            case Keys.Next:
                            case Keys.End:
                            case Keys.Right:
                            case Keys.Down:
                                offset = end;
                                break;
                            case Keys.Prior:
                            case Keys.Home:
                            case Keys.Left:
                            case Keys.Up:
                                offset = start;
                                break;
                        }
                        Select(offset, 0);
                        return true;
                    }
                    PointF p = clientLeadingPoint;
                    ScriptMove l = word ? ScriptMove.Word : ScriptMove.Char;
                    switch (k) {
                        case Keys.Right:
                            offset = _docUI.NextOffset(offset, true, l);
                            break;
                        case Keys.Left:
                            offset = _docUI.NextOffset(offset, false, l);
                            break;
                        // Up hit tests one unit above the current line's top at the stored x, and
                        // Down one unit below its bottom, landing on the adjacent line.
                        case Keys.Up: {
                            float y = GetOffsetLocation(offset).NextLine.Location.Y;
                            p.Y = y - 1;
                            offset = HitTest(p);
                            } 
                            break;
                        case Keys.Down:
                            p.Y = GetOffsetLocation(offset).NextLine.Bottom + 1;
                            offset = HitTest(p);
                            break;
                        case Keys.Home:
                            // Ctrl+Home goes to offset 0; plain Home to the first offset of the
                            // laid-out line.
                            if (word)
                                offset = 0;
                            else
                                GetOffsetLocation(offset, out offset, out int o);
                            break;
                        case Keys.End:
                            if (word)
                                offset = _document.Length;
                            else {
                                GetOffsetLocation(offset, out int o, out int l2);
                                offset = o + l2;
                                // Line start plus length is the first offset after the line;
                                // unless that is a newline or the document end, the caret steps
                                // back one so it stays on this line, e.g. start 10 and length 4
                                // give 14, or 13.
                                if (offset < _document.Length && _document.Text[offset] != '\n')
                                    --offset;
                            }
                            break;
                        case Keys.Prior:
                        case Keys.Next:
                            // Page keys move the hit-test point by the control's height up or
                            // down.
                            float d = (k == Keys.Prior ? -Height : Height);
                            p.Y += d;
                            offset = HitTest(p);
                            break;
                    }
                    // With Shift only the leading end moves; otherwise setting the anchor also
                    // collapses the selection onto the new offset.
                    if (select) {
                        SelectionLeading = _document.CreatePosition(offset);
                    } else {
                        SelectionAnchor = _document.CreatePosition(offset);
                    }
                    return true;
            }
            return false;
        }

        #endregion

        #region Selection attributes

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Font SelectionFont {
            // Reads the font described by the current style, or the control's base font when no
            // style exists yet.
            get {
                if (_currentTextStyle == null) {
                    return base.Font;
                }
                return new TextStyle(CurrentTextStyle).GetFont();
            }
            set {
                if (value == null) {
                    return;
                }
                // Builds a style from the font but then applies only size, family, bold and
                // italic, so the selection's other attributes are left unchanged.
                TextStyle ts = new TextStyle(CurrentTextStyle);
                ts.Bold = value.Bold;
                ts.Italic = value.Italic;
                ts.Strikeout = (byte)(value.Strikeout ? 1 : 0);
                ts.Underline = (byte)(value.Strikeout ? 1 : 0);
                ts.EmSize = value.SizeInPoints;
                ts.FontFamily = value.FontFamily.Name;
                
                Hashtable temp = ts.ToHashtable();
                Hashtable nts = new Hashtable();
                nts[StyleFlag.EmSize] = temp[StyleFlag.EmSize];
                nts[StyleFlag.FontFamily] = temp[StyleFlag.FontFamily];
                nts[StyleFlag.Bold] = temp[StyleFlag.Bold];
                nts[StyleFlag.Italic] = temp[StyleFlag.Italic];
                ApplyTextStyle(nts);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Font Font {
            get { return SelectionFont; }
            set { SelectionFont = value; }
        }

        public virtual void SelectionDelete() {
            if (ReadOnly) return;
            // With an empty selection the character after the caret is removed, and nothing
            // happens at the document end.
            if (SelectionLength == 0) {
                int sp = SelectionStart;
                if (sp < _document.Length) {
                    _document.Replace(sp, 1, (Document)null);
                }
            } else {
                ReplaceSelection("");
            }
        }

        public virtual void SelectAll() {
            if (_document == null) {
                return;
            }
            // The anchor is set first because that setter collapses the selection; setting the
            // leading end second spans the whole document.
            SelectionAnchor = _document.CreatePosition(0);
            SelectionLeading = _document.LastPosition;
        }

        /// <summary>
        /// 获得选中的文档。
        /// </summary>
        public Document GetSelection() {
            if (_document == null) {
                return null;
            }
            return _document.Subdocument(SelectionStart, SelectionLength);
        }

        /// <summary>
        /// Asks for an image file and inserts it at the selection; an image that fails to load with
        /// a SystemException shows its message and inserts nothing.
        /// </summary>
        public virtual void InsertPicture() {
            if (ReadOnly || Document == null) return;
            using (OpenFileDialog ofd = new OpenFileDialog()) {
                ofd.RestoreDirectory = true;
                ofd.Filter = Resources.Image_Files + "|*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.tiff;*.tif;*.ico";
                if (ofd.ShowDialog() == DialogResult.OK) {
                    ImageGraphic ig = null;
                    try {
                        ig = new ImageGraphic(ofd.FileName);
                    } catch (SystemException exc) {
                        MessageBoxEx.Show(exc.Message, Resources.Problem);
                        return;
                    }
                    ReplaceSelection(ig);
                }
            }
        }

        public virtual void CopyTextStyle() {
            // The style is stored under a named clipboard format that PasteTextStyle reads back.
            Clipboard.SetData("TextStyleDictionary", CurrentTextStyle);
        }

        public virtual void PasteTextStyle() {
            if (ReadOnly) return;
            // Clipboard data of any other type is ignored, leaving the style unchanged.
            ReadonlyHashtable rh = Clipboard.GetData("TextStyleDictionary") as ReadonlyHashtable;
            if (rh != null)
                CurrentTextStyle = rh;
        }

        public virtual void Copy() {
            if (SelectionLength == 0)
                return;
            // DocExchange converts the selection into clipboard formats; nothing is placed on the
            // clipboard when it returns null.
            IDataObject docData = DocExchange.GetData(Selection());
            if(docData != null)
                Clipboard.SetDataObject(docData);
        }

        public virtual void Paste()
        {
            if (ReadOnly) return;
            // The current line and text style are passed as defaults for the pasted content.
            Document doc = DocExchange.GetDocument(CurrentLineStyle, _currentTextStyle, Clipboard.GetDataObject());
            if (doc != null) {
                ReplaceSelection(doc);
            }
        }

        public virtual void Cut() {
            if (SelectionLength == 0)
                return;
            Copy();
            ReplaceSelection("");
        }

        /// <summary>
        /// Grows or shrinks each styled run in the selection by one em unit through
        /// ChangeTextStyle, so runs of different sizes keep their differences.
        /// </summary>
        public virtual void SelectionBigger() {
            ChangeTextStyle(delegate(ReadonlyHashtable style) {
                                TextStyle n2ts = new TextStyle(style);
                                n2ts.EmSize++;
                                return new ReadonlyHashtable(n2ts.ToHashtable());
                            });
        }

        public virtual void SelectionSmaller() {
            ChangeTextStyle(delegate(ReadonlyHashtable style) {
                                TextStyle n2ts = new TextStyle(style);
                                n2ts.EmSize--;
                                return new ReadonlyHashtable(n2ts.ToHashtable());
                            });
        }

        /// <summary>
        /// The same converter runs on each style in the range and on the current style, so text
        /// typed afterwards matches the changed selection.
        /// </summary>
        public virtual void ChangeTextStyle(Converter<ReadonlyHashtable, ReadonlyHashtable> change) {
            if (ReadOnly || _document == null) return;
            _document.ChangeTextStyle(SelectionStart, SelectionLength, change);
            _currentTextStyle = change(_currentTextStyle);
            OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Merges the given keys into the selection's styles and into the current style; keys not
        /// in the dictionary stay as they were.
        /// </summary>
        public virtual void ApplyTextStyle(IDictionary style) {
            if (ReadOnly || _document == null) return;
            _document.ApplyTextStyles(SelectionStart, SelectionLength, style);
            _currentTextStyle = _currentTextStyle.Add(style);
            OnSelectionChanged(EventArgs.Empty);
        }

        public virtual void ApplyLineStyle(IDictionary style)
        {
            if (ReadOnly) return;
            // Line styles are applied to the selected range and SelectionChanged lets style
            // displays refresh.
            _document.ApplyLineStyles(SelectionStart, SelectionLength, style);
            OnSelectionChanged(EventArgs.Empty);
        }
        #region Attrributes directly apply to current style

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Link {
            // Getter reads the link key of the current style; null when absent.
            get {
                if (CurrentTextStyle.Contains(StyleFlag.Link)) {
                    return (string)CurrentTextStyle[StyleFlag.Link];
                }
                return null;
            }
            set {
                if (ReadOnly) return;
                Hashtable ts = new Hashtable();
                if (value != null) {
                    value = value.Trim();
                    if (value == "")
                        value = null;
                }
                int ss = SelectionStart;
                int sl = SelectionLength;
                // When the current style already carries a link, the selection grows to the whole
                // range covered by the link key, so the entire link is changed or removed.
                if (!String.IsNullOrEmpty(Link)) {
                    _document.TextStyle.GetCoverRangeForKeys(ref ss, ref sl, new object[] {StyleFlag.Link});
                }
                Select(ss, sl);
                // Removing a link clears the key and undoes underline and blue color only when
                // they hold exactly the values adding a link sets.
                if (value == null) {
                    TextStyle t = new TextStyle(CurrentTextStyle);
                    ts[StyleFlag.Link] = value;
                    if (t.Underline == 1)
                        ts[StyleFlag.Underline] = (byte)0;
                    if (t.ForeColor == Color.Blue) {
                        ts[StyleFlag.ForeColor] = Color.Black;
                    }
                    ApplyTextStyle(ts);
                } else {
                    ts[StyleFlag.Link] = value;
                    ts[StyleFlag.Underline] = (byte)1;
                    ts[StyleFlag.ForeColor] = Color.Blue;
                    ApplyTextStyle(ts);    
                }
            }
        }

        public void ExtendSelectionForLink() {
            // Grows the selection to the whole run of text carrying the current link, so the
            // entire link is selected.
            if (!String.IsNullOrEmpty(Link)) {
                int ss = SelectionStart;
                int sl = SelectionLength;
                Document.TextStyle.GetCoverRangeForKeys(ref ss, ref sl, new object[] {StyleFlag.Link});
                Select(ss, sl);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public float Kerning {
            get {
                if (CurrentTextStyle.Contains(StyleFlag.Kerning)) {
                    return (float)CurrentTextStyle[StyleFlag.Kerning];
                }
                return 0.0f;
            }
            set {
                if (ReadOnly) return;
                Hashtable ts = new Hashtable();
                ts[StyleFlag.Kerning] = value;
                ApplyTextStyle(ts);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public float BaseLine {
            get {
                if (CurrentTextStyle.Contains(StyleFlag.BaseLineOffset)) {
                    return (float)CurrentTextStyle[StyleFlag.BaseLineOffset];
                }
                return 0.0f;
            }
            set {
                if (ReadOnly) return;
                Hashtable ts = new Hashtable();
                ts[StyleFlag.BaseLineOffset] = value;
                ApplyTextStyle(ts);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Bold {
            get {
                return CurrentTextStyle.Contains(StyleFlag.Bold) && (bool)CurrentTextStyle[StyleFlag.Bold];
            }
            set {
                if (ReadOnly) return;
                Hashtable ts = new Hashtable();
                ts[StyleFlag.Bold] = value;
                ApplyTextStyle(ts);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Italic {
            get {
                return CurrentTextStyle.Contains(StyleFlag.Italic) && (bool)CurrentTextStyle[StyleFlag.Italic];
            }
            set {
                if (ReadOnly) return;
                Hashtable ts = new Hashtable();
                ts[StyleFlag.Italic] = value;
                ApplyTextStyle(ts);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public float EmSize {
            get {
                if (CurrentTextStyle.Contains(StyleFlag.EmSize)) {
                    return (float)CurrentTextStyle[StyleFlag.EmSize];
                }
                // Without an explicit size key the resolved ActualEmSize of the current style is
                // returned.
                return new TextStyle(CurrentTextStyle).ActualEmSize;
            }
            set {
                if (ReadOnly) return;
                Hashtable ts = new Hashtable();
                ts[StyleFlag.EmSize] = value;
                ApplyTextStyle(ts);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string FontFamily {
            get { return (string) CurrentTextStyle[StyleFlag.FontFamily]; }
            set {
                if (ReadOnly) return;
                Hashtable ts = new Hashtable();
                ts[StyleFlag.FontFamily] = value;
                ApplyTextStyle(ts);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color TextColor {
            get {
                if (CurrentTextStyle.Contains(StyleFlag.ForeColor)) {
                    return (Color) CurrentTextStyle[StyleFlag.ForeColor];
                }
                return Color.Empty;
            }
            set {
                if (ReadOnly) return;
                Hashtable ts = new Hashtable();
                ts[StyleFlag.ForeColor] = value;
                ApplyTextStyle(ts);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public byte Underline {
            get {
                if (CurrentTextStyle.Contains(StyleFlag.Underline)) {
                    return (byte)CurrentTextStyle[StyleFlag.Underline];
                }
                return 0;
            }
            set {
                if (ReadOnly) return;
                Hashtable ts = new Hashtable();
                ts[StyleFlag.Underline] = value;
                ApplyTextStyle(ts);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public byte Strikeout {
            get {
                if (CurrentTextStyle.Contains(StyleFlag.Strikeout)) {
                    return (byte)CurrentTextStyle[StyleFlag.Strikeout];
                }
                return 0;
            }
            set {
                if (ReadOnly) return;
                Hashtable ts = new Hashtable();
                ts[StyleFlag.Strikeout] = value;
                ApplyTextStyle(ts);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color UnderlineColor {
            get {
                if (CurrentTextStyle.Contains(StyleFlag.UnderlineColor)) {
                    return (Color)CurrentTextStyle[StyleFlag.UnderlineColor];
                }
                return Color.Empty;
            }
            set {
                if (ReadOnly) return;
                Hashtable ts = new Hashtable();
                ts[StyleFlag.UnderlineColor] = value;
                ApplyTextStyle(ts);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color StrikeoutColor {
            get {
                if (CurrentTextStyle.Contains(StyleFlag.StrikeoutColor)) {
                    return (Color)CurrentTextStyle[StyleFlag.StrikeoutColor];
                }
                return Color.Empty;
            }
            set {
                if (ReadOnly) return;
                Hashtable ts = new Hashtable();
                ts[StyleFlag.StrikeoutColor] = value;
                ApplyTextStyle(ts);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TextAlignment TextAlignment {
            get {
                if (CurrentLineStyle.Contains(LineStyleFlag.ParagraphStyle)) {
                    return (TextAlignment)CurrentLineStyle[LineStyleFlag.ParagraphStyle];
                }
                return TextAlignment.Natural;
            }
            set {
                if (ReadOnly) return;
                Hashtable ts = new Hashtable();
                ts[LineStyleFlag.ParagraphStyle] = value;
                ApplyLineStyle(ts);
            }
        }
        #endregion

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public NScribe.BidiLevel BidiLevel {
            get {
                if (CurrentLineStyle.Contains(LineStyleFlag.BidiLevel)) {
                    return (NScribe.BidiLevel)CurrentLineStyle[LineStyleFlag.BidiLevel];
                }
                // Without an explicit level, the direction follows the current UI culture's text
                // direction.
                if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft) {
                    return NScribe.BidiLevel.Right2Left;
                } else {
                    return NScribe.BidiLevel.Left2Right;
                }
            }
            set {
                if (ReadOnly) return;
                Hashtable ts = new Hashtable();
                ts[LineStyleFlag.BidiLevel] = value;
                ApplyLineStyle(ts);
            }
        }
        #endregion

        #region Mouse drag and drop

        /// <summary>
        /// -1 means no drop indicator; a change repaints the caret area at both the old and the new
        /// offset.
        /// </summary>
        int DropOffset {
            get {
                return _dropOffset;
            }
            set {
                if (_dropOffset == value)
                    return;
                InvalidateCaret(_dropOffset);
                _dropOffset = value;
                InvalidateCaret(_dropOffset);
            }
        }

        /// <summary>
        /// 返回是否允许Drop事件。
        /// </summary>
        bool DragEffect(DragEventArgs drgevent) {
            // The drop offset follows the pointer; Ctrl requests Copy, otherwise Move, which falls
            // back to Copy and then to None when the source does not allow it.
            DropOffset = HitTest(ToClient(PointToClient(Control.MousePosition)));
            DragDropEffects effect =
                ((ModifierKeys & Keys.Control) != 0 ? DragDropEffects.Copy : DragDropEffects.Move);
            if ((DragDropEffects.Move & drgevent.AllowedEffect) == DragDropEffects.None
                && effect == DragDropEffects.Move) {
                effect = DragDropEffects.Copy;
            }
            if ((DragDropEffects.Copy & drgevent.AllowedEffect) == DragDropEffects.None 
                && effect == DragDropEffects.Copy) {
                effect = DragDropEffects.None;
            }
            drgevent.Effect = effect;
            // During this view's own drag, dropping inside the selection is refused: for selection
            // 5..10, offset 7 returns false and offset 10 is accepted.
            if (IsDraging && SelectionLength > 0 && DropOffset >= SelectionStart && DropOffset < SelectionEnd)
                return false;
            return true;
        }

        protected override void OnDragDrop(DragEventArgs drgevent) {
            base.OnDragDrop(drgevent);
            // Data that cannot be turned into a Document is ignored.
            Document doc = DocExchange.GetDocument(null, null, drgevent.Data);
            if (doc == null)
                return;
            if (!DragEffect(drgevent)) {
                DropOffset = -1;
                drgevent.Effect = DragDropEffects.None;
                return;
            }
            int offset = DropOffset;
            DropOffset = -1;
            // Copy and Move both insert at the drop offset; the Move removal of the original is
            // done by the dragging side in MouseDragSelection.
            switch (drgevent.Effect) {
                case DragDropEffects.Copy:
                case DragDropEffects.Move:
                    Select(offset, 0);
                    ReplaceSelection(doc);
                    break;
            }
            Focus();
        }

        protected override void OnDragOver(DragEventArgs drgevent) {
            base.OnDragOver(drgevent);
            // When DragEnter found no document the effect stays None and this returns, so no drop
            // indicator appears.
            if (drgevent.Effect == DragDropEffects.None) {
                return;
            }
            DragEffect(drgevent);
        }

        protected override void OnDragEnter(DragEventArgs drgevent) {
            base.OnDragEnter(drgevent);
            Document doc = DocExchange.GetDocument(null, null, drgevent.Data);
            if (doc == null)
                return;
            DragEffect(drgevent);
        }

        protected override void OnDragLeave(EventArgs e) {
            base.OnDragLeave(e);
            // Leaving the control removes the drop indicator.
            DropOffset = -1;
        }

        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs qcdevent) {
            base.OnQueryContinueDrag(qcdevent);
        }

        #endregion

        #region IEditTarget Members

        void IEditTarget.Delete() {
            SelectionDelete();
        }

        #endregion

        #region Undo Redo

        /// <summary>
        /// Undo and Redo go to the document's own history and are refused while read-only.
        /// </summary>
        public virtual void Undo() {
            if (!ReadOnly && Document != null) {
                Document.Undo();
            }
        }

        public virtual void Redo() {
            if (!ReadOnly && Document != null) {
                Document.Redo();
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// Last offsets reported by CheckNewSelectionOffset; -1 guarantees the first check reports.
        /// </summary>
        int _oldSelectionLeadingOffset = -1;
        int _oldSelectionAnchorOffset = -1;
        IDocumentUI _docUI;
        Document _document;
        //offset coordinates
        Position _selectionLeading;
        Position _selectionAnchor;
        bool _caretVisible;
        System.Windows.Forms.Timer _caretTimer;
        bool readOnly;

        ClickCounter _clickCounter;
        /// <summary>
        /// Vertical middle of the caret cell at the leading end in client units, set by
        /// SetLeadingLocation and read by MoveKeys.
        /// </summary>
        protected PointF clientLeadingPoint;
        /// <summary>
        /// Style for newly typed text; follows SelectionStart and absorbs each applied or changed
        /// style.
        /// </summary>
        ReadonlyHashtable _currentTextStyle;
        bool hideSelection;

        /// <summary>
        /// Mouse state shared by the down, move and up handlers: selecting with the left button,
        /// pressed inside the selection, and whether drag handling already ran.
        /// </summary>
        bool _mouseIsSelecting;
        bool _mouseDownInSelection;
        bool _mouseDragged;
        int _mouseDownOffset;
        TextViewShortcut shortcut;
        string _currentLink;
        ToolTip _linkTip;
        Color highLightColor = SystemColors.Highlight;

        /// <summary>
        /// Offset where a drop indicator is drawn, or -1 when none.
        /// </summary>
        int _dropOffset = -1;
        IDictionary _defaultStyle;

        #endregion
    }
}
