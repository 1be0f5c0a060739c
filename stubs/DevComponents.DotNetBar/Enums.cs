// Stand-in for DevComponents DotNetBar, written for this project from its callers: the enums with the values they use.
using System;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	public enum eDotNetBarStyle { VS2005, Office2007 }

	/// <summary>Menu: the sub-items drop down as a menu; Container: a PopupContainerControl drops down.</summary>
	public enum ePopupType { Menu, Container }

	public enum ePopupSide { Default, Right }

	public enum eDockSide { None, Top }

	public enum eMenuVisibility { VisibleAlways }

	public enum eTooltipColor { Default, Yellow }

	public enum eTabStripStyle { Office2007Dock }

	public enum eTabLayoutType { FixedWithNavigationBox }

	[Flags]
	public enum eBorderSide { None = 0, Left = 1, Right = 2, Bottom = 8 }

	public enum eBorderType { None, SingleLine }

	public enum eOffice2007ColorScheme { Blue, Silver, Black }

	/// <summary>Each value is the System.Windows.Forms.Keys combination it stands for.</summary>
	public enum eShortcut
	{
		F1 = Keys.F1,
		Del = Keys.Delete,
		Ins = Keys.Insert,
		CtrlA = Keys.Control | Keys.A,
		CtrlB = Keys.Control | Keys.B,
		CtrlC = Keys.Control | Keys.C,
		CtrlI = Keys.Control | Keys.I,
		CtrlL = Keys.Control | Keys.L,
		CtrlV = Keys.Control | Keys.V,
		CtrlX = Keys.Control | Keys.X,
		CtrlY = Keys.Control | Keys.Y,
		CtrlZ = Keys.Control | Keys.Z,
		CtrlIns = Keys.Control | Keys.Insert,
		CtrlShiftC = Keys.Control | Keys.Shift | Keys.C,
		CtrlShiftL = Keys.Control | Keys.Shift | Keys.L,
		CtrlShiftV = Keys.Control | Keys.Shift | Keys.V,
	}
}
