// Stand-in for DevComponents DotNetBar, written for this project from its callers (PowerGui ToolTipManager).
// SuperTooltip shows header, body and footer text through a System.Windows.Forms.ToolTip.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	public class SuperTooltipInfo
	{
		public string HeaderText { get; set; }
		public string BodyText { get; set; }
		public string FooterText { get; set; }
		public eTooltipColor Color { get; set; }
	}

	public class SuperTooltip : Component
	{
		readonly ToolTip toolTip = new ToolTip();
		readonly Dictionary<Control, SuperTooltipInfo> infos = new Dictionary<Control, SuperTooltipInfo>();

		public SuperTooltip()
		{
			DefaultTooltipSettings = new SuperTooltipInfo();
			PositionBelowControl = true;
			toolTip.OwnerDraw = true;
			toolTip.Popup += HPopup;
			toolTip.Draw += HDraw;
		}

		public SuperTooltipInfo DefaultTooltipSettings { get; set; }

		/// <summary>Kept as given; the tip shows where System.Windows.Forms.ToolTip puts it.</summary>
		public bool PositionBelowControl { get; set; }

		/// <summary>The tip is never smaller than this.</summary>
		public Size MinimumTooltipSize { get; set; }

		/// <summary>Sets (or with null, removes) the tip of a control, or of a bar item.</summary>
		public void SetSuperTooltip(IComponent component, SuperTooltipInfo info)
		{
			string text = null;
			if (info != null)
			{
				List<string> parts = new List<string>();
				foreach (string s in new[] { info.HeaderText, info.BodyText, info.FooterText })
					if (!string.IsNullOrEmpty(s)) parts.Add(s);
				text = string.Join(Environment.NewLine, parts.ToArray());
			}
			Control control = component as Control;
			if (control != null)
			{
				if (info == null) infos.Remove(control);
				else infos[control] = info;
				toolTip.SetToolTip(control, text);
			}
			else if (component is BaseItem)
				((BaseItem)component).Tooltip = text;
		}

		void HPopup(object sender, PopupEventArgs e)
		{
			Size s = e.ToolTipSize;
			e.ToolTipSize = new Size(Math.Max(s.Width, MinimumTooltipSize.Width), Math.Max(s.Height, MinimumTooltipSize.Height));
		}

		void HDraw(object sender, DrawToolTipEventArgs e)
		{
			SuperTooltipInfo info;
			bool yellow = e.AssociatedControl != null && infos.TryGetValue(e.AssociatedControl, out info) && info.Color == eTooltipColor.Yellow;
			using (Brush b = new SolidBrush(yellow ? Color.LightYellow : SystemColors.Info))
				e.Graphics.FillRectangle(b, e.Bounds);
			e.Graphics.DrawRectangle(SystemPens.WindowFrame, e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 1, e.Bounds.Height - 1);
			TextRenderer.DrawText(e.Graphics, e.ToolTipText, e.Font, e.Bounds, SystemColors.InfoText,
				TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) toolTip.Dispose();
			base.Dispose(disposing);
		}
	}
}
