/*
 * Decides at run time whether the application may be used, either through a valid serial key
 * stored in the registry or through a trial period counted from a stored start date. QueryLicense
 * finds the registration data, checks the key, shows trial or expiry dialogs and publishes the
 * result through IsLicensed, which raises IsLicensedChanged only when the value flips. RegisterKey
 * submits a key to Registration.Register and stores it per user or machine-wide, depending on
 * whether it is a site license, then re-runs QueryLicense. State lives in static fields, and the
 * first read of IsLicensed triggers the query.
 */
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Security;
using Microsoft.Win32;
using MineTro.Utils;
using MineTro.Utils.Logging;
using MineTro.Common;

namespace MineTro.Licensing {
    public class LicenseUtil {
        private static bool _isLicensed;
        private static bool _isInitialized = false;
        private static bool _isQueryLicenseExecuting = false;
        private static bool _requeryLicense = false;
        /// <summary>
        /// A call that arrives while a query is running, for example from code reached during one
        /// of its modal dialogs, only sets _requeryLicense. The finally block then runs exactly one
        /// more query, however many such calls came in.
        /// </summary>
        public static void QueryLicense() {
            if(_isQueryLicenseExecuting) {
                _requeryLicense = true;
                return;
            }
            _isQueryLicenseExecuting = true;
            bool isLicensed = false;
            try {

                NM4LicenseKey key = null;
                SerialKeyRegistryData data = GetRegistrationData();

                if(data != null && NM4LicenseKey.IsLicenseKey(data.SerialKey)) {
                    key = new NM4LicenseKey(data.SerialKey);
                    if(!IsValidKey(key)) {
                        key = null;
                    }
                }


                // No usable key means trial mode. An existing current-user record is checked
                // against its TrialStart. A missing record is created and written, and its
                // TrialStart then sets the trial end shown to the user.
                if(key == null) {
                    IsTrial = true;
                    CurrentUserRegistryData regData = data as CurrentUserRegistryData;

                    if(regData != null) {
                        // The trial lasts 30 days from TrialStart; for example, a TrialStart 31
                        // days ago makes the sum earlier than now, so the expiry branch runs.
                        if(regData.TrialStart.AddDays(30) > DateTime.Now) {
                            isLicensed = true;
                        }
                        else {
                            AppMain.CloseSplashScreen();
                            Distributor.Instance.ResetToDefaultValues();
                            TrialExpiredWindow t = new TrialExpiredWindow();
                            t.ShowDialog();
                            // Returning here still runs the finally block with isLicensed false,
                            // so IsLicensed becomes false after the expiry dialog closes.
                            return;
                        }
                    }
                    else {
                        regData = new CurrentUserRegistryData();
                        regData.Write();
                        isLicensed = true;
                    }

                    AppMain.CloseSplashScreen();
                    TrialAlertWindow w = new TrialAlertWindow();
                    w.TrialEnd = regData.TrialStart.AddDays(30);
                    w.ShowDialog();
                }
                else {
                    isLicensed = true;
                }

            } finally {
                IsLicensed = isLicensed;
                _isQueryLicenseExecuting = false;
                _isInitialized = true;
                if(_requeryLicense) {
                    _requeryLicense = false;
                    QueryLicense();
                }
            }
        }

        public static bool EnterNewLicenseKey(Window owner) {
            EnterLicenseKeyWindow window = new EnterLicenseKeyWindow();
            window.Owner = owner;
            if(window.ShowDialog() == true) {
                MessageBox.Show(MsgStr.ThankYouForActivating);
                return true;
            }
            return false;
        }
        public static void OpenPurchaseWindow() {
            Shell.OpenWebBrowser(Distributor.Instance.PurchaseUrl);
        }

        public static void ShowLicenseInformation(Window owner) {
            SerialKeyRegistryData data = GetRegistrationData();
            if(data != null && NM4LicenseKey.IsLicenseKey(data.SerialKey)) {
                LicenseInformationWindow window = new LicenseInformationWindow();
                window.UserName = string.Format("{0} {1}", data.FirstName, data.LastName);
                window.Company = data.Company;
                NM4LicenseKey key = new NM4LicenseKey(data.SerialKey);
                window.LicenseExpiry = key.ExpiryDate;
                // Site licenses show the unlimited-users text, a single user shows the single-user
                // text, and any other count is formatted into MsgStr.LicenseForXUsers.
                window.LicenseType = key.IsSiteLicense ?  MsgStr.SiteLicenseForUnlimitedUsers : (key.NumberOfUsers == 1 ? MsgStr.SingleUserLicense : string.Format(MsgStr.LicenseForXUsers, key.NumberOfUsers) );
                window.Owner = owner;
                window.ShowDialog();
            }
            else {
                // With no valid stored key there is nothing to show, so the normal license query
                // runs instead, with its trial dialogs.
                QueryLicense();
            }
        }

