using System;
using System.Drawing;
using System.Windows.Forms;

using PowerGui.Text;

using NScribe;

namespace NRichEdit
{
	/// <summary>
	/// Drop-down of the text direction button: left to right or right to left for the paragraphs
	/// of the TextView on the form the button belongs to.
	/// </summary>
	public class TextDirectionDrop : UserControl
	{
		RadioButton radioLTR;
		RadioButton radioRTL;

		/// <summary>Set while the buttons are made to show the view's direction.</summary>
		bool ignoreChange;

		public TextDirectionDrop()
		{
			radioLTR = new RadioButton();
			radioLTR.Text = MsgStr.LTR;
			radioLTR.Image = NRichEdit.Properties.Resources.LTR;
			radioLTR.TextImageRelation = TextImageRelation.ImageBeforeText;
			radioLTR.Location = new Point(4, 4);
			radioLTR.Size = new Size(130, 22);
			radioLTR.CheckedChanged += new EventHandler(HDirectionChanged);

			radioRTL = new RadioButton();
			radioRTL.Text = MsgStr.RTL;
			radioRTL.Location = new Point(4, 28);
			radioRTL.Size = new Size(130, 22);
			radioRTL.CheckedChanged += new EventHandler(HDirectionChanged);

			Controls.Add(radioLTR);
			Controls.Add(radioRTL);
			Size = new Size(138, 54);
		}

		/// <summary>
		/// The view the drop-down acts on: the TextView of the form that owns the drop-down.
		/// </summary>
		TextView FindView()
		{
			Control c = this;
			Form form = null;
			while (c != null && form == null)
			{
				form = c as Form;
				ToolStripDropDown drop = c as ToolStripDropDown;
				if (drop != null && drop.OwnerItem != null)
					c = drop.OwnerItem.Owner;
				else
					c = c.Parent;
			}
			if (form == null)
				form = Form.ActiveForm;
			UserTextView utv = form as UserTextView;
			if (utv != null)
				return utv.TextView;
			return form != null ? FindView(form.Controls) : null;
		}

		static TextView FindView(Control.ControlCollection controls)
		{
			foreach (Control c in controls)
			{
				TextView view = c as TextView;
				if (view == null)
					view = FindView(c.Controls);
				if (view != null)
					return view;
			}
			return null;
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (!Visible)
				return;
			TextView view = FindView();
			if (view == null)
				return;
			ignoreChange = true;
			try
			{
				radioLTR.Checked = view.BidiLevel != BidiLevel.RTL;
				radioRTL.Checked = view.BidiLevel == BidiLevel.RTL;
			}
			finally { ignoreChange = false; }
		}

		void HDirectionChanged(object sender, EventArgs e)
		{
			RadioButton radio = (RadioButton)sender;
			if (ignoreChange || !radio.Checked)
				return;
			TextView view = FindView();
			if (view == null)
				return;
			view.BidiLevel = radio == radioRTL ? BidiLevel.RTL : BidiLevel.LTR;
		}
	}
}
