/*
 * Connects a DotNetBar toolbar to a TextView so that toolbar items change the formatting of the
 * selection, and the selection's formatting is shown back in button checks, combos and sliders.
 * Setting Control subscribes to the view's SelectionChanged and refreshes the toolbar at once.
 * HItemClicked dispatches on item name to properties such as Kerning, EmSize and Bold, which write
 * to the view and then update their own toolbar item. Color and text-direction popups are built
 * when they open; _buttonItem records which button opened one. The dontFeedbackCombo flag keeps
 * programmatic combo updates from being written back to the view.
 */
#region using
using System;
using System.Drawing;
using System.Windows.Forms;


using DevComponents.DotNetBar;

using PowerGui.Controls;
using PowerGui.Text;
using MineTro.Utils;
using NScribe;
using System.ComponentModel;
#endregion

namespace NRichEdit
{	
	/// <summary>
	/// Overrides the BarManager item handlers, and reads all formatting through the current
	/// TextView held in control.
	/// </summary>
	public class EditManager : BarManager
	{		
		
		#region Properties
		public virtual TextView Control
		{
			get { return control;}
			set
			{
				// Reassigning the same view returns here, so HSelectionChanged is never subscribed
				// twice to one view.
				if(control == value)
					return;
				if(control != null)
				{
					// Unsubscribing first stops the old view's selection changes from driving this
					// toolbar after the swap.
					control.SelectionChanged -= new EventHandler(HSelectionChanged);
				}
				control = value;
				if(control!=null)
				{
					control.SelectionChanged += new EventHandler(HSelectionChanged);
					// HSelectionChanged ignores its arguments, so a direct call with nulls syncs
					// the toolbar to the new view's current selection.
					HSelectionChanged(null, null);
				}
			}
		}//Control

		public Document Document
		{
			// Requires an attached view; unlike TextAlignment, Kerning and BaseLine, this property
			// has no null guard.
			get {return Control.Document;}
		}//Document
		#endregion
		
		#region Constructor
		/// <summary>
		/// The combos are configured before Control is set, because setting Control runs
		/// HSelectionChanged, which writes into comboFontSize and comboFont.
		/// </summary>
		public EditManager(TextView view, DevComponents.DotNetBar.DotNetBarManager mngr) : base(mngr)
		{		
#region stuff dependent from DotNetBar. Future stuff. May be put out later.
			((DevComponents.DotNetBar.ComboBoxItem)DotBar.GetItem("comboFont")).FontCombo = true;
			((System.Windows.Forms.ComboBox)((DevComponents.DotNetBar.ComboBoxItem)DotBar.GetItem("comboFontSize")).ComboBoxEx).DataSource =
				new float[] { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 38, 48, 72 };
			((DevComponents.DotNetBar.ComboBoxItem)DotBar.GetItem("comboFontSize")).ComboBoxEx.KeyDown +=
				new KeyEventHandler(HComboFontKeyDown);

			((DevComponents.DotNetBar.PopupItem)(ButtonItem)this.DotBar.GetItem("bTextColor")).PopupSide =
				DevComponents.DotNetBar.ePopupSide.Right;			
#endregion
			// Attaching the view also performs the first toolbar refresh.
			Control = view;
		}//ctor
		#endregion
	
		#region Handler stuff - generalization needed (DotNetBar is a dependency.)
		/// <summary>
		/// Dummy item that GetBI returns when a name is not a ButtonItem on the bar, so state
		/// updates land on an unseen item instead of a null.
		/// </summary>
		DevComponents.DotNetBar.ButtonItem catchAllButton = new DevComponents.DotNetBar.ButtonItem();

		/// <summary>
		/// Combo counterpart of catchAllButton, returned by GetCBI.
		/// </summary>
		DevComponents.DotNetBar.ComboBoxItem catchallCombo = new DevComponents.DotNetBar.ComboBoxItem();

