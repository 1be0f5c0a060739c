/*
 * Connection graphic that links a branch's main graphic to the map root. It is drawn as a tapered
 * wedge from the child's connection point to the root center. Setting Branch picks the child
 * graphic and refreshes bounds, and each bounds update also refreshes a snapshot of the root and
 * child positions. AutoDragChild compares the current state with that snapshot and, when only the
 * root has moved, shifts the child by the same amount and then drags the child branches'
 * connections. The child link is saved as a graphic number and resolved to a reference lazily
 * after loading.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using MineTro.Utils;
using MineTro.Data.Utils;

namespace MineTro.Data.Graphics
{
  [Serializable]
  public class NMTitleConnection : NMConnectionGraphic
  {
    #region Ctors

    public NMTitleConnection() : base()
    {

    }

    public NMTitleConnection(RectangleF bounds)
      : base(bounds)
    {

    }

    #endregion

    #region Branch

    public override NMMapBranch Branch
    {
      get { return base.Branch; }
      // Assigning a branch also makes its main graphic the child graphic, or null when the branch
      // is null, and then recomputes bounds.
      internal set
      {
        base.Branch = value;
        ChildGraphic = (Branch != null) ? Branch.MainGraphic : null;
        UpdateBounds();
      }
    }

    #endregion

    #region AutoDragging

    private AutoDragInfo _dragInfo = null;

    /// <summary>
    /// Created on first use, taking its first snapshot from the current state.
    /// </summary>
    private AutoDragInfo DragInfo
    {
      get
      {
        if (_dragInfo == null)
          _dragInfo = new AutoDragInfo(this);
        return _dragInfo;
      }
      set { _dragInfo = value; }
    }

    /// <summary>
    /// Snapshot of the branch, the root and child connection points and their bounds, used to
    /// detect that the root moved while the child stayed put.
    /// </summary>
    [Serializable]
    private class AutoDragInfo
    {
      private bool IsLeftOfRoot;
      private NMMapBranch Branch;
      private PointF RootPoint;
      private PointF ChildPoint;
      private RectangleF RootBounds;
      private RectangleF ChildBounds;
      
      public AutoDragInfo(NMTitleConnection con)
      {
        Update(con);
      }

      /// <summary>
      /// When the branch or its map is missing, only Branch and IsLeftOfRoot are refreshed, and the
      /// point and bounds fields keep their previous values.
      /// </summary>
      public void Update(NMTitleConnection con)
      {
        Branch = con.Branch;
        IsLeftOfRoot = (Branch != null && Branch.IsLeftOfRoot);
        if (IsValid == false)
        {
          return;
        }
        RootPoint = con.GetRootPoint();
        RootBounds = Branch.Map.Root.BranchBounds;
        ChildPoint = con.GetChildPoint();
        ChildBounds = Branch.MainGraphic.Bounds;
      }

      public bool IsValid
      {
        get { return Branch != null && Branch.Map != null; }
      }

      /// <summary>
      /// Takes a fresh snapshot and, if the branch is the same and the child bounds are unchanged,
      /// moves the main graphic by how far the root point moved. For example, a root point of
      /// (100,50) before and (130,40) now gives a delta of (30,-10), which is added to the child's
      /// location, and true is returned. A zero delta, a different branch or changed child bounds
      /// return false. The finally block re-snapshots in every case, so the next call measures from
      /// now.
      /// </summary>
      public bool AutoDrag(NMTitleConnection con)
      {
        try
        {
          if (IsValid == false)
            return false;
          AutoDragInfo other = new AutoDragInfo(con);
          if (other.Branch != this.Branch)
            return false;
          if (this.ChildBounds != other.ChildBounds)
            return false;
          float dx = other.RootPoint.X - this.RootPoint.X;
          float dy = other.RootPoint.Y - this.RootPoint.Y;
          SizeF deltad = new SizeF(dx, dy);
          if (deltad.IsEmpty == false)
          {
            Branch.MainGraphic.Location = Branch.MainGraphic.Location + deltad;
            return true;
          }
          else
            return false;
        }
        finally
        {
          Update(con);
        }
      }
    }

    /// <summary>
    /// Refreshing the snapshot after every bounds update makes the next AutoDrag compare against
    /// the latest layout.
    /// </summary>
    internal override void UpdateBounds()
    {
      base.UpdateBounds();
      DragInfo.Update(this);
    }

    #endregion

    #region Autodragging

    /// <summary>
    /// Calls made while the graphic is already updating are ignored. Inside an update and an
    /// auto-drag span, the child is moved if the root moved, and only then is each child branch's
    /// connection dragged too. Bounds are recomputed either way, and the spans close in reverse
    /// order even when an exception is thrown.
    /// </summary>
    internal override void AutoDragChild()
    {
      if (this.IsUpdating)
        return;
      this.BeginUpdate();
      this.BeginAutoDrag();
      try
      {
        if (this.DragInfo.AutoDrag(this))
        {
          foreach (NMMapBranch child in this.Branch.Children)
          {
            ((NMChildConnection)child.ConnectionGraphic).AutoDragChild(false);
          }
        }
        UpdateBounds();
      }
      finally
      {
        EndAutoDrag();
        EndUpdate();
      }
    }

    #endregion

    #region ConnectedGraphic / ChildGraphic

    /// <summary>
    /// Stored form of the child link, where 0 means none; ReadXml restores it and
    /// WriteAdditionalXmlData saves it.
    /// </summary>
    internal int ConnectedGraphicNumber{
      get { return _connectedGraphicNumber; }
      private set { _connectedGraphicNumber = value; }
    }

    public override NMGraphic ChildGraphic
    {
      get
      {
        if (_connectedGraphic == null && ConnectedGraphicNumber != 0)
        {
          //
          // since we have a stored connectedgraphicnumber, are loaded,
          // and have no reference to the graphic object itself, we
          // need to try and find it again.
          // we cannot do this in setCGN since that's only going to be called while
          // loading; and the graphics are not yet loaded then.
          // The field is assigned directly, so finding it marks nothing dirty and records no undo step.
          if (this.Branch != null && this.Branch.Map != null)
          {
            _connectedGraphic = this.Branch.Map.FindGraphic(ConnectedGraphicNumber);
            if (_connectedGraphic != null)
              _connectedGraphic.GraphicNumberChanged += new EventHandler(_connectedGraphic_GraphicNumberChanged);
          }
        }
        return _connectedGraphic;
      }
      set
      {
        // Besides the usual undo group, dirty flag and undo action, the setter moves the
        // GraphicNumberChanged subscription from the old graphic to the new one. It also stores
        // the new graphic's number, or 0 for null, so the saved number matches the reference.
        if (Object.Equals(_connectedGraphic, value))
          return;
        using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "ConnectedGraphic")))
        {
          IsDirty = true;
          NMGraphic oldValue = _connectedGraphic;
          UndoManager.Add(this, new SimpleAction(
                                  delegate()
                                  {
                                    ChildGraphic = oldValue;
                                  }));
          if (_connectedGraphic != null)
          {
            _connectedGraphic.GraphicNumberChanged -= new EventHandler(_connectedGraphic_GraphicNumberChanged);
          }
          _connectedGraphic = value;
          if (value == null)
          {
            this.ConnectedGraphicNumber = 0;
          }
          else
          {
            this.ConnectedGraphicNumber = value.GraphicNumber;
            _connectedGraphic.GraphicNumberChanged += new EventHandler(_connectedGraphic_GraphicNumberChanged);
          }

          UpdateBounds();
          OnChildGraphicChanged(new GenericEventArgs<NMGraphic>(value));
        }
      }
    }

    /// <summary>
    /// Keeps the stored number current when the child graphic's own number changes.
    /// </summary>
    private void _connectedGraphic_GraphicNumberChanged(object sender, EventArgs e)
    {
      ConnectedGraphicNumber = ChildGraphic.GraphicNumber;
    }

    #endregion

    /// <summary>
    /// Center of the root main graphic's bounds, or the origin when there is no branch or map.
    /// </summary>
    public PointF GetRootPoint()
    {
      if (this.Branch == null || this.Branch.Map == null)
        return new PointF();

      return Geometry.Middle(this.Branch.Map.Root.MainGraphic.Bounds);
    }

    /// <summary>
    /// Without a child the result is Left. Explicit sides map one to one. NoOverride, Natural and
    /// HorizontalSpread give Left for a branch that is not left of the root and Right otherwise,
    /// including when there is no branch. Any other value gives Top for a branch not above its
    /// parent and Bottom otherwise.
    /// </summary>
    public override RectSide GetChildSide()
    {
      if (this.ChildGraphic == null)
        return RectSide.Left;
      switch (this.SideToChild)
      {
        case ConnectionSide.Left: return RectSide.Left;
        case ConnectionSide.Right: return RectSide.Right;
        case ConnectionSide.Top: return RectSide.Top;
        case ConnectionSide.Bottom: return RectSide.Bottom;
        case ConnectionSide.NoOverride:
        case ConnectionSide.Natural:
        case ConnectionSide.HorizontalSpread:
          if (this.ChildGraphic.Branch != null && !this.ChildGraphic.Branch.IsLeftOfRoot)
          {
            return RectSide.Left;
          }
          {
            return RectSide.Right;
          }
        default:
          if (this.ChildGraphic.Branch != null && !this.ChildGraphic.Branch.IsAboveParent)
          {
            return RectSide.Top;
          }
          {
            return RectSide.Bottom;
          }
      }
    }



    /// <summary>
    /// Returns the origin when there is no child.
    /// </summary>
    public PointF GetChildPoint()
    {
      if (ChildGraphic == null)
        return new PointF();
      return this.ChildGraphic.GetConnectionPoint(GetChildSide());
    }


    /// <summary>
    /// Closed wedge: a curve from the child point to point2, a short straight edge to point3 across
    /// the root center, and a curve back, with both curves using controlPoint for both control
    /// points. A new path is built on each call, and UpdateBounds disposes it after use.
    /// </summary>
    public override GraphicsPath GetGraphicsPath()
    {
      PointF point1, point2, point3, controlPoint;
      GetPoints(out point1, out point2, out point3, out controlPoint);
      GraphicsPath path = new GraphicsPath();
      path.AddBezier(point1, controlPoint, controlPoint, point2);
      path.AddLine(point2, point3);
      path.AddBezier(point3, controlPoint, controlPoint, point1);
      return path;
    }

    /// <summary>
    /// point1 and controlPoint start at the child point, and point2 and point3 at the root center.
    /// controlPoint moves 50 left when the child center is right of or level with the root center,
    /// and 50 right otherwise. point2 and point3 sit 10 units on either side of the root center;
    /// angle is atan(width/height) of the box around both points, and the quadrant picks the signs.
    /// For example, a child below-right with a 100 by 100 box gives angle π/4, so point2 = root +
    /// (-7.07, 7.07) and point3 = root + (7.07, -7.07). A zero height makes the angle π/2, so the
    /// offsets become purely vertical.
    /// </summary>
    void GetPoints(out PointF point1, out PointF point2, out PointF point3, out PointF controlPoint)
    {
      point1 = new PointF();
      point2 = new PointF();
      point3 = new PointF();
      controlPoint = new PointF();
      PointF childcenter = (this.ChildGraphic != null) ? Geometry.Middle(this.ChildGraphic.Bounds) : new PointF();
      point1 = controlPoint = GetChildPoint();
      PointF rootcenter = GetRootPoint();
      point2 = point3 = rootcenter;
      RectangleF rect = Geometry.GetBounds(new PointF[] { rootcenter, point1 });
      if (childcenter.X >= rootcenter.X && childcenter.Y >= rootcenter.Y)
      {
        controlPoint.X += -50;
        float angle = (float)Math.Atan(rect.Width / rect.Height);
        point2.X += -10 * (float)Math.Cos(angle);
        point2.Y += 10 * (float)Math.Sin(angle);
        point3.X += 10 * (float)Math.Cos(angle);
        point3.Y += -10 * (float)Math.Sin(angle);
      }
      else if (childcenter.X >= rootcenter.X && childcenter.Y < rootcenter.Y)
      {
        controlPoint.X += -50;
        float angle = (float)Math.Atan(rect.Width / rect.Height);
        point2.X += -10 * (float)Math.Cos(angle);
        point2.Y += -10 * (float)Math.Sin(angle);
        point3.X += 10 * (float)Math.Cos(angle);
        point3.Y += 10 * (float)Math.Sin(angle);
      }
      else if (childcenter.X < rootcenter.X && childcenter.Y >= rootcenter.Y)
      {
        controlPoint.X += 50;
        float angle = (float)Math.Atan(rect.Width / rect.Height);
        point2.X += -10 * (float)Math.Cos(angle);
        point2.Y += -10 * (float)Math.Sin(angle);
        point3.X += 10 * (float)Math.Cos(angle);
        point3.Y += 10 * (float)Math.Sin(angle);
      }
      else
      {
        controlPoint.X += 50;
        float angle = (float)Math.Atan(rect.Width / rect.Height);
        point2.X += -10 * (float)Math.Cos(angle);
        point2.Y += 10 * (float)Math.Sin(angle);
        point3.X += 10 * (float)Math.Cos(angle);
        point3.Y += -10 * (float)Math.Sin(angle);
      }
    }

    /// <summary>
    /// Unlike the base class, having no child gives Color.Empty rather than a preference color.
    /// </summary>
    public override Color InheritedFillColor()
    {
      if (ChildGraphic == null)
        return Color.Empty;
      else if (ChildGraphic.CanDrawFill() == false)
        return ChildGraphic.InheritedStrokeColor();
      else
        return ChildGraphic.InheritedFillColor();
    }

    public override Color InheritedStrokeColor()
    {
      return ChildGraphic.InheritedStrokeColor();
    }


    /// <summary>
    /// Only the number is read here; the graphic itself is looked up by the ChildGraphic getter
    /// once the branch and map are available.
    /// </summary>
    public override void ReadXml(System.Xml.XPath.XPathNavigator navigator)
    {
      base.ReadXml(navigator);
      System.Xml.XPath.XPathNavigator node = navigator.SelectSingleNode("NMGraphic/connectedGraphicNumber");
      if (node != null)
        this.ConnectedGraphicNumber = node.ValueAsInt;
    }

    /// <summary>
    /// Writes the base class data (sides and line style) and the graphic number.
    /// </summary>
    public override void WriteAdditionalXmlData(System.Xml.XmlWriter writer)
    {
      base.WriteAdditionalXmlData(writer);
      NMXmlHelper.WriteString(writer, "connectedGraphicNumber", this.ConnectedGraphicNumber.ToString());
    }
    
    /// <summary>
    /// Reference resolved lazily from _connectedGraphicNumber after loading.
    /// </summary>
    private NMGraphic _connectedGraphic = null;
    private int _connectedGraphicNumber = 0;

  }
}
