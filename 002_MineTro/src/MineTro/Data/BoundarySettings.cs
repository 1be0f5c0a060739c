/*
 * Holds a boundary's look and routes every property change through one undoable path. Each setter
 * hands Change the old value, the new value, a name and two delegates: one stores the field, the
 * other calls the public setter again for undo. Change skips equal values, then, inside an undo
 * group on the owner's UndoManager, marks the owner dirty, records the undo, stores the value and
 * raises BoundarySettingsChanged.
 */
using System;
using System.Drawing;
using MineTro.Utils;

namespace MineTro.Data
{
    /// <summary>
    /// The look of a boundary, held by a branch or (as the defaults) by a document. Changes are
    /// undoable through the owner, mark it dirty and raise BoundarySettingsChanged.
    /// </summary>
    public class BoundarySettings : IUndoSource
    {
        /// <summary>
        /// Defaults: rounded corners of radius 10, a solid black line of width 1, no fill (white
        /// when it is turned on), a margin of 3, and InheritsLineColor starting as true.
        /// </summary>
        private BoundaryCornerStyle _cornerStyle = BoundaryCornerStyle.Rounded;
        private float _curveRadius = 10f;
        private bool _drawsFill;
        private bool _drawsLine = true;
        private Color _fillColor = Color.White;
        private Color _lineColor = Color.Black;
        private bool _inheritsLineColor = true;
        private LineStyle _lineStyle = LineStyle.Solid;
        private float _lineWidth = 1f;
        private float _margin = 3f;

        /// <summary>The branch or document these settings belong to.</summary>
        public NMBase BaseObject { get; set; }

        /// <summary>
        /// Comes from BaseObject, so it is null while no branch or document owns these settings.
        /// </summary>
        public UndoManager UndoManager
        {
            get { return BaseObject != null ? BaseObject.UndoManager : null; }
        }

        public event EventHandler BoundarySettingsChanged;

        /// <summary>
        /// The undo delegate calls the public setter, so undoing passes through Change again: it
        /// marks the owner dirty, raises the event and adds its own entry to the UndoManager.
        /// </summary>
        private void Change<T>(T oldValue, T value, string name, Action<T> store, Action<T> undo)
        {
            // Static Equals on the boxed values, so setting a property to its current value
            // records no undo step and raises no event.
            if (Equals(oldValue, value)) return;
            using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, name)))
            {
                if (BaseObject != null) BaseObject.IsDirty = true;
                UndoManager.Add(this, delegate { undo(oldValue); });
                // The value is stored before the event, so handlers that read the property see the
                // new value.
                store(value);
                if (BoundarySettingsChanged != null) BoundarySettingsChanged(this, EventArgs.Empty);
            }
        }

        public BoundaryCornerStyle CornerStyle
        {
            get { return _cornerStyle; }
            // The name is only the text formatted into the undo group's title through
            // MsgStr.ChangeX.
            set { Change(_cornerStyle, value, "CornerStyle", v => _cornerStyle = v, v => CornerStyle = v); }
        }

        public float CurveRadius
        {
            get { return _curveRadius; }
            set { Change(_curveRadius, value, "CurveRadius", v => _curveRadius = v, v => CurveRadius = v); }
        }

        public bool DrawsFill
        {
            get { return _drawsFill; }
            set { Change(_drawsFill, value, "DrawsFill", v => _drawsFill = v, v => DrawsFill = v); }
        }

        public bool DrawsLine
        {
            get { return _drawsLine; }
            set { Change(_drawsLine, value, "DrawsLine", v => _drawsLine = v, v => DrawsLine = v); }
        }

        public Color FillColor
        {
            get { return _fillColor; }
            set { Change(_fillColor, value, "FillColor", v => _fillColor = v, v => FillColor = v); }
        }

        public Color LineColor
        {
            get { return _lineColor; }
            set { Change(_lineColor, value, "LineColor", v => _lineColor = v, v => LineColor = v); }
        }

        public bool InheritsLineColor
        {
            get { return _inheritsLineColor; }
            set { Change(_inheritsLineColor, value, "InheritsLineColor", v => _inheritsLineColor = v, v => InheritsLineColor = v); }
        }

        public LineStyle LineStyle
        {
            get { return _lineStyle; }
            set { Change(_lineStyle, value, "LineStyle", v => _lineStyle = v, v => LineStyle = v); }
        }

        public float LineWidth
        {
            get { return _lineWidth; }
            set { Change(_lineWidth, value, "LineWidth", v => _lineWidth = v, v => LineWidth = v); }
        }

        public float Margin
        {
            get { return _margin; }
            set { Change(_margin, value, "Margin", v => _margin = v, v => Margin = v); }
        }
    }
}