		protected override void HItemClicked(object sender, EventArgs e)
		{
			if (Control == null)
				return;
			DevComponents.DotNetBar.BaseItem item = sender as DevComponents.DotNetBar.BaseItem;
			if (item == null) return;
			switch (item.Name)
			{
				#region case "bNoKern": {}...
				// Kerning, BaseLine and EmSize step by one point per click; e.g. Kerning 2 after
				// bTightenKern becomes 1, and the Kerning setter also moves the slider to 1.
				case "bNoKern": { Kerning = 0; break; }
				case "bTightenKern":
					{
						Kerning -= 1.0F;
						break;
					}
				case "bLoosenKern":
					{
						Kerning += 1.0F;
						break;
					}
				case "bOnBaseline":
					{
						BaseLine = 0;
						break;
					}
				case "bRaiseBaseline":
					{
						BaseLine += 1.0F;
						break;
					}
				case "bLowerBaseline":
					{
						BaseLine -= 1.0F;
						break;
					}
				case "bSmaller":
					{
						EmSize -= 1.0F;
						break;
					}
				case "bBigger":
					{
						EmSize += 1.0F;
						break;
					}
				case "bFontPanel":
					{
						ShowFontPanel();
						break;
					}
				case "bCopyStyle":
					{
						//copy text style in the selection							
						CopyStyle();						
						break;
					}
				case "bPasteStyle":
					{
						//paste the copied text style
						PasteStyle();
						break;
					}
				case "butLink":
					{
						SetLink();
						break;
					}
				case "butRemoveLink":
					{
						if (Control == null)
							break;
						Control.Link = null;
						break;
					}
				case "bInsertPic":
					{						
						InsertPicture();
						break;
					}
				case "comboFont":
					{						
						// Skips the click while HSelectionChanged is setting the combo, so showing
						// the selection's font does not reapply it.
						if (dontFeedbackCombo)
							break;
						FontFamily = ((System.Windows.Forms.ComboBox)((DevComponents.DotNetBar.ComboBoxItem)sender).ComboBoxEx).SelectedItem.ToString();
						break;
					}
				// Font size comes from the combo text; text that is not a whole number leaves the
				// size as it is.
				case "comboFontSize":
					{						
						if (dontFeedbackCombo)
							break;
						int size;
						if (int.TryParse(((DevComponents.DotNetBar.ComboBoxItem)sender).ControlText, out size))
							EmSize = size;
						break;
					}
				case "bBold":
					{
						Bold = !Bold;
						break;
					}
				case "bItalic":
					{
						Italic = !Italic;
						break;
					}
				// The top button reapplies the last style chosen from its submenu; each sub-button
				// sets the style, stores it in CurrentUnderline and copies its icon to the top
				// button.
				case "bTopUnderline":
					{						
						Control.Underline = CurrentUnderline;
						break;
					}
				case "bNoUnderLine":
					{
						// Values 0, 1 and 2 are what bNoUnderLine, bUnderline and bTwoUnderLine
						// send; the strikeout buttons use the same scheme with CurrentStrikeout.
						Control.Underline = 0x00;
						CurrentUnderline = 0x00;
						((DevComponents.DotNetBar.ButtonItem)DotBar.GetItem("bTopUnderline")).Image = ((DevComponents.DotNetBar.ButtonItem)item).Image;
						break;
					}
				case "bUnderline":
					{
						Control.Underline = 0x01;
						CurrentUnderline = 0x01;
						((DevComponents.DotNetBar.ButtonItem)DotBar.GetItem("bTopUnderline")).Image = ((DevComponents.DotNetBar.ButtonItem)item).Image;
						break;
					}
				case "bTwoUnderLine":
					{
						Control.Underline = 0x02;
						CurrentUnderline = 0x02;
						((DevComponents.DotNetBar.ButtonItem)DotBar.GetItem("bTopUnderline")).Image = ((DevComponents.DotNetBar.ButtonItem)item).Image;
						break;
					}
				// Works like bTopUnderline, repeating the strikeout value last stored by a
				// sub-button.
				case "bTopStrikethrough":
					{
						Control.Strikeout = CurrentStrikeout;
						break;
					}
				case "bStrikethroughNone":
					{
						Control.Strikeout = 0x00;
						CurrentStrikeout = 0x00;
						((DevComponents.DotNetBar.ButtonItem)DotBar.GetItem("bTopStrikethrough")).Image = ((DevComponents.DotNetBar.ButtonItem)item).Image;
						break;
					}
				case "bStrikethrough":
					{
						Control.Strikeout = 0x01;
						CurrentStrikeout = 0x01;
						((DevComponents.DotNetBar.ButtonItem)DotBar.GetItem("bTopStrikethrough")).Image = ((DevComponents.DotNetBar.ButtonItem)item).Image;
						break;
					}
				case "bStrikethrough2":
					{
						Control.Strikeout = 0x02;
						CurrentStrikeout = 0x02;
						((DevComponents.DotNetBar.ButtonItem)DotBar.GetItem("bTopStrikethrough")).Image = ((DevComponents.DotNetBar.ButtonItem)item).Image;
						break;
					}
				case "bTextColor":
					{						
						// Applies the color last picked in the bTextColor popup, red until a color
						// is picked.
						Control.TextColor = textColor;
						break;
					}
				case "bLeftAlignment":
					{
						TextAlignment = TextAlignment.Left;
						break;
					}
				case "bCenterAlign":
					{
						TextAlignment = TextAlignment.Center;
						break;
					}
				case "bRightAlign":
					{
						TextAlignment = TextAlignment.Right;
						break;
					}
				#endregion
				default: break;
			}			
		}//HItemClicked

