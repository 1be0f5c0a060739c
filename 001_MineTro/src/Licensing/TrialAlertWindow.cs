using System;
using System.Windows;
using System.Windows.Controls;

namespace MineTro.Licensing
{
    /// <summary> Window:- TrialAlertWindow - Shows when the running trial ends </summary>
    public partial class TrialAlertWindow : Window
    {
        /// <summary> Magic Dependency property </summary>  
        public static readonly DependencyProperty TrialEndProperty
            = DependencyProperty.Register("TrialEnd", typeof(DateTime?), typeof(TrialAlertWindow), new UIPropertyMetadata((PropertyChangedCallback)null));

        /// <summary> Initializes TrialAlertWindow class TrialAlertWindow </summary>
        public TrialAlertWindow()
        {
            InitializeComponent();
        }

        /// <summary> Magic GET/SET property </summary>
        public DateTime? TrialEnd
        {
            get { return (DateTime?)GetValue(TrialEndProperty); }
            set { SetValue(TrialEndProperty, value); }
        }

        /// <summary> Function:- buttonOK_Click - Confirms the user's click of OK button. Yes, yes,
        /// just updates the result to true for returning </summary>
        /// <param name="sender">  Sender item hookup! </param>
        /// <param name="e">       Event args </param>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog, which then returns true.
            DialogResult = true;
        }

        /// <summary> Function:- buttonPurchase_Click - Method for buttonPurchase_Click </summary>
        /// <param name="sender">  Sender item hookup! </param>
        /// <param name="e">       Event args </param>
        private void buttonPurchase_Click(object sender, RoutedEventArgs e)
        {
            // Purchasing leaves DialogResult unset, so the notice stays open until the user
            // presses OK or enters a key.
            LicenseUtil.OpenPurchaseWindow();
        }

        /// <summary> Function:- buttonEnterLicenseKey_Click - Enters license key </summary>
        /// <param name="sender">  Sender item hookup! </param>
        /// <param name="e">       Event args </param>
        private void buttonEnterLicenseKey_Click(object sender, RoutedEventArgs e)
        {
            // The network check runs first, so when offline the key dialog never opens and this
            // window stays open. It closes with true only when EnterNewLicenseKey reports success;
            // a cancelled or rejected key leaves the notice showing.
            if (App.IsNetworkConnectionAvailable() && LicenseUtil.EnterNewLicenseKey(this))
            {
                DialogResult = true;
            }
        }

    }
}
