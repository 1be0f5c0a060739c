/*
 * Keeps a most-recent-first list of file paths for one type. The list is stored under the current
 * user's registry as values "File 0", "File 1" and so on, in a key built from the application's
 * company name, product name and the type. It is loaded once in the constructor and written back
 * after each Add.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;

namespace PowerGui.Utils {
	public class RecentFiles : IEnumerable<string> {

		private const string OPENED_KEY = "Last {0} Opened"; // 0: {type}
		//type #Extensions
		private string type;
		private int maxCount;

		public RecentFiles(string type)
			: this(type, 10) {
		}

		private RegistryKey OpenRecentKey() {
			string key = string.Format(@"Software\{0}\{1}\{2}", Application.CompanyName, Application.ProductName, string.Format(OPENED_KEY, type));
			RegistryKey baseKey = Registry.CurrentUser.OpenSubKey(key, true);
			if (baseKey == null) {
				baseKey = Registry.CurrentUser.CreateSubKey(key);
			}
			return baseKey;
		}

		private List<string> fileList = new List<string>();

		public RecentFiles(string type, int max) {
			this.type = type;
			// Limits below 4 are raised to 4; the one-argument constructor uses 10.
			maxCount = (max < 4) ? 4 : max;

			using (RegistryKey baseKey = OpenRecentKey()) {
				for (int i = 0; i < maxCount; i++) {
					string name = string.Format("File {0}", i);
					string value = baseKey.GetValue(name) as string;
					// Loading stops at the first missing value; empty strings are skipped without
					// stopping.
					if (value == null) {
						break;
					}
					if (value.Length > 0) {
						fileList.Add(value);
					}
				}
			}
		}

		private void Save() {
			using (RegistryKey baseKey = OpenRecentKey()) {
				// Writes only the current entries; registry values past the list's count keep
				// their old contents.
				for (int i = 0; i < fileList.Count && i < maxCount; i++) {
					string name = string.Format("File {0}", i);
					baseKey.SetValue(name, fileList[i]);
				}
			}
		}

		public void Add(string s) {
			// An existing path (exact, case-sensitive match) moves to the front, so a, b, c plus b
			// gives b, a, c; entries past maxCount are dropped.
			if (fileList.Contains(s)) {
				fileList.Remove(s);
			}
			fileList.Insert(0, s);
			while (fileList.Count > maxCount) {
				fileList.RemoveAt(maxCount);
			}
			Save();
		}

		public int Count {
			get {
				return fileList.Count;
			}
		}

		public string this[int index] {
			get {
				return fileList[index];
			}
		}

		public IEnumerator<string> GetEnumerator() {
			return fileList.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

	}
}