		/// <summary>
		/// Never returns null: a missing or non-button item falls back to catchAllButton.
		/// </summary>
		DevComponents.DotNetBar.ButtonItem GetBI(string name)
		{
			DevComponents.DotNetBar.ButtonItem it = DotBar.GetItem(name) as DevComponents.DotNetBar.ButtonItem;
			if (it == null)
				it = catchAllButton;
			return it;
		}//GetBI

		DevComponents.DotNetBar.ComboBoxItem GetCBI(string name)
		{
			DevComponents.DotNetBar.ComboBoxItem it = DotBar.GetItem(name) as DevComponents.DotNetBar.ComboBoxItem;
			if (it == null)
				it = catchallCombo;
			return it;
		}//GetCBI
		

		/// <summary>
		/// Refreshes the link, bold, italic and alignment states and both combos from the
		/// selection; the sliders are not refreshed here.
		/// </summary>
		void HSelectionChanged(object sender, EventArgs e)
		{
			if (Control != null)
				GetBI("butRemoveLink").Enabled = Control.Link != null;

			GetBI("bBold").Checked = Bold;
			GetBI("bItalic").Checked = Italic;
			PowerGui.Text.TextAlignment alignment = TextAlignment;
			GetBI("bLeftAlignment").Checked = alignment == PowerGui.Text.TextAlignment.Left;
			GetBI("bCenterAlign").Checked = alignment == PowerGui.Text.TextAlignment.Center;
			GetBI("bRightAlign").Checked = alignment == PowerGui.Text.TextAlignment.Right;
			// Set inside try/finally so an exception while filling the combos cannot leave user
			// combo choices ignored for good.
			dontFeedbackCombo = true;
			try
			{
				((DevComponents.DotNetBar.ComboBoxItem)
				DotBar.GetItem("comboFontSize")).SelectedItem = EmSize;
				DevComponents.DotNetBar.ComboBoxItem it = (DevComponents.DotNetBar.ComboBoxItem)
					DotBar.GetItem("comboFont");
				// ComboBox.FindString matches by prefix and returns -1 when no entry starts with
				// the family name.
				it.SelectedIndex = ((ComboBox)it.ComboBoxEx).FindString(FontFamily);
			} 
			finally
			{ dontFeedbackCombo = false; }
		}

		ThinTrackBar trackKerning;
		ThinTrackBar trackBaseline;

