// Stand-in for DevComponents DotNetBar, written for this project from its callers (PowerGui, NRichEdit).
// Items that host a control: a combo box, or any control a handler supplies on ContainerLoadControl.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar.Controls;

namespace DevComponents.DotNetBar.Controls
{
	/// <summary>The combo box a ComboBoxItem shows.</summary>
	public class ComboBoxEx : ComboBox
	{
	}
}

namespace DevComponents.DotNetBar
{
	/// <summary>A combo box in a bar or menu. Choosing an entry raises Click; Text is the combo's text.</summary>
	public class ComboBoxItem : BaseItem
	{
		int comboWidth = 100;
		bool fontCombo;

		public ComboBoxItem()
		{
			ComboBoxEx = new ComboBoxEx();
			ComboBoxEx.SelectionChangeCommitted += delegate { PerformClick(); };
		}

		public ComboBoxEx ComboBoxEx { get; private set; }

		public int ComboWidth
		{
			get { return comboWidth; }
			set { comboWidth = value; UpdateView(); }
		}

		public int ItemHeight
		{
			get { return ComboBoxEx.ItemHeight; }
			set { ComboBoxEx.ItemHeight = value; }
		}

		public int SelectedIndex
		{
			get { return ComboBoxEx.SelectedIndex; }
			set { ComboBoxEx.SelectedIndex = value; }
		}

		public object SelectedItem
		{
			get { return ComboBoxEx.SelectedItem; }
			set { ComboBoxEx.SelectedItem = value; }
		}

		public string ControlText
		{
			get { return ComboBoxEx.Text; }
			set { ComboBoxEx.Text = value; }
		}

		public override string Text
		{
			get { return ComboBoxEx.Text; }
			set { ComboBoxEx.Text = value; }
		}

		public string DisplayMember
		{
			get { return ComboBoxEx.DisplayMember; }
			set { ComboBoxEx.DisplayMember = value; }
		}

		public ComboBoxStyle DropDownStyle
		{
			get { return ComboBoxEx.DropDownStyle; }
			set { ComboBoxEx.DropDownStyle = value; }
		}

		/// <summary>When set, the combo lists the names of the installed font families.</summary>
		public bool FontCombo
		{
			get { return fontCombo; }
			set
			{
				fontCombo = value;
				if (!value) return;
				ComboBoxEx.Items.Clear();
				foreach (FontFamily family in FontFamily.Families)
					ComboBoxEx.Items.Add(family.Name);
			}
		}

		internal override ToolStripItem CreateView(bool inMenu)
		{
			ToolStripControlHost host = new ToolStripControlHost(ComboBoxEx);
			host.AutoSize = false;
			return host;
		}

		internal override void UpdateView()
		{
			base.UpdateView();
			if (View != null) View.Width = comboWidth;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) ComboBoxEx.Dispose();
			base.Dispose(disposing);
		}
	}

	/// <summary>An item that shows a control; ContainerLoadControl asks for it when the item is about to show without one.</summary>
	public class ControlContainerItem : BaseItem
	{
		Control control;

		public Control Control
		{
			get { return control; }
			set
			{
				if (control == value) return;
				control = value;
				ReplaceView();
			}
		}

		public bool AllowItemResize { get; set; }
		public eMenuVisibility MenuVisibility { get; set; }

		public event EventHandler ContainerLoadControl;

		internal override void BeforeShow()
		{
			if ((control == null || control.IsDisposed) && ContainerLoadControl != null)
				ContainerLoadControl(this, EventArgs.Empty);
		}

		internal override ToolStripItem CreateView(bool inMenu)
		{
			if (control == null || control.IsDisposed) return new ToolStripLabel();
			ToolStripControlHost host = new ToolStripControlHost(control);
			host.AutoSize = false;
			host.Size = control.Size;
			return host;
		}
	}

	/// <summary>An item that only groups sub-items.</summary>
	public class GenericItemContainer : BaseItem
	{
	}
}
