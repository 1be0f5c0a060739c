/*
 * Event data holding an alpha value on a 0–255 scale, read either truncated or as a percentage.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Reflection.Emit;
using DevComponents.DotNetBar;
using MineTro.Utils;

namespace PowerGui.Controls {
	public class SelectedOpacityChangedEventArgs : EventArgs {
		private float _alpha = 0;
		public SelectedOpacityChangedEventArgs(float alpha) {
			_alpha = alpha;
		}
		public int Opacity {
			get {
				// Alpha 128 gives 128 / 255 * 100 = 50.2, truncated to 50.
				return (int)(_alpha / 255 * 100);
			}
		}

		public int Alpha {
			get {
				return (int)_alpha;
			}
		}
	}	
}
