/*
 * Runs as a custom install step after the default install handling. It registers a license key
 * passed as the licensekey parameter, with an optional company. When opensamplesfolder is "1", it
 * opens Explorer on the samples folder. Each step has its own try block, so a failure is only
 * logged to the install context and stops neither the other step nor the install.
 */
using System;
using System.Reflection;
using System.Configuration.Install;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Collections;

namespace MineTro
{
	[RunInstaller(true)]
	public class NMInstaller : Installer 
	{
        public override void Install(IDictionary state)
        {
            // do default handling first
            base.Install(state);

			try
			{
				// register the license if one was provided
				if (Context.Parameters.ContainsKey("licensekey"))
				{
					string license = Context.Parameters["licensekey"];
					// A missing company parameter becomes an empty string rather than null.
					string company = Context.Parameters.ContainsKey("company") ? Context.Parameters["company"] : "";

					RegisterLicense(license, company);
				}
			}
			catch (Exception ex)
			{
				Context.LogMessage(string.Format("Failed to register the license key:\n{0}\n{1}", ex, ex.StackTrace));
			}

			try
			{
				if (Context.Parameters.ContainsKey("opensamplesfolder") && Context.Parameters["opensamplesfolder"] == "1")
					OpenSamplesFolder();
			}
			catch (Exception ex)
			{
				Context.LogMessage(string.Format("Failed to open samples folder:\n{0}\n{1}", ex,ex.StackTrace));
			}
        }

		private void OpenSamplesFolder()
		{
			string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			ProcessStartInfo info = new ProcessStartInfo("explorer.exe");
			info.UseShellExecute = true;
			// The samples folder is resolved as a sibling of the folder holding this assembly; for
			// example, C:\App\bin gives C:\App\bin\..\samples.
			info.Arguments = path + @"\..\samples";

			Process.Start(info);
		}

		private void RegisterLicense(string license, string company)
		{
			Licensing.NM4LicenseKey key = new Licensing.NM4LicenseKey(license);

			// The key is checked before registration, and either failure throws, which Install
			// catches and logs.
			if (Licensing.LicenseUtil.IsValidKey(key) == false)
				throw new ArgumentException("invalid license key", "license");

			if (Licensing.LicenseUtil.RegisterKey(license, null, null, company, null, false) == false)
				throw new ArgumentException("could not register key");
		}
	}
}
