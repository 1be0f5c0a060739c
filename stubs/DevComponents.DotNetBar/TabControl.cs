// Stand-in for DevComponents DotNetBar, written for this project from its callers (PowerGui ColorSliders).
// TabControl: a TabStrip of tab headers over the panels; clicking a header shows that tab's panel.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	public class TabControl : Control, ISupportInitialize
	{
		readonly TabStrip strip;
		int selectedIndex;
		Font selectedTabFont;

		public TabControl()
		{
			Tabs = new TabsCollection(this);
			strip = new TabStrip(this);
			Controls.Add(strip);
		}

		public TabsCollection Tabs { get; private set; }
		/// <summary>
		/// In this stub, CanReorderTabs, Style and TabLayoutType are only stored. Nothing reads
		/// them, so tabs cannot be dragged into a new order and the strip always paints the same
		/// plain headers in one row. In DotNetBar, CanReorderTabs lets the user drag tabs to
		/// reorder them, and Style sets how the strip is drawn.
		/// </summary>
		public bool CanReorderTabs { get; set; }
		public eTabStripStyle Style { get; set; }
		public eTabLayoutType TabLayoutType { get; set; }

		/// <summary>The font of the selected tab's header.</summary>
		public Font SelectedTabFont
		{
			get { return selectedTabFont; }
			set { selectedTabFont = value; UpdateTabs(); }
		}

		public int SelectedTabIndex
		{
			get { return selectedIndex; }
			set
			{
				if (selectedIndex == value) return;
				selectedIndex = value;
				UpdateTabs();
				if (SelectedTabChanged != null)
					SelectedTabChanged(this, new TabStripTabChangedEventArgs(SelectedTab));
			}
		}

		internal TabItem SelectedTab
		{
			get { return selectedIndex >= 0 && selectedIndex < Tabs.Count ? Tabs[selectedIndex] : null; }
		}

		public event TabStrip.SelectedTabChangedEventHandler SelectedTabChanged;

		/// <summary>Shows the selected tab's panel only, and redraws the headers.</summary>
		internal void UpdateTabs()
		{
			for (int i = 0; i < Tabs.Count; i++)
				if (Tabs[i].AttachedControl != null)
					Tabs[i].AttachedControl.Visible = i == selectedIndex;
			TabControlPanel shown = SelectedTab != null ? SelectedTab.AttachedControl : null;
			if (shown != null) shown.BringToFront();
			strip.Invalidate();
			PerformLayout();
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			int h = strip.HeaderHeight;
			strip.SetBounds(0, 0, Width, h);
			foreach (Control c in Controls)
				if (c is TabControlPanel) c.SetBounds(0, h, Width, Math.Max(0, Height - h));
		}

		/// <summary>Lays the strip out once shown, for sizes set while layout was suspended.</summary>
		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			PerformLayout();
		}

		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			UpdateTabs();
		}

		/// <summary>
		/// BeginInit does nothing here. The panels are shown or hidden at once as tabs and panels
		/// are added during initialisation, and EndInit only repeats that update.
		/// </summary>
		public void BeginInit() { }
		public void EndInit() { UpdateTabs(); }
	}

	/// <summary>The row of tab headers of a TabControl.</summary>
	public class TabStrip : Control
	{
		public delegate void SelectedTabChangedEventHandler(object sender, TabStripTabChangedEventArgs e);

		readonly TabControl owner;

		internal TabStrip(TabControl owner)
		{
			this.owner = owner;
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
		}

		internal int HeaderHeight
		{
			get { return Font.Height + 8; }
		}

		Font TabFont(int i)
		{
			return i == owner.SelectedTabIndex && owner.SelectedTabFont != null ? owner.SelectedTabFont : Font;
		}

		Rectangle TabBounds(int i)
		{
			int x = 0;
			for (int j = 0; j < i; j++) x += TabWidth(j);
			return new Rectangle(x, 0, TabWidth(i), HeaderHeight);
		}

		int TabWidth(int i)
		{
			return TextRenderer.MeasureText(owner.Tabs[i].Text ?? "", TabFont(i)).Width + 16;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(owner.BackColor);
			for (int i = 0; i < owner.Tabs.Count; i++)
			{
				Rectangle r = TabBounds(i);
				bool selected = i == owner.SelectedTabIndex;
				using (Brush b = new SolidBrush(selected ? SystemColors.Window : SystemColors.Control))
					e.Graphics.FillRectangle(b, r);
				e.Graphics.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - (selected ? 0 : 1));
				TextRenderer.DrawText(e.Graphics, owner.Tabs[i].Text ?? "", TabFont(i), r, ForeColor,
					TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			for (int i = 0; i < owner.Tabs.Count; i++)
				if (TabBounds(i).Contains(e.Location)) owner.SelectedTabIndex = i;
		}
	}

	public class TabStripTabChangedEventArgs : EventArgs
	{
		public TabStripTabChangedEventArgs(TabItem newTab)
		{
			NewTab = newTab;
		}

		public TabItem NewTab { get; private set; }
	}

	public class TabsCollection : Collection<TabItem>
	{
		readonly TabControl owner;

		internal TabsCollection(TabControl owner)
		{
			this.owner = owner;
		}

		protected override void InsertItem(int index, TabItem item)
		{
			base.InsertItem(index, item);
			item.Owner = owner;
			owner.UpdateTabs();
		}

		protected override void RemoveItem(int index)
		{
			this[index].Owner = null;
			base.RemoveItem(index);
			owner.UpdateTabs();
		}

		protected override void SetItem(int index, TabItem item)
		{
			RemoveItem(index);
			InsertItem(index, item);
		}

		protected override void ClearItems()
		{
			while (Count > 0) RemoveItem(Count - 1);
		}
	}

	/// <summary>A tab: its header text and the panel it shows.</summary>
	public class TabItem : Component
	{
		string name, text = "";
		TabControlPanel attachedControl;
		internal TabControl Owner;

		public TabItem(IContainer container)
		{
			if (container != null) container.Add(this);
		}

		public string Name
		{
			get { return string.IsNullOrEmpty(name) && Site != null ? Site.Name : name; }
			set { name = value; }
		}

		public string Text
		{
			get { return text; }
			set
			{
				text = value ?? "";
				if (Owner != null) Owner.UpdateTabs();
			}
		}

		public TabControlPanel AttachedControl
		{
			get { return attachedControl; }
			set
			{
				attachedControl = value;
				if (value != null && value.TabItem != this) value.TabItem = this;
				if (Owner != null) Owner.UpdateTabs();
			}
		}
	}

	/// <summary>A tab's page, painted after its Style.</summary>
	public class TabControlPanel : Panel
	{
		TabItem tabItem;

		public TabControlPanel()
		{
			Style = new ItemStyle();
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		public ItemStyle Style { get; private set; }

		public TabItem TabItem
		{
			get { return tabItem; }
			set
			{
				tabItem = value;
				if (value != null && value.AttachedControl != this) value.AttachedControl = this;
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			Rectangle r = ClientRectangle;
			Color c1 = Style.BackColor1.Color, c2 = Style.BackColor2.Color;
			if (c1.IsEmpty || r.Width <= 0 || r.Height <= 0)
				base.OnPaintBackground(e);
			else if (c2.IsEmpty)
				using (Brush b = new SolidBrush(c1)) e.Graphics.FillRectangle(b, r);
			else
				using (Brush b = new LinearGradientBrush(r, c1, c2, Style.GradientAngle)) e.Graphics.FillRectangle(b, r);
			if (Style.Border != eBorderType.SingleLine) return;
			Color bc = Style.BorderColor.Color.IsEmpty ? SystemColors.ControlDark : Style.BorderColor.Color;
			using (Pen p = new Pen(bc))
			{
				if ((Style.BorderSide & eBorderSide.Left) != 0) e.Graphics.DrawLine(p, 0, 0, 0, r.Bottom - 1);
				if ((Style.BorderSide & eBorderSide.Right) != 0) e.Graphics.DrawLine(p, r.Right - 1, 0, r.Right - 1, r.Bottom - 1);
				if ((Style.BorderSide & eBorderSide.Bottom) != 0) e.Graphics.DrawLine(p, 0, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
			}
		}
	}

	/// <summary>Background gradient and border of a panel.</summary>
	public class ItemStyle
	{
		public ItemStyle()
		{
			BackColor1 = new ColorExWrapper();
			BackColor2 = new ColorExWrapper();
			BorderColor = new ColorExWrapper();
		}

		public ColorExWrapper BackColor1 { get; private set; }
		public ColorExWrapper BackColor2 { get; private set; }
		public ColorExWrapper BorderColor { get; private set; }
		public eBorderType Border { get; set; }
		public eBorderSide BorderSide { get; set; }
		public int GradientAngle { get; set; }
	}

	public class ColorExWrapper
	{
		public Color Color { get; set; }
	}
}