        /// <summary>
        /// Prefers a current-user record with a valid key, then a machine-wide one. Failing both,
        /// it returns the current-user record anyway, which may be null or hold an invalid key, so
        /// QueryLicense can still read its trial start.
        /// </summary>
        static SerialKeyRegistryData GetRegistrationData() {
            CurrentUserRegistryData data = CurrentUserRegistryData.Read();

            if(data != null && NM4LicenseKey.IsLicenseKey(data.SerialKey)) {
                NM4LicenseKey key = new NM4LicenseKey(data.SerialKey);
                if(IsValidKey(key)) {
                    return data;
                }
            }

            LocalMachineRegistryData lmdata = LocalMachineRegistryData.Read();
            if(lmdata != null && NM4LicenseKey.IsLicenseKey(lmdata.SerialKey)) {
                NM4LicenseKey key = new NM4LicenseKey(lmdata.SerialKey);
                if(IsValidKey(key)) {
                    return lmdata;
                }
            }

            return data;
        }

        internal static bool RegisterKey(string serial, string firstName, string lastName, string company, string eMail, bool subscribeToNewsletter) {
            if(NM4LicenseKey.IsLicenseKey(serial)) {
                NM4LicenseKey key = new NM4LicenseKey(serial);
                if(IsValidKey(key)) {
                    string ret;
                    try {
                        ret = Registration.Register(key, firstName, lastName, company, eMail, subscribeToNewsletter);
                        // Any reply other than a case-insensitive OK is treated as an error
                        // message from the registration service and shown to the user as it is.
                        if(!"OK".Equals(ret, StringComparison.InvariantCultureIgnoreCase)) {
                            MessageBox.Show(ret);
                            return false;
                        }

                    } catch(Exception ex) {
                        Logger.Shared.Log(LogSeverity.Critical, "could not register license key", ex);
                        return false;
                    }
                    // Per-user keys go into the current-user record, keeping its other fields.
                    // Site licenses go into the machine-wide record, and a fresh current-user
                    // record is written after that succeeds. If the machine-wide write fails for
                    // lack of rights, the error is reported and nothing more is stored.
                    if(!key.IsSiteLicense) {
                        CurrentUserRegistryData data = CurrentUserRegistryData.Read();
                        if(data == null) {
                            data = new CurrentUserRegistryData();
                        }
                        data.SerialKey = serial;
                        data.FirstName = firstName;
                        data.LastName = lastName;
                        data.Company = company;
                        data.Write();
                    }
                    else {
                        LocalMachineRegistryData data = LocalMachineRegistryData.Read();
                        if(data == null) {
                            data = new LocalMachineRegistryData();
                        }
                        data.SerialKey = serial;
                        data.FirstName = firstName;
                        data.LastName = lastName;
                        data.Company = company;
                        try {
                            data.Write();
                            CurrentUserRegistryData udata = new CurrentUserRegistryData();
                            udata.Write();
                        } catch(UnauthorizedAccessException ex) {
                            Logger.Shared.Log(LogSeverity.Error, ex);
                            MessageBox.Show(MsgStr.CouldNotRegisterSiteLicense);
                            return false;
                        } catch(SecurityException se) {
                            Logger.Shared.Log(LogSeverity.Error, se);
                            MessageBox.Show(MsgStr.CouldNotRegisterSiteLicense);
                            return false;
                        }

                    }
                    // Re-running the query updates IsLicensed and raises IsLicensedChanged if the
                    // new key changes the result.
                    QueryLicense();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A key passes only if it is not blacklisted, has no expiry date or one in the future, and
        /// covers this build. Non-platinum builds accept Pro keys, platinum builds accept Platinum
        /// keys, and both accept Express keys; for example, a Pro-only key fails in a platinum
        /// build.
        /// </summary>
        internal static bool IsValidKey(NM4LicenseKey key) {
            if(key == null) return false;
            if(LicenseBlacklist.Instance.IsLicenseKeyBlacklisted(key)) return false;
            if(key.ExpiryDate == null || key.ExpiryDate.Value > DateTime.Now) {
                bool isPro = App.EnablePlatinumFeatures;
                if (!isPro && key.IsProVersionLicensed) return true;
                if (isPro && key.IsPlatinumVersionLicensed) return true;

                if (key.IsExpressVersionLicensed) return true;
            }
            return false;
        }

        /// <summary>
        /// The first read runs QueryLicense, which may show dialogs; later reads return the cached
        /// value.
        /// </summary>
        public static bool IsLicensed {
            get {
                if(!_isInitialized) {
                    QueryLicense();
                }
                return _isLicensed;
            }
            private set {
                if(_isLicensed == value) return;
                _isLicensed = value;
                OnIsLicensedChanged(new GenericEventArgs<bool>(value));
            }
        }

        public static event EventHandler<GenericEventArgs<bool>> IsLicensedChanged;
        protected static void OnIsLicensedChanged(GenericEventArgs<bool> e) {
            if(IsLicensedChanged != null)
                IsLicensedChanged(typeof(LicenseUtil), e);
        }

        public static bool IsTrial {
            get;
            private set;
        }

        
    }
}
