/*
 * Holds a blacklist of license keys, reseller codes and serial number ranges, read from the XML
 * resource blacklist.xml embedded with this class and exposed through Instance. The private
 * constructor copies that resource into memory, decodes it as UTF-8 and parses it with FromXml
 * into a LicenseBlacklistData. IsLicenseKeyBlacklisted then tests a key against all three lists.
 * If the XML cannot be parsed, the data stays empty and no key is blacklisted.
 */
using System;
using System.IO;
using MineTro.Utils;
using MineTro.Utils.IO;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Logging;
using System.Security.Cryptography.X509Certificates;
using System.Xml.XPath;
using System.Text;

namespace MineTro.Licensing
{
	public class LicenseBlacklist
	{
		private LicenseBlacklist()
		{
			using (Stream blacklistStream = typeof(LicenseBlacklist).Assembly.GetManifestResourceStream(typeof(LicenseBlacklist), "blacklist.xml"))
			{
				using (MemoryStream ms = new MemoryStream())
				{
					StreamHelper.Copy(blacklistStream, ms);
					ms.Seek(0, SeekOrigin.Begin);
					this.Data = FromXml(UTF8Encoding.UTF8.GetString(ms.ToArray()));
				}
			}
		}

		#region singleton implementation
		public static LicenseBlacklist Instance
		{
			get { return Singleton<LicenseBlacklist>.Instance; }
		}
		#endregion

		public LicenseBlacklistData Data
		{
			get;
			private set;
		}

		/// <summary>
		/// A key is blacklisted if any one of three tests matches: its key text or its reseller
		/// code, both compared ignoring case, or its serial number falling inside a listed range.
		/// </summary>
		public bool IsLicenseKeyBlacklisted(NM4LicenseKey key)
		{
			foreach (string blacklistKey in this.Data.LicenseKeys)
				if (blacklistKey.Equals(key.Key, StringComparison.InvariantCultureIgnoreCase))
					return true;

			foreach (string reseller in this.Data.Resellers)
				if (string.Equals(key.ResellerCode, reseller, StringComparison.InvariantCultureIgnoreCase))
					return true;

			if (IsSerialBlacklisted(key.SerialNumber.ToString()))
				return true;
			return false;
		}

		/// <summary>
		/// Both bounds are inclusive and compared as numbers: with Begin "100" and End "200",
		/// "100", "150" and "200" match, "1500" does not. A bound that is not a number matches
		/// nothing.
		/// </summary>
		private bool IsSerialBlacklisted(string serial)
		{
			decimal number, begin, end;
			// The serial is parsed against each range; a serial that is not a number, or an empty
			// range list, yields false.
			foreach (SerialKeyRange range in this.Data.SerialKeys)
				if (decimal.TryParse(serial, out number) && decimal.TryParse(range.Begin, out begin) && decimal.TryParse(range.End, out end) &&
				  begin <= number && number <= end)
					return true;

			return false;
		}

		private LicenseBlacklistData FromXml(string xml)
		{
			try
			{
				using (StringReader reader = new StringReader(xml))
				{
					XPathDocument doc = new XPathDocument(reader);
					XPathNavigator nav = doc.CreateNavigator();

					Set<string> resellers = new Set<string>();
					// Paths are relative to the blacklist root element. Empty elements such as
					// <reseller_code/> are skipped, but a reseller written as an opening and
					// closing tag with no text is kept as an empty code, unlike license keys.
					foreach (XPathNavigator resellerNav in nav.Select("blacklist/resellers/reseller_code"))
						if (resellerNav != null && !resellerNav.IsEmptyElement)
							resellers.Add(resellerNav.Value);

					Set<string> licensekeys = new Set<string>();
					foreach (XPathNavigator licensekeyNav in nav.Select("blacklist/license_keys/license_key"))
						if (licensekeyNav != null && !licensekeyNav.IsEmptyElement && !string.IsNullOrEmpty(licensekeyNav.Value))
							licensekeys.Add(licensekeyNav.Value);

					Set<SerialKeyRange> serials = new Set<SerialKeyRange>();
					foreach (XPathNavigator rangeNav in nav.Select("blacklist/serial_numbers/serial_number_range"))
					{
						if (rangeNav != null)
						{
							XPathNavigator v3prefixnav = rangeNav.SelectSingleNode("v3_prefix");

							// Ranges that contain a v3_prefix child are ignored entirely.
							if (v3prefixnav == null)
							{
								XPathNavigator startnav = rangeNav.SelectSingleNode("start_number");
								string startstr = null;
								if (startnav != null && !startnav.IsEmptyElement)
									startstr = startnav.Value;

								XPathNavigator endnav = rangeNav.SelectSingleNode("end_number");
								string endstr = null;
								if (endnav != null && !endnav.IsEmptyElement)
									endstr = endnav.Value;

								// A range is kept only when both start and end have text; whether
								// they are numbers is checked later, in IsSerialBlacklisted.
								if (!string.IsNullOrEmpty(startstr) && !string.IsNullOrEmpty(endstr))
								{
									SerialKeyRange range = new SerialKeyRange(
									  startstr,
									  endstr);
									serials.Add(range);
								}
							}
						}
					}

					LicenseBlacklistData ret = new LicenseBlacklistData()
					{
						LicenseKeys = licensekeys.ToArray(),
						Resellers = resellers.ToArray(),
						SerialKeys = serials.ToArray()
					};

					return ret;
				}
			}
			catch (Exception ex)
			{
				Logger.Shared.Log(LogSeverity.Error, "blacklist.xml seems to have a invalid format", ex);
				// Any exception, including malformed XML, is logged and gives empty lists.
				return new LicenseBlacklistData(); // empty list
			}
		}
	}

	public class LicenseBlacklistData
	{
		/// <summary>
		/// The arrays start empty, so a default instance, such as the one returned on a parse
		/// error, loops zero times in every check.
		/// </summary>
		private string[] _licenseKeys = new string[] { };
		public string[] LicenseKeys
		{
			get { return _licenseKeys; }
			set { _licenseKeys = value; }
		}

		private string[] _resellers = new string[] { };
		public string[] Resellers
		{
			get { return _resellers; }
			set { _resellers = value; }
		}

		private SerialKeyRange[] _serialKeys = new SerialKeyRange[] { };
		public SerialKeyRange[] SerialKeys
		{
			get { return _serialKeys; }
			set { _serialKeys = value; }
		}
	}

	/// <summary>
	/// Begin and End are stored as read; IsSerialBlacklisted compares them as numbers.
	/// </summary>
	public struct SerialKeyRange
	{
		public SerialKeyRange(string begin, string end)
		{
			_begin = begin;
			_end = end;
		}

		private string _begin;
		public string Begin
		{
			get { return _begin; }
			set { _begin = value; }
		}

		private string _end;
		public string End
		{
			get { return _end; }
			set { _end = value; }
		}
	}
}
