/*
 * Stores and loads licence details (serial key, first name, last name, company) in the Windows
 * registry under Software\<company>\<product>\<subkey>. The abstract base builds that path and
 * opens the key, and each subclass reads or writes the same four values in its own hive: current
 * user under "Licence", local machine under "License". The per-user variant also keeps a trial
 * start time, saved as ticks. Read returns null when the key is absent; Write creates the key if
 * needed.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using MineTro.Utils;

namespace MineTro.Licensing {
  public abstract class SerialKeyRegistryData {
    public string SerialKey { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Company { get; set; }

    public abstract void Write();
    /// <summary>
    /// With write false a missing key gives null; with write true a missing key is created, so
    /// writers always get a key back.
    /// </summary>
    public static RegistryKey OpenLicenceKey(RegistryKey hive, string appSubbKey, bool write) {
      string licences = string.Format(@"Software\{0}\{1}\{2}", Application.CompanyName, Application.ProductName, appSubbKey);
      RegistryKey subKey = hive.OpenSubKey(licences, write);
      if (subKey == null) {
        if (write) subKey = hive.CreateSubKey(licences);
      }
      return subKey;
    }
  }

  public class CurrentUserRegistryData : SerialKeyRegistryData {

    /// <summary>
    /// Defaults to now, so a record read without a TrialStart value, or written for the first time,
    /// takes the current time as its trial start.
    /// </summary>
    public CurrentUserRegistryData() {
      this.TrialStart = DateTime.Now;
    }

    public DateTime TrialStart { get; private set; }

    public static CurrentUserRegistryData Read() {
      CurrentUserRegistryData data;
      using (RegistryKey key = OpenLicenceKey(Registry.CurrentUser, "Licence", false)) {
        // Null means nothing has been stored for this user yet, which callers must handle.
        if (key == null) return null;
        data = new CurrentUserRegistryData() {
          SerialKey = key.GetValue("") as string,
          FirstName = key.GetValue("FirstName") as string,
          LastName = key.GetValue("LastName") as string,
          Company = key.GetValue("Company") as string,
        };
        object val = key.GetValue("TrialStart");
        if (val != null) {
          // The stored QWord is converted to long and read back as ticks, matching what Write
          // saves.
          data.TrialStart = new DateTime(val.ConvertTo<long>());
        }
      }
      return data;
    }

    public override void Write() {
      if (this.SerialKey == null) this.SerialKey = "";
      using (RegistryKey key = OpenLicenceKey(Registry.CurrentUser, "Licence", true)) {
        // Nulls are stored as empty strings, so a later Read yields "" rather than null for these
        // fields.
        key.SetValue("", this.SerialKey ?? "");
        key.SetValue("FirstName", this.FirstName ?? "");
        key.SetValue("LastName", this.LastName ?? "");
        key.SetValue("Company", this.Company ?? "");
        key.SetValue("TrialStart", TrialStart.Ticks, RegistryValueKind.QWord);
      }
    }
  }

  public class LocalMachineRegistryData : SerialKeyRegistryData {

    public static LocalMachineRegistryData Read() {
      LocalMachineRegistryData data;
      using (RegistryKey key = OpenLicenceKey(Registry.LocalMachine, "License", false)) {
        if (key == null) return null;
        data = new LocalMachineRegistryData() {
          SerialKey = key.GetValue("") as string,
          FirstName = key.GetValue("FirstName") as string,
          LastName = key.GetValue("LastName") as string,
          Company = key.GetValue("Company") as string,
        };
      }
      return data;
    }

    public override void Write() {
      using (RegistryKey key = OpenLicenceKey(Registry.LocalMachine, "License", true)) {
        key.SetValue("", this.SerialKey ?? "");
        key.SetValue("FirstName", this.FirstName ?? "");
        key.SetValue("LastName", this.LastName ?? "");
        key.SetValue("Company", this.Company ?? "");
      }
    }
  }
}
