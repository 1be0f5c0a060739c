/*
 * Shows a TextView filling a form whose top dock site holds a DotNetBar menu bar with a "Text"
 * menu and a formatting toolbar. The constructor builds the designer layout and adds the text
 * view. OnLoad then creates an EditManager from the text view and the bar manager. The static
 * BuildEditMenu builds a temporary, never-shown instance only so that its designer-built menu and
 * toolbar can be copied into a caller's menus.
 */
using System;
using System.Windows.Forms;
using PowerGui.Text;

namespace NRichEdit
{
	public class UserTextView : System.Windows.Forms.Form
	{
		/// <summary>
		/// Stays null until OnLoad runs, so the TextView setter must not be used before the form
		/// has loaded.
		/// </summary>
		EditManager editManager;

		TextView textView;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Owns every bar and item built in InitializeComponent; CopyEditMenu finds the Text menu
		/// here by its GlobalName and the toolbar by its bar name.
		/// </summary>
		private DevComponents.DotNetBar.DotNetBarManager dotNetBarManager1;
		private DevComponents.DotNetBar.DockSite barBottomDockSite;
		private DevComponents.DotNetBar.DockSite barLeftDockSite;
		private DevComponents.DotNetBar.DockSite barRightDockSite;
		private DevComponents.DotNetBar.DockSite barTopDockSite;
		private DevComponents.DotNetBar.DockSite dockSite1;
		private DevComponents.DotNetBar.DockSite dockSite2;
		private DevComponents.DotNetBar.DockSite dockSite3;
		private DevComponents.DotNetBar.Bar bar_menu;
		private DevComponents.DotNetBar.ButtonItem topTextItem;
		private DevComponents.DotNetBar.ButtonItem bKerningSubmenu;
		private DevComponents.DotNetBar.ButtonItem bNoKern;
		private DevComponents.DotNetBar.ButtonItem bTightenKern;
		private DevComponents.DotNetBar.ButtonItem bLoosenKern;
		private DevComponents.DotNetBar.ControlContainerItem containerKernSlider;
		private DevComponents.DotNetBar.ButtonItem ButtonItem5;
		private DevComponents.DotNetBar.ButtonItem bOnBaseline;
		private DevComponents.DotNetBar.ButtonItem bRaiseBaseline;
		private DevComponents.DotNetBar.ButtonItem bLowerBaseline;
		private DevComponents.DotNetBar.ControlContainerItem containerBaseLine;
		private DevComponents.DotNetBar.ButtonItem bSmaller;
		private DevComponents.DotNetBar.ButtonItem bBigger;
		private DevComponents.DotNetBar.ButtonItem bFontPanel;
		private DevComponents.DotNetBar.ButtonItem bCopyStyle;
		private DevComponents.DotNetBar.ButtonItem bPasteStyle;
		private DevComponents.DotNetBar.ButtonItem bInsertPic;
		private DevComponents.DotNetBar.ButtonItem butLink;
		private DevComponents.DotNetBar.ButtonItem butRemoveLink;
		private DevComponents.DotNetBar.Bar bar_format;
		private DevComponents.DotNetBar.ComboBoxItem comboFont;
		private DevComponents.DotNetBar.ComboBoxItem comboFontSize;
		private DevComponents.DotNetBar.ButtonItem bBold;
		private DevComponents.DotNetBar.ButtonItem bItalic;
		private DevComponents.DotNetBar.ButtonItem bTopUnderline;
		private DevComponents.DotNetBar.ButtonItem bNoUnderLine;
		private DevComponents.DotNetBar.ButtonItem bUnderline;
		private DevComponents.DotNetBar.ButtonItem bTwoUnderLine;
		private DevComponents.DotNetBar.ButtonItem bUnderlineColor;
		private DevComponents.DotNetBar.ButtonItem bTopStrikethrough;
		private DevComponents.DotNetBar.ButtonItem bStrikethroughNone;
		private DevComponents.DotNetBar.ButtonItem bStrikethrough;
		private DevComponents.DotNetBar.ButtonItem bStrikethrough2;
		private DevComponents.DotNetBar.ButtonItem bStrikethroughColor;
		private DevComponents.DotNetBar.ButtonItem bTextColor;
		private DevComponents.DotNetBar.ButtonItem bLeftAlignment;
		private DevComponents.DotNetBar.ButtonItem bCenterAlign;
		private DevComponents.DotNetBar.ButtonItem bRightAlign;
		private DevComponents.DotNetBar.DockSite dockSite4;
		private DevComponents.DotNetBar.ButtonItem buttonTextDirection;

