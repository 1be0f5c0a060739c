/*
 * A branch style part whose settings are stored by string key through the base class's GetValue
 * and SetValue, and which copies them onto map branches. Apply walks the given objects and skips
 * any that is not an NMMapBranch. For each branch it copies one group of settings for every Apply
 * flag that is set, so a style can change text position, branch type, connection style, enclosed
 * image, outline numbering, boundary or text width independently. CanApply reports whether at
 * least one branch is present. Outline formats are kept as strings and the enclosed image as
 * encoded bytes, converted on access.
 */
using PowerGui.Utils;
namespace MineTro.Data.Styles {
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using MineTro.Data.Graphics;
	using MineTro.Data.Utils;
	using SD = System.Drawing;
	using SW = System.Windows;

	#endregion

	public class BranchStylePart : StylePart {
		internal BranchStylePart(IStyleDataProvider data)
			: base(data) {
		}

		public override String ClassIdentifier {
			get {
				return "branch";
			}
		}

		#region Instance Methods

		public override void Apply(IEnumerable<object> objects) {
			foreach (Object o in objects) {
				if (o is NMMapBranch) {
					NMMapBranch branch = o as NMMapBranch;

					if (this.ApplyTextRelativePosition) {
						branch.TextRelativePosition = this.TextRelativePosition;
					}

					if (this.ApplyBranchType) {
						branch.BranchType = this.BranchType;
					}

					// The connection style is skipped for a branch with no connection graphic,
					// even when the flag is set.
					if (this.ApplyConnectionStyle && branch.ConnectionGraphic != null) {
						branch.ConnectionGraphic.Style = this.ConnectionStyle;
					}

					if (this.ApplyEnclosedImage) {
						// Reuses the branch's existing image object when there is one and gives it
						// freshly decoded image data. The branch is reassigned only when a new
						// object was created, and the image is decoded again for each branch.
						var img = branch.EnclosedImage ?? new NMImage();
						img.Image = this.GetEnclosedImage();
						if (branch.EnclosedImage != img) {
							branch.EnclosedImage = img;
						}
					}

					if (this.ApplyOutlineNumbering) {
						// The style's format list replaces the branch's overrides rather than
						// adding to them, so an empty list clears them.
						branch.HideChildrenOutlineNumbers = this.HideChildrenOutlineNumbers;
						branch.ChildrenOutlineNumberFormatOverride.Clear();
						branch.ChildrenOutlineNumberFormatOverride.AddRange(ChildrenOutlineNumberFormatOverride);
					}

					if (this.ApplyBoundary) {
						// Only the margin of the boundary settings is copied; the branch's other
						// boundary settings stay as they are.
						branch.HasBoundary = this.HasBoundary;
						branch.BoundarySettings.Margin = this.BoundaryMargin;
					}

					if (this.ApplyTextMaxWidth) {
						// Both the flag and the width are copied, so a style with TextMaxWidthSet
						// false still writes its stored width.
						branch.TextMaxWidthSet = this.TextMaxWidthSet;
						branch.TextMaxWidth = this.TextMaxWidth;
					}
				}
			}
		}

		#endregion
		#region Properties

		public Boolean ApplyTextRelativePosition {
			get {
				return this.GetValue<Boolean>("applyTextRelativePosition");
			}
			set {
				this.SetValue<Boolean>("applyTextRelativePosition", value);
			}
		}

		public TextRelativePosition TextRelativePosition {
			get {
				return this.GetValue<TextRelativePosition>("textRelativePosition");
			}
			set {
				this.SetValue<TextRelativePosition>("textRelativePosition", value);
			}
		}

		private Object[] InternalChildrenOutlineNumberFormatOverride {
			get {
				return this.GetValue<Object[]>("childrenOutlineNumberFormatOverride");
			}
			set {
				this.SetValue<Object[]>("childrenOutlineNumberFormatOverride", value);
			}
		}

		/// <summary>
		/// The getter converts each stored entry that is a string naming a defined OutlineFormat
		/// and drops the rest, including nulls, so the result can be shorter than the stored array.
		/// The setter converts each format to its string name and stores the new array in place of
		/// the old one.
		/// </summary>
		public OutlineFormat[] ChildrenOutlineNumberFormatOverride {
			get {
				List<OutlineFormat> formats = new List<OutlineFormat>();
				foreach (Object format in this.InternalChildrenOutlineNumberFormatOverride) {
					if (format != null && format is String) {
						String str = format as String;
						if (OutlineFormatEnumHelper.Instance.IsDefined(str)) {
							formats.Add(OutlineFormatEnumHelper.Instance.FromString(str));
						}
					}
				}
				return formats.ToArray();
			}
			set {
				List<String> formatStrings = new List<String>();
				foreach (OutlineFormat format in value) {
					formatStrings.Add(OutlineFormatEnumHelper.Instance.ToString(format));
				}
				this.InternalChildrenOutlineNumberFormatOverride = formatStrings.ToArray();
			}
		}

