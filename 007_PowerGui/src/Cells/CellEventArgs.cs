using System;
using System.Windows.Forms;
using System.Drawing;
using PowerGui.Controls;

namespace PowerGui.Cells
{
    /// <summary>
    /// Cell event args: the cell info (cell + cell coordinates), and 
    /// the value, which was in the cell at the moment event occured.
    /// </summary>
    public class CellEventArgs : EventArgs
    {
        /// <summary>
        /// Info is required and never null after construction.
        /// </summary>
        private ICellInfo info;
        private object _value;

        /// <summary>
        /// Creates the <see cref="CellEventArgs"/> instance with given
        /// <see cref="ICellInfo"/> structure.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="info"/> is null</exception>
        public CellEventArgs(ICellInfo info)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            this.info = info;
            // The value is copied at construction, so Value keeps what the cell held when the
            // event occurred even if the cell changes later.
            _value = info.Value;
        }

        /// <summary>
        /// Returns correspondent cell info info.
        /// </summary>
        public ICellInfo CellInfo
        {
            get { return info; }
        }

        /// <summary>
        /// Returns cell's value.
        /// </summary>
        public object Value
        {
            get { return _value; }
        }
    }

    /// <summary>
    /// Mouse event based CellEventArgs, provides mouse event data
    /// with the mouse point transformed to the cell's coordinate system.
    /// </summary>
    public class CellMouseEventArgs : CellEventArgs
    {
        /// <summary>
        /// The mouse event and point are stored as given; no null check is made on the mouse event.
        /// </summary>
        private PointF clientPoint;
        private MouseEventArgs mouseEvent;

        /// <summary>
        /// Creates the <see cref="CellMouseEventArgs"/> instance with given arguments
        /// </summary>
        public CellMouseEventArgs(ICellInfo info, MouseEventArgs e, PointF clientPoint)
            : base(info)
        {
            // clientPoint is already in the cell's coordinates; MouseEvent keeps the untransformed
            // original.
            this.clientPoint = clientPoint;
            this.mouseEvent = e;
        }

        /// <summary>
        /// Returns the mouse event.
        /// </summary>
        public MouseEventArgs MouseEvent
        {
            get { return mouseEvent; }
        }

        /// <summary>
        /// Returns the mouse point transformed to the cell's coordinate system.
        /// </summary>
        public PointF ClientMousePoint
        {
            get { return clientPoint; }
        }
    }

    /// <summary>
    /// Paint event based CellEventArgs, provides paint event arguments,
    /// graphics context, transformed to the cell's coordinate system mouse point
    /// and the paint's <see cref="DrawCache"/> instance.
    /// </summary>
    public class CellPaintEventArgs : CellEventArgs
    {
        /// <summary>
        /// These objects are only referenced here. This class has no Dispose, so the Graphics and
        /// DrawCache stay owned by the caller.
        /// </summary>
        private Graphics graphics;
        private PointF clientPoint;
        private DrawCache drawCache;

        /// <summary>
        /// Creates the <see cref="CellPaintEventArgs"/> instance with given arguments.
        /// </summary>
        public CellPaintEventArgs(ICellInfo info, Graphics graphics, DrawCache cache, PointF clientMouse)
            : base(info)
        {
            this.graphics = graphics;
            this.clientPoint = clientMouse;
            this.drawCache = cache;
        }

        /// <summary>
        /// Provides the graphics context instance
        /// </summary>
        public Graphics Graphics
        {
            get { return graphics; }
        }

        /// <summary>
        /// Returns the mouse point transformed to the cell's coordinate system.
        /// </summary>
        public PointF ClientMousePoint
        {
            get { return clientPoint; }
        }

        /// <summary>
        /// Returns the <see cref="DrawCache"/> instance
        /// </summary>
        public DrawCache DrawCache
        {
            get { return drawCache; }
        }
    }

    /// <summary>
    /// Key event based CellEventArgs, provides key flags as <see cref="Keys"/>.
    /// </summary>
    public class CellKeyEventArgs : CellEventArgs
    {
        /// <summary>
        /// Keys can combine a key code with modifier flags, so compare with masks rather than
        /// equality when modifiers matter.
        /// </summary>
        private Keys keyData;

        /// <summary>
        /// Creates the <see cref="CellKeyEventArgs"/> instance with given arguments.
        /// </summary>
        public CellKeyEventArgs(ICellInfo info, Keys keyData)
            : base(info)
        {
            this.keyData = keyData;
        }


        /// <summary>
        /// Returns key data (falgs)
        /// </summary>
        public Keys KeyData
        {
            get { return keyData; }
        }
    }
}
