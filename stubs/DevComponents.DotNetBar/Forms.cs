// Stand-in for DevComponents DotNetBar, written for this project from its callers (PowerGui).
// The styled form and button classes, plain WinForms here.
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	public class Office2007Form : Form
	{
	}

	public class Office2007RibbonForm : Office2007Form
	{
	}

	public class ButtonX : Button
	{
	}
}
