/*
 * Partial code-behind for a ribbon drop-down button whose constructor only loads its XAML-defined
 * content.
 */
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using MineTro.Data;
using MineTro.Wpf.Controls;

namespace MineTro.Ribbon
{
	/// <summary>
	/// Interaction logic for ShapeFillDropDown.xaml
	/// </summary>
	public partial class ShapeFillDropDown : NMButtonDropDown
	{
		public ShapeFillDropDown()
		{
			InitializeComponent();
		}
	}
}
