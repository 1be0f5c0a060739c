using System;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using System.Drawing.Design;
using System.Resources;
using System.Drawing.Drawing2D;
using System.ComponentModel;

using MineTro.Utils;
using MineTro.Data.Utils;

namespace MineTro.Data.Graphics
{
    /// <summary>
    /// Connection between two graphics.
    /// Part of the MapLink Object Model.
    /// </summary>
    [Serializable]
    public class NMChildConnection : NMConnectionGraphic
    {
    #region Private data

        /// <summary>
        /// Graphic numbers identify the ends in the saved map. After ReadXml only these are set,
        /// and 0 means there is no graphic at that end.
        /// </summary>
        private int _parentGraphicNumber;
        private int _childGraphicNumber;
        private NMGraphic _parentGraphic;
        private NMGraphic _childGraphic;
        private AutoDragInfo _dragInfo;

    #endregion

    #region Constructors and destructors

        public NMChildConnection() : base()
        {
            this.DrawsFill = false;
        }

        public NMChildConnection(RectangleF bounds)
            : base(bounds)
        {
        }

    #endregion

        #region Flipping methods

        /// <summary>
        /// When any connection is flipped, no extra flipping
        /// should be applied - always flip the respective nodes
        /// between which the connection lines are drawn.
        /// Therefore both values of this property are ignored.
        /// </summary>
        public override bool FlippedHorizontally
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// When any connection is flipped, no extra flipping
        /// should be applied - always flip the respective nodes
        /// between which the connection lines are drawn.
        /// Therefore both values of this property are ignored.
        /// </summary>
        public override bool FlippedVertically
        {
            get { return false; }
            set { }
        }

        #endregion

        #region DrawsFill methods

        /// <summary>
        /// NMChildConnections cannot draw their fill
        /// </summary>
        /// <returns>
        /// Always returns false
        /// </returns>
        public override bool CanDrawFill()
        {
            return false;
        }

        /// <summary>
        /// Akways false (read only)
        /// </summary>
        [Browsable(false)]
        public override bool DrawsFill
        {
            get { return false; }
            set { }
        }

        #endregion

        #region Properties

        /// <summary>
        /// <para>Gets/sets the branch this graphic belongs to.</para>
        /// </summary>
        [Browsable(false)]
        public override NMMapBranch Branch
        {
            get { return base.Branch; }
            internal set
            {
                base.Branch = value;

                // A branch without a parent has no parent end, so the parent graphic becomes null.
                this.ParentGraphic = (this.Branch != null && this.Branch.Parent != null)
                    ? this.Branch.Parent.MainGraphic : null;

                this.ChildGraphic = (this.Branch != null) ? this.Branch.MainGraphic : null;

                // Runs after both ends are assigned, so the bounds and the drag snapshot see the
                // new pair.
                this.UpdateBounds();
            }
        }

        internal int ParentGraphicNumber
        {
            get { return _parentGraphicNumber; }
            private set { _parentGraphicNumber = value; }
        }

        internal int ChildGraphicNumber
        {
            get { return _childGraphicNumber; }
            private set { _childGraphicNumber = value; }
        }

