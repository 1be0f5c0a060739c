/*
 * Hosts a WPF user control whose constructor loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using MineTro.Data;
using MineTro.Resources;

namespace MineTro.Panels
{
	/// <summary>
	/// Interaction logic for BranchColorMode.xaml
	/// </summary>
	public partial class BranchColorMode : System.Windows.Controls.UserControl
	{
		public BranchColorMode()
		{
			this.InitializeComponent();
		}
	}





}
