/*
 * Event data carrying one Color that handlers can both read and replace.
 */
using System;
using System.Drawing;

namespace PowerGui.Controls {
	public class ColorEventArgs : EventArgs {
		private Color _color;

		public ColorEventArgs(Color color) {
			_color = color;
		}

		public Color Color {
			get {
				return _color;
			}
			set {
				_color = value;
			}
		}
	}
}
