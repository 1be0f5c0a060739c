/*
 * A read-only text box that records the key combination pressed in it as a shortcut. Each key
 * reaching ProcessDialogKey replaces Shortcut. The value is filtered against a per-instance list
 * and a shared forbidden list, and optionally against plain letters, before it is shown as text. A
 * rejected or cleared value shows as None in red. ShortcutChanged fires only when the stored value
 * actually changes, and the context menu item resets the value to None.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using PowerGui.Properties;

namespace PowerGui.Controls {
	[DefaultEvent("ShortcutChanged")]
	public class ShortcutText : TextBox {
		private Keys shortcut = Keys.None;
		private EventHandler cb;

		private IList<Keys> forbidden = null;
		private static IList<Keys> staticforbidden = null;

		private bool filterLetterOut = true;

		public ShortcutText() {
			ReadOnly = true;
			BackColor = Color.White;
			Shortcut = Keys.Add;	//强制让 ShortcutChanged 触发
			Shortcut = Keys.None;

			ContextMenuStrip menu = new ContextMenuStrip();
			ToolStripItem del = menu.Items.Add(Resources.Default);
			del.Click += delegate {
				Shortcut = Keys.None;
			};
			ContextMenuStrip = menu;
		}

		[Category("Behavior")]
		[DefaultValue(true)]
		public bool FilterLetterOut {
			get { return filterLetterOut; }
			set {
				if (filterLetterOut == value) {
					return;
				}
				filterLetterOut = value;
				// Reassigning the current value reruns the filters under the new setting.
				Shortcut = Shortcut;
			}
		}

		protected override bool ProcessDialogKey(Keys keyData) {
			if (!Enabled) {
				return base.ProcessDialogKey(keyData);
			}

			// Returning true consumes the key so it is not used for dialog navigation.
			Shortcut = keyData;
			return true;
		}

		[Category("Data")]
		[DefaultValue(Keys.None)]
		public virtual Keys Shortcut {
			get { return shortcut; }
			set {
				// Filtering comes before the equality check, so a forbidden key compares as None
				// and may not raise the event.
				value = FilterForbidden(value);
				if (FilterLetterOut) {
					value = FilterLetter(value);
				}
				if (shortcut == value) {
					return;
				}

				Text = ShortcutString(value);
				if (value == Keys.None) {
					ForeColor = Color.Red;
				} else {
					ForeColor = SystemColors.ControlText;
				}

				shortcut = value;
				OnShortcutChanged(EventArgs.Empty);
			}
		}

		protected virtual void OnShortcutChanged(EventArgs e) {
			if (cb != null) {
				cb(this, e);
			}
		}

		[Category("Action")]
		public event EventHandler ShortcutChanged {
			add {
				cb += value;
			}
			remove {
				cb -= value;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IList<Keys> ForbiddenList {
			get { return forbidden; }
			set { 
				forbidden = value;
				// Reapplies the filters so the current value is checked against the new list.
				Shortcut = Shortcut;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public static IList<Keys> StaticForbiddenList {
			get { return staticforbidden; }
			set { 
				staticforbidden = value; 
			}
		}

		private Keys FilterForbidden(Keys k) {
			if (forbidden != null) {
				foreach (Keys ko in forbidden) {
					if (ko == k) {
						return Keys.None;
					}
				}
			}
			if (staticforbidden != null) {
				foreach (Keys ko in staticforbidden) {
					if (ko == k) {
						return Keys.None;
					}
				}
			}
			return k;
		}

		//将存在的shortcut 字符串化
		private static string ShortcutString(Keys key) {
			KeysConverter myKeysConverter = new KeysConverter();
			string t = myKeysConverter.ConvertToString(key);
			string ot = t.ToLower();

			// Cuts out the first "oem", matched case-insensitively, from the converter's text.
			int oi = ot.IndexOf("oem");
			if (oi > -1) {
				t = t.Substring(0, oi) + t.Substring(oi + 3);
			}
			return t;
		}

		private static Keys FilterLetter(Keys k) {
			// 65–90 are Keys.A to Keys.Z with no modifier bits; a letter with Ctrl or Alt has
			// higher bits set and passes.
			if ((int)k >= 65 && (int)k <= 90) {
				return Keys.None;
			}
			return k;
		}
	}
}