        /// <summary>
        /// Sets/Gets the parent graphic (graphic connected to the parent).
        /// </summary>
        public virtual NMGraphic ParentGraphic
        {
            get
            {
                // Resolves the reference on first access after loading, once the branch belongs to
                // a map. The field is assigned directly, so the connection is not marked dirty and
                // no undo step is recorded.
                if (this._parentGraphic == null && this.ParentGraphicNumber != 0
                    && this.Branch != null && this.Branch.Map != null)
                {
                    this._parentGraphic = this.Branch.Map.FindGraphic(this.ParentGraphicNumber);
                    if (this._parentGraphic != null)
                        this._parentGraphic.GraphicNumberChanged += this._parentGraphic_GraphicNumberChanged;
                }

                return this._parentGraphic;
            }
            set
            {
                // An equal value returns before anything happens, so no undo entry, dirty flag or
                // event is produced.
                if (object.Equals(this._parentGraphic, value))
                {
                    return;
                }

                // The undo group bundles the dirty flag, the restore action and any nested changes
                // made by UpdateBounds into one step.
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "ParentGraphic")))
                {
                    this.IsDirty = true;
                    NMGraphic oldValue = this._parentGraphic;
                    // Undo calls this setter again with the old graphic, so the handler swap and
                    // renumbering run in reverse.
                    UndoManager.Add(this, new SimpleAction(()=>{this.ParentGraphic = oldValue;}));

                    // The handler is removed from the old graphic first, so renumbering a graphic
                    // that is no longer attached cannot overwrite the stored number.
                    if (this._parentGraphic != null)
                        this._parentGraphic.GraphicNumberChanged -= this._parentGraphic_GraphicNumberChanged;

                    this._parentGraphic = value;

                    if (value == null)
                    {
                        this.ParentGraphicNumber = 0;
                    }
                    else
                    {
                        this.ParentGraphicNumber = value.GraphicNumber;
                        this._parentGraphic.GraphicNumberChanged += this._parentGraphic_GraphicNumberChanged;	
                    }

                    // Bounds and the drag snapshot are refreshed before listeners are told of the
                    // change.
                    this.UpdateBounds();
                    this.OnParentGraphicChanged(new GenericEventArgs<NMGraphic>(value));
                }
            }
        }

        void _parentGraphic_GraphicNumberChanged(object sender, EventArgs e)
        {
            // Keeps the number that is saved to XML in step when the parent graphic is renumbered.
            this.ParentGraphicNumber = this.ParentGraphic.GraphicNumber;
        }

        /// <summary>
        /// Called when the value of the ParentGraphic property
        /// is changed.
        /// </summary>
        protected virtual void OnParentGraphicChanged(GenericEventArgs<NMGraphic> e)
        {
            if (ParentGraphicChanged != null)
                ParentGraphicChanged(this, e);
        }

        /// <summary>
        /// Occurs when the value of the ParentGraphic property is changed.
        /// </summary>
        public event EventHandler<GenericEventArgs<NMGraphic>> ParentGraphicChanged;


        /// <summary>
        /// Sets/Gets the child graphic (graphic connected to the child).
        /// </summary>
        public override NMGraphic ChildGraphic
        {
            get
            {
                // The lazy lookup works as for ParentGraphic: only the number is known after
                // loading.
                if (this._childGraphic == null && this._childGraphicNumber != 0
                    && this.Branch != null && this.Branch.Map != null)
                {
                    this._childGraphic = this.Branch.Map.FindGraphic(this.ChildGraphicNumber);
                    if (this._childGraphic != null)
                        this._childGraphic.GraphicNumberChanged += this._childGraphic_GraphicNumberChanged;
                }

                return this._childGraphic;
            }
            set
            {
                if (object.Equals(this._childGraphic, value))
                {
                    return;
                }

                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "ChildGraphic")))
                {
                    this.IsDirty = true;
                    NMGraphic oldValue = this._childGraphic;
                    UndoManager.Add(this, new SimpleAction(()=>{this.ChildGraphic = oldValue;}));

                    if (this._childGraphic != null)
                        this._childGraphic.GraphicNumberChanged -= this._childGraphic_GraphicNumberChanged;

                    this._childGraphic = value;

                    if (value == null)
                    {
                        this._childGraphicNumber = 0;
                    }
                    else
                    {
                        this.ChildGraphicNumber = value.GraphicNumber;
                        this._childGraphic.GraphicNumberChanged += this._childGraphic_GraphicNumberChanged;	
                    }

                    this.UpdateBounds();
                    this.OnChildGraphicChanged(new GenericEventArgs<NMGraphic>(value));
                }
            }
        }

        void _childGraphic_GraphicNumberChanged(object sender, EventArgs e)
        {
            this.ChildGraphicNumber = this.ChildGraphic.GraphicNumber;
        }

        /// <summary>
        /// Gets/Sets the DragInfo object used for automatic dragging
        /// </summary>
        private AutoDragInfo DragInfo
        {
            get
            {
                // Created on first use. Its constructor takes a snapshot, so it already reflects
                // the current ends.
                if ( _dragInfo == null )
                    _dragInfo = new AutoDragInfo(this);

                return _dragInfo;
            }
            set { _dragInfo = value; }
        }


        #endregion

        #region IUpdateable methods

        /// <summary>
        /// <para>Update the bounds of the child.</para>
        /// </summary>
        internal override void UpdateBounds()
        {
            base.UpdateBounds();
            // The snapshot is taken after the base bounds update. The next auto-drag measures
            // movement against this state.
            this.DragInfo.Update( this );
        }

        #endregion

        #region IDraggable methods

        /// <summary>
        /// Moves the graphic automatically
        /// </summary>
        internal override void AutoDragChild()
        {
            // We don't wanna auto-drag twice
            if (ParentGraphic != null && ParentGraphic.Branch != null &&
                ParentGraphic.Branch.ConnectionGraphic.IsAutoDragging)
            {
                // The parent connection's drag loop already calls AutoDragChild(bool) on this
                // connection. Returning here keeps the child from being moved a second time in the
                // same drag.
                return;
            }

            // A swap is detected when the parent's left-of-root state differs from the one in the
            // snapshot.
            AutoDragChild( DragInfo.IsSwappingSide( this ) );
        }

        /// <summary>
        /// Moves the graphic automatically
        /// </summary>
        /// <param name="swapSide">Force the parentof the parent to side, e.g. when grandparent becomes root</param>
        internal void AutoDragChild(bool swapSide)
        {
            // Both scopes are closed in the finally block, so the auto-drag state ends even if a
            // move throws. While it is active, each child's AutoDragChild() returns early.
            BeginUpdate();
            BeginAutoDrag();

            try
            {
                // An empty offset means this child did not move, because the snapshot was invalid
                // or the ends or child bounds changed. In that case the subtree below is left
                // alone, and only an actual move cascades down.
                if ( !DragInfo.AutoDrag(this, swapSide).IsEmpty )
                {
                    // Every descendant gets the same swapSide flag, so a whole subtree mirrors
                    // together. The cast requires each child branch's ConnectionGraphic to be an
                    // NMChildConnection.
                    foreach( NMMapBranch b in Branch.Children )
                    {
                        ((NMChildConnection)b.ConnectionGraphic).AutoDragChild(swapSide);
                    }
                    // Re-snapshots only after all descendants have moved.
                    UpdateBounds();

                    // The branch boundary is invalidated only when the side flipped. A same-side
                    // move does not invalidate it here.
                    if (swapSide && Branch != null)
                        Branch.InvalidateBoundary(false);
                }
            }
            finally
            {
                EndAutoDrag();
                EndUpdate();
            }
        }

        #endregion

        #region Positioning methods

        /// <summary>
        /// Returns the side of the connection to be attached on the parent.
        /// This is either RectSide.Left or RectSide.Right
        /// </summary>
        public RectSide GetParentSide()
        {
            return GetParentSide(false);
        }

        /// <summary>
        /// Returns the side of the connection to be attached on the parent.
        /// This is either RectSide.Left or RectSide.Right
        /// </summary>
        /// <param name="swapSide">Force the parentof the parent to side, e.g. when grandparent becomes root</param>
        public RectSide GetParentSide(bool swapSide)
        {
        	// With no parent graphic the side falls back to Right.
        	if (this.ParentGraphic == null) return RectSide.Right;
        	switch(this.SideToParent)
        	{
        		case ConnectionSide.NoOverride: // Default
        		case ConnectionSide.Natural:
       				// Follows which side of the root the parent branch lies on. A parent graphic
       				// without a branch counts as left.
       				if (this.ParentGraphic.Branch != null && !this.ParentGraphic.Branch.IsLeftOfRoot)
       					return RectSide.Right;
       				return RectSide.Left;
       			case ConnectionSide.HorizontalSpread:
        			// Follows the child's side of its parent, and an unknown child counts as left.
        			// swapSide inverts the result.
        			bool left = this.ChildGraphic == null || this.ChildGraphic.Branch == null || this.ChildGraphic.Branch.IsLeftOfParent;
        			if (swapSide) left = !left;
        			if (!left)
       					return RectSide.Right;
       				return RectSide.Left;
				case ConnectionSide.Left:
					return RectSide.Left;
				case ConnectionSide.Right:
					return RectSide.Right;
				case ConnectionSide.Top:
					return RectSide.Top;
				case ConnectionSide.Bottom:
					return RectSide.Bottom;
				default:
					// Any other value chooses Top or Bottom from whether the child is above its
					// parent.
					if (this.ChildGraphic != null && this.ChildGraphic.Branch != null && !this.ChildGraphic.Branch.IsAboveParent)
						return RectSide.Bottom;
					return RectSide.Top;
        	}
        }

        /// <summary>
        /// Returns the attach point for the connection on the parent side
        /// </summary>
        public PointF GetParentPoint()
        {
            return GetParentPoint(false);
        }

        /// <summary>
        /// Returns the attach point for the connection on the parent side
        /// </summary>
        /// <param name="swapSide">Force the parentof the parent to side, e.g. when grandparent becomes root</param>
        public PointF GetParentPoint(bool swapSide)
        {
            if (this.ParentGraphic == null)
                return PointF.Empty;

            return this.ParentGraphic.GetConnectionPoint(this.GetParentSide(swapSide));
        }

        /// <summary>
        /// Returns the side of the connection to be attached on the child.
        /// This is either RectSide.Left or RectSide.Right
        /// </summary>
        public override RectSide GetChildSide()
        {
            return GetChildSide(false);
        }

        /// <summary>
        /// Returns the side of the connection to be attached on the child.
        /// This is either RectSide.Left or RectSide.Right
        /// </summary>
        /// <param name="swapSide">Force the graphic to the other side, e.g. when grandparent becomes root</param>
        public RectSide GetChildSide(bool swapSide)
        {
        	// Mirrors GetParentSide, so the child faces the parent. For example, a natural link on
        	// the right of the root attaches the child on its Left.
        	if (this.ChildGraphic == null) return RectSide.Left;
        	switch(this.SideToChild)
        	{
        		case ConnectionSide.NoOverride: // Default
        		case ConnectionSide.Natural:
       				if (this.ParentGraphic != null && this.ParentGraphic.Branch != null && !this.ParentGraphic.Branch.IsLeftOfRoot)
       					return RectSide.Left;
       				return RectSide.Right;
       			case ConnectionSide.HorizontalSpread:
        			bool left = this.ChildGraphic.Branch == null || this.ChildGraphic.Branch.IsLeftOfParent;
        			if (swapSide) left = !left;
        			if (!left)
       					return RectSide.Left;
       				return RectSide.Right;
				case ConnectionSide.Left:
					return RectSide.Left;
				case ConnectionSide.Right:
					return RectSide.Right;
				case ConnectionSide.Top:
					return RectSide.Top;
				case ConnectionSide.Bottom:
					return RectSide.Bottom;
				default:
					if (this.ChildGraphic.Branch != null && !this.ChildGraphic.Branch.IsAboveParent)
						return RectSide.Top;
					return RectSide.Bottom;
        	}
        }

        /// <summary>
        /// Returns the attach point for the connection on the child side
        /// </summary>
        public PointF GetChildPoint()
        {
            return GetChildPoint(false);
        }

        /// <summary>
        /// Returns the attach point for the connection on the child side
        /// </summary>
        /// <param name="swapSide">Force the graphic to the other side, e.g. when grandparent becomes root</param>
        public PointF GetChildPoint(bool swapSide)
        {
            if (this.ChildGraphic == null)
                return PointF.Empty;

            return this.ChildGraphic.GetConnectionPoint(this.GetChildSide(swapSide));
        }


        #endregion

        #region Graphic drawing methods

        /// <summary>
        /// Returns this graphic's path
        /// </summary>
        public override GraphicsPath GetGraphicsPath()
        {
            PointF p1, c1, p2, c2, p3;
            GetPoints(out p1, out c1, out p2, out c2, out p3);

            GraphicsPath path = new GraphicsPath();
            // Each half is a cubic Bezier with both control points equal. Together they run child
            // to midpoint to parent.
            path.AddBezier(p1, c1, c1, p2);
            path.AddBezier(p2, c2, c2, p3);
            return path;
        }

        private void GetPoints(out PointF pChild, out PointF ctrl1, out PointF pMiddle, out PointF ctrl2, out PointF pParent)
        {
            ctrl1 = PointF.Empty;
            ctrl2 = PointF.Empty;
            pChild = this.GetChildPoint();
            pParent = this.GetParentPoint();
            // The middle of the bounding box of the two ends is the midpoint of the segment. For
            // example, a child at (100,40) and a parent at (20,0) give (60,20).
            pMiddle = Geometry.Middle(Geometry.GetBounds(new PointF[] { pChild, pParent }));

            // Each control point sits 12 units outward from its end, so the curve leaves
            // perpendicular to the attached edge. For example, a child attached on the Left at
            // (100,40) gets a control point at (88,40).
            switch (this.GetChildSide())
            {
                case RectSide.Top:
                    ctrl1.X = pChild.X;
                    ctrl1.Y = pChild.Y - 12f;
                    break;

                case RectSide.Bottom:
                    ctrl1.X = pChild.X;
                    ctrl1.Y = pChild.Y + 12f;
                    break;

                // The fallbacks match the null cases of the side methods, Left for the child and
                // Right for the parent.
                case RectSide.Left:
                default:
                    ctrl1.X = pChild.X - 12f;
                    ctrl1.Y = pChild.Y;
                    break;

                case RectSide.Right:
                    ctrl1.X = pChild.X + 12f;
                    ctrl1.Y = pChild.Y;
                    break;
            }

            switch(this.GetParentSide())
            {
                case RectSide.Top:
                    ctrl2.X = pParent.X;
                    ctrl2.Y = pParent.Y - 12f;
                    break;

                case RectSide.Bottom:
                    ctrl2.X = pParent.X;
                    ctrl2.Y = pParent.Y + 12f;
                    break;

                case RectSide.Left:
                    ctrl2.X = pParent.X - 12f;
                    ctrl2.Y = pParent.Y;
                    break;

                case RectSide.Right:
                default:
                    ctrl2.X = pParent.X + 12f;
                    ctrl2.Y = pParent.Y;
                    break;
            }
        }

        #endregion

        #region Xml serialization methods

        /// <summary>
        /// Reads the branch object from an XmlReader object.
        /// </summary>
        /// <param name="navigator">The source xml data.</param>
        public override void ReadXml(XPathNavigator navigator)
        {
            // Only the numbers are read here, through the private setters, so loading records no
            // undo step. The graphics are looked up later by the getters.
            base.ReadXml(navigator);

            XPathNavigator node;
            node = navigator.SelectSingleNode("NMGraphic/parentGraphicNumber");
            if (node != null)
                ParentGraphicNumber = node.ValueAsInt;

            node = navigator.SelectSingleNode("NMGraphic/childGraphicNumber");
            if (node != null)
                ChildGraphicNumber = node.ValueAsInt;
        }

        /// <summary>
        /// Writes the output of all properties of the object that are specific to NMConnectionGraphics;
        /// to be implemented by derived classes.
        /// </summary>
        /// <param name="writer">Xml output</param>
        public override void WriteAdditionalXmlData(XmlWriter writer)
        {
            base.WriteAdditionalXmlData(writer);
            // An end that is missing is written as 0, and after reading back that end stays
            // unresolved.
            NMXmlHelper.WriteString(writer, "parentGraphicNumber", this.ParentGraphicNumber.ToString());
            NMXmlHelper.WriteString(writer, "childGraphicNumber", this.ChildGraphicNumber.ToString());
        }

        #endregion

        #region AutoDragInfo Nested Class

        /// <summary>
        /// Holds the ends and attach points of one connection as of the last UpdateBounds. A fresh
        /// snapshot is compared against it to decide whether and how far to move the child.
        /// </summary>
        [Serializable]
        private class AutoDragInfo
        {
            #region Private data

            /// <summary>
            /// Parent graphic
            /// </summary>
            NMGraphic Parent;

            /// <summary>
            /// Child graphic
            /// </summary>
            NMGraphic Child;

            /// <summary>
            /// Parent attach point
            /// </summary>
            PointF ParentPoint;

            /// <summary>
            /// Child attach point
            /// </summary>
            PointF ChildPoint;

            /// <summary>
            /// Distance between parent and child
            /// </summary>
            SizeF Distance;

            /// <summary>
            /// Is the parent left of the root
            /// </summary>
            bool IsParentLeftOfRoot;

            /// <summary>
            /// Child bounds
            /// </summary>
            RectangleF ChildBounds;

            /// <summary>
            /// Is the info valid
            /// </summary>
            bool IsValid;

            #endregion

            #region Constructors

            /// <summary>
            /// Construct and update
            /// </summary>
            public AutoDragInfo( NMChildConnection con )
            {
                Update( con );
            }

            /// <summary>
            /// Construct and update
            /// </summary>
            public AutoDragInfo( NMChildConnection con, bool swapSide )
            {
                Update( con, swapSide );
            }

            /// <summary>
            /// Update the bounds of the child node.
            /// </summary>
            public void Update( NMChildConnection con )
            {
                Update( con, false );
            }

            /// <summary>
            /// Update the bounds of the child node.
            /// </summary>
            public void Update( NMChildConnection con, bool swapSide )
            {
                Parent = con.ParentGraphic;
                Child  = con.ChildGraphic;

                // The snapshot is valid only when both ends exist, both have branches, and the
                // parent branch is in a map. An invalid snapshot makes AutoDrag return empty and
                // IsSwappingSide return false.
                IsValid = (Parent != null && Child != null && 
                    Parent.Branch != null && Child.Branch != null && Parent.Branch.Map != null);

                if (!IsValid) return;

                ParentPoint = con.GetParentPoint( swapSide );
                ChildPoint  = con.GetChildPoint( swapSide );

                IsParentLeftOfRoot = ( Parent.Branch != null ) ? Parent.Branch.IsLeftOfRoot : false;
                // The offset runs from the parent attach point to the child attach point. For
                // example, a parent at (200,100) and a child at (260,130) give (60,30).
                Distance = new SizeF( ChildPoint.X - ParentPoint.X, ChildPoint.Y - ParentPoint.Y );

                ChildBounds = Child.Bounds;
            }
            
            #endregion

            #region Public Methods

            /// <summary>
            /// Compute the autodrag distance... does not update!
            /// </summary>
            public SizeF AutoDrag( NMChildConnection con, bool swappingSide )
            {
                try
                {
                    if ( !IsValid ) return SizeF.Empty;

                    // A fresh snapshot gives the parent's new attach point. With swappingSide set,
                    // the attach points come from the mirrored sides.
                    AutoDragInfo checkInfo = new AutoDragInfo( con, swappingSide );
                    // The child moves only if both ends are unchanged and the child's own bounds
                    // still match the snapshot. If the child was moved or resized directly since
                    // the last snapshot, it is left where it is and the result is empty.
                    if( checkInfo.Parent != Parent || checkInfo.Child != Child || checkInfo.IsValid == false ||
                        checkInfo.ChildBounds != this.ChildBounds )
                    {
                        return SizeF.Empty;
                    }

                    // Mirrors the horizontal offset so the child lands on the other side of the
                    // parent. For example, (60,30) becomes (-60,30) while the vertical offset
                    // stays the same.
                    if ( swappingSide ) Distance.Width = -Distance.Width;

                    // Where should the child be
                    PointF childDesiredPoint  = checkInfo.ParentPoint + Distance;

                    // How to move the child
                    PointF childMovePoint = childDesiredPoint + Geometry.Deplacement(checkInfo.ChildPoint, checkInfo.ChildBounds.Location);
                    // The child's attach point keeps its offset within the child's bounds, so the
                    // whole child is placed to bring its attach point to the desired spot, and
                    // move is how far the location actually shifted.
                    SizeF  move = Geometry.Deplacement(Child.Location, childMovePoint);

                    // Do the move
                    Child.Location = childMovePoint;

                    // Return the autodrag
                    return move;
                }
                finally
                {
                    // Runs on every exit path, including the early returns, so the next call
                    // compares against the state after this one. This snapshot never uses the
                    // swapped sides.
                    Update( con );
                }
            }

            /// <summary>
            /// Determine whether the connection is swapping sides
            /// </summary>
            public bool IsSwappingSide( NMChildConnection con )
            {
                if ( !IsValid ) return false;

                AutoDragInfo checkInfo = new AutoDragInfo( con );
                if ( !checkInfo.IsValid ) return false;

                if( checkInfo.Parent != this.Parent || checkInfo.Child != this.Child )
                {
                    return false;
                }

                // The side is swapping when the parent has moved to the other side of the root
                // since the last snapshot.
                return this.IsParentLeftOfRoot != checkInfo.IsParentLeftOfRoot;
            }

            #endregion
        }

        #endregion
    }
}
