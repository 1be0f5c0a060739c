using DevComponents.DotNetBar;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using MineTro.Utils;

namespace PowerGui
{
	/// <summary>
	/// Provides a component that utilizes <see cref="SuperTooltip"/>
	/// to create special tool tips.
	/// </summary>
	public class ToolTipManager
	{
        /// <summary>
        /// Initializes the tool tip manager.
        /// </summary>
		public ToolTipManager()
		{
			// One SuperTooltip serves every component registered through this manager.
			this._toolTip = new SuperTooltip();
			this._toolTip.DefaultTooltipSettings = new SuperTooltipInfo();
            this._toolTip.DefaultTooltipSettings.Color = eTooltipColor.Yellow;
            this._toolTip.PositionBelowControl = false;
            // A zero minimum lets short tooltips shrink to fit their text.
            this._toolTip.MinimumTooltipSize = new Size(0, 0);
		}

        /// <summary>
        /// Shared tool tip manager.
        /// </summary>
        public static ToolTipManager Shared { get { return Shared<ToolTipManager>.Instance; } }

        private SuperTooltip _toolTip;
        /// <summary>
        /// Gets the tooltip instance.
        /// </summary>
        public SuperTooltip ToolTip { get { return this._toolTip; } }

		/// <summary>
		/// Sets an advanced <see cref="SuperTooltipInfo"/>
		/// </summary>
		public void SetToolTip(IComponent component, SuperTooltipInfo info)
		{
			this._toolTip.SetSuperTooltip(component, info);
		}

		/// <summary>
		/// Sets a simple default tooltip.
		/// </summary>
		public void SetDefaultToolTip(IComponent component, string content)
		{
			// Missing header and footer are passed as empty strings, not null.
			SetDefaultToolTip(component, content, "", "");
		}

		/// <summary>
		/// Sets a simple default tooltip.
		/// </summary>
		public void SetDefaultToolTip(IComponent component, string content, string header)
		{
			SetDefaultToolTip(component, content, header, "");
		}

		/// <summary>
		/// Sets a simple default tooltip.
		/// </summary>
		public void SetDefaultToolTip(IComponent component, string content, string header, string footer)
		{
			SuperTooltipInfo info = new SuperTooltipInfo();
			info.BodyText = content;
			info.HeaderText = header;
			info.FooterText = footer;
			// The color is copied when the tooltip is set, so later changes to the default color
			// do not affect tooltips that already exist.
			info.Color = this.ToolTip.DefaultTooltipSettings.Color;
			this.SetToolTip(component, info);
		}

	}
}
