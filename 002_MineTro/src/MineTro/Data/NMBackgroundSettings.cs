/*
 * Holds a map's background settings: a colour, an image stored through a resource provider, and
 * that image's opacity, size, tile mode and offset. Each setter runs inside an undo group for the
 * background. A change marks the owning base object dirty, registers an undo action that calls the
 * same setter with the old value, stores the new value, then raises BackgroundSettingsChanged. The
 * undo manager and dirty flag both come from the base object given at construction. WriteXml and
 * ReadXml map each setting to a named child element, and reading goes through the setters, so
 * loaded values are recorded for undo too.
 */
using PowerGui.Utils;
namespace MineTro.Data {
	#region Using Directives

	using System;
	using System.Drawing;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;
	using System.Xml.XPath;
	using MineTro.Data.Utils;
	using MineTro.Utils;

	#endregion

	public class NMBackgroundSettings : IUndoSource {
		#region Fields

		private NMBase _baseObject;

		private Color _color;

		internal delegate IResourceProvider GetRecourseProviderCallback();

		/// <summary>
		/// Supplies the provider that image bytes are loaded from and saved to; it must be assigned
		/// before Image is read, because the getter calls it directly.
		/// </summary>
		internal GetRecourseProviderCallback GetResourceProvider;

		private String _imageFilename;
		/// <summary>
		/// Opacity starts at 0.5 rather than zero.
		/// </summary>
		private Single _imageOpacity = 0.5f;
		private SizeF _imageSize;
		private ImageTileMode _imageTileMode;
		private PointF _imageOffset;

		#endregion

		#region Constructors

		public NMBackgroundSettings(NMBase baseObject) {
			this._baseObject = baseObject;
		}

		#endregion

		#region Properties

		public Color Color {
			get {
				return this._color;
			}
			set {
				if (this._color != value) {
					// Capturing old before assigning lets the undo action restore it. Undoing
					// calls this setter again, so the restore is itself marked dirty, recorded and
					// announced.
					using (UndoManager.BeginGroup(this, MsgStr.ChangeX.ToFormat("Background"))) {
						this.IsDirty = true;
						Color old = this._color;
						UndoManager.Add(this, new SimpleAction(delegate() {
							this.Color = old;
						}));
						this._color = value;
						this.OnBackgroundSettingsChanged();
					}
				}
			}
		}

		/// <summary>
		/// The background colour made fully opaque, as views paint it under the map; white when no
		/// colour is set.
		/// </summary>
		public Color OpaqueColor {
			get {
				return this._color.IsEmpty ? Color.White : Color.FromArgb(255, this._color);
			}
		}

		public Image Image {
			get {
				// Reading has a side effect: when the provider returns no image for the stored
				// name, ImageFilename is cleared, which marks the document dirty, records an undo
				// step and raises the change event.
				if (!String.IsNullOrEmpty(this.ImageFilename) && this.GetResourceProvider() != null) {
					Image result = this.GetResourceProvider().LoadImage(this.ImageFilename);
					if (result == null) {
						this.ImageFilename = null;
					}
					return result;
				}
				return null;
			}
			set {
				// The check loads the current image through the getter and compares references. A
				// null value stores an empty filename. A non-null value is saved under
				// Images\BackgroundImage followed by a random number, and that name is stored.
				if (this.Image != value) {
					using (UndoManager.BeginGroup(this, MsgStr.ChangeX.ToFormat("Background"))) {
						String str = "";
						if (value != null) {
							Random r = new Random();
							str = "Images\\BackgroundImage{0}".ToFormat(r.Next());
							if ((this.GetResourceProvider != null) && (this.GetResourceProvider() != null)) {
								this.GetResourceProvider().SaveData(str, ImageUtil.GetData(value));
							}
						}
						this.ImageFilename = str;
					}
				}
			}
		}

		internal String ImageFilename {
			get {
				return this._imageFilename;
			}
			set {
				// There is no equality check here, so assigning the same name still records an
				// undo step and raises the change event.
				using (UndoManager.BeginGroup(this, MsgStr.ChangeX.ToFormat("Background"))) {
					this.IsDirty = true;
					String old = this._imageFilename;
					UndoManager.Add(this, new SimpleAction(delegate() {
						this.ImageFilename = old;
					}));
					this._imageFilename = value;
					this.OnBackgroundSettingsChanged();
				}
			}
		}

		public Single ImageOpacity {
			get {
				return this._imageOpacity;
			}
			set {
				Single old = this._imageOpacity;
				if (this._imageOpacity != value) {
					using (UndoManager.BeginGroup(this, MsgStr.ChangeX.ToFormat("Background"))) {
						this.IsDirty = true;
						UndoManager.Add(this, new SimpleAction(delegate() {
							this.ImageOpacity = old;
						}));
						this._imageOpacity = value;
						this.OnBackgroundSettingsChanged();
					}
				}
			}
		}

