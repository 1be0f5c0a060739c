/*
 * Keeps a document package unpacked in a private temporary folder and serves named resources from
 * files inside it. OpenPackage decompresses the input file into that folder with TarGz.
 * GetDocument then reads MineTro\Contents.xml into a document that refers back to this package,
 * and resources are read and written through LoadData, LoadImage, SaveData and AddData.
 * SaveDocument writes the contents file, CleanUp prunes unlisted files, and SavePackage compresses
 * the folder into the output. Loaded bytes and images are cached by name through weak references,
 * and Dispose deletes the whole folder.
 */
using PowerGui.Utils;
namespace MineTro.Data {
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.IO.Compression;
	using System.Linq;
	using System.Xml;
	using System.Xml.Serialization;
	using MineTro.Data.Utils;
	using MineTro.Utils;
	using MineTro.Utils.IO;
	using MineTro.Utils.IO.Compression;
	using MineTro.Utils.Logging;
	using File = System.IO.File;
	using Path = System.IO.Path;
	using SD = System.Drawing;
	using SW = System.Windows;

	#endregion

	internal class NMDocumentPackage : IResourceProvider, IDisposable {
		private Guid _id = Guid.NewGuid();
		public Guid ID {
			get { return this._id; }
		}

		private const String _version = "4.0";
		private String _folderName;

		private String _inputFile;

		/// <summary>
		/// Weak references let cached arrays and images be collected when nothing else uses them. A
		/// collected entry reads as a miss and is reloaded from disk.
		/// </summary>
		private Dictionary<String, WeakReference> _dataCache = new Dictionary<String, WeakReference>();
		private Dictionary<String, WeakReference> _imageCache = new Dictionary<String, WeakReference>();

		public NMDocumentPackage() {
			// Create a unique name for the temporary file
			do {
				// Loops until the random name is not an existing directory. The folder itself is
				// not created here but later, when files are extracted or written into it.
				this._folderName = Path.Combine(Path.GetTempPath(), "MineTro_" + Path.GetRandomFileName());
			} while (Directory.Exists(this._folderName));
		}

		public NMDocumentPackage(String input)
			: this() {
			this._inputFile = input;
		}

		~NMDocumentPackage() {
			this.Dispose();
		}

		public void OpenPackage() {
			if (String.IsNullOrEmpty(this._inputFile)) {
				throw new ApplicationException("inputFile not specified");
			}
			// Progress from reading the input file is forwarded as this package's ProgressChanged
			// event.
			using (ReadProgressStream rpStream = new ReadProgressStream(File.OpenRead(this._inputFile))) {
				rpStream.ProgressChanged += new ProgressChangedEventHandler(progressStream_ProgressChanged);
				TarGz.Decompress(rpStream, this._folderName);
			}
		}

		private void progressStream_ProgressChanged(object sender, ProgressChangedEventArgs e) {
			if (!(this.ProgressChanged == null)) {
				this.ProgressChanged(this, e);
			}
		}

		public void SavePackage(String output) {
			using (Stream fs = File.Create(output)) {
				this.SavePackage(fs);
			}
		}

		public void SavePackage(Stream writer) {
			// version
			if (!File.Exists(this.GetFileVersionFilePath())) {
				File.WriteAllText(this.GetFileVersionFilePath(), _version);
			}
			TarGz.Compress(this._folderName, writer);
		}

		public Boolean HasData(String name) {
			// A cache key counts even when its weak target has been collected, because only the
			// key's presence is checked.
			if (this._dataCache.ContainsKey(name)) {
				return true;
			}

			String filename = this.GetResourcePath(name);
			if (filename != null && File.Exists(filename)) {
				return true;
			}

			return false;
		}

		public Byte[] LoadData(String name) {
			return LoadData(name, true);
		}

		private Byte[] LoadData(String name, bool cache) {
			// On a cache hit the cached array itself is returned, so a caller that modifies it
			// changes what later callers receive until it is collected or replaced.
			Byte[] arr = this._dataCache.ContainsKey(name) ? this._dataCache[name].Target as Byte[] : null;

			if (arr == null) {
				String filename = this.GetResourcePath(name);
				if (filename == null || !File.Exists(filename)) {
					Logger.Shared.Log(LogSeverity.Info, "requested resource is not stored in resourceProvider", name, "returning null");
					return null;
				}

				// The buffer is presized to the file length, and copying through
				// ReadProgressStream raises ProgressChanged for resource reads as well.
				using (MemoryStream ms = new MemoryStream((Int32)MineTro.Utils.IO.File.GetLength(filename))) {
					using (ReadProgressStream rpStream = new ReadProgressStream(File.OpenRead(filename))) {
						rpStream.ProgressChanged += new ProgressChangedEventHandler(progressStream_ProgressChanged);
						StreamHelper.Copy(rpStream, ms);
						arr = ms.ToArray();
					}
				}

				if (cache) {
					this._dataCache[name] = new WeakReference(arr);
				}

				return arr;
			} else {
				return arr;
			}
		}

		public System.Drawing.Image LoadImage(String name) {
			if (String.IsNullOrEmpty(name)) {
				return null;
			}

			System.Drawing.Image image = this._imageCache.ContainsKey(name) ? this._imageCache[name].Target as System.Drawing.Image : null;
			if (image == null) {
				// Bytes are loaded without caching them, so only the decoded image is held in a
				// cache, not both.
				byte[] arr = this.LoadData(name, false);

				image = ImageUtil.GetImage(arr);
				if (image != null) {
					this._imageCache[name] = new WeakReference(image);
				}
			}
			return image;
		}

