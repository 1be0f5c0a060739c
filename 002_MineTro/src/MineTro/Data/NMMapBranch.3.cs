/*
 * Holds the undo-aware state of a map branch: most properties in the class follow one setter
 * pattern, and each has a change event. A setter first returns if the value is unchanged.
 * Otherwise it opens a named undo group, usually marks the branch dirty and records an action that
 * restores the old value. It then stores the new value, raises the matching event and asks for
 * whatever relayout or repaint that property affects. Two getters, TextMaxWidth and CheckBoxState,
 * choose between the branch's own value and a map-level value. IsLoading combines the map, the
 * parent chain and the branch's own flag.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Data.Collections;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace MineTro.Data
{
    public partial class NMMapBranch : NMBase, ICommonDataObject, IUndoSource, IXmlSerializable
    {
        #region Events (11) 

        #region Public Events (11) 

        /// <summary>
        /// Raises TextMaxWidthSetChanged with this branch as the sender; every On…Changed method
        /// below works the same way for its own event.
        /// </summary>
        protected virtual void OnTextMaxWidthSetChanged(GenericEventArgs<bool> e)
        {
            // The handler list is copied into a local before the null check, so a remove on
            // another thread between the check and the call cannot leave a null delegate to
            // invoke.
            var handler = iz;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Custom accessors marked Synchronized lock on this instance, so concurrent subscribes and
        /// unsubscribes cannot lose updates to the combined delegate; every event in this class
        /// repeats this pattern.
        /// </summary>
        public event EventHandler<GenericEventArgs<bool>> TextMaxWidthSetChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { iz += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { iz -= value; }
        }

        /// <summary>
        /// The effective width is resolved in three steps: the branch's own width when
        /// TextMaxWidthSet is true, then the map's derived width when the map has one, else the
        /// fixed fallback 999999. For example, an unset branch whose map reports
        /// DerivedTextMaxWidthSet() as false yields 999999.
        /// </summary>
        public virtual float TextMaxWidth
        {
            get
            {
                if (TextMaxWidthSet)
                {
                    return _textMaxWidth;
                }
                else
                {
                    if (Map != null && Map.DerivedTextMaxWidthSet())
                    {
                        return Map.DerivedTextMaxWidth();
                    }
                    else
                    {
                        return 999999;
                    }
                }
            }
            set
            {
                // The comparison is against the stored field rather than the getter, and this
                // setter never changes TextMaxWidthSet. So after a set, the getter can still
                // return the map's derived width until TextMaxWidthSet becomes true.
                if (object.Equals(_textMaxWidth, value)) return;
                // Everything recorded inside this using block becomes one undo step, labelled by
                // formatting MsgStr.ChangeX with the property name; disposing the group closes the
                // step even if a later call throws.
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "TextMaxWidth")))
                {
                    this.IsDirty = true;
                    var oldValue = _textMaxWidth;
                    // The undo action captures the old value and assigns it through the property
                    // rather than the field. Undoing therefore passes through this same setter
                    // again and repeats its dirty marking, event and refresh steps.
                    UndoManager.Add(this, new SimpleAction(delegate()
                    {
                        this.TextMaxWidth = oldValue;
                    }));
                    _textMaxWidth = value;


                    // The event is raised before EnclosedText_Changed, so listeners see the new
                    // width before the enclosed text is recomputed from it.
                    OnTextMaxWidthChanged(new GenericEventArgs<float>(value));
                    EnclosedText_Changed();
                }
            }
        }

        protected virtual void OnTextMaxWidthChanged(GenericEventArgs<float> e)
        {
            var handler = ja;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<float>> TextMaxWidthChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { ja += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { ja -= value; }
        }

        /// <summary>
        /// Returns the stored list itself rather than a copy; hyperlinks are added and removed
        /// through that list, not through a setter here.
        /// </summary>
        public NMList<NMHyperlink> Hyperlinks
        {
            get { return _hyperlinks; }
        }

        public virtual bool ChildrenHidden
        {
            get { return _childrenHidden; }
            set
            {
                if (object.Equals(_childrenHidden, value)) return;
                // Unlike the other setters in this class, this block contains no IsDirty
                // assignment.
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ChildrenHidden")))
                {
                    var oldValue = _childrenHidden;
                    UndoManager.Add(this, new SimpleAction(delegate()
                    {
                        this.ChildrenHidden = oldValue;
                    }));

                    // The tree is invalidated both before and after the flag flips. The first call
                    // covers the area drawn with children visible, and the second covers the area
                    // after they are hidden or shown, so neither leaves stale pixels.
                    InvalidateTree(false);
                    _childrenHidden = value;
                    // Toggling visibility can change the suffix images drawn on the branch, so the
                    // branch is resized before the second invalidation measures it.
                    ResizeForSuffixImages();
                    InvalidateTree(false);
                    // The show/hide image sits outside the tree area handled above, so its bounds
                    // are repainted explicitly.
                    OnInvalidateArea(BoundsOfShowAndHideImage());

                    OnChildrenHiddenChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnChildrenHiddenChanged(GenericEventArgs<bool> e)
        {
            var handler = jb;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> ChildrenHiddenChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { jb += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { jb -= value; }
        }

        /// <summary>
        /// An integer index with no range check here; any int different from the current one is
        /// stored and announced.
        /// </summary>
        public virtual int CurrentDisplay
        {
            get { return _currentDisplay; }
            set
            {
                if (object.Equals(_currentDisplay, value)) return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "CurrentDisplay")))
                {
                    this.IsDirty = true;
                    var oldValue = _currentDisplay;
                    UndoManager.Add(this, new SimpleAction(delegate()
                    {
                        this.CurrentDisplay = oldValue;
                    }));

                    _currentDisplay = value;
                    OnCurrentDisplayChanged(new GenericEventArgs<int>(value));
                }
            }
        }

        protected virtual void OnCurrentDisplayChanged(GenericEventArgs<int> e)
        {
            var handler = jc;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<int>> CurrentDisplayChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { jc += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { jc -= value; }
        }

        public virtual TextRelativePosition TextRelativePosition
        {
            get { return _textRelativePosition; }
            set
            {
                if (object.Equals(_textRelativePosition, value)) return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "TextRelativePosition")))
                {
                    this.IsDirty = true;
                    var oldValue = _textRelativePosition;
                    UndoManager.Add(this, new SimpleAction(delegate()
                    {
                        this.TextRelativePosition = oldValue;
                    }));

                    _textRelativePosition = value;
                    // The layout manager recomputes where the text sits before the other enclosed
                    // graphics are placed around it. The event and the repaint of BranchBounds
                    // come last, so both see the final layout.
                    MainGraphic.BranchInternalLayoutManager.BranchTextPositionChanged(this);
                    RepositionOtherEnclosedGraphics();
                    OnTextRelativePositionChanged(new GenericEventArgs<TextRelativePosition>(value));
                    OnInvalidateArea(BranchBounds);
                }
            }
        }

        protected virtual void OnTextRelativePositionChanged(GenericEventArgs<TextRelativePosition> e)
        {
            var handler = jd;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<TextRelativePosition>> TextRelativePositionChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { jd += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { jd -= value; }
        }

        public virtual bool ExpandedInOutlineView
        {
            get { return _expandedInOutlineView; }
            set
            {
                if (object.Equals(_expandedInOutlineView, value)) return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ExpandedInOutlineView")))
                {
                    this.IsDirty = true;
                    var oldValue = _expandedInOutlineView;
                    UndoManager.Add(this, new SimpleAction(delegate()
                    {
                        this.ExpandedInOutlineView = oldValue;
                    }));

                    _expandedInOutlineView = value;
                    OnExpandedInOutlineViewChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnExpandedInOutlineViewChanged(GenericEventArgs<bool> e)
        {
            var handler = je;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> ExpandedInOutlineViewChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { je += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { je -= value; }
        }

        /// <summary>
        /// Turning the boundary on also copies the document's default boundary settings; turning it
        /// off leaves BoundarySettings as it was.
        /// </summary>
        public virtual bool HasBoundary
        {
            get { return _hasBoundary; }
            set
            {
                if (object.Equals(_hasBoundary, value)) return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "HasBoundary")))
                {
                    this.IsDirty = true;
                    var oldValue = _hasBoundary;
                    UndoManager.Add(this, new SimpleAction(delegate()
                    {
                        this.HasBoundary = oldValue;
                    }));

                    _hasBoundary = value;

                    // The copy runs only when the flag becomes true and the whole Map, Document
                    // and DefaultBoundarySettings chain is non-null. A branch not yet attached to
                    // a map therefore keeps its current settings.
                    if (_hasBoundary && Map != null && Map.Document != null && Map.Document.DefaultBoundarySettings != null)
                    {
                        BoundarySettings defaults = Map.Document.DefaultBoundarySettings;

                        // Ten fields are copied one at a time into the existing BoundarySettings
                        // object, so the object the BoundarySettings property returns stays the
                        // same instance.
                        this.BoundarySettings.CornerStyle = defaults.CornerStyle;
                        this.BoundarySettings.CurveRadius = defaults.CurveRadius;
                        this.BoundarySettings.DrawsFill = defaults.DrawsFill;
                        this.BoundarySettings.DrawsLine = defaults.DrawsLine;
                        this.BoundarySettings.FillColor = defaults.FillColor;
                        this.BoundarySettings.InheritsLineColor = defaults.InheritsLineColor;
                        this.BoundarySettings.LineColor = defaults.LineColor;
                        this.BoundarySettings.LineStyle = defaults.LineStyle;
                        this.BoundarySettings.LineWidth = defaults.LineWidth;
                        this.BoundarySettings.Margin = defaults.Margin;
                    }

                    OnHasBoundaryChanged(new GenericEventArgs<bool>(value));
                    // The boundary is invalidated after the event, so listeners react to the flag
                    // before the repaint request.
                    InvalidateBoundary(false);

                }
            }
        }

        protected virtual void OnHasBoundaryChanged(GenericEventArgs<bool> e)
        {
            var handler = jf;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> HasBoundaryChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { jf += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { jf -= value; }
        }

        /// <summary>
        /// Read-only access to the settings object; callers change boundary appearance by mutating
        /// it, as the HasBoundary setter does.
        /// </summary>
        public BoundarySettings BoundarySettings
        {
            get { return _boundarySettings; }
        }

        public virtual bool HideChildrenOutlineNumbers
        {
            get { return _hideChildrenOutlineNumbers; }
            set
            {
                if (object.Equals(_hideChildrenOutlineNumbers, value)) return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "HideChildrenOutlineNumbers")))
                {
                    this.IsDirty = true;
                    var oldValue = _hideChildrenOutlineNumbers;
                    UndoManager.Add(this, new SimpleAction(delegate()
                    {
                        this.HideChildrenOutlineNumbers = oldValue;
                    }));

                    _hideChildrenOutlineNumbers = value;

                    // Outline numbers take up room among the enclosed graphics. Each branch that
                    // AllBranches() yields is therefore resized, not only this one.
                    foreach (NMMapBranch branch in AllBranches())
                    {
                        branch.ResizeForEnclosedGraphics();
                    }

                    OnHideChildrenOutlineNumbersChanged(new GenericEventArgs<bool>(value));

                }
            }
        }

        protected virtual void OnHideChildrenOutlineNumbersChanged(GenericEventArgs<bool> e)
        {
            var handler = jg;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> HideChildrenOutlineNumbersChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { jg += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { jg -= value; }
        }

        public virtual bool ResetChildrenOutlineNumbers
        {
            get { return _resetChildrenOutlineNumbers; }
            set
            {
                if (object.Equals(_resetChildrenOutlineNumbers, value)) return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ResetChildrenOutlineNumbers")))
                {
                    this.IsDirty = true;
                    var oldValue = _resetChildrenOutlineNumbers;
                    UndoManager.Add(this, new SimpleAction(delegate()
                    {
                        this.ResetChildrenOutlineNumbers = oldValue;
                    }));

                    _resetChildrenOutlineNumbers = value;
                    // Numbering restarts or continues depending on this flag, so the numbers are
                    // recomputed at once, before listeners hear of the change.
                    RefreshOutlineNumbers();

                    OnResetChildrenOutlineNumbersChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnResetChildrenOutlineNumbersChanged(GenericEventArgs<bool> e)
        {
            var handler = jh;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> ResetChildrenOutlineNumbersChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { jh += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { jh -= value; }
        }

        /// <summary>
        /// Exposes the undo-aware list itself; edits go through that list, and this class raises no
        /// event of its own for them.
        /// </summary>
        public UndoAbleList<OutlineFormat> ChildrenOutlineNumberFormatOverride
        {
            get { return _childrenOutlineNumberFormatOverride; }
        }

        public virtual bool ShowCheckBox
        {
            get { return _showCheckBox; }
            set
            {
                if (object.Equals(_showCheckBox, value)) return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ShowCheckBox")))
                {
                    this.IsDirty = true;
                    var oldValue = _showCheckBox;
                    UndoManager.Add(this, new SimpleAction(delegate()
                    {
                        this.ShowCheckBox = oldValue;
                    }));

                    _showCheckBox = value;
                    // Here the event fires before the resize, the reverse of the ChildrenHidden
                    // setter, where resizing comes first.
                    OnShowCheckBoxChanged(new GenericEventArgs<bool>(value));
                    ResizeForSuffixImages();
                }
            }
        }

        protected virtual void OnShowCheckBoxChanged(GenericEventArgs<bool> e)
        {
            var handler = ji;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> ShowCheckBoxChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { ji += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { ji -= value; }
        }

        /// <summary>
        /// With automatic checkboxes on for the map, the getter returns the computed
        /// _automaticCheckboxState and ignores the manually set state; otherwise it returns
        /// _checkBoxState.
        /// </summary>
        public virtual CheckState CheckBoxState
        {
            get
            {
                if (Map != null && Map.AutomaticCheckboxes.Value)
                {
                    return _automaticCheckboxState;
                }
                else
                {
                    return _checkBoxState;
                }
            }
            set
            {
                // The comparison and the assignment use _checkBoxState even in automatic mode. A
                // set can therefore store a value the getter does not return, and a value equal to
                // the automatic state is still stored if it differs from the manual one.
                if (object.Equals(_checkBoxState, value)) return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "CheckBoxState")))
                {
                    this.IsDirty = true;
                    var oldValue = _checkBoxState;
                    UndoManager.Add(this, new SimpleAction(delegate()
                    {
                        this.CheckBoxState = oldValue;
                    }));

                    _checkBoxState = value;
                    OnCheckBoxStateChanged(new GenericEventArgs<CheckState>(value));
                    // Only the checkbox rectangle is repainted, because a state change does not
                    // alter the branch's size.
                    OnInvalidateArea(BoundsOfCheckbox());

                    // After a manual change in automatic mode, the whole map recomputes its
                    // automatic states from the root. This step is skipped while
                    // _checkBoxStateRefreshing is set, so a change made during such a refresh does
                    // not start another.
                    if (_checkBoxStateRefreshing == false && Map != null && Map.AutomaticCheckboxes.Value && Map.Root != null)
                    {
                        Map.Root.RefreshAutomaticCheckboxState();
                    }
                }
            }
        }

        protected virtual void OnCheckBoxStateChanged(GenericEventArgs<CheckState> e)
        {
            var handler = jj;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<CheckState>> CheckBoxStateChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { jj += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { jj -= value; }
        }

        /// <summary>
        /// A priority of 0 is treated as "no icon", as the setter's size logic below shows.
        /// </summary>
        public virtual int Priority
        {
            get { return _priority; }
            set
            {
                if (object.Equals(_priority, value)) return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "Priority")))
                {
                    this.IsDirty = true;
                    var oldValue = _priority;
                    UndoManager.Add(this, new SimpleAction(delegate()
                    {
                        this.Priority = oldValue;
                    }));

                    _priority = value;
                    OnPriorityChanged(new GenericEventArgs<int>(value));

                    // When both the old and new values are nonzero, only the icon changes, so only
                    // its bounds are repainted; for example, 2 to 3. A change from or to 0, such
                    // as 0 to 2, adds or removes the icon, so the suffix images are resized
                    // instead.
                    if (oldValue != 0 && value != 0)
                    {
                        OnInvalidateArea(BoundsOfPriorityIcon());
                    }
                    else
                    {
                        ResizeForSuffixImages();
                    }
                }

            }
        }

        protected virtual void OnPriorityChanged(GenericEventArgs<int> e)
        {
            var handler = jk;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<int>> PriorityChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { jk += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { jk -= value; }
        }

        /// <summary>
        /// Stored and announced only; this setter triggers no layout or repaint.
        /// </summary>
        public virtual DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                if (object.Equals(_startDate, value)) return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "StartDate")))
                {
                    this.IsDirty = true;
                    var oldValue = _startDate;
                    UndoManager.Add(this, new SimpleAction(delegate()
                    {
                        this.StartDate = oldValue;
                    }));

                    _startDate = value;
                    OnStartDateChanged(new GenericEventArgs<DateTime>(value));
                }
            }
        }

        protected virtual void OnStartDateChanged(GenericEventArgs<DateTime> e)
        {
            var handler = jl;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<DateTime>> StartDateChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { jl += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { jl -= value; }
        }

        /// <summary>
        /// Like StartDate, this setter only stores the value and raises the event; no range or
        /// ordering against StartDate is checked here.
        /// </summary>
        public virtual DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                if (object.Equals(_endDate, value)) return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "EndDate")))
                {
                    this.IsDirty = true;
                    var oldValue = _endDate;
                    UndoManager.Add(this, new SimpleAction(delegate()
                    {
                        this.EndDate = oldValue;
                    }));

                    _endDate = value;
                    OnEndDateChanged(new GenericEventArgs<DateTime>(value));
                }
            }
        }

        protected virtual void OnEndDateChanged(GenericEventArgs<DateTime> e)
        {
            var handler = jm;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<DateTime>> EndDateChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { jm += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { jm -= value; }
        }

        /// <summary>
        /// The value -1 plays the role that 0 plays for Priority: a transition into or out of -1
        /// changes the branch's suffix images.
        /// </summary>
        public virtual float PercentageComplete
        {
            get { return _percentageComplete; }
            set
            {
                // object.Equals on boxed floats uses Single.Equals, which treats NaN as equal to
                // NaN, so assigning NaN twice records only one undo step.
                if (object.Equals(_percentageComplete, value)) return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "PercentageComplete")))
                {
                    this.IsDirty = true;
                    var oldValue = _percentageComplete;
                    UndoManager.Add(this, new SimpleAction(delegate()
                    {
                        this.PercentageComplete = oldValue;
                    }));

                    _percentageComplete = value;
                    OnPercentageCompleteChanged(new GenericEventArgs<float>(value));

                    // If neither value is -1, for example 25 to 50, only the indicator is
                    // repainted. A change such as -1 to 25 makes the indicator appear, so the
                    // branch is resized.
                    if (oldValue != -1 && value != -1)
                    {
                        OnInvalidateArea(BoundsOfPercentageCompleteIndicator());
                    }
                    else
                    {
                        ResizeForSuffixImages();
                    }
                }
            }
        }

        protected virtual void OnPercentageCompleteChanged(GenericEventArgs<float> e)
        {
            var handler = jn;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<float>> PercentageCompleteChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { jn += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { jn -= value; }
        }

        /// <summary>
        /// Returns the stored list itself; resource names are added and removed through it, with no
        /// event from this class.
        /// </summary>
        public NMList<string> ResourcesAllocated
        {
            get { return _resourcesAllocated; }
        }

        /// <summary>
        /// This setter only stores the mode and raises the event; any relayout depends on listeners
        /// to EnclosedImageLayoutModeChanged.
        /// </summary>
        public virtual EnclosedImageLayoutMode EnclosedImageLayoutMode
        {
            get { return _enclosedImageLayoutMode; }
            set
            {
                if (object.Equals(_enclosedImageLayoutMode, value)) return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "EnclosedImageLayoutMode")))
                {
                    this.IsDirty = true;
                    var oldValue = _enclosedImageLayoutMode;
                    UndoManager.Add(this, new SimpleAction(delegate()
                    {
                        this.EnclosedImageLayoutMode = oldValue;
                    }));

                    _enclosedImageLayoutMode = value;
                    OnEnclosedImageLayoutModeChanged(new GenericEventArgs<EnclosedImageLayoutMode>(value));
                }
            }
        }

        protected virtual void OnEnclosedImageLayoutModeChanged(GenericEventArgs<EnclosedImageLayoutMode> e)
        {
            var handler = jo;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<EnclosedImageLayoutMode>> EnclosedImageLayoutModeChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { jo += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { jo -= value; }
        }

        /// <summary>
        /// No unit conversion happens here; the number is read together with DurationUnits.
        /// </summary>
        public virtual float Duration
        {
            get { return _duration; }
            set
            {
                if (object.Equals(_duration, value)) return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "Duration")))
                {
                    this.IsDirty = true;
                    var oldValue = _duration;
                    UndoManager.Add(this, new SimpleAction(delegate()
                    {
                        this.Duration = oldValue;
                    }));

                    _duration = value;
                    OnDurationChanged(new GenericEventArgs<float>(value));
                }
            }
        }

        protected virtual void OnDurationChanged(GenericEventArgs<float> e)
        {
            var handler = jp;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<float>> DurationChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { jp += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { jp -= value; }
        }

        /// <summary>
        /// The undo label and the event use "DurationUnit", while the property is named
        /// DurationUnits; callers subscribing for this property must use DurationUnitChanged.
        /// </summary>
        public virtual ResourcesDurationUnit DurationUnits
        {
            get { return _durationUnits; }
            set
            {
                if (object.Equals(_durationUnits, value)) return;
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "DurationUnit")))
                {
                    this.IsDirty = true;
                    var oldValue = _durationUnits;
                    UndoManager.Add(this, new SimpleAction(delegate()
                    {
                        this.DurationUnits = oldValue;
                    }));

                    _durationUnits = value;
                    OnDurationUnitChanged(new GenericEventArgs<ResourcesDurationUnit>(value));
                }
            }
        }

        protected virtual void OnDurationUnitChanged(GenericEventArgs<ResourcesDurationUnit> e)
        {
            var handler = jq;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<ResourcesDurationUnit>> DurationUnitChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { jq += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { jq -= value; }
        }
        #endregion Public Events 

        #endregion Events 

        #region Public Methods (1) 

        /// <summary>
        /// Part of IXmlSerializable; returning null is the usual choice for this member, leaving
        /// the schema implied by the element's own read and write code.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        #endregion Public Methods 

        #region Properties (2) 

        /// <summary>
        /// A branch counts as loading when its map is loading, when any ancestor is loading (the
        /// check recurses through Parent), or when its own flag is set. So a branch under a loading
        /// parent reports true even when its own flag is false.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                if (Map != null && Map.IsLoading) return true;
                if (Parent != null && Parent.IsLoading) return true;
                return _isLoading;
            }
            // The internal setter changes only the branch's own flag; it cannot clear a true
            // result that comes from the map or an ancestor.
            internal set
            {
                _isLoading = value;
            }
        }

        #endregion Properties 
    }
}