		public SizeF ImageSize {
			get {
				return this._imageSize;
			}
			set {
				if (this._imageSize != value) {
					using (UndoManager.BeginGroup(this, MsgStr.ChangeX.ToFormat("Background"))) {
						this.IsDirty = true;
						SizeF old = this._imageSize;
						UndoManager.Add(this, new SimpleAction(delegate() {
							this.ImageSize = old;
						}));
						this._imageSize = value;
						this.OnBackgroundSettingsChanged();
					}
				}
			}
		}

		public ImageTileMode ImageTileMode {
			get {
				return this._imageTileMode;
			}
			set {
				if (this._imageTileMode != value) {
					using (UndoManager.BeginGroup(this, MsgStr.ChangeX.ToFormat("Background"))) {
						this.IsDirty = true;
						ImageTileMode old = this._imageTileMode;
						UndoManager.Add(this, new SimpleAction(delegate() {
							this.ImageTileMode = old;
						}));
						this._imageTileMode = value;
						this.OnBackgroundSettingsChanged();
					}
				}
			}
		}

		public PointF ImageOffset {
			get {
				return this._imageOffset;
			}
			set {
				if (this._imageOffset != value) {
					using (UndoManager.BeginGroup(this, MsgStr.ChangeX.ToFormat("Background"))) {
						this.IsDirty = true;
						PointF old = this._imageOffset;
						UndoManager.Add(this, new SimpleAction(delegate() {
							this.ImageOffset = old;
						}));
						this._imageOffset = value;
						this.OnBackgroundSettingsChanged();
					}
				}
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Raised after any setting changes, including undo restores and XML loads.
		/// </summary>
		internal event EventHandler BackgroundSettingsChanged;

		protected virtual void OnBackgroundSettingsChanged() {
			if (this.BackgroundSettingsChanged != null) {
				this.BackgroundSettingsChanged(this, EventArgs.Empty);
			}
		}

		#endregion

		#region XML IO

		public void WriteXml(XmlWriter writer) {
			writer.WriteNSColor("backgroundColor", this.Color);
			writer.WriteString("backgroundImageFilename", this.ImageFilename);
			writer.WriteFloat("backgroundImageOpacity", this.ImageOpacity);
			writer.WriteSizeF("backgroundImageSize", this.ImageSize);
			// The tile mode is written as its integer value, which ReadXml converts back through
			// NMXmlHelper.EnumReader.
			writer.WriteElementString("backgroundImageTileMode", ((Int32)this.ImageTileMode).ToString());
			writer.WritePointF("backgroundImageOffset", this.ImageOffset);
		}

		public void ReadXml(XPathNavigator navigator, String parentElement) {
			// Each path is absolute from the document root under parentElement, for example
			// /map/backgroundColor when parentElement is map. A missing element leaves the current
			// value unchanged.
			XPathNavigator nav = navigator.SelectSingleNode("/{0}/backgroundColor".ToFormat(parentElement));
			if (nav != null) {
				this.Color = nav.ReadSubtree().ReadColorElement();
			}

			nav = navigator.SelectSingleNode("/{0}/backgroundImageFilename".ToFormat(parentElement));
			if (nav != null) {
				this.ImageFilename = nav.Value;
			}

			nav = navigator.SelectSingleNode("/{0}/backgroundImageOpacity".ToFormat(parentElement));
			if (nav != null) {
				this.ImageOpacity = (Single)nav.ValueAsDouble;
			}

			nav = navigator.SelectSingleNode("/{0}/backgroundImageSize".ToFormat(parentElement));
			if (nav != null) {
				this.ImageSize = nav.ReadSubtree().ReadSizeF();
			}

			nav = navigator.SelectSingleNode("/{0}/backgroundImageTileMode".ToFormat(parentElement));
			if (nav != null) {
				this.ImageTileMode = NMXmlHelper.EnumReader<ImageTileMode>.Read(nav.ValueAsInt);
			}

			nav = navigator.SelectSingleNode("/{0}/backgroundImageOffset".ToFormat(parentElement));
			if (nav != null) {
				this.ImageOffset = nav.ReadSubtree().ReadPointF();
			}
		}
		#endregion

		#region IUndoSource Members

		/// <summary>
		/// Null when there is no base object.
		/// </summary>
		public UndoManager UndoManager {
			get {
				if (this._baseObject != null) {
					return this._baseObject.UndoManager;
				}
				return null;
			}
		}

		#endregion

		/// <summary>
		/// Write-only: it forwards the flag to the base object and does nothing without one.
		/// </summary>
		internal Boolean IsDirty {
			set {
				if (this._baseObject != null) {
					this._baseObject.IsDirty = value;
				}
			}
		}
	}
}