		public UserTextView()
		{
			// The dock sites must exist before the text view is added.
			InitializeComponent();
			textView = new TextView();
            textView.Dock = DockStyle.Fill;
            textView.Parent = this;
            // WinForms docks controls in reverse z-order, so bringing the view to the front docks
            // it last and lets it fill only the space the dock sites leave.
            textView.BringToFront();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			// Built here rather than in the constructor, so the text view and bars are fully set
			// up first.
			editManager = new EditManager(textView, dotNetBarManager1);
		}

		public TextView TextView
		{
			set
			{
				// The manager is switched to the new control before the field is replaced.
				this.editManager.Control = value;
				this.textView = value;
			}
			get
			{
				return this.textView;
			}
		}


		/// <summary>
		/// Copies rich edit control formatting menus and short cuts to outside menus
		/// </summary>
		/// <param name="textMenu">Text menu. Null to not copy</param>
		/// <param name="formatToolBar">Formatting toolbar. Null to not copy</param>
		public static void BuildEditMenu(DevComponents.DotNetBar.BaseItem textMenu, DevComponents.DotNetBar.Bar formatToolBar)
		{
			// The temporary form is disposed as soon as the copy ends, along with its bar manager.
			using (UserTextView utv = new UserTextView())
			{
				utv.CopyEditMenu(textMenu, formatToolBar);
			}
		}

