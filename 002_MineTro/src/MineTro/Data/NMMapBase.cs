using System;
using System.Drawing;
using MineTro.Utils;

namespace MineTro.Data
{
    /// <summary>
    /// Settings shared by documents and maps. A map's value follows its document while its
    /// InheritsX flag is set; giving a value ends inheritance. Every change is undoable, marks the
    /// owner dirty and calls the matching OnXChanged.
    /// </summary>
    public class NMMapBase : NMBase
    {
        public const float FLOATING_ERROR_MARGIN = 0.001f;

        /// <summary>
        /// A class rather than a struct, so Apply and the undo delegate both change the one stored
        /// instance. As a struct, each call would get a copy and the writes would be lost.
        /// </summary>
        private sealed class Slot<T>
        {
            public T Value;
            public bool Inherits;
            /// <summary>
            /// Value starts at default(T) (0, false, Color.Empty). While Inherits is set, the
            /// getter ignores this stored value.
            /// </summary>
            public Slot(bool inherits) { Inherits = inherits; }
        }

        private readonly bool _canInherit;
        private readonly Slot<BranchOrderingMode> _branchOrderingMode;
        private readonly Slot<GraphicColoringMode> _graphicColoringMode;
        private readonly Slot<LayoutAssistanceMode> _layoutAssistanceMode;
        private readonly Slot<bool> _displayingOutlineNumbers;
        private readonly Slot<int> _outlineNumbersToLevel;
        private readonly Slot<bool> _childOutlineNumberingTopDown;
        private readonly Slot<Color> _defaultFillColor;
        private readonly Slot<Color> _defaultStrokeColor;
        private readonly Slot<int> _firstLevelSpacing;
        private readonly Slot<int> _interChildSpacing;
        private readonly Slot<int> _repelDistance;
        private readonly Slot<float> _rainbowSaturation;
        private readonly Slot<float> _rainbowAngle;

        /// <param name="canInherit">true for maps, which start out inheriting from their document.</param>
        public NMMapBase(bool canInherit)
        {
            _canInherit = canInherit;
            _branchOrderingMode = new Slot<BranchOrderingMode>(canInherit);
            _graphicColoringMode = new Slot<GraphicColoringMode>(canInherit);
            _layoutAssistanceMode = new Slot<LayoutAssistanceMode>(canInherit);
            _displayingOutlineNumbers = new Slot<bool>(canInherit);
            _outlineNumbersToLevel = new Slot<int>(canInherit);
            _childOutlineNumberingTopDown = new Slot<bool>(canInherit);
            _defaultFillColor = new Slot<Color>(canInherit);
            _defaultStrokeColor = new Slot<Color>(canInherit);
            _firstLevelSpacing = new Slot<int>(canInherit);
            _interChildSpacing = new Slot<int>(canInherit);
            _repelDistance = new Slot<int>(canInherit);
            _rainbowSaturation = new Slot<float>(canInherit);
            _rainbowAngle = new Slot<float>(canInherit);
        }

        private NMMapBase InheritedSource
        {
            // Documents (canInherit false) never have a source. A map whose ParentElement is null
            // or not an NMMapBase also has none, and Get then returns the stored value even though
            // Inherits is set.
            get { return _canInherit ? ParentElement as NMMapBase : null; }
        }

        private T Get<T>(Slot<T> slot, Func<NMMapBase, T> inherited)
        {
            NMMapBase source = InheritedSource;
            // The source's getter may itself inherit, so the value is looked up through every
            // inheriting ancestor in turn.
            return slot.Inherits && source != null ? inherited(source) : slot.Value;
        }

        private void Set<T>(Slot<T> slot, T value, string name, Action changed)
        {
            // The early return applies only to an own value. While inheriting, setting a value
            // equal to the stored one still ends inheritance and records an undo step. Equals is
            // exact, so for float slots any difference at all counts as a change.
            if (!slot.Inherits && Equals(slot.Value, value)) return;
            Apply(slot, value, false, name, changed);
        }

        private void SetInherits<T>(Slot<T> slot, bool inherits, string name, Action changed)
        {
            // Documents can never inherit. Setting true on one is masked to false and, since it
            // already is false, nothing happens.
            inherits &= _canInherit;
            if (slot.Inherits == inherits) return;
            // The stored value is kept as it is. If a map inherits 10 from its document while its
            // own slot holds 0, clearing the flag makes the getter return 0, not 10.
            Apply(slot, slot.Value, inherits, name, changed);
        }