		/// <summary>
		/// Sliders are created when their dock containers load and are kept in fields so the
		/// Kerning and BaseLine setters can move them.
		/// </summary>
		protected override void HLoadDockItem(object sender, EventArgs e)
		{			
			DevComponents.DotNetBar.ControlContainerItem item = sender as DevComponents.DotNetBar.ControlContainerItem;
			if(item == null) return;
			switch(item.Name)
			{
				case "containerKernSlider":					
					{
						item.Control = trackKerning = new ThinTrackBar();
						trackKerning.BackColor = Color.Transparent;
						trackKerning.Minimum = -10;
						trackKerning.Maximum = 10;
						// The float value is truncated for the slider, e.g. 2.7 becomes 2, within
						// the range -10 to 10.
						trackKerning.Value = (int)Kerning;
						trackKerning.ValueChanged += new EventHandler(HKerningSliderChanged);
						break;
					}
				case "containerBaseLine":
					{						
						item.Control = trackBaseline = new ThinTrackBar();						
						trackBaseline.BackColor = Color.Transparent;
						trackBaseline.Minimum = -10;
						trackBaseline.Maximum = 10;
						trackBaseline.Value = (int)BaseLine;
						trackBaseline.ValueChanged += new EventHandler(HBaselineSliderChanged);
						break;
					}
			}
		}


		protected override void HExpandedChange(object sender, EventArgs e)
		{
			if (Control == null)
				return;
			DevComponents.DotNetBar.BaseItem item = sender as DevComponents.DotNetBar.BaseItem;
			if (item == null) return;
			switch (item.Name)
			{
				// Opening the kerning submenu resyncs the slider, since the selection may have
				// changed since it was last set.
				case "bKerningSubmenu":
					{
						if (trackKerning != null)
							trackKerning.Value = (int)Kerning;						
						break;
					}
			}
		}


		/// <summary>
		/// Escape restores the current size; Return applies the typed whole number, or the rounded
		/// current size when the text does not parse, e.g. "abc" with EmSize 11.5 gives
		/// Math.Round(11.5) = 12.
		/// </summary>
		void HComboFontKeyDown(object sender, KeyEventArgs e)
		{
			if (Control == null)
				return;
			ComboBox box = (ComboBox)sender;
			int size;
			if (!int.TryParse(box.Text, out size))
				size = (int)Math.Round(EmSize);
			switch (e.KeyCode & Keys.KeyCode)
			{
				case Keys.Escape:
					box.SelectedItem = EmSize;
					break;
				case Keys.Return:
					// The assignment yields the float value, so SelectedItem gets a float like the
					// entries of the size list.
					box.SelectedItem = this.EmSize = size;
					break;
			}
		}
		/// <summary>
		/// Button whose popup opened last; colorPicker_SelectedColorChanged uses its name to decide
		/// which color property receives the pick.
		/// </summary>
		private DevComponents.DotNetBar.ButtonItem _buttonItem;

		/// <summary>
		/// Reuses the dropdown until it is disposed, then creates a new one, and sizes the
		/// container to it.
		/// </summary>
		private void PopupTextDirection(
			DevComponents.DotNetBar.PopupContainerControl container)
		{
			//Show a custom Control in the popup Container

			//first we check  if the control has been loaded
			//else we load the control, this lets the control load
			//Quickly if it is needed
			if (textDirectionDrop == null || textDirectionDrop.IsDisposed)
				textDirectionDrop = new TextDirectionDrop();

			//just this is what we set for it to load on the container
			textDirectionDrop.Location = container.ClientRectangle.Location;
			//we resize the container to fit the size of the custom control
			container.ClientSize = textDirectionDrop.Size;
			container.Controls.Add(textDirectionDrop);
		}

