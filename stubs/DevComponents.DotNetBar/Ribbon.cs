// Stand-in for DevComponents DotNetBar, written for this project from its callers (PowerGui CustomRibbonControl).
// The ribbon types only as far as that designer uses them.
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace DevComponents.DotNetBar
{
	public class RibbonControl : Control
	{
		public RibbonControl()
		{
			RibbonStrip = new RibbonStrip();
			RibbonStrip.Dock = DockStyle.Top;
			Controls.Add(RibbonStrip);
		}

		public RibbonStrip RibbonStrip { get; private set; }
		public eDotNetBarStyle Style { get; set; }

		/// <summary>Gives the panel the ribbon's style.</summary>
		public void SetRibbonPanelStyle(RibbonPanel panel)
		{
			panel.ColorSchemeStyle = Style;
		}
	}

	/// <summary>The ribbon's tab row; its tabs are the sub-items of StripContainerItem.</summary>
	public class RibbonStrip : Control
	{
		public RibbonStrip()
		{
			StripContainerItem = new GenericItemContainer();
		}

		public GenericItemContainer StripContainerItem { get; private set; }
	}

	public class RibbonPanel : Panel
	{
		public eDotNetBarStyle ColorSchemeStyle { get; set; }
	}

	/// <summary>A ribbon tab; Checked marks the selected one.</summary>
	public class RibbonTabItem : ButtonItem
	{
		public RibbonPanel Panel { get; set; }
	}
}

namespace DevComponents.DotNetBar.Design
{
	public class RibbonControlDesigner : ControlDesigner
	{
		/// <summary>Set by designers while they create items.</summary>
		protected bool m_CreatingItem;

		IComponentChangeService ChangeService
		{
			get { return GetService(typeof(IComponentChangeService)) as IComponentChangeService; }
		}

		protected void OnSubItemsChanging()
		{
			if (ChangeService != null) ChangeService.OnComponentChanging(Component, null);
		}

		protected void OnSubItemsChanged()
		{
			if (ChangeService != null) ChangeService.OnComponentChanged(Component, null, null, null);
		}

		protected void RecalcLayout()
		{
			Control.PerformLayout();
			Control.Invalidate(true);
		}
	}
}