        private void Apply<T>(Slot<T> slot, T value, bool inherits, string name, Action changed)
        {
            // Everything in one change (dirty flag, undo entry, new state, notification) goes into
            // a single undo group named after the setting.
            using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, name)))
            {
                IsDirty = true;
                // Both halves are captured before they are overwritten, so undo restores the value
                // and the inherit flag together.
                T oldValue = slot.Value;
                bool oldInherits = slot.Inherits;
                // Undo goes back through Apply, so it also marks the owner dirty and raises the
                // same change hook.
                UndoManager.Add(this, delegate { Apply(slot, oldValue, oldInherits, name, changed); });
                slot.Value = value;
                slot.Inherits = inherits;
                // The hook runs after both fields are updated, so handlers reading the property
                // see the new effective value.
                changed();
            }
        }

        public BranchOrderingMode BranchOrderingMode
        {
            get { return Get(_branchOrderingMode, s => s.BranchOrderingMode); }
            // The name string is used only to build the undo group's description.
            set { Set(_branchOrderingMode, value, "BranchOrderingMode", OnBranchOrderingModeChanged); }
        }
        public bool InheritsBranchOrderingMode
        {
            get { return _branchOrderingMode.Inherits; }
            set { SetInherits(_branchOrderingMode, value, "BranchOrderingMode", OnBranchOrderingModeChanged); }
        }
        /// <summary>
        /// Only this object's hook runs. Maps that inherit from this object are not notified by the
        /// code here when its value changes.
        /// </summary>
        protected virtual void OnBranchOrderingModeChanged() { }

        public GraphicColoringMode GraphicColoringMode
        {
            get { return Get(_graphicColoringMode, s => s.GraphicColoringMode); }
            set { Set(_graphicColoringMode, value, "GraphicColoringMode", OnGraphicColoringModeChanged); }
        }
        public bool InheritsGraphicColoringMode
        {
            get { return _graphicColoringMode.Inherits; }
            set { SetInherits(_graphicColoringMode, value, "GraphicColoringMode", OnGraphicColoringModeChanged); }
        }
        protected virtual void OnGraphicColoringModeChanged() { }

        public LayoutAssistanceMode LayoutAssistanceMode
        {
            get { return Get(_layoutAssistanceMode, s => s.LayoutAssistanceMode); }
            set { Set(_layoutAssistanceMode, value, "LayoutAssistanceMode", OnLayoutAssistanceModeChanged); }
        }
        public bool InheritsLayoutAssistanceMode
        {
            get { return _layoutAssistanceMode.Inherits; }
            set { SetInherits(_layoutAssistanceMode, value, "LayoutAssistanceMode", OnLayoutAssistanceModeChanged); }
        }
        protected virtual void OnLayoutAssistanceModeChanged() { }

        public bool DisplayingOutlineNumbers
        {
            get { return Get(_displayingOutlineNumbers, s => s.DisplayingOutlineNumbers); }
            set { Set(_displayingOutlineNumbers, value, "DisplayingOutlineNumbers", OnDisplayingOutlineNumbersChanged); }
        }
        public bool InheritsDisplayingOutlineNumbers
        {
            get { return _displayingOutlineNumbers.Inherits; }
            set { SetInherits(_displayingOutlineNumbers, value, "DisplayingOutlineNumbers", OnDisplayingOutlineNumbersChanged); }
        }
        /// <summary>
        /// The event carries the effective value, which may come from the document rather than this
        /// map's own slot.
        /// </summary>
        protected virtual void OnDisplayingOutlineNumbersChanged()
        {
            if (DisplayingOutlineNumbersChanged != null)
                DisplayingOutlineNumbersChanged(this, new GenericEventArgs<bool>(DisplayingOutlineNumbers));
        }
        public event EventHandler<GenericEventArgs<bool>> DisplayingOutlineNumbersChanged;

        public int OutlineNumbersToLevel
        {
            get { return Get(_outlineNumbersToLevel, s => s.OutlineNumbersToLevel); }
            set { Set(_outlineNumbersToLevel, value, "OutlineNumbersToLevel", OnOutlineNumbersToLevelChanged); }
        }
        public bool InheritsOutlineNumbersToLevel
        {
            get { return _outlineNumbersToLevel.Inherits; }
            set { SetInherits(_outlineNumbersToLevel, value, "OutlineNumbersToLevel", OnOutlineNumbersToLevelChanged); }
        }
        protected virtual void OnOutlineNumbersToLevelChanged() { }

        public bool ChildOutlineNumberingTopDown
        {
            get { return Get(_childOutlineNumberingTopDown, s => s.ChildOutlineNumberingTopDown); }
            set { Set(_childOutlineNumberingTopDown, value, "ChildOutlineNumberingTopDown", OnChildOutlineNumberingTopDownChanged); }
        }
        public bool InheritsChildOutlineNumberingTopDown
        {
            get { return _childOutlineNumberingTopDown.Inherits; }
            set { SetInherits(_childOutlineNumberingTopDown, value, "ChildOutlineNumberingTopDown", OnChildOutlineNumberingTopDownChanged); }
        }
        protected virtual void OnChildOutlineNumberingTopDownChanged() { }

        public Color DefaultFillColor
        {
            get { return Get(_defaultFillColor, s => s.DefaultFillColor); }
            set { Set(_defaultFillColor, value, "DefaultFillColor", OnDefaultFillColorChanged); }
        }
        public bool InheritsDefaultFillColor
        {
            get { return _defaultFillColor.Inherits; }
            set { SetInherits(_defaultFillColor, value, "DefaultFillColor", OnDefaultFillColorChanged); }
        }
        protected virtual void OnDefaultFillColorChanged() { }

        public Color DefaultStrokeColor
        {
            get { return Get(_defaultStrokeColor, s => s.DefaultStrokeColor); }
            set { Set(_defaultStrokeColor, value, "DefaultStrokeColor", OnDefaultStrokeColorChanged); }
        }
        public bool InheritsDefaultStrokeColor
        {
            get { return _defaultStrokeColor.Inherits; }
            set { SetInherits(_defaultStrokeColor, value, "DefaultStrokeColor", OnDefaultStrokeColorChanged); }
        }
        protected virtual void OnDefaultStrokeColorChanged() { }

        public int FirstLevelSpacing
        {
            get { return Get(_firstLevelSpacing, s => s.FirstLevelSpacing); }
            set { Set(_firstLevelSpacing, value, "FirstLevelSpacing", OnFirstLevelSpacingChanged); }
        }
        public bool InheritsFirstLevelSpacing
        {
            get { return _firstLevelSpacing.Inherits; }
            set { SetInherits(_firstLevelSpacing, value, "FirstLevelSpacing", OnFirstLevelSpacingChanged); }
        }
        protected virtual void OnFirstLevelSpacingChanged() { }

        public int InterChildSpacing
        {
            get { return Get(_interChildSpacing, s => s.InterChildSpacing); }
            set { Set(_interChildSpacing, value, "InterChildSpacing", OnInterChildSpacingChanged); }
        }
        public bool InheritsInterChildSpacing
        {
            get { return _interChildSpacing.Inherits; }
            set { SetInherits(_interChildSpacing, value, "InterChildSpacing", OnInterChildSpacingChanged); }
        }
        protected virtual void OnInterChildSpacingChanged() { }

        public int RepelDistance
        {
            get { return Get(_repelDistance, s => s.RepelDistance); }
            set { Set(_repelDistance, value, "RepelDistance", OnRepelDistanceChanged); }
        }
        public bool InheritsRepelDistance
        {
            get { return _repelDistance.Inherits; }
            set { SetInherits(_repelDistance, value, "RepelDistance", OnRepelDistanceChanged); }
        }
        protected virtual void OnRepelDistanceChanged() { }

        public float RainbowSaturation
        {
            get { return Get(_rainbowSaturation, s => s.RainbowSaturation); }
            set { Set(_rainbowSaturation, value, "RainbowSaturation", OnRainbowSaturationChanged); }
        }
        public bool InheritsRainbowSaturation
        {
            get { return _rainbowSaturation.Inherits; }
            set { SetInherits(_rainbowSaturation, value, "RainbowSaturation", OnRainbowSaturationChanged); }
        }
        protected virtual void OnRainbowSaturationChanged() { }

        public float RainbowAngle
        {
            get { return Get(_rainbowAngle, s => s.RainbowAngle); }
            set { Set(_rainbowAngle, value, "RainbowAngle", OnRainbowAngleChanged); }
        }
        public bool InheritsRainbowAngle
        {
            get { return _rainbowAngle.Inherits; }
            set { SetInherits(_rainbowAngle, value, "RainbowAngle", OnRainbowAngleChanged); }
        }
        protected virtual void OnRainbowAngleChanged() { }
    }
}