		public Single BoundaryMargin {
			get {
				return this.GetValue<Single>("boundaryMargin");
			}
			set {
				this.SetValue<Single>("boundaryMargin", value);
			}
		}

		public Boolean ApplyEnclosedImage {
			get {
				return this.GetValue<Boolean>("applyEnclosedImage");
			}
			set {
				this.SetValue<Boolean>("applyEnclosedImage", value);
			}
		}

		public GRAPHIC_CLASS BranchType {
			get {
				return this.GetValue<GRAPHIC_CLASS>("branchType");
			}
			set {
				this.SetValue<GRAPHIC_CLASS>("branchType", value);
			}
		}

		public Boolean ResetChildrenOutlineNumbers {
			get {
				return this.GetValue<Boolean>("resetChildrenOutlineNumbers");
			}
			set {
				this.SetValue<Boolean>("resetChildrenOutlineNumbers", value);
			}
		}

		public Boolean ApplyBoundary {
			get {
				return this.GetValue<Boolean>("applyBoundary");
			}
			set {
				this.SetValue<Boolean>("applyBoundary", value);
			}
		}

		public Boolean HasBoundary {
			get {
				return this.GetValue<Boolean>("hasBoundary");
			}
			set {
				this.SetValue<Boolean>("hasBoundary", value);
			}
		}

		/// <summary>
		/// Encoded image bytes. GetEnclosedImage and SetEnclosedImage convert them to and from an
		/// image through ImageUtil.
		/// </summary>
		public Byte[] EnclosedImageData {
			get {
				return this.GetValue<Byte[]>("enclosedImageData");
			}
			set {
				this.SetValue<Byte[]>("enclosedImageData", value);
			}
		}

		public SD.Image GetEnclosedImage() {
			return ImageUtil.GetImage(this.EnclosedImageData);
		}

		public void SetEnclosedImage(SD.Image img) {
			this.EnclosedImageData = ImageUtil.GetData(img);
		}

		public Boolean ApplyBranchType {
			get {
				return this.GetValue<Boolean>("applyBranchType");
			}
			set {
				this.SetValue<Boolean>("applyBranchType", value);
			}
		}

		public Boolean ApplyConnectionStyle {
			get {
				return this.GetValue<Boolean>("applyConnectionStyle");
			}
			set {
				this.SetValue<Boolean>("applyConnectionStyle", value);
			}
		}

		public ConnectionStyle ConnectionStyle {
			get {
				return this.GetValue<ConnectionStyle>("connectionStyle");
			}
			set {
				this.SetValue<ConnectionStyle>("connectionStyle", value);
			}
		}

		public Boolean ApplyTextMaxWidth {
			get {
				return this.GetValue<Boolean>("applyTextMaxWidth");
			}
			set {
				this.SetValue<Boolean>("applyTextMaxWidth", value);
			}
		}

		public Int32 TextMaxWidth {
			get {
				return this.GetValue<Int32>("textMaxWidth");
			}
			set {
				this.SetValue<Int32>("textMaxWidth", value);
			}
		}

		public Boolean ThildrenOutlineNumberFormatOverrideEnabled {
			get {
				return this.GetValue<Boolean>("childrenOutlineNumberFormatOverrideEnabled");
			}
			set {
				this.SetValue<Boolean>("childrenOutlineNumberFormatOverrideEnabled", value);
			}
		}

		public Boolean HideChildrenOutlineNumbers {
			get {
				return this.GetValue<Boolean>("hideChildrenOutlineNumbers");
			}
			set {
				this.SetValue<Boolean>("hideChildrenOutlineNumbers", value);
			}
		}

		public Boolean TextMaxWidthSet {
			get {
				return this.GetValue<Boolean>("textMaxWidthSet");
			}
			set {
				this.SetValue<Boolean>("textMaxWidthSet", value);
			}
		}

		public Boolean ApplyOutlineNumbering {
			get {
				return this.GetValue<Boolean>("applyOutlineNumbering");
			}
			set {
				this.SetValue<Boolean>("applyOutlineNumbering", value);
			}
		}

		#endregion

		public override Boolean CanApply(IEnumerable<Object> objects) {
			// Returns at the first branch found; an empty sequence gives false.
			foreach (Object o in objects) {
				if (o is NMMapBranch) {
					return true;
				}
			}
			return false;
		}
	}
}