		public void SaveData(String name, Byte[] data) {
			using (MemoryStream ms = new MemoryStream(data)) {
				this.SaveData(name, ms);
			}
		}

		public void SaveData(String name, Stream reader) {
			String path = this.GetResourcePath(name);
			if (path == null) {
				throw new ArgumentException("resource name must refer to a location inside the package", "name");
			}
			String dir = Path.GetDirectoryName(path);
			if (!Directory.Exists(dir)) {
				Directory.CreateDirectory(dir);
			}

			using (Stream fs = File.Create(path)) {
				StreamHelper.Copy(reader, fs);
			}
			// Both cache entries are dropped so the next load rereads the new file.
			this._dataCache.Remove(name);
			this._imageCache.Remove(name);
		}

		/// <summary>
		/// Removes named resources from the resourceProvider
		/// </summary>
		/// <param name="name">the name of the resource to remove</param>
		public void RemoveObject(String name) {
			String path = this.GetResourcePath(name);

			if (path != null && File.Exists(path)) {
				File.Delete(path);
			}
			this._dataCache.Remove(name);
			this._imageCache.Remove(name);
		}

		/// <summary>
		/// Loads the Doc from a ResourceProvider
		/// </summary>
		/// <returns>The loaded document</returns>
		public NMMapsDoc GetDocument() {
			using (StreamReader r = File.OpenText(this.GetContentsFilePath())) {
				using (XmlReader reader = XmlReader.Create(r)) {
					NMMapsDoc doc = new NMMapsDoc();
					doc.Package = this;
					doc.ReadXml(reader);
					return doc;
				}
			}
		}

		public void SaveDocument(NMMapsDoc doc) {
			XmlSerializer ser = new XmlSerializer(typeof(NMMapsDoc));
			String contentsFile = this.GetContentsFilePath();
			String dir = Path.GetDirectoryName(contentsFile);
			if (!Directory.Exists(dir)) {
				Directory.CreateDirectory(dir);
			}
			using (Stream fs = File.Create(this.GetContentsFilePath())) {
				ser.Serialize(fs, doc);
			}
		}

		/// <summary>
		/// Names to keep are resolved to full paths under the folder and matched exactly against
		/// the listed files. Contents.xml is always kept, and every other file, including
		/// fileVersion.txt, is deleted.
		/// </summary>
		public void CleanUp(IEnumerable<String> namesToKeep) {
			if (Directory.Exists(this._folderName)) {
				List<String> filesToKeep = new List<String>();
				foreach (String s in namesToKeep) {
					filesToKeep.Add(Path.GetFullPath(Path.Combine(this._folderName, s)));
				}
				filesToKeep.Add(this.GetContentsFilePath());

				foreach (String file in Directory.GetFiles(this._folderName, "*", SearchOption.AllDirectories)) {
					if (!filesToKeep.Contains(file)) {
						File.Delete(file);
					}
				}
			}
		}

		private String GetContentsFilePath() {
			return Path.Combine(this._folderName, "MineTro\\Contents.xml");
		}

		/// <summary>
		/// Returns null when the name resolves outside the package folder, for example "..\x". The
		/// trailing separator stops a folder named "MineTro_ab" from matching a sibling
		/// "MineTro_abc".
		/// </summary>
		private String GetResourcePath(String name) {
			// Example: the folder C:\Temp\MineTro_ab and the name Images\x.png give
			// C:\Temp\MineTro_ab\Images\x.png; the prefix test ignores case.
			String root = Path.GetFullPath(this._folderName);
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) {
				root += Path.DirectorySeparatorChar;
			}
			String path = Path.GetFullPath(Path.Combine(root, name));
			if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase)) {
				return null;
			}
			return path;
		}

		private String GetFileVersionFilePath() {
			return Path.Combine(this._folderName, "MineTro\\fileVersion.txt");
		}

		public event ProgressChangedEventHandler ProgressChanged;

		/// <summary>
		/// Stores data under name and returns the name actually used, which callers must keep. If
		/// the file already holds identical bytes, nothing is written. If it holds different bytes,
		/// the existing file stays and the data goes under a new name. The first loop pass only
		/// re-resolves the original name; each later pass appends the pass count to the name built
		/// so far, so a becomes a1, then a12, until no file exists.
		/// </summary>
		public String AddData(String name, Byte[] data) {
			String path = this.GetResourcePath(name);

			if (path != null && File.Exists(path)) {
				Byte[] previousData = this.LoadData(name);
				if (previousData.Length == data.Length) {
					// The loop leaves i equal to the length only when every byte matches; two
					// empty arrays also match.
					Int32 i = 0;
					for (; i < previousData.Length; i++) {
						if (previousData[i] != data[i]) {
							break;
						}
					}

					if (i == previousData.Length) {
						return name;
					}
				}
			}
			Int32 iterationCount = 0;
			while (File.Exists(path)) {
				if (iterationCount > 0) {
					name += iterationCount.ToString();
				}
				path = this.GetResourcePath(name);
				iterationCount++;
			}
			this.SaveData(name, data);
			return name;
		}

		#region IDisposable Members

		/// <summary>
		/// Deletes the temporary folder and everything in it. The finalizer calls this too, so an
		/// undisposed package also removes the folder when finalized.
		/// </summary>
		public void Dispose() {
			if (Directory.Exists(this._folderName)) {
				Directory.Delete(this._folderName, true);
			}
		}

		#endregion
	}
}
