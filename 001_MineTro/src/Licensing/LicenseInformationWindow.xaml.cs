/*
 * Shows license details in a dialog. The caller fills four dependency properties, and the window
 * binds to itself so that the XAML can read them. Its buttons close the dialog with a true result
 * or open the purchase window. A further button takes a new key and, once that succeeds, closes
 * this dialog and shows fresh license information under the same owner.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MineTro.Licensing
{
	/// <summary>
	/// Interaction logic for LicenseInformationWindow.xaml
	/// </summary>
	public partial class LicenseInformationWindow : Window
	{
		public static readonly DependencyProperty UserNameProperty = DependencyProperty.Register(
			"UserName",
			typeof(string),
			typeof(LicenseInformationWindow),
			new UIPropertyMetadata(null));

		public static readonly DependencyProperty CompanyProperty = DependencyProperty.Register(
			"Company",
			typeof(string),
			typeof(LicenseInformationWindow),
			new UIPropertyMetadata(null));

		public static readonly DependencyProperty LicenseTypeProperty = DependencyProperty.Register(
			"LicenseType",
			typeof(string),
			typeof(LicenseInformationWindow),
			new UIPropertyMetadata(null));

		/// <summary>
		/// Nullable with a null default, so an unset expiry stays distinct from every real date.
		/// </summary>
		public static readonly DependencyProperty LicenseExpiryProperty = DependencyProperty.Register(
			"LicenseExpiry",
			typeof(DateTime?),
			typeof(LicenseInformationWindow),
			 new UIPropertyMetadata(null));

		public LicenseInformationWindow()
		{
			// The window must be its own data context for bindings to find the four properties by
			// name.
			InitializeComponent();

			// allow setting Text of the text blocks
			DataContext = this;
		}

		public string UserName
		{
			get { return (string)GetValue(UserNameProperty); }
			set { SetValue(UserNameProperty, value); }
		}

		public string Company
		{
			get { return (string)GetValue(CompanyProperty); }
			set { SetValue(CompanyProperty, value); }
		}

		public string LicenseType
		{
			get { return (string)GetValue(LicenseTypeProperty); }
			set { SetValue(LicenseTypeProperty, value); }
		}

		public DateTime? LicenseExpiry
		{
			get { return (DateTime?)GetValue(LicenseExpiryProperty); }
			set { SetValue(LicenseExpiryProperty, value); }
		}

		private void buttonOK_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult on a window shown with ShowDialog closes it and returns true to
			// the caller.
			DialogResult = true;
		}

		private void buttonPurchase_Click(object sender, RoutedEventArgs e)
		{
			LicenseUtil.OpenPurchaseWindow();
		}

		private void buttonEnterLicenseKey_Click(object sender, RoutedEventArgs e)
		{
			// The dialog is closed and reopened only when the key entry reports success; on
			// failure this window stays open unchanged.
			if (LicenseUtil.EnterNewLicenseKey(this))
			{
				DialogResult = true;
				// Owner is passed on so that the new information window keeps this window's
				// parent, because this window is closing.
				LicenseUtil.ShowLicenseInformation(Owner);
			}
		}
	}
}
