using System;
using System.Windows.Forms;
using MineTro.Utils;
using System.Drawing;

namespace PowerGui.Controls
{
    /// <summary> 
    /// This class allow an other window (class Form) to snap on a master window. 
    /// </summary> 
    public class FormSnapper : IDisposable
    {
        private Form master;
        private Form slave;
        private SlaveMoveTracker tracker;
        private GetSnapRectangle getOutsideRect;
        private GetSnapRectangle getInsideRect;
        /// <summary>
        /// Default snap distance in pixels. SnapDistance rejects zero or negative values.
        /// </summary>
        private int snapDistance = 7;
        private SnapEdge edge;
        /// <summary>
        /// All edges are allowed until EdgeMask restricts them.
        /// </summary>
        private SnapEdge edgeMask = SnapEdge.AllMask;
        private bool autoSnapping;
        private Point masterPosition;

        /// <summary> Construct a <c>FormSnappper</c> class which will cause <paramref name="slave"/>  
        /// to snap on <paramref name="master"/> form. </summary> 
        /// <param name="master">The form on which to snap.</param> 
        /// <param name="slave">The slave forms that will snap.</param> 
        #region Exceptions 
        /// <exception cref="ArgumentNullException">master=<see langword="null"/> or 
        /// slave=<see langword="null"/></exception> 
        #endregion 
        public FormSnapper(Form master, Form slave)
            : this(master, slave, new GetSnapRectangle(GetDisplayRect), new GetSnapRectangle(GetDisplayRect))
        {
        }

        /// <summary> Construct a <c>FormSnappper</c> class which will cause slave to snap on master form. 
        /// </summary> 
        /// <param name="master">The form on which to snap.</param> 
        /// <param name="slave">The slave forms that will snap.</param> 
        /// <param name="getInside">The rectangle on which the slave may snap to the inside.</param> 
        /// <param name="getOutside">The rectangle on which the slave may snap to the outside.</param> 
        #region Exceptions 
        /// <exception cref="ArgumentNullException">getInside=<see langword="null"/> or 
        /// getOutside=<see langword="null"/></exception> 
        #endregion 
        public FormSnapper(Form master, Form slave, GetSnapRectangle getInside, GetSnapRectangle getOutside)
        {
            if (master == null)
                throw new ArgumentNullException("master");
            if (slave == null)
                throw new ArgumentNullException("slave");
            if (getInside == null)
                throw new ArgumentNullException("getInside");
            if (getOutside == null)
                throw new ArgumentNullException("getOutside");

            this.master = master;
            this.slave = slave;
            getInsideRect = getInside;
            getOutsideRect = getOutside;

            // These subscriptions are removed in Dispose, and disposing either form disposes this
            // snapper.
            this.master.SizeChanged += new EventHandler(master_Resized);
            this.master.LocationChanged += new EventHandler(master_Moved);
            this.master.Disposed += new EventHandler(form_Disposed);
            this.slave.Disposed += new EventHandler(form_Disposed);
            // Losing the slave's handle turns auto-snapping off, so the tracker never keeps a dead
            // handle.
            this.slave.HandleDestroyed += new EventHandler(slave_HandleDestroyed);
            tracker = new SlaveMoveTracker(this);
        }

        //---------------------------------------------------------------- 

        private void slave_HandleDestroyed(object sender, EventArgs e)
        {
            AutoSnapping = false;
        }

        private void form_Disposed(object sender, EventArgs e)
        {
            Dispose();
        }

        /// <summary> 
        /// Dispose all resources. 
        /// </summary> 
        public void Dispose()
        {
            // A null master marks an already disposed snapper, so calling Dispose again does
            // nothing.
            if (master != null)
            {
                // Turned off before the fields are cleared, because the setter needs Slave to
                // release the tracker.
                AutoSnapping = false;
                master.SizeChanged -= new EventHandler(master_Resized);
                master.LocationChanged -= new EventHandler(master_Moved);
                master.Disposed -= new EventHandler(form_Disposed);
                slave.Disposed -= new EventHandler(form_Disposed);
                slave.HandleDestroyed -= new EventHandler(slave_HandleDestroyed);
            }

            master = null;
            slave = null;
        }

        /// <summary>Gets the dispose state of this object.</summary> 
        public bool IsDisposed { get { return master == null; } }

