/*
 * A WPF dialog that collects a serial key and registration details as dependency properties. OK
 * runs checks in a fixed order: email address, key format, key validity, and finally registration
 * through LicenseUtil. DialogResult becomes true only after RegisterKey succeeds, so the caller
 * can take a true result to mean the key was registered. Every failed check shows a message and
 * leaves the dialog open for correction. Cancel sets the result to false.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MineTro.Licensing
{
    /// <summary>
    /// Interaction logic for EnterLicenseKeyWindow.xaml
    /// </summary>
    public partial class EnterLicenseKeyWindow : Window
    {
        public EnterLicenseKeyWindow()
        {
            InitializeComponent();
        }

        public string SerialKey
        {
            get { return (string)GetValue(SerialKeyProperty); }
            set { SetValue(SerialKeyProperty, value); }
        }

        public static readonly DependencyProperty SerialKeyProperty =
                DependencyProperty.Register("SerialKey", typeof(string), typeof(EnterLicenseKeyWindow),
                new UIPropertyMetadata(null));

        public string FirstName
        {
            get { return (string)GetValue(FirstNameProperty); }
            set { SetValue(FirstNameProperty, value); }
        }

        /// <summary>
        /// The default is read once, when this static field is initialized, so every window of this
        /// type starts with the same user name.
        /// </summary>
        public static readonly DependencyProperty FirstNameProperty =
                DependencyProperty.Register("FirstName", typeof(string), typeof(EnterLicenseKeyWindow),
                new UIPropertyMetadata(Environment.UserName));

        public string LastName
        {
            get { return (string)GetValue(LastNameProperty); }
            set { SetValue(LastNameProperty, value); }
        }

        public static readonly DependencyProperty LastNameProperty =
                DependencyProperty.Register("LastName", typeof(string), typeof(EnterLicenseKeyWindow),
                new UIPropertyMetadata(null));

        public string Company
        {
            get { return (string)GetValue(CompanyProperty); }
            set { SetValue(CompanyProperty, value); }
        }

        public static readonly DependencyProperty CompanyProperty =
                DependencyProperty.Register("Company", typeof(string), typeof(EnterLicenseKeyWindow),
                new UIPropertyMetadata(null));

        public string EMail
        {
            get { return (string)GetValue(EMailProperty); }
            set { SetValue(EMailProperty, value); }
        }

        public static readonly DependencyProperty EMailProperty =
                DependencyProperty.Register("EMail", typeof(string), typeof(EnterLicenseKeyWindow),
                new UIPropertyMetadata(null));

        public bool Newsletter
        {
            get { return (bool)GetValue(NewsletterProperty); }
            set { SetValue(NewsletterProperty, value); }
        }

        public static readonly DependencyProperty NewsletterProperty =
                DependencyProperty.Register("Newsletter", typeof(bool), typeof(EnterLicenseKeyWindow),
                new UIPropertyMetadata(false));

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns this value
            // to the caller.
            base.DialogResult = false;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            bool validMail = MineTro.Utils.Text.RegularExpressions.RegexLibrary.IsEmail(EMail);

            // With Newsletter on, the address must pass IsEmail. With it off, a null or empty
            // address is accepted, but anything else typed must still pass.
            if ((Newsletter && !validMail)
                 || (!Newsletter && !String.IsNullOrEmpty(EMail) && !validMail))
            {
                MessageBox.Show(MsgStr.EnterValidEmail);
                return;
            }

            if (NM4LicenseKey.IsLicenseKey(SerialKey))
            {
                // Format is checked before construction, so NM4LicenseKey is only built from text
                // IsLicenseKey accepted.
                if (!LicenseUtil.IsValidKey(new NM4LicenseKey(SerialKey)))
                {
                    MessageBox.Show(MsgStr.InvalidLicenseKey);
                    return;
                }
                else if (LicenseUtil.RegisterKey(SerialKey, FirstName, LastName, Company, EMail, Newsletter))
                {
                    base.DialogResult = true;
                    return;
                }
            }
            else
            {
                MessageBox.Show(MsgStr.InvalidLicenseKey);
            }
        }
    }
}
