/*
 * Provides a drop-down formatting menu for a TextView. Each menu item's handler writes one
 * formatting property, and that property forwards the value to the attached TextView and then
 * refreshes the matching check mark, icon, slider or combo text. Assigning TextView refreshes the
 * shortcut labels and then calls UpdateFromSelection, which enables the direct sub-items and pulls
 * the selection's current formatting into the controls. The font combo, the two track bars and the
 * color picker are built on first load and reused until disposed. The shared ignoreChange flag is
 * raised while code writes into those controls, so their change events do not echo back into the
 * TextView.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using DevComponents.DotNetBar;

using PowerGui.Text;
using PowerGui.Controls;

using NScribe;

namespace NRichEdit
{
	public class TextMenuItem : ButtonItem
	{
		/// <summary>
		/// Created by the first Show call and then reused; each Show points it at the host control
		/// passed in.
		/// </summary>
		DotNetBarManager aDotNetBarMngr;

		ThinTrackBar trackKerning;
		ThinTrackBar trackBaseline;
		ComboFont comboFont;

		/// <summary>
		/// True while code is writing into the size combo, font combo or sliders; every change
		/// handler returns at once when it sees it, which stops a programmatic update from being
		/// written back to the TextView.
		/// </summary>
		bool ignoreChange;

		/// <summary>
		/// One picker is shared by the text, underline and strikeout color popups; _colorButtonItem
		/// records which popup hosts it, so the change handler knows which property to set.
		/// </summary>
		ColorPicker _colorPicker;
		ButtonItem _colorButtonItem;

		TextView textView;

		/// <summary>
		/// Last underline and strikeout styles applied (0 none, 1 single, 2 double); the top-level
		/// buttons reapply them, so the first click before any choice gives single.
		/// </summary>
		byte selectedUnderline = 1;
		byte selectedStrikeout = 1;

		Color selectedTextColor = Color.Red;
        /// <summary>
        /// Color last picked in the text color popup; clicking the text color button applies it,
        /// and its setter paints it into that button's icon.
        /// </summary>
        Color currentTextColor = Color.Red;

		public TextMenuItem()
		{
			InitializeComponent();

			this.Style = eDotNetBarStyle.Office2007;

			// Runs the property setter, so the shortcut labels start from defaults and the
			// sub-items start disabled until a view is attached.
			TextView = null;
			
			// The designer's items are replaced by float sizes, so a chosen item's Text parses
			// back through float.TryParse.
			comboFontSize.ComboBoxEx.Items.Clear();
			comboFontSize.ComboBoxEx.Items.AddRange(new object[] {
				8f, 9f, 10f, 11f, 12f, 14f, 16f, 18f, 20f, 22f, 24f, 28f, 32f, 36f, 40f, 48f, 56f, 64f, 72f });

			// KeyDown handles sizes typed and confirmed with Enter or Escape; SelectedValueChanged
			// handles picks from the list.
			comboFontSize.ComboBoxEx.KeyDown += new KeyEventHandler(HComboFontKeyDown);
			comboFontSize.ComboBoxEx.SelectedValueChanged += new System.EventHandler(this.ComboBoxEx_SelectedValueChanged);
		}

		/// <summary>
		/// pos is in the client coordinates of control and is converted to screen coordinates
		/// before popping up; a null control throws ArgumentNullException.
		/// </summary>
		public void Show(Control control, Point pos)
		{
			if(control == null)
				throw new ArgumentNullException("control");

			if(aDotNetBarMngr == null)
				aDotNetBarMngr = new DotNetBarManager();

			aDotNetBarMngr.ParentUserControl = control;
			aDotNetBarMngr.RegisterPopup(this);

			pos = control.PointToScreen(pos);

			this.PopupMenu(pos);
		}

		private void comboFontContainer_ContainerLoadControl(object sender, EventArgs e)
		{
			// A combo is built only when none exists or the old one was disposed. The handler is
			// attached after the font name is seeded, so that first assignment does not write back
			// into the TextView.
			if(comboFont == null || comboFont.IsDisposed)
			{
				comboFont = new ComboFont();
				comboFont.Size = new System.Drawing.Size(150, 18);
				comboFont.CreateControl();

				comboFont.SelectedFontname = FontFamily;
				comboFont.SelectedFontnameChanged += new System.EventHandler<PowerGui.Controls.SelectedFontnameChangedEventArgs>(comboFont_SelectedFontnameChanged);
			}

			ControlContainerItem containerItem = (ControlContainerItem)sender;
			containerItem.Control = comboFont;
		}

		private void ccKerningTracker_ContainerLoadControl(object sender, EventArgs e)
		{
			// The slider spans -10 to 10 and is seeded from Kerning truncated by the int cast (2.7
			// becomes 2); the handler is attached after seeding, so the seed is not written back.
			if(trackKerning == null || trackKerning.IsDisposed)
			{
				trackKerning = new ThinTrackBar();
				trackKerning.BackColor = Color.Transparent;
				trackKerning.Minimum = -10;
				trackKerning.Maximum = 10;
				trackKerning.Value = (int)Kerning;

				trackKerning.ValueChanged += new System.EventHandler(this.HKerningSliderChanged);
			}

			ControlContainerItem containerItem = (ControlContainerItem)sender;
			containerItem.Control =  trackKerning;
		}

		private void ccBaselineTracker_ContainerLoadControl(object sender, EventArgs e)
		{
			// Built the same way as the kerning slider, with the same -10 to 10 range, seeded from
			// BaseLine.
			if(trackBaseline == null || trackBaseline.IsDisposed)
			{
				trackBaseline = new ThinTrackBar();
				trackBaseline.BackColor = Color.Transparent;
				trackBaseline.Minimum = -10;
				trackBaseline.Maximum = 10;
				trackBaseline.Value = (int)BaseLine;

				trackBaseline.ValueChanged += new System.EventHandler(this.HBaselineSliderChanged);
			}

			ControlContainerItem containerItem = (ControlContainerItem)sender;
			containerItem.Control =  trackBaseline;
		}

		private void containerStrikethroughColor_PopupContainerLoad(object sender, EventArgs e)
		{
			// Each of the three color popups loads the shared picker, preset to the current color
			// of its own property.
			PopUpColorPicker((ButtonItem)sender, StrikeoutColor);
		}

		private void containerTextColor_PopupContainerLoad(object sender, EventArgs e)
		{
			PopUpColorPicker((ButtonItem)sender, TextColor);
		}

		private void containerUnderlineColor_PopupContainerLoad(object sender, EventArgs e)
		{
			PopUpColorPicker((ButtonItem)sender, UnderlineColor);
		}

		/// <summary>
		/// Moves the single picker into the popup being opened. The container is cleared and sized
		/// to the picker, so the picker shows alone at the origin, and _colorButtonItem is set for
		/// colorPicker_SelectedColorChanged to route on.
		/// </summary>
		void PopUpColorPicker(ButtonItem aColorButton, Color currentColor)
		{
			if (_colorPicker == null || _colorPicker.IsDisposed)
			{
				_colorPicker = new ColorPicker();
				_colorPicker.SelectedColorChanged += new System.EventHandler<PowerGui.Controls.ColorEventArgs>(colorPicker_SelectedColorChanged);
			}

			_colorPicker.SelectedColor = currentColor;
			_colorPicker.Location = new Point(0, 0);

			_colorButtonItem = aColorButton; 
			PopupContainerControl popupContainer = aColorButton.PopupContainerControl;

			popupContainer.ClientSize = _colorPicker.Size; 
			popupContainer.Controls.Clear();
			popupContainer.Controls.Add(_colorPicker);
		}

		private void ComboBoxEx_SelectedValueChanged(object sender, EventArgs e)
		{
			if (ignoreChange) return;
			float f;
			// A list pick or edit that parses sets the size; otherwise the text is reset to the
			// current EmSize, for example "abc" goes back to "12" with no view-specific size, and
			// ignoreChange keeps that reset from re-entering.
			if (float.TryParse(comboFontSize.ComboBoxEx.Text, out f)) EmSize = f;
			else
			{
				ignoreChange = true;
				try { comboFontSize.ComboBoxEx.Text = EmSize.ToString(); }
				finally { ignoreChange = false; }
			}
		}

		/// <summary>
		/// Routes the new color by the popup that opened the picker; if it matches none of the
		/// three, nothing is set. A text color also becomes CurrentTextColor, which redraws the
		/// icon strip.
		/// </summary>
		private void colorPicker_SelectedColorChanged(object sender, PowerGui.Controls.ColorEventArgs e)
		{
			if (_colorButtonItem == this.containerTextColor)
			{
				TextColor = e.Color;
                CurrentTextColor = e.Color;
			}
			else if (_colorButtonItem == this.containerUnderlineColor)
			{
				UnderlineColor = e.Color;
			}
			else if (_colorButtonItem == this.containerStrikethroughColor)
			{
				StrikeoutColor = e.Color;
			}
		}

		private void comboFont_SelectedFontnameChanged(object sender, PowerGui.Controls.SelectedFontnameChangedEventArgs e)
		{
			// Skips names pushed in by UpdateFromSelection or the FontFamily setter, which raise
			// ignoreChange.
			if (ignoreChange) return;
			FontFamily = comboFont.SelectedFontname;
		}

		private void HComboFontKeyDown(object sender, KeyEventArgs e)
		{
			if (TextView == null) return;
			ComboBox tb = (ComboBox)sender;
			float size;
			// Masking with Keys.KeyCode strips the modifier bits, so Shift+Enter still counts as
			// Enter.
			switch (e.KeyCode & Keys.KeyCode)
			{
				case Keys.Return:
					// Enter with parsable text applies the size and stops; unparsable text such as
					// "1x" falls through to the Escape case and is reverted. Keys other than Enter
					// and Escape are ignored.
					if (float.TryParse(tb.Text, out size)) { EmSize = size; break; }
					goto case Keys.Escape;
				case Keys.Escape:
					ignoreChange = true;
					// Rewrites the box from the view's size, so typing "13.0" and pressing Enter
					// ends showing "13" after the setter runs.
					try { tb.Text = EmSize.ToString(); }
					finally { ignoreChange = false; }
					return;
			}
		}

		private void HKerningSliderChanged(object sender, System.EventArgs e)
		{
			if (ignoreChange || TextView == null) return;
			// The slider range of -10 to 10 fits an sbyte, so the cast keeps the value.
			Kerning = (sbyte)trackKerning.Value;
		}

		private void HBaselineSliderChanged(object sender, System.EventArgs e)
		{
			if (ignoreChange || TextView == null) return;
			BaseLine = (sbyte)trackBaseline.Value;
		}

		private void butRemoveLink_Click(object sender, System.EventArgs e)
		{
			if (TextView == null) return;
			TextView.Link = null;
		}

		private void butLink_Click(object sender, System.EventArgs e)
		{
			SetLink();
		}

		private void bInsertPicture_Click(object sender, System.EventArgs e)
		{
			InsertPicture();
		}

		private void bPasteFont_Click(object sender, System.EventArgs e)
		{
			PasteStyle();
		}

		private void bCopyFont_Click(object sender, System.EventArgs e)
		{
			CopyStyle();
		}

		private void bPaste_Click(object sender, System.EventArgs e)
		{
			if (TextView != null) { TextView.Paste(); } 
		}

		private void bCut_Click(object sender, System.EventArgs e)
		{
			if (TextView != null) { TextView.Cut(); }
		}

		private void bCopy_Click(object sender, System.EventArgs e)
		{
			if (TextView != null) { TextView.Copy(); }
		}

		private void bRightPara_Click(object sender, System.EventArgs e)
		{
			TextAlignment = PowerGui.Text.TextAlignment.Right;
		}

		private void bCenterPara_Click(object sender, System.EventArgs e)
		{
			TextAlignment = PowerGui.Text.TextAlignment.Center;
		}

		private void pLeftPara_Click(object sender, System.EventArgs e)
		{
			TextAlignment = PowerGui.Text.TextAlignment.Left;
		}

		private void containerTextColor_Click(object sender, System.EventArgs e)
		{
			// Applies the remembered color (red until one is picked) rather than reading the view.
			TextColor = CurrentTextColor;
		}

		private void bLoosenKerning_Click(object sender, System.EventArgs e)
		{
			// Reads the view's kerning through the getter, adds one and writes it back, so 3
			// becomes 4; the setter then moves the slider.
			Kerning += 1;
		}

		private void bTightenKerning_Click(object sender, System.EventArgs e)
		{
			Kerning -= 1;
		}

		private void bNoKerning_Click(object sender, System.EventArgs e)
		{
			Kerning = 0;
		}

		private void bLowerBaseline_Click(object sender, System.EventArgs e)
		{
			// Same read-modify-write as kerning, applied to the baseline offset.
			BaseLine -= 1;
		}

		private void bRaiseBaseLine_Click(object sender, System.EventArgs e)
		{
			BaseLine += 1;
		}

		private void bDefaultBaseline_Click(object sender, System.EventArgs e)
		{
			BaseLine = 0;
		}

		private void bTopStrikethrough_Click(object sender, System.EventArgs e)
		{
			// Reapplies the last strikeout style chosen from the sub-menu.
			Strikethrough = selectedStrikeout;
		}

		private void bDoubleStrikethrough_Click(object sender, System.EventArgs e)
		{
			Strikethrough = 2;
		}

		private void bSingleStrikethrough_Click(object sender, System.EventArgs e)
		{
			Strikethrough = 1;
		}

		private void bNoStrikethrough_Click(object sender, System.EventArgs e)
		{
			Strikethrough = 0;
		}

		private void bTopUnderline_Click(object sender, System.EventArgs e)
		{
			// Reapplies the last underline style chosen from the sub-menu.
			Underline = selectedUnderline;
		}

		private void bDoubleUnderline_Click(object sender, System.EventArgs e)
		{
			Underline = 2;
		}

		private void bSingleUnderline_Click(object sender, System.EventArgs e)
		{
			Underline = 1;
		}

		private void bNoUnderline_Click(object sender, System.EventArgs e)
		{
			Underline = 0;
		}

		private void bItalic_Click(object sender, System.EventArgs e)
		{
			// Toggles against the view's current state; with no view the getter gives false and
			// the setter does nothing.
			Italic = !Italic;
		}

		private void bBold_Click(object sender, System.EventArgs e)
		{
			Bold = !Bold;
		}

		private void bFontBigger_Click(object sender, System.EventArgs e)
		{
			if (TextView != null) { TextView.SelectionBigger(); }
		}

		private void bFontSmaller_Click(object sender, System.EventArgs e)
		{
			if (TextView != null) { TextView.SelectionSmaller(); }
		}

		private void bUndo_Click(object sender, System.EventArgs e)
		{
			if (TextView != null && TextView.Document != null) { TextView.Document.Undo(); }
		}

		private void bRedo_Click(object sender, System.EventArgs e)
		{
			if (TextView != null && TextView.Document != null) { TextView.Document.Redo(); }
		}

		private void butLTR_Click(object sender, EventArgs e)
		{
			BidiLevel = BidiLevel.LTR;
		}

		private void butRTL_Click(object sender, EventArgs e)
		{
			BidiLevel = BidiLevel.RTL;
		}

		void butBranchStorm_Click(object sender, System.EventArgs e)
		{
			RapidFire = !RapidFire;
		}

		public TextView TextView
		{
			get { return textView; }
			// Shortcut labels are refreshed first, then UpdateFromSelection; a null view is
			// allowed and disables the items.
			set
			{
				textView = value;
				UpdateShortcutFromView();
				UpdateFromSelection();
			}
		}

		private void UpdateShortcutFromView()
		{
			// With no view, the labels come from a newly constructed TextViewShortcut.
			TextViewShortcut shortcut = (TextView != null) ? TextView.Shortcut : new TextViewShortcut();
			bUndo.AlternateShortCutText = ShortcutToString(shortcut.KeyUndo);
			bRedo.AlternateShortCutText = ShortcutToString(shortcut.KeyRedo);
			bFontSmaller.AlternateShortCutText = ShortcutToString(shortcut.KeySmallerFont);
			bFontBigger.AlternateShortCutText = ShortcutToString(shortcut.KeyBiggerFont);
			bBold.AlternateShortCutText = ShortcutToString(shortcut.KeyToggleBold);
			bItalic.AlternateShortCutText = ShortcutToString(shortcut.KeyToggleItalic);
			bTopUnderline.AlternateShortCutText = ShortcutToString(shortcut.KeyToggleUnderline);
			bCut.AlternateShortCutText = ShortcutToString(shortcut.KeyCut);
			bCopy.AlternateShortCutText = ShortcutToString(shortcut.KeyCopy);
			bPaste.AlternateShortCutText = ShortcutToString(shortcut.KeyPaste);
			bCopyFont.AlternateShortCutText = ShortcutToString(shortcut.KeyCopyStyle);
			bPasteFont.AlternateShortCutText = ShortcutToString(shortcut.KeyPasteStyle);
			bInsertPicture.AlternateShortCutText = ShortcutToString(shortcut.KeyInsertPic);
			butLink.AlternateShortCutText = ShortcutToString(shortcut.KeyLink);
			butRemoveLink.AlternateShortCutText = ShortcutToString(shortcut.KeyRemoveLink);
		}

		/// <summary>
		/// Keys.None gives an empty label. Otherwise only the first "Oem" in the converter's text
		/// is cut, so Ctrl+OemMinus is shown as "Ctrl+Minus".
		/// </summary>
		static string ShortcutToString(Keys key)
		{
			if (key == Keys.None) return "";
			string res = new KeysConverter().ConvertToString(key);
			if (res.Contains("Oem"))
			{
				int pos = res.IndexOf("Oem");
				res = res.Substring(0, pos) + res.Substring(pos + 3);
			}
			return res;
		}

		public void UpdateFromSelection()
		{
			// Only the direct sub-items are toggled here; the Enabled values set further down
			// override this for paste, copy, cut, link, undo and redo.
			Enabled = (TextView != null);
			foreach (BaseItem item in SubItems) item.Enabled = (TextView != null);
			if (TextView == null) return;

			// Every write below would fire a change handler, so ignoreChange stays raised until
			// the finally block.
			ignoreChange = true;
			try
			{
				{
					pLeftPara.Checked = TextAlignment == TextAlignment.Left;
					bCenterPara.Checked = TextAlignment == TextAlignment.Center;
					bRightPara.Checked = TextAlignment == TextAlignment.Right;

					bBold.Checked = Bold;
					bItalic.Checked = Italic;
					// The sliders and the font combo exist only after their containers have
					// loaded; until then they are skipped and get seeded when they are built.
					if (trackKerning != null) trackKerning.Value = (int)Kerning;
					if (trackBaseline != null) trackBaseline.Value = (int)BaseLine;

					if (comboFontSize != null) comboFontSize.Text = EmSize.ToString();
					if (comboFont != null) comboFont.SelectedFontname = FontFamily;

					// Paste is enabled only when DocExchange can build a document from the
					// clipboard, using the current line and text styles.
					Document sdoc = DocExchange.GetDocument(TextView.CurrentLineStyle.ToHashtable(), TextView.CurrentTextStyle.ToHashtable(), Clipboard.GetDataObject());
					bPaste.Enabled = sdoc != null;
					ReadonlyHashtable tableStyles = Clipboard.GetData("TextStyleDictionary") as ReadonlyHashtable;
					// Style paste needs a writable view and a ReadonlyHashtable stored on the
					// clipboard under "TextStyleDictionary".
					bPasteFont.Enabled = !TextView.ReadOnly && (tableStyles != null);

					// Copy and cut need a selection of at least one character.
					bCopy.Enabled = TextView.SelectionLength > 0;
					bCut.Enabled = TextView.SelectionLength > 0;

					butRemoveLink.Enabled = TextView.Link != null;

					bUndo.Enabled = TextView.Document != null && TextView.Document.CanUndo;
					bRedo.Enabled = TextView.Document != null && TextView.Document.CanRedo;

					butLTR.Checked = BidiLevel == BidiLevel.LTR;
					butRTL.Checked = BidiLevel == BidiLevel.RTL;

					butBranchStorm.Checked = RapidFire;
				}
			}
			finally { ignoreChange = false; }
		}

		public BidiLevel BidiLevel
		{
			get
			{
				// With no view, the direction follows whether the current UI culture reads right
				// to left.
				if (TextView == null)
					return Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft ? BidiLevel.RTL : BidiLevel.LTR;
				return TextView.BidiLevel;
			}
			set
			{
				if (TextView == null) return;
				TextView.BidiLevel = value;
				// Any value other than RTL goes through the default branch and checks LTR.
				switch (value)
				{
					case NScribe.BidiLevel.LTR:
					default:
						butLTR.Checked = true;
						butRTL.Checked = false;
						break;
					case NScribe.BidiLevel.RTL:
						butLTR.Checked = false;
						butRTL.Checked = true;
						break;
				}
			}
		}

		public TextAlignment TextAlignment
		{
			get
			{
				// Natural matches none of the three buttons, so with no view every alignment check
				// is cleared.
				if (TextView == null) return PowerGui.Text.TextAlignment.Natural;
				return TextView.TextAlignment;
			}
			set
			{
				if (TextView == null) return;
				TextView.TextAlignment = value;
				// The value is read back from the view, so the check marks show the alignment the
				// view holds after the assignment, not only the requested one.
				value = TextAlignment;
				pLeftPara.Checked = value == PowerGui.Text.TextAlignment.Left;
				bCenterPara.Checked = value == PowerGui.Text.TextAlignment.Center;
				bRightPara.Checked = value == PowerGui.Text.TextAlignment.Right;
			}
		}

		public Color TextColor
		{
			get
			{
				// Color.Empty stands for no view in all three color getters.
				if (TextView == null) return Color.Empty;
				return TextView.TextColor;
			}
			set
			{
				if (TextView == null) return;
				selectedTextColor = value;
				TextView.TextColor = value;
			}
		}

        public Color CurrentTextColor
        {
            get { return currentTextColor; }
            set
            {
                currentTextColor = value;
                if (containerTextColor.Image != null)
                {
                    // Draws on a 16 by 16 copy of the current icon, filling rows 12 to 15 with the
                    // color. A later call paints over the strip left by the previous one.
                    Bitmap colorIcon = new Bitmap(containerTextColor.Image, 16, 16);
                    using (Graphics graph = Graphics.FromImage(colorIcon))
                    {
                        using (SolidBrush b = new SolidBrush(value))
                            graph.FillRectangle(b, 0, 12, 16, 4);
                    }
                    containerTextColor.Image = colorIcon;
                }
            }
        }

		public Color UnderlineColor
		{
			get
			{
				if (TextView == null) return Color.Empty;
				return TextView.UnderlineColor;
			}
			set
			{
				if (TextView == null) return;
				TextView.UnderlineColor = value;
			}
		}

		public Color StrikeoutColor
		{
			get
			{
				if (TextView == null) return Color.Empty;
				return TextView.StrikeoutColor;
			}
			set
			{
				if (TextView == null) return;
				TextView.StrikeoutColor = value;
			}
		}

		public float Kerning
		{
			get
			{
				// With no view, kerning and baseline read as 0.
				if (TextView == null) return 0;
				return TextView.Kerning;
			}
			set
			{
				if (TextView == null) return;

				// The slider is then set from the getter, so it shows the view's stored value
				// truncated to int, not the value requested.
				TextView.Kerning = value;

				if (trackKerning != null)
					try
					{
						// Raised before the slider is moved so that HKerningSliderChanged returns
						// instead of writing the value back.
						ignoreChange = true;
						trackKerning.Value = (int)Kerning;
					}
					finally { ignoreChange = false; }
			}
		}

		public float BaseLine
		{
			get
			{
				if (TextView == null) return 0;
				return TextView.BaseLine;
			}
			set
			{
				if (TextView == null) return;
				TextView.BaseLine = value;

				// Same slider sync as Kerning, guarded by ignoreChange so that
				// HBaselineSliderChanged does not fire a second write.
				if (trackBaseline != null)
					try
					{
						ignoreChange = true;
						trackBaseline.Value = (int)BaseLine;
					}
					finally { ignoreChange = false; }
			}
		}

		public bool Bold
		{
			get
			{
				if (TextView == null) return false;
				return TextView.Bold;
			}
			set
			{
				if (TextView == null) return;
				TextView.Bold = value;
				// The check mark follows the view's stored state after the write.
				bBold.Checked = Bold;
			}
		}

		public byte Underline
		{
			get
			{
				if (TextView == null) return 0;
				return TextView.Underline;  
			}
			set
			{
				if (TextView == null) return;
				// Normalizes to 0, 1 or 2. 0 and 3 give none, 2 and 255 give double, and 1 or any
				// other value gives single. Stepping past either end wraps: 2 + 1 = 3 gives none,
				// and 0 − 1 in byte arithmetic gives 255, which gives double.
				switch (value)
				{
					case 0:
					case 3:
						value = 0;
						bTopUnderline.Image = NRichEdit.Properties.Resources.NoUnderline;
						break;
					case 1:
					default:
						value = 1;
						bTopUnderline.Image = NRichEdit.Properties.Resources.Underline;
						break;
					case 255:
					case 2:
						value = 2;
						bTopUnderline.Image = NRichEdit.Properties.Resources.DoubleUnderline;
						break;
				}
				// The normalized value goes to the view and becomes the style that the top button
				// reapplies, while the top button's icon shows it.
				TextView.Underline = value;
				selectedUnderline = value; 
			}
		}

		public byte Strikethrough
		{
			get
			{
				if (TextView == null) return 0;
				return TextView.Strikeout;
			}
			set
			{
				if (TextView == null) return;
				// Uses the same normalization as Underline: 3 wraps to none, 255 wraps to double,
				// and unknown values give single.
				switch (value)
				{
					case 0:
					case 3:
						value = 0;
						bTopStrikethrough.Image = NRichEdit.Properties.Resources.NoStrikethrough;
						break;
					case 1:
					default:
						value = 1;
						bTopStrikethrough.Image = NRichEdit.Properties.Resources.Strikethrough;
						break;
					case 255:
					case 2:
						value = 2;
						bTopStrikethrough.Image = NRichEdit.Properties.Resources.DoubleStrikethrough;
						break;
				}
				TextView.Strikeout = value;
				selectedStrikeout = value;  
			}
		}

		public bool Italic
		{
			get
			{
				if (TextView == null) return false;
				return TextView.Italic;
			}
			set
			{
				if (TextView == null) return;
				TextView.Italic = value;
				bItalic.Checked = Italic;
			}
		}

		public float EmSize
		{
			get
			{
				// With no view, the size reads as 12.
				if (TextView == null) return 12;
				return TextView.EmSize;
			}
			set
			{
				if (TextView == null) return;
				TextView.EmSize = value;

				try
				{
					ignoreChange = true;
					// Shows the size the view actually kept, under ignoreChange so the combo's
					// change handler does not fire back.
					comboFontSize.Text = TextView.EmSize.ToString();
				}
				finally { ignoreChange = false; }
			}
		}

		public string FontFamily
		{
			get
			{
				// With no view, the name of the system default font's family is returned.
				if (TextView == null) return SystemFonts.DefaultFont.FontFamily.Name;
				return TextView.FontFamily;
			}
			set
			{
				if (TextView == null) return;
				TextView.FontFamily = value;
				// The combo is synced only once it has been built.
				if (comboFont != null)
					try
					{
						ignoreChange = true;
						comboFont.SelectedFontname = value;
					}
					finally { ignoreChange = false; }
			}
		}

		public bool RapidFire
		{
			// Only a TextViewEx carries this flag; for other views the getter gives false and the
			// setter is ignored.
			get { return TextView is TextViewEx && ((TextViewEx)TextView).RapidFire; }
			set { if (TextView is TextViewEx) ((TextViewEx)TextView).RapidFire = value; }
		}

		/// <summary>
		/// These four public actions forward to the view and do nothing when no view is attached.
		/// </summary>
		public void SetLink()
		{
			if (TextView == null) return;
			TextView.SetSelectionLink();
		}

		public void InsertPicture()
		{
			if (TextView == null) return;
			TextView.InsertPicture();
		}

		public void CopyStyle()
		{
			if (TextView == null) return;
			TextView.CopyTextStyle();
		}

		public void PasteStyle()
		{
			if (TextView == null) return;
			TextView.PasteTextStyle();
		}

        /// <summary>
        /// Builds every item and wires its handler. Sub-menus are formed through each top item's
        /// SubItems; the color buttons use the Container popup type so that PopupContainerLoad can
        /// host the picker, and the tracker containers start with no control so that
        /// ContainerLoadControl supplies the slider.
        /// </summary>
        private void InitializeComponent()
        {
            this.bUndo = new DevComponents.DotNetBar.ButtonItem();
            this.bRedo = new DevComponents.DotNetBar.ButtonItem();
            this.comboFontContainer = new DevComponents.DotNetBar.ControlContainerItem();
            this.bTopFontSize = new DevComponents.DotNetBar.ButtonItem();
            this.bFontSmaller = new DevComponents.DotNetBar.ButtonItem();
            this.bFontBigger = new DevComponents.DotNetBar.ButtonItem();
            this.comboFontSize = new DevComponents.DotNetBar.ComboBoxItem();
            this.bBold = new DevComponents.DotNetBar.ButtonItem();
            this.bItalic = new DevComponents.DotNetBar.ButtonItem();
            this.bTopUnderline = new DevComponents.DotNetBar.ButtonItem();
            this.bNoUnderline = new DevComponents.DotNetBar.ButtonItem();
            this.bSingleUnderline = new DevComponents.DotNetBar.ButtonItem();
            this.bDoubleUnderline = new DevComponents.DotNetBar.ButtonItem();
            this.containerUnderlineColor = new DevComponents.DotNetBar.ButtonItem();
            this.bTopStrikethrough = new DevComponents.DotNetBar.ButtonItem();
            this.bNoStrikethrough = new DevComponents.DotNetBar.ButtonItem();
            this.bSingleStrikethrough = new DevComponents.DotNetBar.ButtonItem();
            this.bDoubleStrikethrough = new DevComponents.DotNetBar.ButtonItem();
            this.containerStrikethroughColor = new DevComponents.DotNetBar.ButtonItem();
            this.bTopBaseline = new DevComponents.DotNetBar.ButtonItem();
            this.bDefaultBaseline = new DevComponents.DotNetBar.ButtonItem();
            this.bRaiseBaseLine = new DevComponents.DotNetBar.ButtonItem();
            this.bLowerBaseline = new DevComponents.DotNetBar.ButtonItem();
            this.ccBaselineTracker = new DevComponents.DotNetBar.ControlContainerItem();
            this.bTopKerning = new DevComponents.DotNetBar.ButtonItem();
            this.bNoKerning = new DevComponents.DotNetBar.ButtonItem();
            this.bTightenKerning = new DevComponents.DotNetBar.ButtonItem();
            this.bLoosenKerning = new DevComponents.DotNetBar.ButtonItem();
            this.ccKerningTracker = new DevComponents.DotNetBar.ControlContainerItem();
            this.containerTextColor = new DevComponents.DotNetBar.ButtonItem();
            this.bTopParagraph = new DevComponents.DotNetBar.ButtonItem();
            this.pLeftPara = new DevComponents.DotNetBar.ButtonItem();
            this.bCenterPara = new DevComponents.DotNetBar.ButtonItem();
            this.bRightPara = new DevComponents.DotNetBar.ButtonItem();
            this.bCopyFont = new DevComponents.DotNetBar.ButtonItem();
            this.bPasteFont = new DevComponents.DotNetBar.ButtonItem();
            this.bCut = new DevComponents.DotNetBar.ButtonItem();
            this.bCopy = new DevComponents.DotNetBar.ButtonItem();
            this.bPaste = new DevComponents.DotNetBar.ButtonItem();
            this.bInsertPicture = new DevComponents.DotNetBar.ButtonItem();
            this.butLink = new DevComponents.DotNetBar.ButtonItem();
            this.butRemoveLink = new DevComponents.DotNetBar.ButtonItem();
            this.butTextDirection = new DevComponents.DotNetBar.ButtonItem();
            this.butRTL = new DevComponents.DotNetBar.ButtonItem();
            this.butLTR = new DevComponents.DotNetBar.ButtonItem();
            this.butBranchStorm = new DevComponents.DotNetBar.ButtonItem();
            this.GlobalName = "menuTextButton";
            this.Name = "menuTextButton";
            this.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.comboFontContainer,
            this.bTopFontSize,
            this.bBold,
            this.bItalic,
            this.bCut,
            this.bCopy,
            this.bPaste,
            this.butBranchStorm});
            this.Text = MsgStr.Text;
            // 
            // bUndo
            // 
            this.bUndo.Image = global::NRichEdit.Properties.Resources.Edit_Undo;
            this.bUndo.Text = MsgStr.Undo;
            this.bUndo.Click += new System.EventHandler(this.bUndo_Click);
            // 
            // bRedo
            // 
            this.bRedo.Image = global::NRichEdit.Properties.Resources.Edit_Redo;
            this.bRedo.Text = MsgStr.Redo;
            this.bRedo.Click += new System.EventHandler(this.bRedo_Click);
            // 
            // comboFontContainer
            // 
            this.comboFontContainer.BeginGroup = true;
            this.comboFontContainer.Tooltip = MsgStr.Font;
            this.comboFontContainer.ContainerLoadControl += new System.EventHandler(this.comboFontContainer_ContainerLoadControl);
            // 
            // bTopFontSize
            // 
            this.bTopFontSize.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.bFontSmaller,
            this.bFontBigger,
            this.comboFontSize});
            this.bTopFontSize.Text = MsgStr.Font_Size;
            // 
            // bFontSmaller
            // 
            this.bFontSmaller.Text = MsgStr.Smaller;
            this.bFontSmaller.Click += new System.EventHandler(this.bFontSmaller_Click);
            // 
            // bFontBigger
            // 
            this.bFontBigger.Text = MsgStr.Bigger;
            this.bFontBigger.Click += new System.EventHandler(this.bFontBigger_Click);
            // 
            // comboFontSize
            // 
            this.comboFontSize.ComboWidth = 50;
            this.comboFontSize.DisplayMember = "Font Size";
            this.comboFontSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this.comboFontSize.ItemHeight = 14;
            this.comboFontSize.Tooltip = MsgStr.Font_Size;
            // 
            // bBold
            // 
            this.bBold.BeginGroup = true;
            this.bBold.Image = global::NRichEdit.Properties.Resources.Bold;
            this.bBold.Text = MsgStr.Bold;
            this.bBold.Click += new System.EventHandler(this.bBold_Click);
            // 
            // bItalic
            // 
            this.bItalic.Image = global::NRichEdit.Properties.Resources.Italic;
            this.bItalic.Text = MsgStr.Italic;
            this.bItalic.Click += new System.EventHandler(this.bItalic_Click);
            // 
            // bTopUnderline
            // 
            this.bTopUnderline.Image = global::NRichEdit.Properties.Resources.Underline;
            this.bTopUnderline.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.bNoUnderline,
            this.bSingleUnderline,
            this.bDoubleUnderline,
            this.containerUnderlineColor});
            this.bTopUnderline.Text = MsgStr.Underline;
            this.bTopUnderline.Click += new System.EventHandler(this.bTopUnderline_Click);
            // 
            // bNoUnderline
            // 
            this.bNoUnderline.Image = global::NRichEdit.Properties.Resources.NoUnderline;
            this.bNoUnderline.Text = MsgStr.None;
            this.bNoUnderline.Click += new System.EventHandler(this.bNoUnderline_Click);
            // 
            // bSingleUnderline
            // 
            this.bSingleUnderline.Image = global::NRichEdit.Properties.Resources.Underline;
            this.bSingleUnderline.Text = MsgStr.Single;
            this.bSingleUnderline.Click += new System.EventHandler(this.bSingleUnderline_Click);
            // 
            // bDoubleUnderline
            // 
            this.bDoubleUnderline.Image = global::NRichEdit.Properties.Resources.DoubleUnderline;
            this.bDoubleUnderline.Text = MsgStr.Double;
            this.bDoubleUnderline.Click += new System.EventHandler(this.bDoubleUnderline_Click);
            // 
            // containerUnderlineColor
            // 
            this.containerUnderlineColor.PopupType = DevComponents.DotNetBar.ePopupType.Container;
            this.containerUnderlineColor.Text = MsgStr.Color;
            this.containerUnderlineColor.PopupContainerLoad += new System.EventHandler(this.containerUnderlineColor_PopupContainerLoad);
            // 
            // bTopStrikethrough
            // 
            this.bTopStrikethrough.Image = global::NRichEdit.Properties.Resources.Strikethrough;
            this.bTopStrikethrough.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.bNoStrikethrough,
            this.bSingleStrikethrough,
            this.bDoubleStrikethrough,
            this.containerStrikethroughColor});
            this.bTopStrikethrough.Text = MsgStr.Strikethrough;
            this.bTopStrikethrough.Click += new System.EventHandler(this.bTopStrikethrough_Click);
            // 
            // bNoStrikethrough
            // 
            this.bNoStrikethrough.Image = global::NRichEdit.Properties.Resources.NoStrikethrough;
            this.bNoStrikethrough.Text = MsgStr.None;
            this.bNoStrikethrough.Click += new System.EventHandler(this.bNoStrikethrough_Click);
            // 
            // bSingleStrikethrough
            // 
            this.bSingleStrikethrough.Image = global::NRichEdit.Properties.Resources.Strikethrough;
            this.bSingleStrikethrough.Text = MsgStr.Single;
            this.bSingleStrikethrough.Click += new System.EventHandler(this.bSingleStrikethrough_Click);
            // 
            // bDoubleStrikethrough
            // 
            this.bDoubleStrikethrough.Image = global::NRichEdit.Properties.Resources.DoubleStrikethrough;
            this.bDoubleStrikethrough.Text = MsgStr.Double;
            this.bDoubleStrikethrough.Click += new System.EventHandler(this.bDoubleStrikethrough_Click);
            // 
            // containerStrikethroughColor
            // 
            this.containerStrikethroughColor.PopupType = DevComponents.DotNetBar.ePopupType.Container;
            this.containerStrikethroughColor.Text = MsgStr.Color;
            this.containerStrikethroughColor.PopupContainerLoad += new System.EventHandler(this.containerStrikethroughColor_PopupContainerLoad);
            // 
            // bTopBaseline
            // 
            this.bTopBaseline.Image = global::NRichEdit.Properties.Resources.baseline;
            this.bTopBaseline.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.bDefaultBaseline,
            this.bRaiseBaseLine,
            this.bLowerBaseline,
            this.ccBaselineTracker});
            this.bTopBaseline.Text = MsgStr.Baseline;
            this.bDefaultBaseline.Text = MsgStr.Default;
            this.bDefaultBaseline.Click += new System.EventHandler(this.bDefaultBaseline_Click);
            this.bRaiseBaseLine.Text = MsgStr.Raise;
            this.bRaiseBaseLine.Click += new System.EventHandler(this.bRaiseBaseLine_Click);
            this.bLowerBaseline.Text = MsgStr.Lower;
            this.bLowerBaseline.Click += new System.EventHandler(this.bLowerBaseline_Click);
            // 
            // ccBaselineTracker
            // 
            this.ccBaselineTracker.AllowItemResize = true;
            this.ccBaselineTracker.Control = null;
            this.ccBaselineTracker.MenuVisibility = DevComponents.DotNetBar.eMenuVisibility.VisibleAlways;
            this.ccBaselineTracker.ContainerLoadControl += new System.EventHandler(this.ccBaselineTracker_ContainerLoadControl);
            // 
            // bTopKerning
            // 
            this.bTopKerning.Image = global::NRichEdit.Properties.Resources.kerning;
            this.bTopKerning.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.bNoKerning,
            this.bTightenKerning,
            this.bLoosenKerning,
            this.ccKerningTracker});
            this.bTopKerning.Text = MsgStr.Kerning;
            this.bNoKerning.Text = MsgStr.None;
            this.bNoKerning.Click += new System.EventHandler(this.bNoKerning_Click);
            this.bTightenKerning.Text = MsgStr.Tighten;
            this.bTightenKerning.Click += new System.EventHandler(this.bTightenKerning_Click);
            this.bLoosenKerning.Text = MsgStr.Loosen;
            this.bLoosenKerning.Click += new System.EventHandler(this.bLoosenKerning_Click);
            // 
            // ccKerningTracker
            // 
            this.ccKerningTracker.AllowItemResize = true;
            this.ccKerningTracker.Control = null;
            this.ccKerningTracker.MenuVisibility = DevComponents.DotNetBar.eMenuVisibility.VisibleAlways;
            this.ccKerningTracker.ContainerLoadControl += new System.EventHandler(this.ccKerningTracker_ContainerLoadControl);
            // 
            // containerTextColor
            // 
            this.containerTextColor.Image = global::NRichEdit.Properties.Resources.ForeColor;
            this.containerTextColor.PopupType = DevComponents.DotNetBar.ePopupType.Container;
            this.containerTextColor.Text = MsgStr.TextColor;
            this.containerTextColor.Tooltip = global::NRichEdit.Properties.Resources.Text_Color;
            this.containerTextColor.PopupContainerLoad += new System.EventHandler(this.containerTextColor_PopupContainerLoad);
            this.containerTextColor.Click += new System.EventHandler(this.containerTextColor_Click);
            // 
            // bTopParagraph
            // 
            this.bTopParagraph.BeginGroup = true;
            this.bTopParagraph.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.pLeftPara,
            this.bCenterPara,
            this.bRightPara});
            this.bTopParagraph.Text = MsgStr.Paragraph;
            // 
            // pLeftPara
            // 
            this.pLeftPara.Image = global::NRichEdit.Properties.Resources.LeftAlign;
            this.pLeftPara.Text = MsgStr.AlignLeft;
            this.pLeftPara.Click += new System.EventHandler(this.pLeftPara_Click);
            // 
            // bCenterPara
            // 
            this.bCenterPara.Image = global::NRichEdit.Properties.Resources.CenterAlign;
            this.bCenterPara.Text = MsgStr.AlignCenter;
            this.bCenterPara.Click += new System.EventHandler(this.bCenterPara_Click);
            // 
            // bRightPara
            // 
            this.bRightPara.Image = global::NRichEdit.Properties.Resources.RightAlign;
            this.bRightPara.Text = MsgStr.AlignRight;
            this.bRightPara.Click += new System.EventHandler(this.bRightPara_Click);
            // 
            // bCopyFont
            // 
            this.bCopyFont.Image = global::NRichEdit.Properties.Resources.CopyFont;
            this.bCopyFont.Text = MsgStr.Copy_Font;
            this.bCopyFont.Click += new System.EventHandler(this.bCopyFont_Click);
            // 
            // bPasteFont
            // 
            this.bPasteFont.Image = global::NRichEdit.Properties.Resources.PasteFont;
            this.bPasteFont.Text = MsgStr.Paste_Font;
            this.bPasteFont.Click += new System.EventHandler(this.bPasteFont_Click);
            // 
            // bCut
            // 
            this.bCut.BeginGroup = true;
            this.bCut.Image = global::NRichEdit.Properties.Resources.Cut;
            this.bCut.Text = MsgStr.Cut;
            this.bCut.Click += new System.EventHandler(this.bCut_Click);
            // 
            // bCopy
            // 
            this.bCopy.Image = global::NRichEdit.Properties.Resources.Copy;
            this.bCopy.Text = MsgStr.Copy;
            this.bCopy.Click += new System.EventHandler(this.bCopy_Click);
            // 
            // bPaste
            // 
            this.bPaste.Image = global::NRichEdit.Properties.Resources.Paste;
            this.bPaste.Text = MsgStr.Paste;
            this.bPaste.Click += new System.EventHandler(this.bPaste_Click);
            // 
            // bInsertPicture
            // 
            this.bInsertPicture.BeginGroup = true;
            this.bInsertPicture.Image = global::NRichEdit.Properties.Resources.InsertPicture;
            this.bInsertPicture.Text = MsgStr.Insert_Picture;
            this.bInsertPicture.Click += new System.EventHandler(this.bInsertPicture_Click);
            // 
            // butLink
            // 
            this.butLink.Image = global::NRichEdit.Properties.Resources.link;
            this.butLink.Text = MsgStr.Edit_Hyperlink;
            this.butLink.Click += new System.EventHandler(this.butLink_Click);
            // 
            // butRemoveLink
            // 
            this.butRemoveLink.Image = global::NRichEdit.Properties.Resources.nolink;
            this.butRemoveLink.Shortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlShiftL);
            this.butRemoveLink.Text = MsgStr.RemoveHyperlink;
            this.butRemoveLink.Click += new System.EventHandler(this.butRemoveLink_Click);
            // 
            // butTextDirection
            // 
            this.butTextDirection.BeginGroup = true;
            this.butTextDirection.Text = MsgStr.TextDirection;
            this.butTextDirection.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.butLTR,
            this.butRTL});
            // 
            // butRTL
            // 
            this.butRTL.Text = MsgStr.RTL;
            this.butRTL.Click += new System.EventHandler(this.butRTL_Click);
            // 
            // butLTR
            // 
            this.butLTR.Text = MsgStr.LTR;
            this.butLTR.Click += new System.EventHandler(this.butLTR_Click);
            // 
            // butBranchStorm
            // 
            this.butBranchStorm.Image = global::NRichEdit.Properties.Resources.zapGreen16;
            this.butBranchStorm.BeginGroup = true;
            this.butBranchStorm.Text = MsgStr.BranchStorm;
            this.butBranchStorm.Click += new System.EventHandler(this.butBranchStorm_Click);
        }

        /// <summary>
        /// Items created in InitializeComponent; the handlers, UpdateFromSelection and the property
        /// setters reach them through these fields.
        /// </summary>
        private DevComponents.DotNetBar.ButtonItem bUndo;
        private DevComponents.DotNetBar.ButtonItem bRedo;
        private DevComponents.DotNetBar.ControlContainerItem comboFontContainer;
        private DevComponents.DotNetBar.ButtonItem bTopFontSize;
        private DevComponents.DotNetBar.ButtonItem bFontSmaller;
        private DevComponents.DotNetBar.ButtonItem bFontBigger;
        private DevComponents.DotNetBar.ComboBoxItem comboFontSize;
        private DevComponents.DotNetBar.ButtonItem bBold;
        private DevComponents.DotNetBar.ButtonItem bItalic;
        private DevComponents.DotNetBar.ButtonItem bTopUnderline;
        private DevComponents.DotNetBar.ButtonItem bNoUnderline;
        private DevComponents.DotNetBar.ButtonItem bSingleUnderline;
        private DevComponents.DotNetBar.ButtonItem bDoubleUnderline;
        private DevComponents.DotNetBar.ButtonItem containerUnderlineColor;
        private DevComponents.DotNetBar.ButtonItem bTopStrikethrough;
        private DevComponents.DotNetBar.ButtonItem bNoStrikethrough;
        private DevComponents.DotNetBar.ButtonItem bSingleStrikethrough;
        private DevComponents.DotNetBar.ButtonItem bDoubleStrikethrough;
        private DevComponents.DotNetBar.ButtonItem containerStrikethroughColor;
        private DevComponents.DotNetBar.ButtonItem bTopBaseline;
        private DevComponents.DotNetBar.ButtonItem bDefaultBaseline;
        private DevComponents.DotNetBar.ButtonItem bRaiseBaseLine;
        private DevComponents.DotNetBar.ButtonItem bLowerBaseline;
        private DevComponents.DotNetBar.ControlContainerItem ccBaselineTracker;
        private DevComponents.DotNetBar.ButtonItem bTopKerning;
        private DevComponents.DotNetBar.ButtonItem bNoKerning;
        private DevComponents.DotNetBar.ButtonItem bTightenKerning;
        private DevComponents.DotNetBar.ButtonItem bLoosenKerning;
        private DevComponents.DotNetBar.ControlContainerItem ccKerningTracker;
        private DevComponents.DotNetBar.ButtonItem containerTextColor;
        private DevComponents.DotNetBar.ButtonItem bTopParagraph;
        private DevComponents.DotNetBar.ButtonItem pLeftPara;
        private DevComponents.DotNetBar.ButtonItem bCenterPara;
        private DevComponents.DotNetBar.ButtonItem bRightPara;
        private DevComponents.DotNetBar.ButtonItem bCopyFont;
        private DevComponents.DotNetBar.ButtonItem bPasteFont;
        private DevComponents.DotNetBar.ButtonItem bCut;
        private DevComponents.DotNetBar.ButtonItem bCopy;
        private DevComponents.DotNetBar.ButtonItem bPaste;
        private DevComponents.DotNetBar.ButtonItem bInsertPicture;
        private DevComponents.DotNetBar.ButtonItem butLink;
        private DevComponents.DotNetBar.ButtonItem butRemoveLink;
        private DevComponents.DotNetBar.ButtonItem butTextDirection;
        private DevComponents.DotNetBar.ButtonItem butRTL;
        private DevComponents.DotNetBar.ButtonItem butLTR;
        private DevComponents.DotNetBar.ButtonItem butBranchStorm;
	}
}