        /// <summary>Gets the master form.</summary> 
        #region Exceptions 
        /// <exception cref="ObjectDisposedException">
        /// <see cref="FormSnapper.IsDisposed"/>==<see langword="true"/></exception> 
        #endregion 
        public Form Master
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException("FormSnapper");
                return master;
            }
        }

        /// <summary>Gets the slave form.</summary> 
        #region Exceptions 
        /// <exception cref="ObjectDisposedException">
        /// <see cref="FormSnapper.IsDisposed"/>==<see langword="true"/></exception> 
        #endregion 
        public Form Slave
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException("FormSnapper");
                return slave;
            }
        }

        /// <summary>The <see cref="GetSnapRectangle"/> delegate that will return snapping area outside the master form.</summary> 
        public GetSnapRectangle GetOutsideRectangleDelegate { get { return getOutsideRect; } }

        /// <summary>The <see cref="GetSnapRectangle"/> delegate that will return snapping area inside the master form.</summary> 
        public GetSnapRectangle GetInsideRectangleDelegate { get { return getInsideRect; } }

        /// <summary>Gets the rectangle outside the master form.</summary> 
        /// <returns>The rectangle.</returns> 
        public Rectangle GetOutsideRect()
        {
            return getOutsideRect(Master);
        }

        /// <summary>Gets the rectangle inside the master form.</summary> 
        /// <returns>The rectangle.</returns> 
        public Rectangle GetInsideRect()
        {
            return getInsideRect(Master);
        }

        /// <summary> 
        /// Gets or Sets the distance at wich the slave will snap on the master. 
        /// </summary> 
        /// <value>The distance in pixel. Must be > 0. By default the value is 7.</value> 
        #region Exceptions 
        /// <exception cref="ArgumentOutOfRangeException">value <= 0</exception> 
        #endregion 
        public int SnapDistance
        {
            get { return snapDistance; }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("value", "value <= 0");
                snapDistance = value;
            }
        }

        /// <summary>Gets or Sets the edges on which to snap.</summary> 
        /// <value>The snapping edges.</value> 
        public SnapEdge EdgeMask
        {
            get { return edgeMask; }
            set
            {
                edgeMask = value;
                FindCurrentEdge();
            }
        }

        /// <summary>Gets the current snapping edge(s). May be <see cref="SnapEdge.None"/>.</summary> 
        public SnapEdge SnapEdge { get { return edge; } }

        /// <summary>Computes the current snapping edge of the slave on the master.</summary> 
        /// <remarks> 
        /// This method will compute the bounds of the slave. If any border of the slave 
        /// is at a lower distance that <see cref="SnapDistance"/>, <see cref="SnapEdge"/> will be set. 
        /// </remarks> 
        public void FindCurrentEdge()
        {
            // Works on a copy of the bounds. The slave is moved only when an edge was found, so a
            // slave that is not near any edge is left where it is.
            var slaveBounds = Slave.Bounds;
            this.edge = GetEdge(GetInsideRect(), GetOutsideRect(), ref slaveBounds, this.SnapDistance, EdgeMask);
            if (edge != SnapEdge.None)
                Slave.Bounds = slaveBounds;
        }

        /// <summary> 
        /// Move slave to be in snap position. 
        /// </summary> 
        /// <remarks>If <see cref="SnapEdge"/>==<see cref="SnapEdge.None"/>, 
        /// this method don't do anything.</remarks> 
        public void AutoSnap()
        {
            // A hidden window on either side is not repositioned, and the current edge is left as
            // it is.
            if (this.SnapEdge == SnapEdge.None || !this.Slave.Visible || !this.Master.Visible)
                return;
            var r = Slave.Bounds;
            // The screen is taken from the master, so the slave is kept within the working area of
            // the monitor that shows the master.
            SnapRect(this.SnapEdge, Screen.FromControl(Master).WorkingArea, GetInsideRect(), GetOutsideRect(), ref r);
            slave.Bounds = r;
        }

        /// <summary>Gets or sets the auto-snap state.</summary> 
        /// <value> 
        /// If auto-snap state is <see langword="true"/>, all moves and resizes of the master will be 
        /// followed by <see cref="AutoSnap"/>() and moves of the slave will alter the edge property. 
        /// </value> 
        public bool AutoSnapping
        {
            get { return autoSnapping; }
            set
            {
                // Returning early on an unchanged value also stops the re-entry that comes from
                // SlaveMoveTracker.ReleaseHandle setting this property back to false.
                if (autoSnapping == value)
                    return;
                if (value)
                {
                    // Reading Slave.Handle creates the slave's window handle if it does not exist
                    // yet. Message tracking starts only after that handle exists.
                    tracker.AssignHandle(Slave.Handle);
                    autoSnapping = true;
                    // Gives master_Moved its first reference point, so the first move after
                    // enabling is measured correctly.
                    masterPosition = Master.Location;
                }
                else
                {
                    // Cleared before ReleaseHandle, because the tracker's override sets
                    // AutoSnapping to false again. With the flag already false, that nested call
                    // returns at once.
                    autoSnapping = false;
                    tracker.ReleaseHandle();
                }
                // Every change of state forgets the current edge. The slave will only follow the
                // master again after FindCurrentEdge, EdgeMask or a drag sets a new edge.
                edge = SnapEdge.None;
            }
        }

        //---------------------------------------------------------------- 

        private void master_Moved(object sender, EventArgs e)
        {
            // Events can still arrive after Dispose has cleared the forms. The Master property
            // would throw on a disposed snapper.
            if (slave == null)
                return;
            if (AutoSnapping && SnapEdge != SnapEdge.None)
            {
                // The slave is shifted by the master's movement before snapping, so it keeps its
                // offset along the docked edge instead of jumping to a corner.
                var nmp = Master.Location;
                var omp = masterPosition;
                var ns = Slave.Bounds;
                ns.Location = ns.Location + new Size(nmp.X - omp.X, nmp.Y - omp.Y);
                SnapRect(this.SnapEdge, Screen.FromControl(Master).WorkingArea, GetInsideRect(), GetOutsideRect(), ref ns);
                Slave.Location = ns.Location;
            }
            // Stored even when no edge is active, so the next delta is measured from the master's
            // current location rather than an older one.
            masterPosition = Master.Location;
        }
        private void master_Resized(object sender, EventArgs e)
        {
            if (slave == null)
                return;
            if (AutoSnapping)
                AutoSnap();
        }

        /// <summary>This method is remotely called when the slave is moving. 
        /// It gives a chance to correct in real-time the new slave position.</summary> 
        /// <remarks>The default implementation sets the <see cref="SnapEdge"/> property 
        /// and translates <paramref name="location"/> onto the snapping edge.</remarks> 
        /// <param name="location"></param> 
        public virtual void OnSlaveMoving(ref Point location)
        {
            // The rectangle is built from the proposed location and the current size, because
            // GetEdge needs both to place the slave.
            var r = new Rectangle(location, Slave.Size);
            this.edge = GetEdge(GetInsideRect(), GetOutsideRect(), ref r, this.SnapDistance, EdgeMask);
            location = r.Location;
        }

        /// <summary>This is <see cref="GetSnapRectangle"/> delegate that return masterForm.DisplayRectangle.</summary> 
        public static Rectangle GetDisplayRect(Form form)
        {
            // The default delegate returns the master's display area in screen coordinates. With
            // the short constructor, inside and outside snapping therefore use the same rectangle.
            return form.RectangleToScreen(form.DisplayRectangle);
        }

        /// <summary> 
        /// Translate the slave rectangle to snap on the border of the master rectangle. 
        /// </summary> 
        /// <param name="edge">The edge to snap on.</param> 
        /// <param name="screenBound">The bound of the current screen.</param> 
        /// <param name="masterInside">The inside snap rectangle.</param> 
        /// <param name="masterOutside">The outside snap rectangle.</param> 
        /// <param name="slave">The slave rectangle</param> 
        public static void SnapRect(SnapEdge edge, Rectangle screenBound, Rectangle masterInside, Rectangle masterOutside, ref Rectangle slave)
        {
            if (edge == SnapEdge.None)
                return;
            if ((edge & SnapEdge.LeftOutside) != 0)
            {
                slave.X = masterOutside.X - slave.Width;
                SnapInside(true, masterOutside, ref slave);
                SnapCorrectRect(true, screenBound, ref slave);
            }
            else if ((edge & SnapEdge.LeftInside) != 0)
            {
                slave.X = masterInside.X;
                SnapInside(true, masterInside, ref slave);
                SnapCorrectRect(true, screenBound, ref slave);
            }
            else if ((edge & SnapEdge.RightInside) != 0)
            {
                slave.X = masterInside.Right - slave.Width;
                SnapInside(true, masterInside, ref slave);
                SnapCorrectRect(true, screenBound, ref slave);
            }
            else if ((edge & SnapEdge.RightOutside) != 0)
            {
                slave.X = masterOutside.Right;
                SnapInside(true, masterOutside, ref slave);
                SnapCorrectRect(true, screenBound, ref slave);
            }
            if ((edge & SnapEdge.TopOutside) != 0)
            {
                slave.Y = masterOutside.Y - slave.Height;
                SnapInside(false, masterOutside, ref slave);
                SnapCorrectRect(false, screenBound, ref slave);
            }
            else if ((edge & SnapEdge.TopInside) != 0)
            {
                slave.Y = masterInside.Y;
                SnapInside(false, masterInside, ref slave);
                SnapCorrectRect(false, screenBound, ref slave);
            }
            else if ((edge & SnapEdge.BottomOutside) != 0)
            {
                slave.Y = masterOutside.Bottom;
                SnapInside(false, masterOutside, ref slave);
                SnapCorrectRect(false, screenBound, ref slave);
            }
            else if ((edge & SnapEdge.BottomInside) != 0)
            {
                slave.Y = masterInside.Bottom - slave.Height;
                SnapInside(false, masterInside, ref slave);
                SnapCorrectRect(false, screenBound, ref slave);
            }
        }

        /// <summary>
        /// Only one side is corrected. If the slave is larger than the screen bound on that axis,
        /// its left or top edge is aligned to the screen.
        /// </summary>
        private static void SnapCorrectRect(bool horizontal, Rectangle screenBound, ref Rectangle slave)
        {
            if (horizontal)
            {
                if (slave.X < screenBound.X)
                    slave.X = screenBound.X;
                else if (slave.Right > screenBound.Right)
                    slave.X = screenBound.Right - slave.Width;
            }
            else
            {
                if (slave.Y < screenBound.Y)
                    slave.Y = screenBound.Y;
                else if (slave.Bottom > screenBound.Bottom)
                    slave.Y = screenBound.Bottom - slave.Height;
            }
        }

        /// <summary>
        /// Moves the slave along the edge it is docked to, so that it never drifts entirely past
        /// the master. It stops at the master's corner, meaning the slave may still only touch it.
        /// Slaves that already overlap are left unchanged.
        /// </summary>
        private static void SnapInside(bool horizontal, Rectangle master, ref Rectangle slave)
        {
            if (horizontal)
            {
                if (slave.Bottom < master.Y)
                    slave.Y = master.Y - slave.Height;
                else if (slave.Y > master.Bottom)
                    slave.Y = master.Bottom;
            }
            else
            {
                if (slave.Right < master.X)
                    slave.X = master.X - slave.Width;
                else if (slave.X > master.Right)
                    slave.X = master.Right;
            }
        }

        /// <summary> 
        /// Gets the snapping edges of a <paramref name="masterInside"/> and 
        /// <paramref name="masterOutside"/>. 
        /// <paramref name="slave"/> may be translated to snap on the master edge. 
        /// </summary> 
        /// <param name="masterInside">The master inside snap rectangle.</param> 
        /// <param name="masterOutside">The master outside snap rectangle.</param> 
        /// <param name="slave">The slave rectangle. May be translate to snap on the master.</param> 
        /// <param name="treshold">The treshold distance</param> 
        /// <param name="mask">The edge mask for snapping.</param> 
        /// <returns>One <see cref="SnapEdge"/> value.</returns> 
        public static SnapEdge GetEdge(Rectangle masterInside, Rectangle masterOutside, ref Rectangle slave, int treshold, SnapEdge mask)
        {
            // Each axis is tested once, so the result holds at most one horizontal flag (left or
            // right) and one vertical flag (top or bottom). Inside the if/else chain, the earlier
            // test wins: outside before inside, left before right, top before bottom.
            SnapEdge edge = SnapEdge.None;
            // Snapping outside on the left compares the master's outer left edge with the slave's
            // right edge, so the slave ends up just outside the master.
            Point p1 = Geometry.GetVertex(RectangleVertex.TopLeft, masterOutside);
            Point p2 = Geometry.GetVertex(RectangleVertex.BottomLeft, masterOutside);
            Point s1 = Geometry.GetVertex(RectangleVertex.TopRight, slave);
            Point s2 = Geometry.GetVertex(RectangleVertex.BottomRight, slave);
            if ((mask & SnapEdge.LeftOutside) != 0 && SegSnap(p1, p2, s1, s2, treshold))
            {
                slave.X = masterOutside.X - slave.Width;
                edge |= SnapEdge.LeftOutside;
            }
            else
            {
                p1 = Geometry.GetVertex(RectangleVertex.TopLeft, masterInside);
                p2 = Geometry.GetVertex(RectangleVertex.BottomLeft, masterInside);
                s1 = Geometry.GetVertex(RectangleVertex.TopLeft, slave);
                s2 = Geometry.GetVertex(RectangleVertex.BottomLeft, slave);
                if ((mask & SnapEdge.LeftInside) != 0 && SegSnap(p1, p2, s1, s2, treshold))
                {
                    slave.X = masterInside.X;
                    edge |= SnapEdge.LeftInside;
                }
                else
                {
                    p1 = Geometry.GetVertex(RectangleVertex.TopRight, masterOutside);
                    p2 = Geometry.GetVertex(RectangleVertex.BottomRight, masterOutside);
                    s1 = Geometry.GetVertex(RectangleVertex.TopLeft, slave);
                    s2 = Geometry.GetVertex(RectangleVertex.BottomLeft, slave);
                    if ((mask & SnapEdge.RightOutside) != 0 && SegSnap(p1, p2, s1, s2, treshold))
                    {
                        slave.X = masterOutside.Right;
                        edge |= SnapEdge.RightOutside;
                    }
                    else
                    {
                        p1 = Geometry.GetVertex(RectangleVertex.TopRight, masterInside);
                        p2 = Geometry.GetVertex(RectangleVertex.BottomRight, masterInside);
                        s1 = Geometry.GetVertex(RectangleVertex.TopRight, slave);
                        s2 = Geometry.GetVertex(RectangleVertex.BottomRight, slave);
                        if ((mask & SnapEdge.RightInside) != 0 && SegSnap(p1, p2, s1, s2, treshold))
                        {
                            slave.X = masterInside.Right - slave.Width;
                            edge |= SnapEdge.RightInside;
                        }
                    }
                }
            }
            // The vertical tests run whatever the horizontal result was, so a slave can snap into
            // a corner with two flags set.
            p1 = Geometry.GetVertex(RectangleVertex.TopLeft, masterOutside);
            p2 = Geometry.GetVertex(RectangleVertex.TopRight, masterOutside);
            s1 = Geometry.GetVertex(RectangleVertex.BottomLeft, slave);
            s2 = Geometry.GetVertex(RectangleVertex.BottomRight, slave);
            if ((mask & SnapEdge.TopOutside) != 0 && SegSnap(p1, p2, s1, s2, treshold))
            {
                slave.Y = masterOutside.Y - slave.Height;
                edge |= SnapEdge.TopOutside;
            }
            else
            {
                p1 = Geometry.GetVertex(RectangleVertex.TopLeft, masterInside);
                p2 = Geometry.GetVertex(RectangleVertex.TopRight, masterInside);
                s1 = Geometry.GetVertex(RectangleVertex.TopLeft, slave);
                s2 = Geometry.GetVertex(RectangleVertex.TopRight, slave);
                if ((mask & SnapEdge.TopInside) != 0 && SegSnap(p1, p2, s1, s2, treshold))
                {
                    slave.Y = masterInside.Y;
                    edge |= SnapEdge.TopInside;
                }
                else
                {
                    p1 = Geometry.GetVertex(RectangleVertex.BottomLeft, masterOutside);
                    p2 = Geometry.GetVertex(RectangleVertex.BottomRight, masterOutside);
                    s1 = Geometry.GetVertex(RectangleVertex.TopLeft, slave);
                    s2 = Geometry.GetVertex(RectangleVertex.TopRight, slave);
                    if ((mask & SnapEdge.BottomOutside) != 0 && SegSnap(p1, p2, s1, s2, treshold))
                    {
                        slave.Y = masterOutside.Bottom;
                        edge |= SnapEdge.BottomOutside;
                    }
                    else
                    {
                        p1 = Geometry.GetVertex(RectangleVertex.BottomLeft, masterInside);
                        p2 = Geometry.GetVertex(RectangleVertex.BottomRight, masterInside);
                        s1 = Geometry.GetVertex(RectangleVertex.BottomLeft, slave);
                        s2 = Geometry.GetVertex(RectangleVertex.BottomRight, slave);
                        if ((mask & SnapEdge.BottomInside) != 0 && SegSnap(p1, p2, s1, s2, treshold))
                        {
                            slave.Y = masterInside.Bottom - slave.Height;
                            edge |= SnapEdge.BottomInside;
                        }
                    }
                }
            }
            return edge;
        }

        /// <summary>
        /// Tests whether segment s1-s2 lies close to and alongside segment m1-m2. u runs along the
        /// master segment and uu is its squared length; comparing squares avoids a square root.
        /// </summary>
        private static bool SegSnap(Point m1, Point m2, Point s1, Point s2, int treshold)
        {
            Size u = Geometry.Deplacement(m1, m2);
            Size s1m1 = Geometry.Deplacement(m1, s1);
            Size s2m1 = Geometry.Deplacement(m1, s2);
            double uu = Geometry.ScalarProduct(u, u);
            // Rejects the slave segment when its start s1 projects at or beyond the far end m2, so
            // there is no overlap along u. This relies on s1 being the end nearer m1, which
            // GetEdge keeps by always pairing vertices in the same direction as the master ones.
            if (Geometry.ScalarProduct(u, s1m1) >= uu)
                return false;
            // Rejects the slave segment when its end s2 projects at or before m1. Segments that
            // only touch at an end point do not count as overlapping.
            if (Geometry.ScalarProduct(u, s2m1) <= 0)
                return false;
            // px squared over uu is the squared distance from s1 to the master line. For example,
            // with u=(0,200) and s1m1=(-5,50), px=1000 and 1000*1000/40000=25, which is within a
            // treshold of 7 (49).
            double px = Geometry.VectorProduct(u, s1m1);
            double result = px * px / uu;
            return (result <= treshold * treshold);
        }

        //---------------------------------------------------------------- 

        private class SlaveMoveTracker : NativeWindow
        {
            private const int WM_MOVE = 0x0003;
            private const int WM_MOVING = 0x216;
            private const int WM_ENTERSIZEMOVE = 0x231;
            private FormSnapper snapper;
            private Size offset0;

            public SlaveMoveTracker(FormSnapper snapper)
            {
                this.snapper = snapper;
            }

            /// <summary>
            /// Releasing the handle by any route also switches auto-snapping off, so the flag
            /// matches whether the tracker is attached.
            /// </summary>
            public override void ReleaseHandle()
            {
                snapper.AutoSnapping = false;
                base.ReleaseHandle();
            }

            public override void DestroyHandle()
            {
                snapper.AutoSnapping = false;
                base.DestroyHandle();
            }

            /// <summary>
            /// When the slave's handle is recreated, auto-snapping is switched off and on again.
            /// This reattaches the tracker to the new handle and resets the stored master position.
            /// </summary>
            protected override void OnHandleChange()
            {
                base.OnHandleChange();
                if (snapper.AutoSnapping)
                {
                    snapper.AutoSnapping = false;
                    snapper.AutoSnapping = true;
                }
            }
            protected unsafe override void WndProc(ref Message m)
            {
                switch (m.Msg)
                {
                    // For WM_MOVING, lParam points to the proposed window RECT (left, top, right,
                    // bottom). Rewriting it in place changes where the window is drawn, and a
                    // result of 1 reports that the rectangle was changed.
                    case WM_MOVING:
                        unsafe
                        {
                            int* ptr = (int*)m.LParam;
                            Rectangle r = Rectangle.FromLTRB(ptr[0], ptr[1], ptr[2], ptr[3]);
                            // The position is taken from the cursor plus the offset from the start
                            // of the drag, not from the proposed rectangle. This lets the window
                            // leave a snapped position once the cursor moves farther than the snap
                            // distance.
                            Point cp = Control.MousePosition + offset0;
                            snapper.OnSlaveMoving(ref cp);
                            // Only the location is replaced, so the window keeps the width and
                            // height it has during the drag.
                            r.Location = cp;
                            ptr[0] = r.Left;
                            ptr[1] = r.Top;
                            ptr[2] = r.Right;
                            ptr[3] = r.Bottom;
                            m.Result = new IntPtr(1);
                            break;
                        }
                    case WM_ENTERSIZEMOVE:
                        unsafe
                        {
                            // Records how far the window origin is from the cursor when a move or
                            // size loop starts. WM_MOVING uses this offset afterwards.
                            Point o = snapper.Slave.Location;
                            Point mp = Control.MousePosition;
                            offset0 = new Size(o.X - mp.X, o.Y - mp.Y);
                            break;
                        }
                }
                // Every message, including the two above, is still passed on for default handling.
                base.WndProc(ref m);
            }
        }
    }
}
