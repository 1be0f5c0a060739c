using System.Windows;

namespace MineTro.Licensing
{
    /// <summary>
    /// Shown modally by LicenseUtil.QueryLicense once the trial has ended; the program then runs
    /// in demo mode. It offers what TrialAlertWindow offers: purchase, or enter a licence key.
    /// A key accepted here is picked up by the query that LicenseUtil reruns after this window.
    /// </summary>
    public partial class TrialExpiredWindow : Window
    {
        public TrialExpiredWindow()
        {
            InitializeComponent();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void buttonPurchase_Click(object sender, RoutedEventArgs e)
        {
            LicenseUtil.OpenPurchaseWindow();
        }

        private void buttonEnterLicenseKey_Click(object sender, RoutedEventArgs e)
        {
            if (App.IsNetworkConnectionAvailable() && LicenseUtil.EnterNewLicenseKey(this))
            {
                DialogResult = true;
            }
        }
    }
}