		void CopyEditMenu(DevComponents.DotNetBar.BaseItem textMenu, DevComponents.DotNetBar.Bar formatToolBar)
		{
			// With nothing to copy, the method returns before any window handle is created.
			if ((textMenu == null) && (formatToolBar == null))
				return;
			// The form is never shown, so its handle is forced into existence here before items
			// are read from the bar manager.
			this.CreateHandle();
			if (textMenu != null)
				BarManager.Copy(dotNetBarManager1.GetItem("topTextItem"), textMenu);
			if (formatToolBar!=null)
				BarManager.Copy(dotNetBarManager1.Bars["bar_format"], formatToolBar);
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The container holds dotNetBarManager1, because the manager was constructed with
				// it, so disposing the container also disposes the bar manager.
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserTextView));
            this.dotNetBarManager1 = new DevComponents.DotNetBar.DotNetBarManager(this.components);
            this.barBottomDockSite = new DevComponents.DotNetBar.DockSite();
            this.barLeftDockSite = new DevComponents.DotNetBar.DockSite();
            this.barRightDockSite = new DevComponents.DotNetBar.DockSite();
            this.dockSite4 = new DevComponents.DotNetBar.DockSite();
            this.dockSite1 = new DevComponents.DotNetBar.DockSite();
            this.dockSite2 = new DevComponents.DotNetBar.DockSite();
            this.dockSite3 = new DevComponents.DotNetBar.DockSite();
            this.bar_menu = new DevComponents.DotNetBar.Bar();
            this.topTextItem = new DevComponents.DotNetBar.ButtonItem();
            this.bKerningSubmenu = new DevComponents.DotNetBar.ButtonItem();
            this.bNoKern = new DevComponents.DotNetBar.ButtonItem();
            this.bTightenKern = new DevComponents.DotNetBar.ButtonItem();
            this.bLoosenKern = new DevComponents.DotNetBar.ButtonItem();
            this.containerKernSlider = new DevComponents.DotNetBar.ControlContainerItem();
            this.ButtonItem5 = new DevComponents.DotNetBar.ButtonItem();
            this.bOnBaseline = new DevComponents.DotNetBar.ButtonItem();
            this.bRaiseBaseline = new DevComponents.DotNetBar.ButtonItem();
            this.bLowerBaseline = new DevComponents.DotNetBar.ButtonItem();
            this.containerBaseLine = new DevComponents.DotNetBar.ControlContainerItem();
            this.bSmaller = new DevComponents.DotNetBar.ButtonItem();
            this.bBigger = new DevComponents.DotNetBar.ButtonItem();
            this.bFontPanel = new DevComponents.DotNetBar.ButtonItem();
            this.bCopyStyle = new DevComponents.DotNetBar.ButtonItem();
            this.bPasteStyle = new DevComponents.DotNetBar.ButtonItem();
            this.bInsertPic = new DevComponents.DotNetBar.ButtonItem();
            this.butLink = new DevComponents.DotNetBar.ButtonItem();
            this.butRemoveLink = new DevComponents.DotNetBar.ButtonItem();
            this.bar_format = new DevComponents.DotNetBar.Bar();
            this.comboFont = new DevComponents.DotNetBar.ComboBoxItem();
            this.comboFontSize = new DevComponents.DotNetBar.ComboBoxItem();
            this.bBold = new DevComponents.DotNetBar.ButtonItem();
            this.bItalic = new DevComponents.DotNetBar.ButtonItem();
            this.bTopUnderline = new DevComponents.DotNetBar.ButtonItem();
            this.bNoUnderLine = new DevComponents.DotNetBar.ButtonItem();
            this.bUnderline = new DevComponents.DotNetBar.ButtonItem();
            this.bTwoUnderLine = new DevComponents.DotNetBar.ButtonItem();
            this.bUnderlineColor = new DevComponents.DotNetBar.ButtonItem();
            this.bTopStrikethrough = new DevComponents.DotNetBar.ButtonItem();
            this.bStrikethroughNone = new DevComponents.DotNetBar.ButtonItem();
            this.bStrikethrough = new DevComponents.DotNetBar.ButtonItem();
            this.bStrikethrough2 = new DevComponents.DotNetBar.ButtonItem();
            this.bStrikethroughColor = new DevComponents.DotNetBar.ButtonItem();
            this.bTextColor = new DevComponents.DotNetBar.ButtonItem();
            this.bLeftAlignment = new DevComponents.DotNetBar.ButtonItem();
            this.bCenterAlign = new DevComponents.DotNetBar.ButtonItem();
            this.bRightAlign = new DevComponents.DotNetBar.ButtonItem();
            this.buttonTextDirection = new DevComponents.DotNetBar.ButtonItem();
            this.barTopDockSite = new DevComponents.DotNetBar.DockSite();
            this.dockSite3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bar_menu)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bar_format)).BeginInit();
            this.SuspendLayout();
            // 
            // dotNetBarManager1
            // 
            this.dotNetBarManager1.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.F1);
            this.dotNetBarManager1.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlC);
            this.dotNetBarManager1.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlA);
            this.dotNetBarManager1.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlV);
            this.dotNetBarManager1.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlX);
            this.dotNetBarManager1.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlZ);
            this.dotNetBarManager1.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlY);
            this.dotNetBarManager1.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.Del);
            this.dotNetBarManager1.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.Ins);
            this.dotNetBarManager1.BottomDockSite = this.barBottomDockSite;
            this.dotNetBarManager1.DefinitionName = "";
            this.dotNetBarManager1.LeftDockSite = this.barLeftDockSite;
            this.dotNetBarManager1.LicenseKey = "YOUR-DOTNETBAR-LICENSE-KEY";
            this.dotNetBarManager1.ParentForm = this;
            this.dotNetBarManager1.RightDockSite = this.barRightDockSite;
            this.dotNetBarManager1.Style = DevComponents.DotNetBar.eDotNetBarStyle.VS2005;
            this.dotNetBarManager1.ThemeAware = true;
            this.dotNetBarManager1.ToolbarBottomDockSite = this.dockSite4;
            this.dotNetBarManager1.ToolbarLeftDockSite = this.dockSite1;
            this.dotNetBarManager1.ToolbarRightDockSite = this.dockSite2;
            this.dotNetBarManager1.ToolbarTopDockSite = this.dockSite3;
            this.dotNetBarManager1.TopDockSite = this.barTopDockSite;
            // 
            // barBottomDockSite
            // 
            this.barBottomDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
            this.barBottomDockSite.DocumentDockContainer = new DevComponents.DotNetBar.DocumentDockContainer();
            this.barBottomDockSite.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barBottomDockSite.Location = new System.Drawing.Point(0, 418);
            this.barBottomDockSite.Name = "barBottomDockSite";
            this.barBottomDockSite.Size = new System.Drawing.Size(560, 0);
            this.barBottomDockSite.TabIndex = 3;
            this.barBottomDockSite.TabStop = false;
            // 
            // barLeftDockSite
            // 
            this.barLeftDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
            this.barLeftDockSite.DocumentDockContainer = new DevComponents.DotNetBar.DocumentDockContainer();
            this.barLeftDockSite.Dock = System.Windows.Forms.DockStyle.Left;
            this.barLeftDockSite.Location = new System.Drawing.Point(0, 53);
            this.barLeftDockSite.Name = "barLeftDockSite";
            this.barLeftDockSite.Size = new System.Drawing.Size(0, 365);
            this.barLeftDockSite.TabIndex = 0;
            this.barLeftDockSite.TabStop = false;
            // 
            // barRightDockSite
            // 
            this.barRightDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
            this.barRightDockSite.DocumentDockContainer = new DevComponents.DotNetBar.DocumentDockContainer();
            this.barRightDockSite.Dock = System.Windows.Forms.DockStyle.Right;
            this.barRightDockSite.Location = new System.Drawing.Point(560, 53);
            this.barRightDockSite.Name = "barRightDockSite";
            this.barRightDockSite.Size = new System.Drawing.Size(0, 365);
            this.barRightDockSite.TabIndex = 1;
            this.barRightDockSite.TabStop = false;
            // 
            // dockSite4
            // 
            this.dockSite4.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
            this.dockSite4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.dockSite4.Location = new System.Drawing.Point(0, 418);
            this.dockSite4.Name = "dockSite4";
            this.dockSite4.Size = new System.Drawing.Size(560, 0);
            this.dockSite4.TabIndex = 7;
            this.dockSite4.TabStop = false;
            // 
            // dockSite1
            // 
            this.dockSite1.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
            this.dockSite1.Dock = System.Windows.Forms.DockStyle.Left;
            this.dockSite1.Location = new System.Drawing.Point(0, 53);
            this.dockSite1.Name = "dockSite1";
            this.dockSite1.Size = new System.Drawing.Size(0, 365);
            this.dockSite1.TabIndex = 4;
            this.dockSite1.TabStop = false;
            // 
            // dockSite2
            // 
            this.dockSite2.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
            this.dockSite2.Dock = System.Windows.Forms.DockStyle.Right;
            this.dockSite2.Location = new System.Drawing.Point(560, 53);
            this.dockSite2.Name = "dockSite2";
            this.dockSite2.Size = new System.Drawing.Size(0, 365);
            this.dockSite2.TabIndex = 5;
            this.dockSite2.TabStop = false;
            // 
            // dockSite3
            // 
            this.dockSite3.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
            this.dockSite3.Controls.Add(this.bar_menu);
            this.dockSite3.Controls.Add(this.bar_format);
            this.dockSite3.Dock = System.Windows.Forms.DockStyle.Top;
            this.dockSite3.Location = new System.Drawing.Point(0, 0);
            this.dockSite3.Name = "dockSite3";
            this.dockSite3.Size = new System.Drawing.Size(560, 53);
            this.dockSite3.TabIndex = 6;
            this.dockSite3.TabStop = false;
            // 
            // bar_menu
            // 
            this.bar_menu.AccessibleDescription = "DotNetBar Bar (bar_menu)";
            this.bar_menu.AccessibleName = "DotNetBar Bar";
            this.bar_menu.AccessibleRole = System.Windows.Forms.AccessibleRole.MenuBar;
            this.bar_menu.DockSide = DevComponents.DotNetBar.eDockSide.Top;
            this.bar_menu.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.topTextItem});
            this.bar_menu.Location = new System.Drawing.Point(0, 0);
            this.bar_menu.MenuBar = true;
            this.bar_menu.Name = "bar_menu";
            this.bar_menu.Size = new System.Drawing.Size(560, 24);
            this.bar_menu.Stretch = true;
            this.bar_menu.Style = DevComponents.DotNetBar.eDotNetBarStyle.VS2005;
            this.bar_menu.TabIndex = 0;
            this.bar_menu.TabStop = false;
            this.bar_menu.Text = "Main Menu";
            this.bar_menu.ThemeAware = true;
            // 
            // topTextItem
            // 
            this.topTextItem.Category = "Menus";
            this.topTextItem.GlobalName = "topTextItem";
            this.topTextItem.Name = "topTextItem";
            this.topTextItem.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.bKerningSubmenu,
            this.ButtonItem5,
            this.bSmaller,
            this.bBigger,
            this.bFontPanel,
            this.bCopyStyle,
            this.bPasteStyle,
            this.bInsertPic,
            this.butLink,
            this.butRemoveLink});
            this.topTextItem.Text = "Text";
            this.topTextItem.ThemeAware = true;
            // 
            // bKerningSubmenu
            // 
            this.bKerningSubmenu.Category = "Text";
            this.bKerningSubmenu.GlobalName = "bKerningSubmenu";
            this.bKerningSubmenu.Name = "bKerningSubmenu";
            this.bKerningSubmenu.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.bNoKern,
            this.bTightenKern,
            this.bLoosenKern,
            this.containerKernSlider});
            this.bKerningSubmenu.Text = "Kern";
            this.bKerningSubmenu.ThemeAware = true;
            // 
            // bNoKern
            // 
            this.bNoKern.GlobalName = "bNoKern";
            this.bNoKern.Name = "bNoKern";
            this.bNoKern.Text = "Use None";
            this.bNoKern.ThemeAware = true;
            // 
            // bTightenKern
            // 
            this.bTightenKern.GlobalName = "bTightenKern";
            this.bTightenKern.Name = "bTightenKern";
            this.bTightenKern.Text = "Tighten";
            this.bTightenKern.ThemeAware = true;
            // 
            // bLoosenKern
            // 
            this.bLoosenKern.GlobalName = "bLoosenKern";
            this.bLoosenKern.Name = "bLoosenKern";
            this.bLoosenKern.Text = "Loosen";
            this.bLoosenKern.ThemeAware = true;
            // 
            // containerKernSlider
            // 
            this.containerKernSlider.AllowItemResize = true;
            this.containerKernSlider.Control = null;
            this.containerKernSlider.GlobalName = "containerKernSlider";
            this.containerKernSlider.MenuVisibility = DevComponents.DotNetBar.eMenuVisibility.VisibleAlways;
            this.containerKernSlider.Name = "containerKernSlider";
            this.containerKernSlider.ThemeAware = true;
            // 
            // ButtonItem5
            // 
            this.ButtonItem5.Category = "Text";
            this.ButtonItem5.GlobalName = "ButtonItem5";
            this.ButtonItem5.Name = "ButtonItem5";
            this.ButtonItem5.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.bOnBaseline,
            this.bRaiseBaseline,
            this.bLowerBaseline,
            this.containerBaseLine});
            this.ButtonItem5.Text = "Baseline";
            this.ButtonItem5.ThemeAware = true;
            // 
            // bOnBaseline
            // 
            this.bOnBaseline.GlobalName = "bOnBaseline";
            this.bOnBaseline.Name = "bOnBaseline";
            this.bOnBaseline.Text = "Default";
            this.bOnBaseline.ThemeAware = true;
            // 
            // bRaiseBaseline
            // 
            this.bRaiseBaseline.GlobalName = "bRaiseBaseline";
            this.bRaiseBaseline.Name = "bRaiseBaseline";
            this.bRaiseBaseline.Text = "Raise";
            this.bRaiseBaseline.ThemeAware = true;
            // 
            // bLowerBaseline
            // 
            this.bLowerBaseline.GlobalName = "bLowerBaseline";
            this.bLowerBaseline.Name = "bLowerBaseline";
            this.bLowerBaseline.Text = "Lower";
            this.bLowerBaseline.ThemeAware = true;
            // 
            // containerBaseLine
            // 
            this.containerBaseLine.AllowItemResize = true;
            this.containerBaseLine.Control = null;
            this.containerBaseLine.GlobalName = "containerBaseLine";
            this.containerBaseLine.MenuVisibility = DevComponents.DotNetBar.eMenuVisibility.VisibleAlways;
            this.containerBaseLine.Name = "containerBaseLine";
            this.containerBaseLine.ThemeAware = true;
            // 
            // bSmaller
            // 
            this.bSmaller.AlternateShortCutText = "Ctrl+ -";
            this.bSmaller.Category = "Text";
            this.bSmaller.GlobalName = "bSmaller";
            this.bSmaller.Name = "bSmaller";
            this.bSmaller.Text = "Smaller";
            this.bSmaller.ThemeAware = true;
            // 
            // bBigger
            // 
            this.bBigger.AlternateShortCutText = "Ctrl+ +";
            this.bBigger.Category = "Text";
            this.bBigger.GlobalName = "bBigger";
            this.bBigger.Name = "bBigger";
            this.bBigger.Text = "Bigger";
            this.bBigger.ThemeAware = true;
            // 
            // bFontPanel
            // 
            this.bFontPanel.Category = "Text";
            this.bFontPanel.GlobalName = "bFontPanel";
            this.bFontPanel.Name = "bFontPanel";
            this.bFontPanel.Text = "Show Fonts";
            this.bFontPanel.ThemeAware = true;
            // 
            // bCopyStyle
            // 
            this.bCopyStyle.BeginGroup = true;
            this.bCopyStyle.Category = "Edit";
            this.bCopyStyle.GlobalName = "bCopyStyle";
            this.bCopyStyle.Name = "bCopyStyle";
            this.bCopyStyle.Shortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlShiftC);
            this.bCopyStyle.Text = "Copy Font";
            this.bCopyStyle.ThemeAware = true;
            // 
            // bPasteStyle
            // 
            this.bPasteStyle.Category = "Edit";
            this.bPasteStyle.GlobalName = "bPasteStyle";
            this.bPasteStyle.Name = "bPasteStyle";
            this.bPasteStyle.Shortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlShiftV);
            this.bPasteStyle.Text = "Paste Font";
            this.bPasteStyle.ThemeAware = true;
            // 
            // bInsertPic
            // 
            this.bInsertPic.BeginGroup = true;
            this.bInsertPic.Category = "Text";
            this.bInsertPic.GlobalName = "bInsertPic";
            this.bInsertPic.Name = "bInsertPic";
            this.bInsertPic.Shortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlIns);
            this.bInsertPic.Text = "Insert Picture";
            this.bInsertPic.ThemeAware = true;
            // 
            // butLink
            // 
            this.butLink.GlobalName = "butLink";
            this.butLink.Name = "butLink";
            this.butLink.Shortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlL);
            this.butLink.Text = "Edit Hyperlink";
            this.butLink.ThemeAware = true;
            // 
            // butRemoveLink
            // 
            this.butRemoveLink.GlobalName = "butRemoveLink";
            this.butRemoveLink.Name = "butRemoveLink";
            this.butRemoveLink.Shortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlShiftL);
            this.butRemoveLink.Text = "Remove Hyperlink";
            this.butRemoveLink.ThemeAware = true;
            // 
            // bar_format
            // 
            this.bar_format.AccessibleDescription = "My Bar (bar_format)";
            this.bar_format.AccessibleName = "My Bar";
            this.bar_format.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolBar;
            this.bar_format.DockLine = 1;
            this.bar_format.DockSide = DevComponents.DotNetBar.eDockSide.Top;
            this.bar_format.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.comboFont,
            this.comboFontSize,
            this.bBold,
            this.bItalic,
            this.bTopUnderline,
            this.bTopStrikethrough,
            this.bTextColor,
            this.bLeftAlignment,
            this.bCenterAlign,
            this.bRightAlign,
            this.buttonTextDirection});
            this.bar_format.Location = new System.Drawing.Point(0, 25);
            this.bar_format.Name = "bar_format";
            this.bar_format.Size = new System.Drawing.Size(442, 28);
            this.bar_format.Style = DevComponents.DotNetBar.eDotNetBarStyle.VS2005;
            this.bar_format.TabIndex = 1;
            this.bar_format.TabStop = false;
            this.bar_format.Text = "My Bar";
            this.bar_format.ThemeAware = true;
            // 
            // comboFont
            // 
            this.comboFont.Category = "Text";
            this.comboFont.ComboWidth = 100;
            this.comboFont.GlobalName = "comboFont";
            this.comboFont.ItemHeight = 14;
            this.comboFont.Name = "comboFont";
            this.comboFont.ThemeAware = true;
            this.comboFont.Tooltip = "Current Font";
            // 
            // comboFontSize
            // 
            this.comboFontSize.Category = "Text";
            this.comboFontSize.ComboWidth = 50;
            this.comboFontSize.GlobalName = "comboFontSize";
            this.comboFontSize.ItemHeight = 14;
            this.comboFontSize.Name = "comboFontSize";
            this.comboFontSize.ThemeAware = true;
            this.comboFontSize.Tooltip = "Current Text Size";
            // 
            // bBold
            // 
            this.bBold.Category = "Text";
            this.bBold.GlobalName = "bBold";
            this.bBold.Image = ((System.Drawing.Image)(resources.GetObject("bBold.Image")));
            this.bBold.Name = "bBold";
            this.bBold.Shortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlB);
            this.bBold.Text = "Bold";
            this.bBold.ThemeAware = true;
            this.bBold.Tooltip = "Bold";
            // 
            // bItalic
            // 
            this.bItalic.Category = "Text";
            this.bItalic.GlobalName = "bItalic";
            this.bItalic.Image = ((System.Drawing.Image)(resources.GetObject("bItalic.Image")));
            this.bItalic.Name = "bItalic";
            this.bItalic.Shortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlI);
            this.bItalic.Text = "Italic";
            this.bItalic.ThemeAware = true;
            this.bItalic.Tooltip = "Italic";
            // 
            // bTopUnderline
            // 
            this.bTopUnderline.AlternateShortCutText = "Ctrl+U";
            this.bTopUnderline.Category = "Text";
            this.bTopUnderline.GlobalName = "bTopUnderline";
            this.bTopUnderline.Image = ((System.Drawing.Image)(resources.GetObject("bTopUnderline.Image")));
            this.bTopUnderline.Name = "bTopUnderline";
            this.bTopUnderline.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.bNoUnderLine,
            this.bUnderline,
            this.bTwoUnderLine,
            this.bUnderlineColor});
            this.bTopUnderline.Text = "Underline";
            this.bTopUnderline.ThemeAware = true;
            this.bTopUnderline.Tooltip = "Underline";
            // 
            // bNoUnderLine
            // 
            this.bNoUnderLine.GlobalName = "bNoUnderLine";
            this.bNoUnderLine.Image = ((System.Drawing.Image)(resources.GetObject("bNoUnderLine.Image")));
            this.bNoUnderLine.Name = "bNoUnderLine";
            this.bNoUnderLine.Text = "None";
            this.bNoUnderLine.ThemeAware = true;
            // 
            // bUnderline
            // 
            this.bUnderline.GlobalName = "bUnderline";
            this.bUnderline.Image = ((System.Drawing.Image)(resources.GetObject("bUnderline.Image")));
            this.bUnderline.Name = "bUnderline";
            this.bUnderline.Text = "Single";
            this.bUnderline.ThemeAware = true;
            this.bUnderline.Tooltip = "Underline";
            // 
            // bTwoUnderLine
            // 
            this.bTwoUnderLine.GlobalName = "bTwoUnderLine";
            this.bTwoUnderLine.Image = ((System.Drawing.Image)(resources.GetObject("bTwoUnderLine.Image")));
            this.bTwoUnderLine.Name = "bTwoUnderLine";
            this.bTwoUnderLine.Text = "Double";
            this.bTwoUnderLine.ThemeAware = true;
            // 
            // bUnderlineColor
            // 
            this.bUnderlineColor.GlobalName = "bUnderlineColor";
            this.bUnderlineColor.Name = "bUnderlineColor";
            this.bUnderlineColor.PopupType = DevComponents.DotNetBar.ePopupType.Container;
            this.bUnderlineColor.Text = "Color";
            this.bUnderlineColor.ThemeAware = true;
            // 
            // bTopStrikethrough
            // 
            this.bTopStrikethrough.Category = "Text";
            this.bTopStrikethrough.GlobalName = "bTopStrikethrough";
            this.bTopStrikethrough.Image = ((System.Drawing.Image)(resources.GetObject("bTopStrikethrough.Image")));
            this.bTopStrikethrough.Name = "bTopStrikethrough";
            this.bTopStrikethrough.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.bStrikethroughNone,
            this.bStrikethrough,
            this.bStrikethrough2,
            this.bStrikethroughColor});
            this.bTopStrikethrough.Text = "Strikethrough";
            this.bTopStrikethrough.ThemeAware = true;
            this.bTopStrikethrough.Tooltip = "Strikethrough";
            // 
            // bStrikethroughNone
            // 
            this.bStrikethroughNone.GlobalName = "bStrikethroughNone";
            this.bStrikethroughNone.Image = ((System.Drawing.Image)(resources.GetObject("bStrikethroughNone.Image")));
            this.bStrikethroughNone.Name = "bStrikethroughNone";
            this.bStrikethroughNone.Text = "None";
            this.bStrikethroughNone.ThemeAware = true;
            // 
            // bStrikethrough
            // 
            this.bStrikethrough.GlobalName = "bStrikethrough";
            this.bStrikethrough.Image = ((System.Drawing.Image)(resources.GetObject("bStrikethrough.Image")));
            this.bStrikethrough.Name = "bStrikethrough";
            this.bStrikethrough.Text = "Single";
            this.bStrikethrough.ThemeAware = true;
            // 
            // bStrikethrough2
            // 
            this.bStrikethrough2.GlobalName = "bStrikethrough2";
            this.bStrikethrough2.Image = ((System.Drawing.Image)(resources.GetObject("bStrikethrough2.Image")));
            this.bStrikethrough2.Name = "bStrikethrough2";
            this.bStrikethrough2.Text = "Double";
            this.bStrikethrough2.ThemeAware = true;
            // 
            // bStrikethroughColor
            // 
            this.bStrikethroughColor.GlobalName = "bStrikethroughColor";
            this.bStrikethroughColor.Name = "bStrikethroughColor";
            this.bStrikethroughColor.PopupType = DevComponents.DotNetBar.ePopupType.Container;
            this.bStrikethroughColor.Text = "Color";
            this.bStrikethroughColor.ThemeAware = true;
            // 
            // bTextColor
            // 
            this.bTextColor.Category = "Text";
            this.bTextColor.GlobalName = "bTextColor";
            this.bTextColor.Image = ((System.Drawing.Image)(resources.GetObject("bTextColor.Image")));
            this.bTextColor.Name = "bTextColor";
            this.bTextColor.PopupType = DevComponents.DotNetBar.ePopupType.Container;
            this.bTextColor.Text = "Text Color";
            this.bTextColor.ThemeAware = true;
            this.bTextColor.Tooltip = "Text Color";
            // 
            // bLeftAlignment
            // 
            this.bLeftAlignment.Category = "Text";
            this.bLeftAlignment.GlobalName = "bLeftAlignment";
            this.bLeftAlignment.Image = ((System.Drawing.Image)(resources.GetObject("bLeftAlignment.Image")));
            this.bLeftAlignment.Name = "bLeftAlignment";
            this.bLeftAlignment.Text = "Left Alignment";
            this.bLeftAlignment.ThemeAware = true;
            this.bLeftAlignment.Tooltip = "Left Alignment";
            // 
            // bCenterAlign
            // 
            this.bCenterAlign.Category = "Text";
            this.bCenterAlign.GlobalName = "bCenterAlign";
            this.bCenterAlign.Image = ((System.Drawing.Image)(resources.GetObject("bCenterAlign.Image")));
            this.bCenterAlign.Name = "bCenterAlign";
            this.bCenterAlign.Text = "Center Alignment";
            this.bCenterAlign.ThemeAware = true;
            this.bCenterAlign.Tooltip = "Center Alignment";
            // 
            // bRightAlign
            // 
            this.bRightAlign.Category = "Text";
            this.bRightAlign.GlobalName = "bRightAlign";
            this.bRightAlign.Image = ((System.Drawing.Image)(resources.GetObject("bRightAlign.Image")));
            this.bRightAlign.Name = "bRightAlign";
            this.bRightAlign.Text = "Right Alignment";
            this.bRightAlign.ThemeAware = true;
            this.bRightAlign.Tooltip = "Right Alignment";
            // 
            // buttonTextDirection
            // 
            this.buttonTextDirection.Image = global::NRichEdit.Properties.Resources.LTR;
            this.buttonTextDirection.Name = "buttonTextDirection";
            this.buttonTextDirection.PopupType = DevComponents.DotNetBar.ePopupType.Container;
            this.buttonTextDirection.Text = "Text Direction";
            this.buttonTextDirection.ThemeAware = true;
            // 
            // barTopDockSite
            // 
            this.barTopDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
            this.barTopDockSite.DocumentDockContainer = new DevComponents.DotNetBar.DocumentDockContainer();
            this.barTopDockSite.Dock = System.Windows.Forms.DockStyle.Top;
            this.barTopDockSite.Location = new System.Drawing.Point(0, 53);
            this.barTopDockSite.Name = "barTopDockSite";
            this.barTopDockSite.Size = new System.Drawing.Size(560, 0);
            this.barTopDockSite.TabIndex = 2;
            this.barTopDockSite.TabStop = false;
            // 
            // UserTextView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(560, 418);
            this.Controls.Add(this.barLeftDockSite);
            this.Controls.Add(this.barRightDockSite);
            this.Controls.Add(this.barTopDockSite);
            this.Controls.Add(this.barBottomDockSite);
            this.Controls.Add(this.dockSite1);
            this.Controls.Add(this.dockSite2);
            this.Controls.Add(this.dockSite3);
            this.Controls.Add(this.dockSite4);
            this.Name = "UserTextView";
            this.MinimumSize = new System.Drawing.Size(308, 302);
            this.dockSite3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.bar_menu)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bar_format)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion
	}
}