		protected override void HLoadPopup(object sender, EventArgs e)
		{
			var item = sender as DevComponents.DotNetBar.ButtonItem;
			// Recorded before the switch so the color handler knows which button the picker
			// serves.
			this._buttonItem = item;
			//This is the container, it has some useful methods and variables (like
			//setting a custom size..
			DevComponents.DotNetBar.PopupContainerControl container = item.PopupContainerControl;			 
			switch (item.Name)
			{
				case "bStrikethroughColor":
					PopUpColorPicker(container, Control.StrikeoutColor);
					break;
				case "bUnderlineColor":				
					PopUpColorPicker(container, Control.UnderlineColor);
					break;
				case "bTextColor":					
					PopUpColorPicker(container, Control.TextColor);
					break;
				case "buttonTextDirection":
					PopupTextDirection(container);
					break;
			}			
		}		
		
		/// <summary>
		/// One picker is shared by the three color buttons; PopUpColorPicker recreates it if it has
		/// been disposed.
		/// </summary>
		private ColorPicker _colorPicker = new ColorPicker();
		private TextDirectionDrop textDirectionDrop;
		private void PopUpColorPicker(DevComponents.DotNetBar.PopupContainerControl container, Color currentColor)
		{
			if (_colorPicker == null || _colorPicker.IsDisposed)
				_colorPicker = new ColorPicker();
			
			_colorPicker.SelectedColor = currentColor;

			_colorPicker.Location = container.ClientRectangle.Location;
			container.ClientSize = _colorPicker.Size;
			// Subscribed on each open and removed in HUnloadPopup, so opens and closes must pair
			// up or the handler runs more than once per pick.
			this._colorPicker.SelectedColorChanged += new EventHandler<ColorEventArgs>(colorPicker_SelectedColorChanged);
			container.Controls.Add(_colorPicker);
		}

		void colorPicker_SelectedColorChanged(object sender, ColorEventArgs e)
		{
			// Color.Empty is ignored, so an empty pick changes nothing.
			if (_buttonItem != null && e.Color != Color.Empty)
			{
				if (_buttonItem.Name == "bTextColor")
				{
					// Storing the color lets later plain clicks on bTextColor reapply it.
					textColor = e.Color;
					this.Control.TextColor = e.Color;
					if (_buttonItem.Image != null)
					{
						// Draws the icon onto a 16x16 bitmap and paints rows 12 to 15, a 4-pixel
						// bar, in the picked color.
						Bitmap bmp = new Bitmap(_buttonItem.Image, 16, 16);
						using (Graphics gph = Graphics.FromImage(bmp))
						{
							using (SolidBrush br = new SolidBrush(e.Color))
								gph.FillRectangle(br, 0, 12, 16, 4);
						}
						_buttonItem.Image = bmp;
					}
				}
				else if (_buttonItem.Name == "bStrikethroughColor")
				{
					this.Control.StrikeoutColor = e.Color;
				}
				else if (_buttonItem.Name == "bUnderlineColor")
				{
					this.Control.UnderlineColor = e.Color;					
				}
				
			}
		}


		/// <summary>
		/// Only the three color buttons are torn down here: their container is emptied and the
		/// picker handler removed.
		/// </summary>
		protected override void HUnloadPopup(object sender, EventArgs e)
		{
			if (Control == null)
				return;
			DevComponents.DotNetBar.ButtonItem item = sender as DevComponents.DotNetBar.ButtonItem;
			//This is the container, it has some useful methods and variables (like
			//setting a custom size..
			DevComponents.DotNetBar.PopupContainerControl container = item.PopupContainerControl;
			switch (item.Name)
			{
				case "bTextColor":
				case "bStrikethroughColor":
				case "bUnderlineColor":
					container.Controls.Clear();
					// A new delegate instance still removes the earlier subscription, because
					// delegates compare equal by target and method.
					_colorPicker.SelectedColorChanged -= new EventHandler<ColorEventArgs>(colorPicker_SelectedColorChanged);
					break;
			}
		}


		void HKerningSliderChanged(object sender, EventArgs e)
		{
			if (Control == null)
				return;
			// Slider values stay within -10 to 10, so the sbyte cast keeps them unchanged.
			Kerning = (sbyte)trackKerning.Value;
		}

