#region Using Directives

using System;
using System.IO;
using System.Reflection;
using System.Text;

#endregion

namespace MineTro.Utils.IO {
	/// <summary>
	/// Groups different static path utilities.
	/// </summary>
	public static class Path {
		/// <summary>
		/// Removes invaild filename characters from the specified name.
		/// </summary>
		/// <param name="filename">Filename to remove invalid characters from.</param>
		/// <returns>The filename, cleaned of the invalid characters.</returns>
		public static string RemoveInvalidFilenameCharacters(string filename) {
			if(!string.IsNullOrEmpty(filename)) {
				char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();
				// Null, empty, or already valid names are returned as the same instance.
				if(filename.IndexOfAny(invalidChars) != -1) {
					StringBuilder builder = new StringBuilder(filename);

					foreach(char invalid in invalidChars) {
						// The directory separator is kept even though it is an invalid file name
						// character. On Windows "a\b:c" becomes "a\bc", and '/' is still removed.
						if(System.IO.Path.DirectorySeparatorChar != invalid) {
							if(filename.IndexOf(invalid) != -1)
								builder.Replace(invalid.ToString(), "");
						}
					}

					filename = builder.ToString();
				}
			}

			return filename;
		}

		/// <summary>
		/// Removes every consecutive invalid white characters of the specified value. That means
		/// if the string contains the double whitespace ('  ') is turn into a single one (' ').
		/// </summary>
		/// <param name="value">Value to remove multiple white spaces from.</param>
		/// <returns>The string value without multiple whitespaces.</returns>
		public static string RemoveMultipleWhiteSpaces(string value) {
			// value must not be null.
			if(value.IndexOf("  ") == -1)
				return value;

			StringBuilder builder = new StringBuilder(value);

			int size;
			// Each pass collapses pairs, so runs shrink until length stops changing: five spaces
			// go to 3, then 2, then 1.
			do {
				size = builder.Length;
				builder = builder.Replace("  ", " ");
			} while(size > builder.Length);

			return builder.ToString();
		}

		/// <summary>
		/// Creates the specified directory in a recursive way.
		/// </summary>
		/// <param name="dir">Directory to create.</param>
		public static void CreateDirectoryRecursively(string dir) {
			if(string.IsNullOrEmpty(dir))
				return;

			if(Directory.Exists(dir))
				return;

			// GetDirectoryName returns null at a root, which ends the recursion through the empty
			// check above.
			string parent = System.IO.Path.GetDirectoryName(dir);
			CreateDirectoryRecursively(parent);
			Directory.CreateDirectory(dir);
		}

		static string _localAppPath;

		/// <summary>
		/// Gets the local app directory for the application.
		/// </summary>
		/// <returns>The directory inside the local user application directory.</returns>
		public static string GetLocalAppPath() {
			// Computed once per process and cached; the directory is still recreated on every call
			// in case it was deleted.
			if(_localAppPath == null) {
				// results in "<local application data>\<company>\<product>" of the entry assembly

				Assembly assembly = Assembly.GetEntryAssembly();
				string dir = global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.LocalApplicationData);

				AssemblyCompanyAttribute c = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyCompanyAttribute));
				AssemblyProductAttribute p = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));

				StringBuilder builder = new StringBuilder(dir);

				// A missing attribute skips its segment; with neither, the result is the local
				// application data folder itself.
				if(c != null)
					builder.AppendFormat("{0}{1}", System.IO.Path.DirectorySeparatorChar, c.Company);

				if(p != null)
					builder.AppendFormat("{0}{1}", System.IO.Path.DirectorySeparatorChar, p.Product);

				_localAppPath = builder.ToString();
			}

			CreateDirectoryRecursively(_localAppPath);

			return _localAppPath;
		}
	}
}
