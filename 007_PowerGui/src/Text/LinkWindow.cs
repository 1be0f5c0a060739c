using System;
using System.Drawing;
using System.Windows.Forms;

namespace PowerGui.Text
{
	/// <summary>
	/// A small dialog that edits the link of a <see cref="TextView"/>'s selection.
	/// </summary>
	public class LinkWindow : Form
	{
		TextBox address;

		public LinkWindow()
		{
			Text = "Link";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(360, 72);

			address = new TextBox();
			address.SetBounds(8, 8, 344, 20);

			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(196, 40, 75, 24);

			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(277, 40, 75, 24);

			Controls.AddRange(new Control[] { address, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>
		/// Shows the link of view's selection for editing, and sets it on view when the dialog is
		/// accepted; an empty address removes the link.
		/// </summary>
		public void ShowSetLink(TextView view)
		{
			view.ExtendSelectionForLink();
			address.Text = view.Link ?? "";
			if (ShowDialog(view) == DialogResult.OK)
				view.Link = address.Text;
		}
	}
}
