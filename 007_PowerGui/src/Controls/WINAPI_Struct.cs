/*
 * Structs with sequential layout that match the Win32 rectangle, point and size records, so they
 * can be passed to native calls.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace PowerGui.Controls {

    #region WINAPI Structs --------------------
    /// <summary>
    /// Sequential layout keeps the four Int32 fields in the declared order Left, Top, Right,
    /// Bottom.
    /// </summary>
    [StructLayout( LayoutKind.Sequential )]
    public struct RECT {
        public Int32 Left;
        public Int32 Top;
        public Int32 Right;
        public Int32 Bottom;

        public RECT( Int32 left, Int32 top, Int32 right, Int32 bottom ) {
            this.Left= left;
            this.Top= top;
            this.Right= right;
            this.Bottom= bottom;
        }

        /// <summary>
        /// RECT stores edges, not a size. For example, Rectangle(10, 20, 30, 40) becomes Left 10,
        /// Top 20, Right 40, Bottom 60.
        /// </summary>
        public static RECT FromRectangle( Rectangle rectangle ) {
            return new RECT(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom);
        }

        public override string ToString() {
            return String.Format( "RECT(Left: {0}, Top: {1}, Right: {2}, Bottom: {3})", Left, Top, Right, Bottom);
        }
    }

    [StructLayout( LayoutKind.Sequential )]
    public struct POINT {
        public Int32 x;
        public Int32 y;
        public POINT( Point p ) { x= p.X;
            y= p.Y;
        }

        public POINT( Int32 x, Int32 y ) {
            this.x= x;
            this.y= y;
        }

        public override string ToString() {
            return String.Format( "POINT(x: {0}, y: {1})", x, y);
        }
    }

    /// <summary>
    /// SIZE has no constructor, so a new value starts with cx and cy at zero.
    /// </summary>
    [StructLayout( LayoutKind.Sequential )]
    public struct SIZE {
        public Int32 cx;
        public Int32 cy;

        public override string ToString() {
            return String.Format( "SIZE(cx: {0}, cy: {1})", cx, cy );
        }
    }
    #endregion 
}