		void HBaselineSliderChanged(object sender, EventArgs e)
		{
			if (Control == null)
				return;
			BaseLine = (sbyte)trackBaseline.Value;
		}
		#endregion
		/// <summary>
		/// True only inside HSelectionChanged's try block.
		/// </summary>
		private bool dontFeedbackCombo;
		private TextView control;

		#region Methods
		public void ShowFontPanel()
		{
			// When GetFont returns null the selection font is left unchanged.
			Font font = MineTro.Utils.Drawing.Font.GetFont(Control.SelectionFont); if (font == null) return;
			Control.SelectionFont = font;
		}//ShowFontPanel
		
		public TextAlignment TextAlignment
		{
			get
			{
				// With no view, alignment reads as 0, and the setter does nothing.
				if(Control == null) return 0;
				return Control.TextAlignment;
			}
			set
			{
				if (Control == null) return;
				Control.TextAlignment = value;
				// Checks are set from the value read back from the view, so they show what the
				// view actually holds after the set.
				TextAlignment ta = TextAlignment;
				GetBI("bLeftAlignment").Checked = ta == PowerGui.Text.TextAlignment.Left;
				GetBI("bCenterAlign").Checked = ta == PowerGui.Text.TextAlignment.Center;
				GetBI("bRightAlign").Checked = ta == PowerGui.Text.TextAlignment.Right;
			}
		}

		public float Kerning
		{
			get
			{
				// Kerning and BaseLine read as 0 and ignore writes while no view is attached.
				if (Control == null) return 0;
				return Control.Kerning;
			}
			set
			{
				if (Control == null) return;
				Control.Kerning = value;
				if (trackKerning != null)
					trackKerning.Value = (int)Kerning;
			}
		}

		public float BaseLine
		{
			get
			{
				if (Control == null) return 0;
				return Control.BaseLine;
			}
			set
			{
				if (Control == null) return;
				Control.BaseLine = value;
				if (trackBaseline != null)
					trackBaseline.Value = (int)BaseLine;
			}
		}

		/// <summary>
		/// Needs an attached view; HItemClicked's Control check covers toolbar clicks.
		/// </summary>
		public bool Bold
		{
			get
			{
				return Control.Bold;
			}
			set
			{
				Control.Bold = value;
				GetBI("bBold").Checked = Bold;
			}
		}

		public bool Italic
		{
			get
			{
				return Control.Italic;
			}
			set
			{
				Control.Italic = value;
				GetBI("bItalic").Checked = Italic;
			}
		}

		public float EmSize
		{
			get
			{
				return Control.EmSize;
			}
			set
			{
				Control.EmSize = value;
				// Pushes the value read back from the view into the size combo as a float.
				GetCBI("comboFontSize").SelectedItem = this.EmSize;
			}
		}

		public string FontFamily
		{
			get
			{
				return Control.FontFamily;
			}
			set
			{
				Control.FontFamily = value;
				// Selects the family the view reports after the set, not necessarily the string
				// passed in.
				GetCBI("comboFont").SelectedItem = Control.FontFamily;
			}
		}

		public void SetLink()
		{
			// No null check here; HItemClicked returns early when Control is null.
			Control.SetSelectionLink();
		}

		public void InsertPicture()
		{
			if (Control == null)
				return;
			Control.InsertPicture();
		}

		/// <summary>
		/// Copys formatting in current selection.
		/// </summary>
		public void CopyStyle()
		{
			if (Control == null)
				return;
			Control.CopyTextStyle();			
		}//CopyStyle

		/// <summary>
		/// Applies copyed formatting to current Selection.
		/// </summary>
		public void PasteStyle()
		{
			if (Control == null) return;
			Control.PasteTextStyle();
		}//PasteStyle

		// Underline.
		private byte CurrentUnderline = 0x01; // Default underline.

		// Strikethrough.
		private byte CurrentStrikeout = 0x01; // Default strikethrough.

		/// <summary>
		/// Color applied by bTextColor clicks until the popup picker sets another.
		/// </summary>
		private Color textColor = Color.Red;

		#endregion
	}//EditManager
}//namespace NRichEdit
