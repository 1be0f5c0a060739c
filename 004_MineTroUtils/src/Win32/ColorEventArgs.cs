using System;
using System.Drawing;

namespace MineTro.Utils.Win32
{
    public class ColorEventArgs : EventArgs
    {
        private Color _color;

        public ColorEventArgs(Color color)
        {
            _color = color;
        }

        public Color Color
        {
            get { return _color; }
        }
    }
}
