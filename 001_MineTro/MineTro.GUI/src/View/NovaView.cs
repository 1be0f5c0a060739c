/*
 * Shows an NMMap on a scrolling, zoomable control and turns mouse, keyboard, drag-and-drop and
 * clipboard input into changes to the map's branches. The Map setter moves the map's event
 * subscriptions from the old map to the new one. Canvas size, zoom and area invalidations then
 * flow from the model into the scroll extent, Zoom and repaints, while a zoom made in the view
 * flows back into map.ZoomAmount. A MapUI holds the graphics selection, which the editing
 * operations read through SelectedBranches. In-place text editing lays a TextView child over the
 * selected branch's text area: StartEditing opens an undo group and StopEditing closes it, and
 * most operations call StopEditing first so a text edit never spans another change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MineTro.Data;
using MineTro.Data.Graphics;
using MineTro.Search;
using MineTro.Utils;
using PowerGui.Controls;
using PowerGui.Text;

namespace MineTro.GUI
{
    /// <summary>
    /// The map view: a ScrollView over the map's canvas that draws the map, zooms as the map's
    /// ZoomAmount says, selects graphics with the mouse and edits the branches through the
    /// model's own operations, each undoable through the document's UndoManager.
    /// </summary>
    public class NovaView : ScrollView
    {
        /// <summary>Clipboard format of copied branches: their XmlCopy strings, NUL separated.</summary>
        public const string BranchesFormat = "MineTro.NMMapBranch.XmlCopy";

        /// <summary>
        /// The current map; it changes only through the Map setter, which keeps the event handlers
        /// attached to exactly this map.
        /// </summary>
        NMMap map;
        /// <summary>
        /// Created once without a map and reused; the Map setter hands it each new map.
        /// </summary>
        readonly MapUI mapUI;
        /// <summary>
        /// Editing state: editor, editingArea and editingUndoManager are set together in
        /// StartEditing and cleared together in StopEditing, and editingGroup stays null when the
        /// map has no UndoManager.
        /// </summary>
        TextView editor;
        NMTextArea editingArea;
        UndoManagerGroup editingGroup;
        UndoManager editingUndoManager;

        public NovaView()
        {
            mapUI = new MapUI(null);
            // Any selection change repaints the whole control, because OnPaint passes the selected
            // graphics to the drawing code.
            mapUI.GraphicsSelection.SelectionChanged += delegate { Invalidate(); };
            BackColor = Color.White;
            MinZoom = 0.2f;
            MaxZoom = 5f;
            // Scrolling moves the map under the child editor, so the editor's control bounds are
            // computed again.
            Scrolled += delegate { PlaceEditor(); };
            AllowDrop = true;
        }

        #region Map

        public NMMap Map
        {
            get { return map; }
            set
            {
                // Assigning the same map does nothing, which keeps handlers from being attached
                // twice.
                if (map == value) return;
                // Editing ends first, because the editor's text area and open undo group belong to
                // the old map.
                StopEditing();
                if (map != null)
                {
                    // The old map is detached so its events no longer reach this view.
                    map.InvalidateArea -= map_InvalidateArea;
                    map.CanvasSizeChanged -= map_CanvasSizeChanged;
                    map.ZoomAmountChanged -= map_ZoomAmountChanged;
                    map.BackgroundSettingsChanged -= map_Changed;
                    map.RootChanged -= map_Changed;
                    map.MapCanvasTranslated -= map_MapCanvasTranslated;
                }
                map = value;
                mapUI.Map = value;
                // The selection is cleared because it holds graphics of the previous map.
                mapUI.GraphicsSelection.Clear();
                if (map != null)
                {
                    map.InvalidateArea += map_InvalidateArea;
                    map.CanvasSizeChanged += map_CanvasSizeChanged;
                    map.ZoomAmountChanged += map_ZoomAmountChanged;
                    map.BackgroundSettingsChanged += map_Changed;
                    map.RootChanged += map_Changed;
                    map.MapCanvasTranslated += map_MapCanvasTranslated;
                    // The scroll extent is the canvas size rounded up, e.g. a canvas of 800.3 x
                    // 600 gives 801 x 600.
                    AutoScrollMinSize = Size.Ceiling(map.CanvasSize);
                    // ZoomAmount is a percentage, so 150 becomes a Zoom of 1.5; OnZoomChanged then
                    // finds both values equal and does not write back.
                    Zoom = map.ZoomAmount / 100f;
                }
                Invalidate();
            }
        }

        public MapUI MapUI
        {
            get { return mapUI; }
        }

        void map_InvalidateArea(object sender, GenericRoutedEventArgs<RectangleF> e)
        {
            RectangleF area = e.Value;
            // The area grows by 4 on every side before conversion, so pixels just outside the
            // reported rectangle are repainted too.
            area.Inflate(4, 4);
            // ToControl converts map coordinates into control coordinates for Invalidate.
            Invalidate(ToControl(area));
        }

        void map_Changed(object sender, EventArgs e)
        {
            Invalidate();
        }

        void map_CanvasSizeChanged(object sender, GenericOldNewValueEventArgs<SizeF> e)
        {
            AutoScrollMinSize = Size.Ceiling(e.Value);
        }

        void map_ZoomAmountChanged(object sender, GenericRoutedOldNewValueEventArgs<float> e)
        {
            // Converted from percent in the same way as in the Map setter.
            Zoom = e.Value / 100f;
        }

        /// <summary>A zoom of the view's own (the mouse wheel) goes to the map, which keeps it.</summary>
        protected override void OnZoomChanged(EventArgs e)
        {
            base.OnZoomChanged(e);
            // The tolerance ends the loop between the two properties: writing map.ZoomAmount
            // raises ZoomAmountChanged, which sets Zoom again, and that second call finds a
            // difference of at most 0.01 percent and stops.
            if (map != null && Math.Abs(map.ZoomAmount - Zoom * 100f) > 0.01f)
                map.ZoomAmount = Zoom * 100f;
        }

        /// <summary>The root moved by the canvas growth: the view follows, so the map stays put.</summary>
        void map_MapCanvasTranslated(object sender, GenericEventArgs<SizeF> e)
        {
            // The scroll position moves by the same offset the content moved, so the visible part
            // of the map does not jump.
            AutoScrollPosition = AutoScrollPosition + e.Value;
        }

        #endregion

        #region Drawing

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The clip rectangle is converted to map coordinates so the drawing can be limited to
            // it; the edited text area, or null, is passed along as well.
            RectangleF clip = ToClient(e.ClipRectangle);
            if (map != null) MapDrawing.Draw(e.Graphics, map, clip, mapUI.SelectedGraphics, editingArea);
        }

        /// <summary>Selects the branch and scrolls it into view.</summary>
        public void ShowBranch(NMMapBranch branch)
        {
            // Null branches and branches of another map are ignored.
            if (branch == null || branch.Map != map) return;
            // Editing ends so the editor does not stay over a branch that is no longer selected.
            StopEditing();
            mapUI.GraphicsSelection.SelectExclusive(branch.MainGraphic);
            RectangleF r = branch.BranchBounds;
            // A margin of 10 on every side keeps the branch off the edge of the view after
            // scrolling.
            r.Inflate(10, 10);
            ScrollToVisible(r);
        }

        /// <summary>True for a search result found in one of this map's branches.</summary>
        public bool CanNavigateTo(SearchResultDescriptor result)
        {
            // A null result or a source that is not a branch gives false.
            NMMapBranch branch = result == null ? null : result.SourceObject as NMMapBranch;
            return branch != null && map != null && branch.Map == map;
        }

        /// <summary>Selects the branch the search result was found in and scrolls it into view.</summary>
        public void NavigateTo(SearchResultDescriptor result)
        {
            if (CanNavigateTo(result)) ShowBranch((NMMapBranch)result.SourceObject);
        }

        /// <summary>Selects the first branch, in outline order, whose text is the given text.</summary>
        public bool Select(string branchText)
        {
            if (map == null || map.Root == null) return false;
            // The comparison is exact and case-sensitive, and the first match in AllBranches order
            // wins.
            foreach (NMMapBranch branch in map.AllBranches())
                if (branch.EnclosedTextArea.Text.String == branchText)
                {
                    ShowBranch(branch);
                    return true;
                }
            return false;
        }

        #endregion

        #region Mouse and keyboard

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Editing ends before the click is handled, so the typed text's undo group closes
            // before the selection changes.
            StopEditing();
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left && map != null)
                mapUI.Click(ToClient(e.Location), (ModifierKeys & Keys.Control) != 0);
        }

        /// <summary>A double-click on a graphic: a branch's text is then edited in place.</summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (e.Button != MouseButtons.Left || map == null) return;
            NMGraphic gr = mapUI.GraphicAt(ToClient(e.Location));
            if (gr == null) return;
            // DoubleClicked is raised for any graphic, before editing starts.
            if (DoubleClicked != null) DoubleClicked(this, new GenericEventArgs<NMGraphic>(gr));
            // Editing starts only when the click left exactly one branch selected.
            if (mapUI.SelectedBranches.Length == 1) StartEditing();
        }

        public event EventHandler<GenericEventArgs<NMGraphic>> DoubleClicked;

        /// <summary>An image or an adornment from the image library (a NamedImageData) can be dropped on a branch.</summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            // Copy is offered only when the data holds one of the two formats and the pointer is
            // over a branch's main graphic; otherwise the drop is refused.
            e.Effect = (e.Data.GetDataPresent(NMDataTypes.NamedImageData) || e.Data.GetDataPresent(NMDataTypes.AdornmentData))
                && BranchAt(new Point(e.X, e.Y)) != null
                ? DragDropEffects.Copy : DragDropEffects.None;
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            // Image and adornment are checked independently, so a drop carrying both sets the
            // image and adds the adornment.
            NamedImageData image = e.Data.GetData(NMDataTypes.NamedImageData) as NamedImageData;
            NMMapBranch branch = BranchAt(new Point(e.X, e.Y));
            if (image != null && branch != null) SetImage(branch, image);
            NamedImageData adornment = e.Data.GetData(NMDataTypes.AdornmentData) as NamedImageData;
            if (adornment != null && branch != null) branch.CreateAdornment(adornment.Name, adornment.Data);
        }

        NMMapBranch BranchAt(Point screenPoint)
        {
            if (map == null) return null;
            // Drag coordinates are screen coordinates, so they go screen to control with
            // PointToClient, then control to map with ToClient.
            NMGraphic gr = mapUI.GraphicAt(ToClient(PointToClient(screenPoint)));
            // Only a branch's main graphic counts; its other graphics give null.
            return gr != null && gr.Branch != null && gr == gr.Branch.MainGraphic ? gr.Branch : null;
        }

        /// <summary>The image becomes the branch's image, in one undo step.</summary>
        public void SetImage(NMMapBranch branch, NamedImageData image)
        {
            // Data that cannot be read as an image leaves the branch unchanged.
            Image picture = PowerGui.Utils.ImageUtil.GetImage(image.Data);
            if (picture == null) return;
            branch.EnclosedImage = new NMImage { Image = picture };
        }

        /// <summary>A character typed on a selected branch starts editing and replaces its text.</summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            // Handled keys, an editor that is already open and control characters such as
            // Backspace or Enter do not start editing.
            if (e.Handled || editor != null || char.IsControl(e.KeyChar)) return;
            if (mapUI.SelectedBranches.Length != 1) return;
            StartEditing();
            // StartEditing may have done nothing, so the editor is checked again.
            if (editor == null) return;
            // StartEditing selects the whole text, so the typed character replaces it, e.g. typing
            // "a" on a branch named "Ideas" leaves "a".
            editor.ReplaceSelection(new string(e.KeyChar, 1));
            e.Handled = true;
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Tab and Enter are reported as input keys so the form does not use them for focus
            // movement and they reach this control.
            return keyData == Keys.Tab || keyData == Keys.Enter || base.IsInputKey(keyData);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // ProcessCmdKey runs before the focused child gets the key, so HandleKey also sees
            // keys while the TextView has focus.
            if (HandleKey(keyData)) return true;
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>The view's keys; while a text is edited only those that end the editing.</summary>
        bool HandleKey(Keys keyData)
        {
            if (editor != null)
            {
                switch (keyData)
                {
                    // Enter and Escape both keep the typed text; there is no revert.
                    case Keys.Enter:
                    case Keys.Escape:
                        StopEditing();
                        return true;
                    // Undo calls StopEditing first, which closes the edit's undo group, so the
                    // whole edit is undone as one step.
                    case Keys.Control | Keys.Z: Undo(); return true;
                    case Keys.Control | Keys.Y: Redo(); return true;
                }
                // Every other key goes on to the editor.
                return false;
            }
            switch (keyData)
            {
                case Keys.F2: StartEditing(); return true;
                case Keys.Insert:
                // When no single branch is selected the insert returns null, so the key is not
                // consumed and gets its default processing.
                case Keys.Tab: return InsertChild() != null;
                case Keys.Enter: return InsertSibling() != null;
                case Keys.Delete: Delete(); return true;
                case Keys.Control | Keys.C: Copy(); return true;
                case Keys.Control | Keys.X: Cut(); return true;
                case Keys.Control | Keys.V: Paste(); return true;
                case Keys.Control | Keys.Z: Undo(); return true;
                case Keys.Control | Keys.Y: Redo(); return true;
                case Keys.Control | Keys.A: SelectAll(); return true;
            }
            return false;
        }

        #endregion

        #region In-place text editing

        public bool IsEditing
        {
            get { return editor != null; }
        }

        /// <summary>The editor over the text being edited, or null.</summary>
        public TextView Editor
        {
            get { return editor; }
        }

        /// <summary>
        /// Edits the selected branch's text in place with a TextView over it, the whole text
        /// selected. The edit is one undo step.
        /// </summary>
        public void StartEditing()
        {
            // Nothing happens while already editing, without a map, or unless exactly one branch
            // is selected.
            if (editor != null || map == null) return;
            NMMapBranch[] branches = mapUI.SelectedBranches;
            if (branches.Length != 1) return;
            editingArea = branches[0].EnclosedTextArea;
            editingUndoManager = map.UndoManager;
            // The group stays open until StopEditing, so every text change in between forms one
            // undo step.
            if (editingUndoManager != null) editingGroup = editingUndoManager.BeginGroup();
            editor = new TextView();
            editor.BorderStyle = BorderStyle.None;
            editor.HorizontalScrollBarPolicy = ScrollBarPolicy.AlwaysHidden;
            editor.VerticalScrollBarPolicy = ScrollBarPolicy.AlwaysHidden;
            editor.IsWheelZoom = false;
            // Undo and redo go to the view, which ends the editing first.
            editor.Shortcut.KeyUndo = Keys.None;
            editor.Shortcut.KeyRedo = Keys.None;
            // The editor takes the map's background colour so it blends with the map.
            editor.BackColor = map.BackgroundSettings.Value.OpaqueColor;
            editor.MinZoom = MinZoom;
            editor.MaxZoom = MaxZoom;
            // The editor works directly on the text area's document, so typing changes the model
            // at once and raises TextChanged.
            editor.Document = editingArea.Text.Text;
            editor.Zoom = Zoom;
            // Text wraps when the area cannot grow horizontally.
            editor.WordWrap = !editingArea.IsHorizontallyResizable();
            // As the text grows the area's bounds change, and the handler places the editor again.
            editingArea.TextChanged += editingArea_TextChanged;
            // Bounds are set before the editor is added, so it appears at the right place.
            PlaceEditor();
            Controls.Add(editor);
            editor.SelectAll();
            editor.Focus();
            Invalidate();
        }

        /// <summary>Ends the in-place editing; the text stays as typed.</summary>
        public void StopEditing()
        {
            if (editor == null) return;
            // The field is cleared first, so a StopEditing reached again during this teardown
            // returns at the first guard.
            TextView ended = editor;
            editor = null;
            editingArea.TextChanged -= editingArea_TextChanged;
            editingArea = null;
            Controls.Remove(ended);
            ended.Dispose();
            // Closing the group turns the edit into a single undo step.
            if (editingGroup != null) editingUndoManager.EndGroup(editingGroup);
            editingGroup = null;
            editingUndoManager = null;
            Invalidate();
            // Focus returns to the view so its keys reach HandleKey again; this is skipped once
            // the control is disposed.
            if (!IsDisposed) Focus();
        }

        void editingArea_TextChanged(object sender, GenericEventArgs<NMRichText> e)
        {
            PlaceEditor();
        }

        void PlaceEditor()
        {
            if (editor == null) return;
            RectangleF r = editingArea.Bounds;
            // The editor is 4 wider than the area and at least 20 wide and 12 high, e.g. an empty
            // area of width 0 gives 20 and one of width 100 gives 104.
            r.Width = Math.Max(r.Width + 4, 20);
            r.Height = Math.Max(r.Height, 12);
            editor.WordWrap = !editingArea.IsHorizontallyResizable();
            // The wrap width is the area's own width, not the widened rectangle, so lines break
            // where the model breaks them.
            if (editor.WordWrap) editor.LineWidth = editingArea.Bounds.Width;
            editor.Bounds = ToControl(r);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Setting Map to null detaches every handler from the map, which can outlive the
                // view.
                StopEditing();
                Map = null;
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Editing operations

        NMMapBranch SingleBranch
        {
            get
            {
                NMMapBranch[] branches = mapUI.SelectedBranches;
                // Null when none or several branches are selected.
                return branches.Length == 1 ? branches[0] : null;
            }
        }

        /// <summary>Adds a child to the selected branch and selects it.</summary>
        public NMMapBranch InsertChild()
        {
            NMMapBranch branch = SingleBranch;
            if (branch == null) return null;
            return Inserted(branch.CreateChild());
        }

        /// <summary>Adds a child with the given text (and a note, when one is given) to the selected branch (or the root).</summary>
        public NMMapBranch AddChild(string text, string note = null)
        {
            if (map == null || map.Root == null) return null;
            StopEditing();
            // With no single selection the child goes under the root.
            NMMapBranch branch = SingleBranch ?? map.Root;
            // Text and note go into one undo group, which the using block closes even on the
            // return inside it.
            using (UndoManager.BeginGroup(map))
            {
                NMMapBranch child = branch.CreateChild();
                child.EnclosedTextArea.Text.String = text;
                // A null or empty note adds no attached text.
                if (!string.IsNullOrEmpty(note))
                {
                    NMAttachedText attached = new NMAttachedText();
                    child.BranchNotes.Add(attached);
                    attached.Text.String = note;
                }
                return child;
            }
        }

        /// <summary>Adds a sibling after the selected branch (a child of the root) and selects it.</summary>
        public NMMapBranch InsertSibling()
        {
            NMMapBranch branch = SingleBranch;
            if (branch == null) return null;
            return Inserted(branch.CreateSibling());
        }

        NMMapBranch Inserted(NMMapBranch branch)
        {
            StopEditing();
            ShowBranch(branch);
            return branch;
        }

        public bool CanDelete
        {
            // While editing, Delete acts on the text and is always allowed.
            get { return IsEditing || Deletable().Count > 0; }
        }

        /// <summary>The selected branches but the root, without those inside another selected one.</summary>
        List<NMMapBranch> Deletable()
        {
            NMMapBranch[] selected = mapUI.SelectedBranches;
            List<NMMapBranch> result = new List<NMMapBranch>();
            foreach (NMMapBranch b in selected)
                if (b.Parent != null && !Array.Exists(selected, other => other.IsAncestor(b))) result.Add(b);
            return result;
        }

        /// <summary>Detaches the selected branches (the selected text while editing).</summary>
        public void Delete()
        {
            if (editor != null)
            {
                editor.SelectionDelete();
                return;
            }
            List<NMMapBranch> branches = Deletable();
            if (branches.Count == 0) return;
            // The parent of the first detached branch is taken before detaching and gets the
            // selection afterwards.
            NMMapBranch next = branches[0].Parent;
            // All detaches form one undo group.
            using (UndoManager.BeginGroup(map))
                foreach (NMMapBranch b in branches) b.Detach();
            mapUI.GraphicsSelection.SelectExclusive(next.MainGraphic);
        }

        public bool CanCopy
        {
            get { return IsEditing ? editor.SelectionLength > 0 : mapUI.SelectedBranches.Length > 0; }
        }

        /// <summary>Puts the selected branches with their children on the clipboard (the selected text while editing).</summary>
        public void Copy()
        {
            if (editor != null)
            {
                editor.Copy();
                return;
            }
            NMMapBranch[] branches = mapUI.SelectedBranches;
            if (branches.Length == 0) return;
            List<string> copies = new List<string>();
            List<string> texts = new List<string>();
            foreach (NMMapBranch b in branches)
            {
                // Branches inside another selected branch are skipped because their ancestor's
                // copy already contains them; unlike Deletable, the root may be copied.
                if (Array.Exists(branches, other => other.IsAncestor(b))) continue;
                copies.Add(b.XmlCopy());
                texts.Add(b.EnclosedTextArea.Text.String);
            }
            DataObject data = new DataObject();
            // The branches go on as XML strings joined by NUL, which Paste splits on, and also as
            // plain text, one branch text per line, for other programs.
            data.SetData(BranchesFormat, string.Join("\0", copies.ToArray()));
            data.SetData(DataFormats.UnicodeText, string.Join(System.Environment.NewLine, texts.ToArray()));
            // The true argument keeps the data on the clipboard after the application exits.
            Clipboard.SetDataObject(data, true);
        }

        public void Cut()
        {
            if (editor != null)
            {
                editor.Cut();
                return;
            }
            // Copy comes before Delete because Delete changes the selection; a selected root is
            // copied but not deleted.
            Copy();
            Delete();
        }

        public bool CanPaste
        {
            get
            {
                if (IsEditing) return true;
                // Pasting branches needs exactly one target branch.
                if (SingleBranch == null) return false;
                IDataObject data = Clipboard.GetDataObject();
                return data != null && (data.GetDataPresent(BranchesFormat) || data.GetDataPresent(DataFormats.UnicodeText));
            }
        }

        /// <summary>
        /// Adds the branches on the clipboard, with their children, as children of the selected
        /// branch, and selects them; plain text becomes a new child.
        /// </summary>
        public void Paste()
        {
            if (editor != null)
            {
                editor.Paste();
                return;
            }
            NMMapBranch target = SingleBranch;
            IDataObject data = Clipboard.GetDataObject();
            if (target == null || data == null) return;
            List<NMMapBranch> pasted = new List<NMMapBranch>();
            // Absent or non-string data gives null, and branch pasting is skipped.
            string copies = data.GetData(BranchesFormat) as string;
            if (copies != null)
                foreach (string xml in copies.Split('\0'))
                {
                    NMMapBranch b = NMMapBranch.FromXmlCopy(xml);
                    // Strings that FromXmlCopy returns null for are skipped.
                    if (b != null) pasted.Add(b);
                }
            if (pasted.Count > 0)
            {
                target.GraftBranches(pasted);
                // The pasted branches' main graphics replace the selection.
                mapUI.GraphicsSelection.SelectExclusive(Array.ConvertAll(pasted.ToArray(), b => b.MainGraphic));
            }
            else if (data.GetDataPresent(DataFormats.UnicodeText))
                ShowBranch(AddChild((string)data.GetData(DataFormats.UnicodeText)));
        }

        /// <summary>Selects every branch (the whole text while editing).</summary>
        public void SelectAll()
        {
            if (editor != null)
            {
                editor.SelectAll();
                return;
            }
            if (map == null || map.Root == null) return;
            List<NMGraphic> all = new List<NMGraphic>();
            // The main graphic of each branch AllBranches returns becomes the new selection.
            foreach (NMMapBranch b in map.AllBranches(true)) all.Add(b.MainGraphic);
            mapUI.GraphicsSelection.SelectExclusive(all.ToArray());
        }

        public bool CanUndo
        {
            // While editing, undo is reported as available and redo is not (see CanRedo), since
            // Undo first ends the edit.
            get { return IsEditing || (map != null && map.UndoManager != null && map.UndoManager.CanUndo); }
        }

        public bool CanRedo
        {
            get { return !IsEditing && map != null && map.UndoManager != null && map.UndoManager.CanRedo; }
        }

        public void Undo()
        {
            // Ending the edit first closes its group, which then becomes the step that is undone.
            StopEditing();
            if (map == null || map.UndoManager == null) return;
            map.UndoManager.Undo();
            // Undo can remove branches that were selected, so the selection is pruned against the
            // map.
            mapUI.GraphicsSelection.Prune(map);
            Invalidate();
        }

        public void Redo()
        {
            StopEditing();
            if (map == null || map.UndoManager == null) return;
            // As with Undo, any open edit is closed first and the selection pruned afterwards.
            map.UndoManager.Redo();
            mapUI.GraphicsSelection.Prune(map);
            Invalidate();
        }

        #endregion
    }
}
