using PowerGui.Text;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using MineTro.Data.Graphics;
using System.Xml.Linq;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using PowerGui;
using MineTro.Utils.Logging;
using System;
namespace MineTro.Data
{
    /// <summary>
    /// Branches are the core of MineTro. Every node in a minetro map is represented by a branch and
    /// the branch object has
    /// - one single main graphic that is placed at the branch location and may be resized. (e.g. NMRectangle,
    /// NMLine, NMCircle, NMFlexiBranch)
    /// - an enclosed text area that distributes text.
    /// - an enclosed image
    /// - whole lot of attached graphics
    /// - one single connection graphic that connects with the parent.
    /// </summary>
    public partial class NMMapBranch : NMBase, ICommonDataObject, MineTro.Utils.IUndoSource, System.Xml.Serialization.IXmlSerializable
    {
        /// <summary>
        /// Branch outline number.
        /// </summary>
        /// <value>The outline number.</value>
        public virtual string OutlineNumber
        {
            get
            {
                return _outlineNumber;
            }
            internal set
            {
                if (_outlineNumber != value)
                {
                    string old = _outlineNumber;
                    _outlineNumber = value;
                    if (IsUndoingOrRedoing)
                        return;
                    using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "")))
                    {
                        try
                        {
                            // BeginMovingGraphics records EndMovingGraphics as its undo action,
                            // and EndMovingGraphics records BeginMovingGraphics. This keeps the
                            // moving-graphics counter balanced when the group is undone or redone.
                            BeginMovingGraphics();
                            // Undo goes back through this setter, so the restored number also
                            // rewrites the outline text area. The field is assigned before the
                            // IsUndoingOrRedoing check, so an undo only updates the value and
                            // records nothing new.
                            UndoManager.Add(this, new SimpleAction(() => OutlineNumber = old));
                            NMTextArea outlineArea = GetOutlineNumberTextArea();
                            // This may create the outline text area the first time a number is
                            // set, inserting it at the front of EnclosedGraphics.
                            outlineArea.Text.String = value;
                            // A new or longer number changes the width of the enclosed graphics,
                            // so the branch width is recalculated after the text is set.
                            ResizeForEnclosedGraphics();
                        }
                        finally
                        {
                            EndMovingGraphics();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether [show outline number].
        /// </summary>
        /// <value><c>true</c> if [show outline number]; otherwise, <c>false</c>.</value>
        public bool ShowOutlineNumber
        {
            get
            {
                // The root never shows a number. A top-level branch follows the map setting, and
                // deeper branches inherit from their parent unless the parent hides its children's
                // numbers.
                if (IsRoot)
                    return false;
                bool show = true;
                if (Parent != null && !Parent.IsRoot)
                {
                    if (Parent.HideChildrenOutlineNumbers)
                        show = false;
                    else
                        show = Parent.ShowOutlineNumber;
                }
                else if (Map != null)
                {
                    show = Map.DisplayingOutlineNumbers;
                }
                // An OutlineNumbersToLevel of zero or less means no limit. Otherwise branches
                // deeper than that level are hidden. Example: a limit of 2 hides numbers from
                // level 3 down.
                if (Map != null && Map.OutlineNumbersToLevel > 0 && Map.OutlineNumbersToLevel < Level)
                    show = false;
                return show;
            }
        }

        /// <summary>
        /// Returns a list that contains an Outline format for every level.
        /// You can also override the default at branch level (see ChildrenOutlineNumberFormatOverride).
        /// </summary>
        /// <returns>The outline format.</returns>
        internal IList<OutlineFormat> DerivedOutlineFormat()
        {
            IList<OutlineFormat> formats = null;
            if (Parent == null && Map != null)
                formats = Map.DerivedOutlineFormatSettings();
            else if (Parent != null)
                formats = Parent.DerivedOutlineFormat();

            // An empty or missing chain still yields one Numeric entry, so callers always receive
            // at least one format.
            if (formats == null || formats.Count == 0)
            {
                formats = new List<OutlineFormat>();
                formats.Add(OutlineFormat.Numeric);
            }

            // The formats list may be the parent's or the map's own list, so it is copied before
            // the override changes it. The override covers this branch's children, starting at
            // index Level. Example: inherited [Numeric, UpperCaseAlpha], Level 3, override
            // [LowerCaseRoman]. The list is padded to [Numeric, UpperCaseAlpha, Numeric] and the
            // override is appended at index 3.
            if (ChildrenOutlineNumberFormatOverride != null && ChildrenOutlineNumberFormatOverride.Count > 0)
            {
                formats = new List<OutlineFormat>(formats);
                while (formats.Count < Level)
                    formats.Add(OutlineFormat.Numeric);
                for (int i = 0; i < ChildrenOutlineNumberFormatOverride.Count; i++)
                {
                    OutlineFormat format = ChildrenOutlineNumberFormatOverride[i];
                    int index = Level + i;
                    if (formats.Count > index)
                        formats[index] = format;
                    else
                        formats.Add(format);
                }
            }
            return formats;
        }

        private NMTextArea GetOutlineNumberTextArea()
        {
            foreach (NMEnclosedGraphic enclosed in EnclosedGraphics)
            {
                if (enclosed.IsOutlineNumber && enclosed.Graphic != null && enclosed.Graphic is NMTextArea)
                    return enclosed.Graphic as NMTextArea;
            }
            NMEnclosedGraphic outlineGraphic = new NMEnclosedGraphic(new NMTextArea());
            outlineGraphic.IsOutlineNumber = true;
            // Index 0 makes the outline number the first enclosed graphic, so
            // RepositionOtherEnclosedGraphics places it leftmost, starting at the left margin.
            EnclosedGraphics.Insert(0, outlineGraphic);
            return outlineGraphic.Graphic as NMTextArea;
        }

        /// <summary>
        /// recursively calculates the outline numbers
        /// </summary>
        internal void RefreshOutlineNumbers()
        {
            // Numbers are not recalculated while loading or during undo/redo, so stored numbers
            // are kept and undo restores them through its own recorded actions.
            if (IsUndoingOrRedoing || IsLoading)
                return;
            OutlineNumber = GetOutlineNumber(this);
            // Setting OutlineNumber can trigger layout that re-sorts children by position, so the
            // loop walks a snapshot instead of the live collection.
            NMMapBranch[] children = Children.ToArray();
            foreach (NMMapBranch child in children)
                child.RefreshOutlineNumbers();
        }

        /// <summary>
        /// returns the outline number for any branch
        /// </summary>
        /// <param name="branch"></param>
        /// <returns></returns>
        private static string GetOutlineNumber(NMMapBranch branch)
        {
            if (branch == null || branch.Parent == null)
                return null;
            // Position among siblings, counted from 1. IndexOf returning -1 would give 0.
            int logicalNumber = branch.Parent.Children.IndexOf(branch) + 1;
            int level = branch.Level;
            IList<OutlineFormat> formats = branch.DerivedOutlineFormat();
            if (formats.Count == 0)
            {
                Logger.Shared.Log(LogSeverity.Error, "could not calculate outline number for branch because the DerivedOutlineFormat was empty", "using null as outline number");
                return null;
            }
            // The format for a level is at index level - 1. For a level deeper than the list, the
            // last map-wide format is used if the map has any, otherwise the last entry of the
            // list. Example: level 4 with three formats takes the map's last format.
            OutlineFormat format = formats[formats.Count - 1];
            if (formats.Count > level - 1)
                format = formats[level - 1];
            else if (branch.Map != null && branch.Map.DerivedOutlineFormatSettings().Count > 0)
                format = branch.Map.DerivedOutlineFormatSettings()[branch.Map.DerivedOutlineFormatSettings().Count - 1];

            string number = GetOutlineNumber(logicalNumber, format);
            // Numbers are chained onto the parent's number unless the parent resets numbering or
            // has no number. Example: the third numeric child of "2" becomes "2.3", and a child of
            // a top-level branch gets just "3".
            if (branch.Parent != null && !branch.Parent.ResetChildrenOutlineNumbers && !string.IsNullOrEmpty(branch.Parent.OutlineNumber))
                number = branch.Parent.OutlineNumber + "." + number;
            return number;
        }

        /// <summary>
        /// Formats the logical number in the given outline format.
        /// </summary>
        /// <param name="logicalNumber">The logical number.</param>
        /// <param name="format">The format.</param>
        /// <returns></returns>
        private static string GetOutlineNumber(int logicalNumber, OutlineFormat format)
        {
            string result = null;
            string converted;
            switch (format)
            {
                case OutlineFormat.UpperCaseAlpha:
                    // Letter conversion is passed a zero-based index (the first sibling is passed
                    // 0), while Roman numerals are passed the 1-based number. An empty conversion
                    // result leaves the number null.
                    converted = OutlineNumberHelper.ConvertNumberToLetters(logicalNumber - 1);
                    if (!string.IsNullOrEmpty(converted))
                        result = converted.ToUpper();
                    break;
                case OutlineFormat.LowerCaseAlpha:
                    converted = OutlineNumberHelper.ConvertNumberToLetters(logicalNumber - 1);
                    if (!string.IsNullOrEmpty(converted))
                        result = converted.ToLower();
                    break;
                case OutlineFormat.UpperCaseRoman:
                    converted = OutlineNumberHelper.ConvertToRomanNumerals(logicalNumber);
                    if (!string.IsNullOrEmpty(converted))
                        result = converted.ToUpper();
                    break;
                case OutlineFormat.LowerCaseRoman:
                    converted = OutlineNumberHelper.ConvertToRomanNumerals(logicalNumber);
                    if (!string.IsNullOrEmpty(converted))
                        result = converted.ToLower();
                    break;
                // Numeric and any unlisted format both fall back to plain decimal digits.
                case OutlineFormat.Numeric:
                default:
                    result = logicalNumber.ToString();
                    break;
            }
            return result;
        }

        /// <summary>
        /// Gets a list of all resources in use by this branch
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<string> ResourcesInUse
        {
            get
            {
                // This is a lazy iterator, so graphics are enumerated each time the sequence is
                // iterated. Null and empty resource names are skipped.
                foreach (NMGraphic graphic in AllGraphics())
                {
                    foreach (string resource in graphic.ResourcesInUse)
                    {
                        if (!string.IsNullOrEmpty(resource))
                            yield return resource;
                    }
                }
            }
        }

        /// <summary>
        /// Renames a single resource, by replacing all occurrences of it
        /// with a different resource
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        public override void RenameResource(string oldName, string newName)
        {
            foreach (NMGraphic graphic in AllGraphics(true, false, false, false))
                graphic.RenameResource(oldName, newName);
        }

        /// <summary>
        /// Gets a value indicating whether the graphics of this branch are being moved
        /// around.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is moving graphics; otherwise, <c>false</c>.
        /// </value>
        public bool IsMovingGraphics {
            get {
                // A counter rather than a flag, so Begin/EndMovingGraphics calls can nest. The
                // branch counts as moving until the outermost End.
                return isMovingGraphics > 0;
            }
        }   

        public void BeginMovingGraphics()
        {
            // During undo/redo only the counter and the inverse undo action change. Canvas and
            // update batching are left to the undo machinery.
            if (!IsUndoingOrRedoing)
            {
                if (Map != null)
                    Map.BeginUpdatingMapCanvas();
                BeginUpdate();
            }
            UndoManager.Add(this, new SimpleAction(() => EndMovingGraphics()));
            isMovingGraphics++;
        }

        /// <summary>
        /// ends moving the graphics
        /// also calls EndUpdate, which triggers a redrawing of the branch.
        /// </summary>
        public void EndMovingGraphics()
        {
            // This must pair with a preceding BeginMovingGraphics. EndUpdate and the canvas end
            // here are what trigger the redraw.
            isMovingGraphics--;
            UndoManager.Add(this, new SimpleAction(() => BeginMovingGraphics()));
            if (!IsUndoingOrRedoing)
            {
                EndUpdate();
                if (Map != null)
                    Map.EndUpdatingMapCanvas();
            }
        }

        public void BeginUpdateBoundary()
        {
            UndoManager.Add(this, new SimpleAction(() => EndUpdateBoundary()));
            if (Map != null)
                Map.BeginUpdateBoundary();
        }

        public void EndUpdateBoundary()
        {
            UndoManager.Add(this, new SimpleAction(() => BeginUpdateBoundary()));
            if (Map != null)
            {
                Map.EndUpdateBoundary();
                // The boundary is invalidated once the outermost boundary update has ended,
                // rather than after every nested end.
                if (!Map.IsUpdatingBoundary)
                    InvalidateBoundary(true);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the boundary is currently being updated.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is updating boundary; otherwise, <c>false</c>.
        /// </value>
        public bool IsUpdatingBoundary {
            get {
                return Map != null && Map.IsUpdatingBoundary;
            }
        }

        internal void Graphic_BoundsChanged(NMGraphic gr, RectangleF oldBounds)
        {
            if (IsLoading)
                return;
            // Only a pure location change counts as a move. Any size change, even combined with a
            // move, is handled as a resize.
            bool moved = oldBounds.Location != gr.Bounds.Location && oldBounds.Size == gr.Bounds.Size;
            if (Map != null)
            {
                Map.BeginUpdatingMapCanvas();
                BeginUpdateBoundary();
            }
            try
            {
                // During undo/redo the graphics' positions come from recorded actions. Only the
                // connection lines to the parent and children are re-fitted here, with no
                // relayout.
                if (IsUndoingOrRedoing)
                {
                    if (gr == MainGraphic)
                    {
                        if (ConnectionGraphic != null)
                            ConnectionGraphic.UpdateBounds();
                        foreach (NMMapBranch child in Children)
                            child.ConnectionGraphic.UpdateBounds();
                    }
                    return;
                }
                if (Map != null)
                {
                    foreach (NMLinkLine line in Map.LinkLines.GetLinesConnectedTo(gr))
                        line.GraphicMoved(gr, oldBounds);
                }
                // Moving or resizing related graphics changes their bounds and re-enters this
                // handler. The counter ensures only the outermost change drives the layout,
                // avoiding recursion.
                if (!IsMovingGraphics)
                {
                    BeginMovingGraphics();
                    try
                    {
                        if (moved)
                            Graphic_Moved(gr, oldBounds);
                        else
                            Graphic_Resized(gr, oldBounds);
                    }
                    finally
                    {
                        EndMovingGraphics();
                    }
                }
                if (gr == MainGraphic)
                {
                    UpdateConnectionPoints();
                    RepositionOtherEnclosedGraphics();
                }
            }
            finally
            {
                // This runs in finally so the canvas and boundary updates begun above are always
                // closed, even on the early return during undo.
                if (Map != null)
                {
                    Map.Graphic_BoundsChanged(gr, oldBounds);
                    EndUpdateBoundary();
                    Map.EndUpdatingMapCanvas();
                }
            }
        }

        /// <summary>
        /// The enclosed text has changed.
        /// </summary>
        internal void EnclosedText_Changed()
        {
            // The area is invalidated before and after the relayout, so both the old and the new
            // text extents get repainted.
            OnInvalidateArea(MainGraphic.GetTextDrawingBounds());
            if (IsLoading || IsUndoingOrRedoing)
                return;
            BeginMovingGraphics();
            try
            {
                bool horizontallyResizable = EnclosedTextArea.IsHorizontallyResizable();
                RectangleF oldBounds = EnclosedTextArea.Bounds;
                // The text area's bounds are recomputed by the main graphic's layout manager. The
                // manager is notified only if the bounds actually changed.
                EnclosedTextArea.Bounds = MainGraphic.BranchInternalLayoutManager.GetBoundsForEnclosedText(this, horizontallyResizable);
                if (oldBounds != EnclosedTextArea.Bounds)
                    MainGraphic.BranchInternalLayoutManager.EnclosedTextAreaUpdated(this, oldBounds, horizontallyResizable);
            }
            finally
            {
                EndMovingGraphics();
            }
            OnInvalidateArea(MainGraphic.GetTextDrawingBounds());
        }

        /// <summary>
        /// The image that is enclosed has changed
        /// </summary>
        /// <param name="oldImg">The old img.</param>
        /// <param name="newImgSize">New size of the img.</param>
        private void EncloseImageChanged(NMImage oldImg, SizeF newImgSize)
        {
            if (IsLoading || IsUndoingOrRedoing)
                return;
            BeginMovingGraphics();
            try
            {
                // A missing old image is passed as SizeF.Empty, so the layout manager sees growth
                // from zero size.
                MainGraphic.BranchInternalLayoutManager.EnclosedImageChanged(this, oldImg != null ? oldImg.Size : SizeF.Empty, newImgSize);
            }
            finally
            {
                EndMovingGraphics();
            }
        }
        
        private void Graphic_Moved(NMGraphic gr, RectangleF oldBounds)
        {
            // Moving the main graphic, the text or the image drags the whole branch along. The
            // moved graphic itself is excluded, since it is already in place.
            if (gr == MainGraphic || gr == EnclosedTextArea || gr == EnclosedImage)
                TranslateGraphics(Geometry.Deplacement(oldBounds.Location, gr.Location), gr);
        }
        
        private void Graphic_Resized(NMGraphic gr, RectangleF oldBounds)
        {
            if (gr == MainGraphic)
            {
                MainGraphic.BranchInternalLayoutManager.MainGraphic_BoundsResized(this, oldBounds);
                return;
            }
            if (gr == EnclosedTextArea)
            {
                // The text area is refitted to its new width, keeping its bottom edge fixed.
                // Example: an old bottom of 150 with a required height of 40 gives Y = 110.
                RectangleF bounds = EnclosedTextArea.Bounds;
                bounds.Height = EnclosedTextArea.RequiredSize(bounds.Width).Height;
                bounds.Y = oldBounds.Bottom - bounds.Height;
                EnclosedTextArea.Bounds = bounds;
                MainGraphic.BranchInternalLayoutManager.EnclosedTextAreaUpdated(this, oldBounds, false);
            }
        }
        
        internal void UpdateConnectionPoints()
        {
            if (IsLoading || IsUndoingOrRedoing)
                return;
            if (ConnectionGraphic != null)
                ConnectionGraphic.UpdateBounds();
            // Children are dragged along with this branch through their connection graphics.
            foreach (NMMapBranch child in Children)
                child.ConnectionGraphic.AutoDragChild();
            // A branch with a parent is expected to have a ConnectionGraphic here. Siblings are
            // re-sorted by position unless this move came from auto-dragging.
            if (Parent != null && !ConnectionGraphic.IsAutoDragging)
                Parent.ReSortChildrenByPositionRecursively(true);
        }

        /// <summary>
        /// Resizes the branch so that all enclosed graphics fit in. By default
        /// no margin between the branch and the enclosed graphics is used.
        /// </summary>
        public void ResizeForEnclosedGraphics()
        {
            if (IsUndoingOrRedoing)
                return;
            CachedEnclosedGraphicWidth = CalculateTotalWidthToAllowForOtherEnclosedGraphics();
        }

        /// <summary>
        /// gets or sets the width of all enclosed graphics. Note that this
        /// method is for internal use. Setting this value changes the size of the
        /// branch because it assumes that all enclosed text is already accounted for.
        /// use ResizeForEnclosedGraphics if that's required.
        /// </summary>
        /// <value>The width of the enclosed graphics.</value>
        internal float CachedEnclosedGraphicWidth
        {
            get
            {
                return previousEnclosedGraphicsWidth;
            }
            set
            {
                float old = previousEnclosedGraphicsWidth;
                float delta = value - old;
                // A threshold this small skips only changes that are effectively zero. Any real
                // change is recorded for undo and the branch grows by the difference. Example:
                // from 20 to 35 the branch grows by 15.
                if (Math.Abs(delta) < 3e-45f)
                    return;
                using (UndoManager.BeginGroup(this, ""))
                {
                    UndoManager.Add(this, MsgStr.Layouting, new SimpleAction(() => CachedEnclosedGraphicWidth = old));
                    previousEnclosedGraphicsWidth = value;
                    // While loading or undoing, only the cached value changes. The branch geometry
                    // is assumed to be restored separately.
                    if (!IsLoading && !IsUndoingOrRedoing)
                        GrowBranchWidth(delta, true);
                }
            }
        }

        /// <summary>
        /// The branch is internally resized to contain all suffix graphics.
        /// </summary>
        public void ResizeForSuffixImages()
        {
            if (IsUndoingOrRedoing)
                return;
            CachedSuffixImageWidth = CalculateTotalWidthForSuffixImages();
        }

        internal float CachedSuffixImageWidth
        {
            get
            {
                return previousSuffixImagesWidth;
            }
            set
            {
                float old = previousSuffixImagesWidth;
                float delta = value - old;
                if (Math.Abs(delta) < 3e-45f)
                    return;
                using (UndoManager.BeginGroup(this, ""))
                {
                    UndoManager.Add(this, MsgStr.Layouting, new SimpleAction(() => CachedSuffixImageWidth = old));
                    previousSuffixImagesWidth = value;
                    // Suffix images grow the branch on the right side (fromTheLeft false), whereas
                    // enclosed graphics grow it from the left.
                    if (!IsLoading && !IsUndoingOrRedoing)
                        GrowBranchWidth(delta, false);
                }
            }
        }

        /// <summary>
        /// Brings the other enclosed graphics in the desired positions. Note that this is a low level method
        /// meant for internal use only. The branch geometry must be at the desired position and size. This
        /// method will lay out the remaining enclosed graphics. High level methods are
        /// - ResizeForEnclosedGraphics()
        /// - MakeNaturalSize()
        /// </summary>
        public void RepositionOtherEnclosedGraphics()
        {
            if (IsLoading || IsUndoingOrRedoing)
                return;
            using (UndoManager.BeginGroup(this, MsgStr.Layouting))
            {
                RectangleF bounds = MainGraphic.Bounds;
                // Visible enclosed graphics are laid out left to right with a 3-unit margin and
                // gap. Example: left edge 100 and widths 16 and 20 give x = 103 and x = 122.
                float x = bounds.Left + 3f;
                foreach (NMEnclosedGraphic enclosed in EnclosedGraphics)
                {
                    if (!enclosed.IsVisible)
                        continue;
                    float y;
                    // A line without an image puts the graphics above the line. A flexi branch
                    // aligns their bottoms to its left-end position, and other shapes follow
                    // TextRelativePosition.
                    if (MainGraphic is NMLine && EnclosedImage == null)
                    {
                        y = bounds.Top - 3f - enclosed.Graphic.Bounds.Height;
                    }
                    else if (MainGraphic is NMFlexiBranch)
                    {
                        y = ((NMFlexiBranch)MainGraphic).YPositionForLeftEndGraphics - enclosed.Graphic.Bounds.Height;
                    }
                    else
                    {
                        switch (this.TextRelativePosition)
                        {
                            case TextRelativePosition.Above:
                                y = bounds.Top + 3f;
                                break;
                            case TextRelativePosition.Below:
                                y = bounds.Bottom - 3f - enclosed.Graphic.Bounds.Height;
                                break;
                            case TextRelativePosition.Centered:
                            default:
                                y = Geometry.Middle(bounds).Y - enclosed.Graphic.Bounds.Height / 2f;
                                break;
                        }
                    }
                    enclosed.Graphic.Location = new PointF(x, y);
                    x += enclosed.Graphic.Bounds.Width + 3f;
                }
            }
        }

        /// <summary>
        /// Deprecated, please use MakeNaturalSize(false), because the MakeNaturalSize()
        /// method signature may change in the future.
        /// </summary>
        public void MakeNaturalSize()
        {
            MakeNaturalSize(false);
        }

        /// <summary>
        /// Makes the this branch a good size. Although it's hard to tell when that is - I personally think that
        /// the branch must always be readable, and it should be able to contain the enclosed image and enclosed
        /// text. Additionally a bit of visual beauty should be added, for two reasons:
        /// - in contrast to programs like visio the branch has a center. An apparent little 'gap' between a branch's center
        /// and the connections line (if the connections is attached on just one side for lines: when the line makes a bend) can
        /// contribute to perceived lightness of the map.
        /// - formless branches should have some form and structure, or perhaps they should contribute to the shape of their
        /// children. It just seems weird to make them 'egg shaped'.
        /// Useage:
        /// - best use it after the geometry is decided. It may resize assuming that the margins are already added for
        /// text area, enclosed images, etc..
        /// - hit 'F5' (perform layout) after this to see if everything still is fits in.
        /// </summary>
        public void MakeNaturalSize(bool guess)
        {
            bool honorTextWidth = false;
            if (guess)
            {
                // With guessing, text width is honored when a fixed-width text uses under 80% of
                // its area, or when the area is taller than 1.5 times the largest font size (or no
                // font is found).
                if (!EnclosedTextArea.IsHorizontallyResizable())
                    honorTextWidth = EnclosedTextArea.GetSizeForText().Width < 0.8f * EnclosedTextArea.Bounds.Width;
                if (!honorTextWidth)
                {
                    Font highestFont = EnclosedTextArea.Text.GetHeighestFont();
                    if (highestFont == null || EnclosedTextArea.Bounds.Height > highestFont.SizeInPoints * 1.5f)
                        honorTextWidth = true;
                }
            }
            // Image height is always honored on this path.
            MakeNaturalSize(honorTextWidth, true);
        }

        public void MakeNaturalSize(bool honorTextWidth, bool honorImgHeight)
        {
            using (UndoManager.BeginGroup(this, MsgStr.Layouting))
            {
                MainGraphic.BranchInternalLayoutManager.MakeNaturalSize(this, honorTextWidth, honorImgHeight);
            }
        }

        private void TranslateGraphics(SizeF dp, NMGraphic ignoring)
        {
            // A zero offset returns early, so no undo entries or redraws are produced.
            if (dp.IsEmpty)
                return;
            BeginMovingGraphics();
            try
            {
                if (MainGraphic != ignoring)
                    MainGraphic.Location += dp;
                if (EnclosedImage != null && EnclosedImage != ignoring)
                    EnclosedImage.Location += dp;
                if (EnclosedTextArea != ignoring)
                    EnclosedTextArea.Location += dp;
                foreach (NMGraphic graphic in AttachedGraphics)
                {
                    if (graphic != ignoring)
                        graphic.Location += dp;
                }
                RepositionOtherEnclosedGraphics();
                TranslateBoundary(dp);
            }
            finally
            {
                EndMovingGraphics();
            }
        }

        private void GrowBranchWidth(float delta, bool fromTheLeft)
        {
            BeginMovingGraphics();
            try
            {
                // The branch is shifted so it grows away from its anchor. The root widens evenly
                // on both sides, and a branch left of the root keeps its right edge. Example:
                // delta 20 shifts the root by -10 and a left-side branch by -20.
                float shift = IsRoot ? -delta / 2f : IsLeftOfRoot ? -delta : 0f;
                if (shift != 0f)
                    TranslateGraphics(new SizeF(shift, 0f), null);
                MainGraphic.GrowBranchWidth(delta, fromTheLeft);
                RepositionOtherEnclosedGraphics();
                // When the growth is on the left, the text area moves right by delta so the new
                // space opens before it.
                if (fromTheLeft)
                    EnclosedTextArea.Location += new SizeF(delta, 0f);
            }
            finally
            {
                EndMovingGraphics();
            }
        }

        public NMMapBranch(GRAPHIC_CLASS type) : this(NMGraphic.CreateGraphic(type), null, PointF.Empty)
        { }
        public NMMapBranch(GRAPHIC_CLASS type, PointF location) : this(NMGraphic.CreateGraphic(type), null, location)
        { }
        /// <summary>
        /// Initializes a new instance of the <see cref="NMMapBranch"/> class.
        /// </summary>
        /// <param name="graphic">The graphic.</param>
        public NMMapBranch(NMGraphic graphic) : this(graphic,null, PointF.Empty)
        { }
        /// <summary>
        /// Initializes a new instance of the <see cref="NMMapBranch"/> class.
        /// </summary>
        /// <param name="graphic">The graphic.</param>
        /// <param name="text"></param>
        public NMMapBranch(NMGraphic graphic, string text) : this(graphic,text, PointF.Empty)
        {}
        /// <summary>
        /// Initializes a new instance of the <see cref="NMMapBranch"/> class.
        /// </summary>
        /// <param name="graphic">The graphic.</param>
        /// <param name="location">The location.</param>
        public NMMapBranch(NMGraphic graphic, PointF location) : this(graphic,null, location)
        { }
        
        private bool _printScreenWriterText = true;
        // layout stuff
        private TextRelativePosition _textRelativePosition = TextRelativePosition.Below;
        private float _percentageComplete = -1f;
        private ResourcesDurationUnit _durationUnits = ResourcesDurationUnit.Days;
        /// <summary>
        /// Initializes a new instance of the <see cref="NMMapBranch"/> class.
        /// </summary>
        /// <param name="graphic">The graphic object to use as main graphic for this branch.</param>
        /// <param name="location">The location.</param>
        /// <exception cref="System.ArgumentException">
        /// when the graphic is already assigned to another branch. When the type of the graphic is not supported by
        /// the map class.
        /// </exception>
        public NMMapBranch(NMGraphic graphic, string text, PointF location)
        {
            if (graphic != null)
            {
                // A graphic can belong to only one branch, and only the shape types registered in
                // the static constructor are accepted.
                if (graphic.Branch != null)
                    throw new ArgumentException("graphic - belongs already to a branch");
                if (!supportedGraphicTypes.Contains(graphic.GetType()))
                    throw new ArgumentException(string.Format("graphic of type {0} not supported", graphic.GetType().ToString()));
            }
            
            InitializeCollections();
            InitializeBranch(graphic, text, location);    
            Boundary = new MineTro.Data.Graphics.NMBoundary();
        }
        
        /// <summary>
        /// Events and the supported shape list are set up once per type, before any branch is
        /// constructed.
        /// </summary>
        static NMMapBranch()
        {
            OnBranchAddedEvent = NMBase.RegisterEvent("BranchAddedEvent", typeof(NMMapBranch), typeof(EventHandler<GenericRoutedEventArgs<NMMapBranch>>));
            BranchRemovedEvent = NMBase.RegisterEvent("BranchRemovedEvent", typeof(NMMapBranch), typeof(EventHandler<GenericRoutedEventArgs<NMMapBranch>>));
            GraphicAddedEvent = NMBase.RegisterEvent("GraphicAddedEvent", typeof(NMMapBranch), typeof(EventHandler<GenericRoutedEventArgs<NMGraphic>>));
            GraphicRemovedEvent = NMBase.RegisterEvent("GraphicRemovedEvent", typeof(NMMapBranch), typeof(EventHandler<GenericRoutedEventArgs<NMGraphic>>));
            supportedGraphicTypes = new List<Type>();
            BranchTypeChangedEvent = NMBase.RegisterEvent("BranchTypeChangedEvent", typeof(NMMapBranch), typeof(EventHandler<GenericRoutedOldNewValueEventArgs<NMGraphic>>));
            supportedGraphicTypes.Add(typeof(NMLine));
            supportedGraphicTypes.Add(typeof(NMRectangle));
            supportedGraphicTypes.Add(typeof(NMCircle));
            supportedGraphicTypes.Add(typeof(NMFlexiBranch));
        }
        
        private void InitializeBranch(NMGraphic graphic, string text, PointF location)
        {
            _boundarySettings = new BoundarySettings();
            _boundarySettings.BaseObject = this;
            _boundarySettings.BoundarySettingsChanged += new EventHandler(_boundarySettings_BoundarySettingsChanged);

            HideChildrenOutlineNumbers = false;
            ChildrenHidden = false;
            // With no graphic given, the shape type comes from the user preferences.
            if (graphic == null)
                graphic = NMGraphic.CreateGraphic(NMPreferences.Instance.BranchType);
            MainGraphic = graphic;
            // These are placeholder bounds. The text area starts 5 units in, halfway down, 90 wide
            // and 20 high, before MakeNaturalSize sizes the branch.
            MainGraphic.Bounds = new RectangleF(100f, 100f, 100f, 50f);
            this.TextRelativePosition = NMPreferences.Instance.GetTextRelativePositionForGraphic(MainGraphic);

            this.TextMaxWidth = NMPreferences.Instance.TextMaxWidth;

            RectangleF r = MainGraphic.Bounds;
            r.X += 5f;
            r.Y += r.Height / 2f;
            r.Width -= 10f;
            r.Height = 20f;
            EnclosedTextArea = new NMTextArea(r);
            if (!string.IsNullOrEmpty(text))
                EnclosedTextArea.Text = new NMRichText(this, new Document(text));
            ResizeForEnclosedGraphics();
            ResizeForSuffixImages();
            MakeNaturalSize(false, false);
            // PointF.Empty means no location was given, so a branch cannot be placed at exactly
            // (0,0) this way. The same rule applies in CreateChild and CreateSibling.
            if (location != PointF.Empty)
                BranchLocation = location;

        }

        private void _boundarySettings_BoundarySettingsChanged(object sender, EventArgs e)
        {
            InvalidateBoundary(false);
            // Settings changed during undo/redo only invalidate the boundary. No auto-arrange is
            // triggered.
            if (!IsUndoingOrRedoing)
                LayoutEngine.AutoArrange(this);
        }

        
        /// <summary>
        /// Creates a new branch as a child of this.
        /// </summary>
        /// <param name="_branchType">Type of the _branch.</param>
        /// <returns></returns>
        public NMMapBranch CreateChild()
        {
            // The document's graphic class overrides the preference when a map with a document
            // exists.
            GRAPHIC_CLASS _branchType = NMPreferences.Instance.BranchType;
            if (Map != null && Map.Document != null)
                _branchType = Map.Document.GraphicClassIdentifier;
            return CreateChild(_branchType, PointF.Empty);
        }

        /// <summary>
        /// Creates a new branch right beside this.
        /// </summary>
        /// <param name="_branchType">Type of the _branch.</param>
        /// <returns></returns>
        public NMMapBranch CreateSibling()
        {
            GRAPHIC_CLASS _branchType = NMPreferences.Instance.BranchType;
            if (Map != null && Map.Document != null)
                _branchType = Map.Document.GraphicClassIdentifier;
            return CreateSibling(_branchType, PointF.Empty);
        }

        /// <summary>
        /// Creates a new branch as a child of this.
        /// </summary>
        /// <param name="_branchType">Type of the _branch.</param>
        /// <returns></returns>
        public NMMapBranch CreateChild(PointF location)
        {
            GRAPHIC_CLASS _branchType = NMPreferences.Instance.BranchType;
            if (Map != null && Map.Document != null)
                _branchType = Map.Document.GraphicClassIdentifier;
            return CreateChild(_branchType, location);
        }

        /// <summary>
        /// Creates a new branch right beside this.
        /// </summary>
        /// <param name="_branchType">Type of the _branch.</param>
        /// <returns></returns>
        public NMMapBranch CreateSibling(PointF location)
        {
            GRAPHIC_CLASS _branchType = NMPreferences.Instance.BranchType;
            if (Map != null && Map.Document != null)
                _branchType = Map.Document.GraphicClassIdentifier;
            return CreateSibling(_branchType, location);
        }
        
        /// <summary>
        /// Creates a new branch as a child of this.
        /// </summary>
        /// <param name="_branchType">Type of the _branch.</param>
        /// <returns></returns>
        public NMMapBranch CreateChild(GRAPHIC_CLASS _branchType)
        {
            return CreateChild(_branchType, PointF.Empty);
        }
        
        /// <summary>
        /// Creates a new branch right beside this.
        /// </summary>
        /// <param name="_branchType">Type of the _branch.</param>
        /// <returns></returns>
        public NMMapBranch CreateSibling(GRAPHIC_CLASS _branchType)
        {
            return CreateSibling(_branchType, PointF.Empty);
        }

        /// <summary>
        /// Creates a new branch right beside this.
        /// </summary>
        /// <param name="_branchType">Type of the _branch.</param>
        /// <returns></returns>
        public NMMapBranch CreateSibling(GRAPHIC_CLASS _branchType, PointF location)
        {

            // A branch without a parent has no siblings, so a child is created instead.
            if (Parent == null)
            {
                return CreateChild(_branchType, location);
            }

            NMGraphic graphic = NMGraphic.CreateGraphic(_branchType);
            NMMapBranch branch = new NMMapBranch(graphic);
            // A sibling gets text for this branch's level, while a child in CreateChild gets Level
            // + 1.
            branch.InitializeText(Level);
            branch.MainGraphic.DrawsShadow = Parent.MainGraphic.DrawsShadow;

            if (location != PointF.Empty)
                branch.BranchLocation = location;
            else
            {
                PointF newlocation = Parent.BranchLocation;
                // This is an initial guess: 50 units beside the parent, on the side the parent
                // faces. The layout engine repositions the branch afterwards when no location was
                // given.
                newlocation.X += Parent.IsLeftOfParent ? -50f - branch.BranchBounds.Width : 50f + Parent.BranchBounds.Width;
                branch.BranchLocation = newlocation;
            }

            // The whole insertion is one undo group, so a single undo removes the new sibling and
            // reverts any hide-level or layout changes made while placing it.
            using (UndoManager.BeginGroup(this, MsgStr.CreateBranch))
            {
                // The new branch is inserted directly after this one among its siblings.
                Parent.Children.Insert(Parent.Children.IndexOf(this) + 1, branch);
                // The hide level is raised so that the new branch is shown.
                if (Map != null && Map.BranchHideLevel < branch.Level)
                    Map.BranchHideLevel = branch.Level;
                if (Map != null && location == PointF.Empty)
                    Map.LayoutEngine.PlaceNewBranch(branch, this);
                return branch;
            }
        }

        /// <summary>
        /// Creates the child.
        /// </summary>
        /// <param name="_branchType">Type of the _branch.</param>
        /// <param name="location">The location.</param>
        /// <returns></returns>
        public NMMapBranch CreateChild(GRAPHIC_CLASS _branchType, PointF location)
        {
            NMGraphic graphic = NMGraphic.CreateGraphic(_branchType);
            NMMapBranch branch = new NMMapBranch(graphic);
            branch.InitializeText(Level + 1);
            branch.MainGraphic.DrawsShadow = this.MainGraphic.DrawsShadow;

            if (location != PointF.Empty)
                branch.BranchLocation = location;
            else
            {
                PointF newlocation = BranchLocation;
                newlocation.X += IsLeftOfParent ? -50f - branch.BranchBounds.Width : 50f + BranchBounds.Width;
                branch.BranchLocation = newlocation;
            }

            using (UndoManager.BeginGroup(this, MsgStr.CreateBranch))
            {
                Children.Add(branch);
                if (Map != null && location == PointF.Empty)
                    Map.LayoutEngine.PlaceNewBranch(branch);
            }

            return branch;
        }

        public void Detach()
        {
            // Detaching a parentless branch is ignored with a warning rather than an exception.
            if (Parent == null)
            {
                Logger.Shared.Log(LogSeverity.Warning, "attempt to detach branch that has no parent... operation is ignored");
                return;
            }
            Parent.Children.Remove(this);
        }

        public void GraftBranches(params NMMapBranch[] branches)
        {
            // The cast selects the IEnumerable overload, so the call does not resolve back to the
            // params overload.
            GraftBranches(null, false, (IEnumerable<NMMapBranch>)branches);
        }

        public void GraftBranches(IEnumerable<NMMapBranch> branches)
        {
            GraftBranches(null, false, branches);
        }
        public void GraftBranches(NMMapBranch aSibling, bool below, params NMMapBranch[] branches)
        {
            GraftBranches(aSibling, below, (IEnumerable<NMMapBranch>)branches);
        }
    }
}
