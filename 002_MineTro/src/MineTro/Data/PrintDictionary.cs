/*
 * Stores print and page settings as typed values in a string-keyed map, exposed both through typed
 * properties and as a dictionary of strings. Typed getters read the local map, then one fallback
 * dictionary, then a supplied default, and they convert string values that arrived through
 * SetValues or the indexer. Typed setters go through one private path that records an undo entry
 * when an undo manager is present and removes the key when the value is null. Composite values
 * such as margins, decimals and resolutions are spread over several suffixed keys. GetPageSettings
 * and ApplyPageSettings convert between these stored values and System.Drawing.Printing page
 * settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Drawing.Printing;
using System.Drawing;
using MineTro.Utils;

namespace MineTro.Data
{
	public class PrintDictionary : IDictionary<string, string>
	{
		#region Internal Storage Methods

		/// <summary>
		/// Values keep their runtime type: int, bool and float from the typed setters, string from
		/// Set(string), SetValues, Add and the indexer.
		/// </summary>
		Dictionary<string, object> _keyvalues;
		/// <summary>
		/// Consulted only by the typed reads, and only one level deep: its own fallback is never
		/// searched. Writes always go to the local map.
		/// </summary>
		PrintDictionary _fallback;

		public PrintDictionary()
        {
            _keyvalues = new Dictionary<string, object>();
        }


		public PrintDictionary(PrintDictionary fallback): this()
        {
			_fallback = fallback;
        }

		/// <summary>
		/// Changes are recorded in undo.UndoManager whenever both the source and its manager are
		/// non-null at the time of the change.
		/// </summary>
		public PrintDictionary(PrintDictionary fallback, IUndoSource undo) : this(fallback)
		{
			this._undo = undo;
		}


		/// <summary>
		/// A null document falls back to the application-wide preferences dictionary.
		/// </summary>
		public static PrintDictionary FromDocument(NMMapsDoc doc)
		{
			if(doc == null) return NMPreferences.Instance.PrintSetupDictionary;
			return doc.PrintSetupDictionary;
		}

        private object ObjectForKey(string key, object _default)
        {
            object val = ObjectForKey(key);
            if (val == null) val = _default;
            return val;
        }

        /// <summary>
        /// A key that is missing locally, or stored as null, is looked up in the fallback's local
        /// map. A result of null means neither map has it.
        /// </summary>
        private object ObjectForKey(string key)
        {
            if (String.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            object val;
            _keyvalues.TryGetValue(key, out val);
            if (val == null && _fallback != null)
                _fallback._keyvalues.TryGetValue(key, out val);
            return val;
        }

        private void SetObjectForKey(object val, string key)
        {
			if (String.IsNullOrEmpty(key))
				throw new ArgumentNullException("key");

			// The undo action restores the locally stored old value. If the key had no local
			// value, undoing removes it, so reads fall back again. That undo call goes through
			// this same method and is itself recorded.
			if(_undo != null && _undo.UndoManager != null) {
				object oldVal;
				_keyvalues.TryGetValue(key, out oldVal);
				_undo.UndoManager.Add(string.Format(global::MineTro.Data.MsgStr.ChangeX, "PrintDictionary"), delegate { SetObjectForKey(oldVal, key); });
			}

			if (val == null)
            {
                _keyvalues.Remove(key);
                return;
            }
            _keyvalues[key] = val;
        }
		
		public void Clear(string key)
		{
			SetObjectForKey(null, key);
		}

		public string GetString(string key, string _default)
		{
			object val = ObjectForKey(key, _default);
			if(val == null)
				return _default;

			return val.ToString();
		}

		public void Set(string key, string val)
		{
			SetObjectForKey(val, key);
		}

		/// <summary>
		/// A stored int is returned as is and a string is parsed. A string that does not parse
		/// yields 0, because TryParse overwrites i on failure. Values of any other stored type
		/// return the default.
		/// </summary>
		public int GetInt(string key, int _default)
		{
			int i = _default;

			object o = ObjectForKey(key);
			if(o == null)
				return i;
			
			if(o is int)
				return (int)o;

			string s = o as string;
			if(s != null)
				int.TryParse(o as string, out i);

			return i;
		}

		public void Set(string key, int val)
		{
			SetObjectForKey(val, key);
		}

		/// <summary>
		/// Accepts a stored bool, or a string that bool.TryParse understands ("True", "false").
		/// Otherwise only the exact string "YES" counts as true, matching the YES/NO form the
		/// string indexer produces.
		/// </summary>
		public bool GetBool(string key, bool _default)
		{
			bool v = _default;

			object o = ObjectForKey(key);
			if(o == null)
				return v;
			
			if(o is bool)
				return (bool)o;

			string s = o as string;
			if(s != null) {
				if(!bool.TryParse(s, out v))
					v = s == "YES";
			}

			return v;
		}

		public void Set(string key, bool val)
		{
			SetObjectForKey(val, key);
		}
		
		/// <summary>
		/// Same rules as GetInt: a string that fails to parse yields 0, and values of other stored
		/// types yield the default.
		/// </summary>
		public float GetFloat(string key, float _default)
		{
			float i = _default;

			object o = ObjectForKey(key);
			if (o == null)
				return i;

			if (o is float)
				return (float)o;

			string s = o as string;
			if (s != null)
				float.TryParse(o as string, out i);

			return i;
		}

		public void Set(string key, float val)
		{
			SetObjectForKey(val, key);
		}

		/// <summary>
		/// The decimal is read from four int keys, key.0 through key.3, as written by Set(string,
		/// decimal). Each part falls back to the matching part of the default on its own. For
		/// example, 1.5m is stored as 15, 0, 0, 65536, where the last part holds a scale of 1.
		/// </summary>
		public decimal GetDecimal(string key, decimal _default)
		{
			if(String.IsNullOrEmpty(key)) throw new ArgumentNullException();

			int[] bits = decimal.GetBits(_default);
			for(int i = 0; i < 4; i++) {
				bits[i] = GetInt(key + "." + i, bits[i]);
			}
			return new decimal(bits);
		}

		public void Set(string key, decimal val)
		{
			if(String.IsNullOrEmpty(key)) throw new ArgumentNullException();

			int[] bits = decimal.GetBits(val);
			for(int i = 0; i < 4; i++) {
				Set(key + "." + i, bits[i]);
			}
		}

		/// <summary>
		/// Reads key.Left, key.Right, key.Top and key.Bottom, which match the Margins constructor
		/// order. Each side falls back to the default separately.
		/// </summary>
		public Margins GetMargins(string key, Margins _default)
		{
			if(String.IsNullOrEmpty(key)) throw new ArgumentNullException();

			return new Margins(
				GetInt(key + ".Left", _default.Left),
				GetInt(key + ".Right", _default.Right),
				GetInt(key + ".Top", _default.Top),
				GetInt(key + ".Bottom", _default.Bottom)
				);
		}

		/// <summary>
		/// Each side is a separate Set call, so each records its own undo entry unless the calls
		/// are wrapped in BeginUpdate/EndUpdate.
		/// </summary>
		public void Set(string key, Margins val)
		{
			if(String.IsNullOrEmpty(key)) throw new ArgumentNullException();

			Set(key + ".Left", val.Left);
			Set(key + ".Top", val.Top);
			Set(key + ".Right", val.Right);
			Set(key + ".Bottom", val.Bottom);
		}

		public MarginUnit GetMarginUnit(string key, MarginUnit _default)
		{
			return (MarginUnit)GetInt(key, (int)_default);
		}

		public void Set(string key, MarginUnit val)
		{
			Set(key, (int)val);
		}

		/// <summary>
		/// Writes strings straight into the local map, overwriting existing keys. This bypasses the
		/// undo recording and null removal in SetObjectForKey.
		/// </summary>
		public void SetValues(IDictionary<string, string> keyvalues)
		{
			foreach(string key in keyvalues.Keys) {
				_keyvalues[key] = keyvalues[key];
			}
		}

		#endregion

		#region Standard

		public Size PrinterPaperSize
		{
			get
			{
				int width = GetInt("PrinterPaperWidth", 827);
				int height = GetInt("PrinterPaperHeight", 1169);
				// If either stored dimension is zero or negative, both are replaced by the
				// defaults, so a partial size is never returned.
				if(width <= 0 || height <= 0)
					return new Size(827, 1169);

				return new Size(width, height);
			}
			set
			{
				Set("PrinterPaperWidth", value.Width);
				Set("PrinterPaperHeight", value.Height);
			}
		}


		public string PrinterName
		{
			get { return GetString("PrinterName", null); }
			set { Set("PrinterName", value); }
		}

		public PrinterResolution PrinterResolution
		{
			get {
				int kind = GetInt("PrinterResolutionKind", (int)PrinterResolutionKind.Custom);
				int resX = GetInt("PrinterResolutionX", 300);
				int resY = GetInt("PrinterResolutionY", 300);
				return new PrinterResolution() { X=resX, Y=resY, Kind=(PrinterResolutionKind)kind };
			}
			set {
				// Null clears all three keys, so later reads fall back and then default to Custom
				// kind at 300 by 300.
				if(value == null) {
					Clear("PrinterResolutionKind");
					Clear("PrinterResolutionX");
					Clear("PrinterResolutionY");
				} else {
					Set("PrinterResolutionKind", (int)value.Kind);
					Set("PrinterResolutionX", value.X);
					Set("PrinterResolutionY", value.Y);
				}
			}
		}

		public int PrinterRawPaperSource
		{
			get { return GetInt("PrinterRawPaperSource", 0); }
			set { Set("PrinterRawPaperSource", value); }
		}

		#endregion

		#region Map Settings

		public Size MapPrintableArea
		{
			get
			{
				// Swaps the paper sides for landscape, then subtracts the margins and clamps each
				// side to at least 1. For example, paper 827 by 1169 in landscape with margins of
				// 100 on each side gives 1169 - 200 by 827 - 200, that is 969 by 627.
				Size paperSize = this.PrinterPaperSize;
				if(MapLandscape) {
					int swap = paperSize.Width;
					paperSize.Width = paperSize.Height;
					paperSize.Height = swap;
				}

				Margins marg = MapMargins;
				paperSize.Width -= (marg.Left + marg.Right);
				paperSize.Height -= (marg.Top + marg.Bottom);

				if(paperSize.Width < 1)
					paperSize.Width = 1;

				if(paperSize.Height < 1)
					paperSize.Height = 1;

				return paperSize;
			}
		}

		#endregion

		#region PrintSettings

		public PageSettings GetPageSettings()
		{
			PrinterSettings printerSettings = new PrinterSettings();
			string name = PrinterName;
			// With no stored name, each installed printer is tried in turn until the default is
			// found; if none is the default, the last one is kept. With a stored name, only an
			// exact match is selected; otherwise the printer chosen by the PrinterSettings
			// constructor stays.
			foreach(string printerName in PrinterSettings.InstalledPrinters) {
				if(String.IsNullOrEmpty(name)) {
					printerSettings.PrinterName = printerName;
					if(printerSettings.IsDefaultPrinter)
						break;
				}
				if(printerName == name) {
					printerSettings.PrinterName = name;
					break;
				}
			}

			PageSettings pageSettings = printerSettings.DefaultPageSettings;
			pageSettings.PrinterResolution = this.PrinterResolution;
			pageSettings.PaperSource.RawKind = this.PrinterRawPaperSource;
			
			bool hasCustom = false;
			bool matchedSize = false;
			Size paperSize = this.PrinterPaperSize;

			// The first non-custom paper with exactly the stored width and height wins. Custom
			// entries are only noted, because their size says nothing about what the printer
			// accepts.
			foreach(PaperSize paper in printerSettings.PaperSizes) {
				if(paper.Kind == PaperKind.Custom) {
					hasCustom = true;
					continue;
				}
				if(paper.Width == paperSize.Width && paper.Height == paperSize.Height) {
					matchedSize = true;
					pageSettings.PaperSize = paper;
					break;
				}
			}

			// With no match, a custom paper size is built only if the printer offers a Custom
			// kind. Otherwise the printer's default paper size stays.
			if(!matchedSize) {
				if(hasCustom) {
					pageSettings.PaperSize = new PaperSize(global::MineTro.Data.MsgStr.Custom, paperSize.Width, paperSize.Height);
				}
			}

			return pageSettings;
		}

		public void ApplyPageSettings(PageSettings page)
		{
			// Each assignment below goes through its own setter and records separate undo entries.
			// Wrap the call in BeginUpdate/EndUpdate to group them.
			if(page == null) throw new ArgumentException("page");

			this.PrinterName = page.PrinterSettings.PrinterName;
			this.PrinterResolution = page.PrinterResolution;
			this.PrinterRawPaperSource = page.PaperSource.RawKind;

			this.PrinterPaperSize = new Size(page.PaperSize.Width, page.PaperSize.Height);
		}

		#endregion

		#region Options
		// options

		public bool PrintMap
		{
			get { return GetBool("PrintMap", true); }
			set { Set("PrintMap", value); }
		}

		public bool PrintText
		{
			get { return GetBool("PrintText", false); }
			set { Set("PrintText", value); }
		}

		public bool PrintScreenWriter
		{
			get { return GetBool("PrintScreenWriter", false); }
			set { Set("PrintScreenWriter", value); }
		}

		#endregion

		#region MapSettings

		public bool MapPrintBackground
		{
			get { return GetBool("MapPrintBackground", false); }
			set { Set("MapPrintBackground", value); }
		}

		public bool MapPrintNoText
		{
			get { return GetBool("MapPrintNoText", false); }
			set {Set("MapPrintNoText", value); }
		}

		public MarginUnit MapUnit
		{
			get { return GetMarginUnit("MapUnit", MarginUnit.Inch); }
			set { Set("MapUnit", value); }
		}

		public bool MapLandscape
		{
			// The orientation is stored as an int under a key other than the property name. Any
			// nonzero value means landscape, and a missing key defaults to landscape.
			get { return GetInt("NMmmOrientation", 1) != 0; }
			set { Set("NMmmOrientation", value ? 1 : 0); }
		}

		public Margins MapMargins
		{
			get { return GetMargins("MapMargins", new Margins()); }
			set { Set("MapMargins", value); }
		}

		#endregion
		
		#region TextSettings

		public bool TextIncludeAttachedText
		{
			get { return GetBool("TextIncludeAttachedText", true); }
			set { Set("TextIncludeAttachedText", value); }
		}

		public bool TextIncludeNotesText
		{
			get { return GetBool("TextIncludeNotesText", true); }
			set { Set("TextIncludeNotesText", value); }
		}

		public bool TextIncludeHiddenBranch
		{
			get { return GetBool("TextIncludeHiddenBranch", false); }
			set { Set("TextIncludeHiddenBranch", value); }
		}

		public bool TextIncludeScreenWriter
		{
			get { return GetBool("TextIncludeScreenWriter", false); }
			set { Set("TextIncludeScreenWriter", value); }
		}

		public MarginUnit TextUnit
		{
			get { return GetMarginUnit("TextUnit", MarginUnit.Inch); }
			set { Set("TextUnit", value); }
		}

		public bool TextLandscape
		{
			// The key string differs from the property name; renaming it would stop reading values
			// already stored under that key.
			get { return GetBool("TextLanscape", false); }
			set { Set("TextLanscape", value); }
		}

		public Margins TextMargins
		{
			get { return GetMargins("TextMargins", new Margins()); }
			set { Set("TextMargins", value); }
		}

		#endregion

		#region ScreenWriter

		public bool SWIncludeMapText
		{
			get { return GetBool("SWIncludeMapText", false); }
			set { Set("SWIncludeMapText", value); }
		}

		public bool SWIncludeNotesText
		{
			get { return GetBool("SWIncludeNotesText", false); }
			set { Set("SWIncludeNotesText", value); }
		}

		public bool SWIncludesAttachedText
		{
			get { return GetBool("SWIncludesAttachedText", false); }
			set { Set("SWIncludesAttachedText", value); }
		}

		public bool SWIncludeHiddenBranches
		{
			get { return GetBool("SWIncludeHiddenBranches", false); }
			set { Set("SWIncludeHiddenBranches", value); }
		}

		public bool SWIncludeBranchWithoutScript
		{
			get { return GetBool("SWIncludeBranchWithoutScript", false); }
			set { Set("SWIncludeBranchWithoutScript", value); }
		}

		public bool SWAllScript
		{
			get { return GetBool("SWAllScript", false); }
			set { Set("SWAllScript", value); }
		}
		#endregion


		#region IDictionary<string,string> Members

		public void Add(string key, string value)
		{
			// Dictionary.Add throws on a duplicate key, whereas Add(KeyValuePair) below
			// overwrites.
			_keyvalues.Add(key, value);
		}

		bool IDictionary<string, string>.ContainsKey(string key)
		{
			return _keyvalues.ContainsKey(key);
		}

		ICollection<string> IDictionary<string, string>.Keys
		{
			get { return _keyvalues.Keys; }
		}

		bool IDictionary<string, string>.Remove(string key)
		{
			return _keyvalues.Remove(key);
		}

		bool IDictionary<string, string>.TryGetValue(string key, out string value)
		{
			object o;
			bool res = _keyvalues.TryGetValue(key, out o);
			value = o != null ? o.ToString() : null;

			return res;
		}

		ICollection<string> IDictionary<string, string>.Values
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		/// <summary>
		/// The indexer reads only the local map and not the fallback, so a missing key throws
		/// KeyNotFoundException. Booleans become YES/NO and floats use G9 so that they parse back
		/// to the same value.
		/// </summary>
		string IDictionary<string, string>.this[string key]
		{
			get
			{
				object o = _keyvalues[key];
				if(o == null)
					return null;

				if(o is bool)
					return (bool)o ? "YES" : "NO";

				if(o is float)
					return ((float)o).ToString("G9");

				return o.ToString();
			}
			set
			{
				// Stores the string directly, without undo recording, and a null value stays in
				// the map instead of removing the key.
				_keyvalues[key] = value;
			}
		}
		public void Add(KeyValuePair<string, string> item)
		{
			_keyvalues[item.Key] = item.Value;
		}

		void ICollection<KeyValuePair<string, string>>.Clear()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		bool ICollection<KeyValuePair<string, string>>.Contains(KeyValuePair<string, string> item)
		{
			return _keyvalues.ContainsKey(item.Key);
		}

		void ICollection<KeyValuePair<string, string>>.CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		int ICollection<KeyValuePair<string, string>>.Count
		{
			get { return _keyvalues.Count; }
		}

		bool ICollection<KeyValuePair<string, string>>.IsReadOnly
		{
			get { return false; }
		}

		bool ICollection<KeyValuePair<string, string>>.Remove(KeyValuePair<string, string> item)
		{
			return _keyvalues.Remove(item.Key);
		}

		/// <summary>
		/// Uses plain ToString, so booleans appear here as True/False rather than the indexer's
		/// YES/NO. GetBool reads both forms.
		/// </summary>
		IEnumerator<KeyValuePair<string, string>> IEnumerable<KeyValuePair<string, string>>.GetEnumerator()
		{
			foreach(string key in _keyvalues.Keys) {
				yield return new KeyValuePair<string, string>(key, _keyvalues[key].ToString());
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<KeyValuePair<string, string>>)this).GetEnumerator();
		}

		/// <summary>
		/// Raised only when the outermost EndUpdate finishes, never by individual Set calls.
		/// </summary>
		public event EventHandler Updated;

		protected void OnUpdated()
		{
			if(Updated != null) Updated(this, EventArgs.Empty);
		}

		private IUndoSource _undo;
		#endregion

		#region BeginUpdate EndUpdate Members

		/// <summary>
		/// Nesting depth of BeginUpdate calls; Updated fires only when it returns to zero.
		/// </summary>
		int _isUpdating;
		public bool IsUpdating
		{
			get { return _isUpdating > 0; }
		}

		/// <summary>
		/// Opens an undo group and adds an entry that calls EndUpdate. Together with the
		/// BeginUpdate entry added by EndUpdate, this brackets the group's undo actions with a
		/// matching pair.
		/// </summary>
		public void BeginUpdate()
		{
			if(_undo != null && _undo.UndoManager != null) {
				_undo.UndoManager.BeginGroup(string.Format(global::MineTro.Data.MsgStr.ChangeX, "PrintDictionary"));
			}
			_isUpdating++;
			if(_undo != null && _undo.UndoManager != null) {
				_undo.UndoManager.Add(delegate { EndUpdate(); });
			}
		}

		/// <summary>
		/// The undo entry is added before the balance check, so an unmatched call still records it
		/// before throwing InvalidOperationException.
		/// </summary>
		public void EndUpdate()
		{
			if(_undo != null && _undo.UndoManager != null) {
				_undo.UndoManager.Add(delegate { BeginUpdate(); });
			}
			if(!IsUpdating) throw new InvalidOperationException();

			_isUpdating--;
			if(!IsUpdating)
				OnUpdated();
			if(_undo != null && _undo.UndoManager != null) {
				_undo.UndoManager.EndGroup();
			}
		}

		#endregion
	}
}
