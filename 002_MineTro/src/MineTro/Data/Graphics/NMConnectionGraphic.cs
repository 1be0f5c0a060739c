/*
 * Base for connection graphics that draw a link between a branch and another graphic. Bounds are
 * never assigned directly: UpdateBounds recomputes them from the subclass's path and repaints, and
 * each side and style setter calls it after recording an undo step and marking the graphic dirty.
 * Stroke width, shadow and colors are taken from the child graphic when one is attached.
 * Connections ignore hit tests and Z-order changes, and the two sides and the line style
 * round-trip through XML as integers.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using MineTro.Data.Utils;
using MineTro.Utils;

namespace MineTro.Data.Graphics
{
  /// <summary>
  /// The base nmgraphic that represents an NMTitleConnection.  This common base class allows us to
  /// share a little bit of code.
  /// </summary>
  [Serializable]
  public abstract class NMConnectionGraphic : NMGraphic
  {
    #region Constructors

    /// <summary>
    /// Default constructor.
    /// </summary>
    public NMConnectionGraphic() : base()
    {
    }


    /// <summary>
    /// Constructor that includes Bounds.
    /// </summary>
    public NMConnectionGraphic(RectangleF bounds) : base(bounds)
    {
    }

    #endregion

    /// <value>
    /// Indicates whether change in the Z order is allowed.  Connections never allow it.
    /// </value>
    /// <returns>false, always</returns>
    public override bool CanAdjustZOrder
    {
      get { return false; }
    }

    #region Interface

    /// <summary>
    /// Return the current side of the connected graphic that the connection uses.
    /// </summary>
    public abstract RectSide GetChildSide();

    #endregion

    #region AutoDragging

    /// <summary>
    /// Nesting depth of BeginAutoDrag/EndAutoDrag calls; IsAutoDragging is true while it is above
    /// zero.
    /// </summary>
    private int _autoDragCount = 0;

    internal virtual void AutoDragChild() { }

    internal bool IsAutoDragging
    {
      get { return _autoDragCount > 0; }
    }
    /// <summary>
    /// Each begin records an undo action that calls EndAutoDrag, and each end records one that
    /// calls BeginAutoDrag, so undoing a step puts the count back where it was.
    /// </summary>
    internal void BeginAutoDrag()
    {
      _autoDragCount++;
      UndoManager.Add(this, new SimpleAction(
                            delegate()
                            {
                              EndAutoDrag();
                            }));
    }

    internal void EndAutoDrag()
    {
      _autoDragCount--;
      UndoManager.Add(this, new SimpleAction(
                            delegate()
                            {
                              BeginAutoDrag();
                            }));
    }
    #endregion 

    #region Bounds storage

    private RectangleF _oldBounds = new RectangleF();

    /// <summary>
    /// The area is invalidated once with the drawing bounds from before _oldBounds is recomputed
    /// and once with those after it. ClearCaches runs before the path is rebuilt, and the path is
    /// disposed as soon as its bounds are read.
    /// </summary>
    internal virtual void UpdateBounds()
    {
      OnInvalidateArea(base.DrawingBounds());
      ClearCaches();
      using (GraphicsPath path = GetGraphicsPath())
      {
        _oldBounds = path.GetBounds();
      }
      OnInvalidateArea(base.DrawingBounds());
    }

    /// <summary>
    /// Bounds come only from the path through UpdateBounds; assignments are ignored.
    /// </summary>
    public override RectangleF Bounds
    {
      get { return _oldBounds; }
      set { }
    }

    #endregion

    #region Parent Element

    /// <summary>
    /// The parent element is the owning branch; assignments are ignored.
    /// </summary>
    public override ElementBase ParentElement
    {
      get { return this.Branch; }
      protected set { }
    }

    #endregion

    #region ChildGraphic

    /// <summary>
    /// Return the graphic that connects to this connection.
    /// </summary>
    public abstract NMGraphic ChildGraphic { get; set; }

   
    #endregion

    #region Event Handling

    /// <summary>
    /// Plain delegate event, unlike the routed side and style events below.
    /// </summary>
    protected virtual void OnChildGraphicChanged(GenericEventArgs<NMGraphic> e)
    {
      if (ChildGraphicChanged != null)
        ChildGraphicChanged(this, e);
    }
    public event EventHandler<GenericEventArgs<NMGraphic>> ChildGraphicChanged;

    #endregion

    /// <summary>
    /// Connections never respond to point or rectangle hit tests.
    /// </summary>
    public override bool HitTest(PointF p, bool isSelected)
    {
      return false;
    }

    public override bool HitTest(RectangleF rect)
    {
      return false;
    }

    #region Properties

    /// <summary>
    /// Setting an equal value does nothing. Otherwise, inside one undo group, the graphic is marked
    /// dirty, an undo action that reassigns the old value through this same setter is recorded, the
    /// field changes, bounds are recomputed and the change event is raised. SideToParent and Style
    /// follow the same steps, so undoing also recomputes bounds and raises the event.
    /// </summary>
    public virtual ConnectionSide SideToChild
    {
      get { return _sideToChild; }
      set
      {
        if (Object.Equals(_sideToChild, value))
          return;
        using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "SideToChild")))
        {
          IsDirty = true;
          ConnectionSide oldValue = _sideToChild;
          UndoManager.Add(this, new SimpleAction(
                                  delegate()
                                  {
                                    SideToChild = oldValue;
                                  }));
          _sideToChild = value;
          UpdateBounds();
          OnSideToChildChanged(new GenericRoutedEventArgs<ConnectionSide>(value));
        }
      }
    }
    protected virtual void OnSideToChildChanged(GenericRoutedEventArgs<ConnectionSide> e)
    {
      this.RaiseEvent(NMConnectionGraphic.SideToChildChangedEvent, e);
    }

    /// <summary>
    /// Handlers are kept in the routed event table under SideToChildChangedEvent rather than in a
    /// delegate field.
    /// </summary>
    public event EventHandler<GenericRoutedEventArgs<ConnectionSide>> SideToChildChanged
    {
      add { this.AddHandler(NMConnectionGraphic.SideToChildChangedEvent, value); }
      remove { this.RemoveHandler(NMConnectionGraphic.SideToChildChangedEvent, value); }
    }

    /// <summary>
    /// Static key registered once for the type; OnSideToChildChanged raises the event through it.
    /// </summary>
    public static readonly NMEventKey SideToChildChangedEvent = RegisterEvent(
      "SideToChildChangedEvent", typeof(NMConnectionGraphic), typeof(EventHandler<GenericRoutedEventArgs<ConnectionSide>>));

    public virtual ConnectionSide SideToParent
    {
      get { return _sideToParent; }
      set
      {
        if (Object.Equals(_sideToParent, value))
          return;
        using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "SideToParent")))
        {
          IsDirty = true;
          ConnectionSide oldValue = _sideToParent;
          UndoManager.Add(this, new SimpleAction(
                                  delegate()
                                  {
                                    SideToParent = oldValue;
                                  }));
          _sideToParent = value;
          UpdateBounds();
          OnSideToParentChanged(new GenericRoutedEventArgs<ConnectionSide>(value));
        }
      }
    }
    protected virtual void OnSideToParentChanged(GenericRoutedEventArgs<ConnectionSide> e)
    {
      this.RaiseEvent(NMConnectionGraphic.SideToParentChangedEvent, e);
    }

    public event EventHandler<GenericRoutedEventArgs<ConnectionSide>> SideToParentChanged
    {
      add { this.AddHandler(NMConnectionGraphic.SideToParentChangedEvent, value); }
      remove { this.RemoveHandler(NMConnectionGraphic.SideToParentChangedEvent, value); }
    }

    public static readonly NMEventKey SideToParentChangedEvent = RegisterEvent(
      "SideToParentChangedEvent", typeof(NMConnectionGraphic), typeof(EventHandler<GenericRoutedEventArgs<ConnectionSide>>));

    /// <summary>
    /// Both sides start as Natural and the style as Straight, and ReadXml keeps these defaults when
    /// an element is absent.
    /// </summary>
    private ConnectionSide _sideToChild = ConnectionSide.Natural;
    
    private ConnectionSide _sideToParent = ConnectionSide.Natural;

    public virtual ConnectionStyle Style
    {
      get { return _style; }
      set
      {
        if (Object.Equals(_style, value))
          return;
        using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Style")))
        {
          IsDirty = true;
          ConnectionStyle oldValue = _style;
          UndoManager.Add(this, new SimpleAction(
                                  delegate()
                                  {
                                    Style = oldValue;
                                  }));
          _style = value;
          UpdateBounds();
          OnStyleChanged(new GenericRoutedEventArgs<ConnectionStyle>(value));
        }
      }
    }
    protected virtual void OnStyleChanged(GenericRoutedEventArgs<ConnectionStyle> e)
    {
      this.RaiseEvent(NMConnectionGraphic.StyleChangedEvent, e);
    }

    public event EventHandler<GenericRoutedEventArgs<ConnectionStyle>> StyleChanged
    {
      add { this.AddHandler(NMConnectionGraphic.StyleChangedEvent, value); }
      remove { this.RemoveHandler(NMConnectionGraphic.StyleChangedEvent, value); }
    }

    public static readonly NMEventKey StyleChangedEvent = RegisterEvent(
      "StyleChangedEvent", typeof(NMConnectionGraphic), typeof(EventHandler<GenericRoutedEventArgs<ConnectionStyle>>));

    #endregion

    private ConnectionStyle _style = ConnectionStyle.Straight;



    #region Look and feel

    /// <summary>
    /// Returns the width of  _connected graphics.
    /// </summary>
    public override float StrokeWidth
    {
      // Width follows the connected graphic, or is 0 when there is none; a value set here goes to
      // the base class, which this getter does not read.
      get
      {
        if (ChildGraphic == null)
          return 0f;
        return ChildGraphic.StrokeWidth;
      }
      set
      {
        base.StrokeWidth = value;
      }
    }

    /// <summary>
    /// Returns whether the connected graphic draws a shadow.
    /// </summary>
    public override bool DrawsShadow
    {
      get { return ChildGraphic.DrawsShadow; }
      set { base.DrawsShadow = value; }
    }


    /// <summary>
    /// Without a child the preference fill color is used; a child that cannot draw fill lends its
    /// stroke color instead.
    /// </summary>
    public override Color InheritedFillColor()
    {
      if (ChildGraphic == null)
        return NMPreferences.Instance.FillColor;
      else if (ChildGraphic.CanDrawFill())
        return ChildGraphic.InheritedFillColor();
      else
        return ChildGraphic.InheritedStrokeColor();
    }

    /// <summary>
    /// Falls back to the preference line color when there is no child.
    /// </summary>
    public override Color InheritedStrokeColor()
    {
      if (ChildGraphic == null)
        return NMPreferences.Instance.LineColor;

      return ChildGraphic.InheritedStrokeColor();
    }

    #endregion

    #region Xml I/O
    
    /// <summary>
    /// Reads back the two sides and the line style that WriteAdditionalXmlData writes.
    /// </summary>
    public override void ReadXml(System.Xml.XPath.XPathNavigator navigator)
    {
      // Values go through the property setters, so loading marks the graphic dirty, records undo
      // steps, recomputes bounds and raises the change events. connectionFromParentSide maps to
      // SideToParent and connectionToParentSide to SideToChild.
      base.ReadXml(navigator);
      System.Xml.XPath.XPathNavigator node = null;
      node = navigator.SelectSingleNode("NMGraphic/connectionFromParentSide");
      if (node != null)
        SideToParent = NMXmlHelper.EnumReader<ConnectionSide>.Read(node.ValueAsInt);
      node = navigator.SelectSingleNode("NMGraphic/connectionToParentSide");
      if (node != null)
        SideToChild = NMXmlHelper.EnumReader<ConnectionSide>.Read(node.ValueAsInt);
      node = navigator.SelectSingleNode("NMGraphic/parentConnectionLineStyle");
      if (node != null)
        Style = (ConnectionStyle)NMXmlHelper.EnumReader<ConnectionStyle>.Read(node.ValueAsInt);
    }

    /// <summary>
    /// Writes each enum as its integer value under the element names ReadXml looks for.
    /// </summary>
    public override void WriteAdditionalXmlData(System.Xml.XmlWriter writer)
    {
      base.WriteAdditionalXmlData(writer);
      NMXmlHelper.WriteString(writer, "connectionFromParentSide", ((int)SideToParent).ToString());
      NMXmlHelper.WriteString(writer, "connectionToParentSide", ((int)SideToChild).ToString());
      NMXmlHelper.WriteString(writer, "parentConnectionLineStyle", ((int)Style).ToString());
    }
    #endregion
  }
}
