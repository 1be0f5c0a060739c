/*
 * Keeps a mind-map branch's structure, graphics, hyperlinks and outline boundary in step, and
 * queries them. Edits run inside undo groups and register inverse actions; moves of graphics are
 * bracketed by BeginMovingGraphics/EndMovingGraphics, and link-line work by
 * Map.BeginUpdatingLinkLines/EndUpdatingLinkLines. The boundary outline is cached in
 * _cachedBoundaryPath: BoundaryPath rebuilds it when it is null or empty, InvalidateBoundary
 * clears it and walks up to the ancestors, and TranslateBoundary shifts it in place. The
 * enumeration methods list a branch's own graphics in drawing order, then its link lines, then its
 * sub-branches, while holding SyncRoot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using MineTro.Data.Graphics;
using MineTro.Data.Utils;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Logging;
using PowerGui.Text;
using PowerGui.Utils;

namespace MineTro.Data {
	public partial class NMMapBranch : NMBase, ICommonDataObject, IUndoSource, IXmlSerializable {
		#region public void GraftBranches(NMMapBranch aSibling, bool below, IEnumerable<NMMapBranch> branches)
		public void GraftBranches(NMMapBranch aSibling, bool below, IEnumerable<NMMapBranch> branches) {
			// A null list is a no-op, and no undo group is opened for it.
			if (branches == null) { return; }
			using (UndoManager.BeginGroup(this, MsgStr.Grafting)) {
				if (Map != null) { Map.BeginUpdatingLinkLines(); }
				try {
					// Every branch is detached before the insert index is worked out, so a branch
					// that was already a child of this one no longer shifts the sibling's index.
					foreach (NMMapBranch branch in branches) { branch.Detach(); }
					// By default the branches are appended at the end. If the sibling is a direct
					// child, they go at its index, or one past it when below is true. For example,
					// with children [A,B,C], sibling B and below true the index is 2, and grafting
					// X,Y gives [A,B,X,Y,C].
					int grafIndex = Children.Count;
					if (aSibling != null && aSibling.Parent == this) {
						grafIndex = aSibling.Parent.Children.IndexOf(aSibling);
						if (below) ++grafIndex;
					}
					//adjust positions of moved branches
					foreach (NMMapBranch branch in branches) {
						// The post-increment keeps the grafted branches in the order the caller
						// gave them.
						Children.Insert(grafIndex++, branch);
						LayoutEngine.PlaceNewBranch(branch, aSibling, below);
					}
				} finally {
					// This runs in finally so the link-line update bracket is closed even if a
					// placement throws.
					if (Map != null) { Map.EndUpdatingLinkLines(); }
				}
			}
		}
		#endregion


		#region public NMGraphic CreateLinkedGraphic(GRAPHIC_CLASS type, RectangleF rect, byte[] data)
		public NMGraphic CreateLinkedGraphic(GRAPHIC_CLASS type, RectangleF rect, byte[] data) {
			using (UndoManager.BeginGroup(this, MsgStr.CreateLinkedGraphic)) {
				NMGraphic gr = CreateGraphicImpl(type, rect, data);
				// The graphic goes into AttachedGraphics. AllGraphics draws it before or after the
				// enclosed graphics depending on the sign of its InternalOrdering.
				AttachedGraphics.Add(gr);
				return gr;
			}
		}
		#endregion


		#region public NMEnclosedGraphic CreateAdornment(string name, byte[] data)
		public NMEnclosedGraphic CreateAdornment(string name, byte[] data) {
			using (UndoManager.BeginGroup(this, MsgStr.CreateAdornment)) {
				// The image is decoded here only to get its pixel size. The raw bytes themselves
				// are handed to CreateGraphicImpl.
				using (MemoryStream ms = new MemoryStream(data))
				using (Image img = Image.FromStream(ms)) {
					// The rectangle starts at (0,0), so CreateGraphicImpl moves it next to the
					// branch; it keeps the image's own width and height.
					NMGraphic gr = CreateGraphicImpl(GRAPHIC_CLASS.IMAGE, new RectangleF(0, 0, img.Width, img.Height), data);
					NMEnclosedGraphic eg = new NMEnclosedGraphic(gr);
					eg.Graphic = gr;
					eg.Name = name;
					eg.Path = name;
					// Unlike CreateLinkedGraphic, the result goes into EnclosedGraphics, which
					// AllEnclosedGraphics yields as part of the branch itself.
					EnclosedGraphics.Add(eg);
					return eg;
				}
			}
		}
		#endregion


		#region private NMGraphic CreateGraphicImpl(GRAPHIC_CLASS type, RectangleF rect, byte[] data)
		private NMGraphic CreateGraphicImpl(GRAPHIC_CLASS type, RectangleF rect, byte[] data) {
			NMGraphic gr = NMGraphic.CreateGraphic(type);
			// Only image graphics take the data; other classes ignore it.
			if (gr is NMImage && data != null) {
				gr.Image = ImageUtil.GetImage(data);
			}
			if (gr is NMTextArea) {
				NMTextArea nmt = gr as NMTextArea;
				nmt.Text.String = MsgStr.New_Text_Attachment;
				nmt.Text.SetFont(NMPreferences.Instance.AttachedGraphicFont);
			}
			// Position
			if (rect.Width <= 0 || rect.Height <= 0) {
				rect.Width = 50f;
				rect.Height = 50f;
			}
			// A location of exactly (0,0) means "place near the branch": 20 right of and 20 above
			// the branch's top-left corner. For example, a branch at (100,200) gives (120,180).
			if (rect.X == 0 && rect.Y == 0) {
				rect.Location = BranchBounds.Location;
				rect.X += 20f;
				rect.Y -= 20f;
			}
			gr.Bounds = rect;
			return gr;
		}
		#endregion

		#region Creating hyperlink functions

		#region public NMHyperlink CreateHyperlinkUrl(string url)
		/// <summary>
		/// The convenience overloads pass Color.Empty, not null, so they still assign LinkColor (to
		/// Color.Empty).
		/// </summary>
		public NMHyperlink CreateHyperlinkUrl(string url) {
			return CreateHyperlink(NMHyperlinkLinkType.Url, url, null, null, Color.Empty);
		}
		#endregion


		#region public NMHyperlink CreateHyperlinkUrl(string url, Color color)
		public NMHyperlink CreateHyperlinkUrl(string url, Color color) {
			return CreateHyperlink(NMHyperlinkLinkType.Url, url, null, null, color);
		}
		#endregion


		#region public NMHyperlink CreateHyperlinkFile(string filepath)
		public NMHyperlink CreateHyperlinkFile(string filepath) {
			return CreateHyperlink(NMHyperlinkLinkType.File, filepath, null, null, Color.Empty);
		}
		#endregion


		#region public NMHyperlink CreateHyperlinkFile(string filepath, Color color)
		public NMHyperlink CreateHyperlinkFile(string filepath, Color color) {
			return CreateHyperlink(NMHyperlinkLinkType.File, filepath, null, null, color);
		}
		#endregion


		#region public NMHyperlink CreateHyperlinkMineTroDocument(string url, string title)
		public NMHyperlink CreateHyperlinkMineTroDocument(string url, string title) {
			return CreateHyperlink(NMHyperlinkLinkType.MineTroDocumentUrl, url, title, null, Color.Empty);
		}
		#endregion


		#region public NMHyperlink CreateHyperlinkMineTroDocument(string url, string title, Color color)
		public NMHyperlink CreateHyperlinkMineTroDocument(string url, string title, Color color) {
			return CreateHyperlink(NMHyperlinkLinkType.MineTroDocumentUrl, url, title, null, color);
		}
		#endregion


		#region public NMHyperlink CreateHyperlinkEMail(string mailTo, string subject, string body)
		public NMHyperlink CreateHyperlinkEMail(string mailTo, string subject, string body) {
			return CreateHyperlink(NMHyperlinkLinkType.EMail, mailTo, subject, body, Color.Empty);
		}
		#endregion


		#region public NMHyperlink CreateHyperlinkEMail(string mailTo, string subject, string body, Color color)
		public NMHyperlink CreateHyperlinkEMail(string mailTo, string subject, string body, Color color) {
			return CreateHyperlink(NMHyperlinkLinkType.EMail, mailTo, subject, body, color);
		}
		#endregion


		#region public NMHyperlink CreateHyperlink(NMHyperlinkLinkType type, string url, string arg1, string arg2, Color? color)
		/// <summary>
		/// arg1 and arg2 hold per-type extras: the title for document links, or the subject and
		/// body for e-mail links.
		/// </summary>
		public NMHyperlink CreateHyperlink(NMHyperlinkLinkType type, string url, string arg1, string arg2, Color? color) {
			NMHyperlink hl = new NMHyperlink();
			hl.LinkType = type;
			hl.LinkUrl = url;
			hl.LinkArg = arg1;
			hl.LinkArg2 = arg2;
			// Only a null color leaves the hyperlink's own default LinkColor untouched.
			if (color != null) hl.LinkColor = color.Value;
			Hyperlinks.Add(hl);
			return hl;
		}
		#endregion

		#endregion


		#region GraphicsPath related members
		/// <summary>
		/// A null path or one with no points counts as "not built". BoundaryPath rebuilds the cache
		/// on demand in that case.
		/// </summary>
		static bool IsValid(GraphicsPath path) {
			if (path == null) return false;
			if (path.PointCount == 0) return false;
			return true;
		}

		#region public virtual GraphicsPath BoundaryPath()
		/// <summary>
		/// The result is a clone, so the caller owns it and may dispose it, as InvalidateBoundary
		/// does. The cached original stays alive.
		/// </summary>
		public virtual GraphicsPath BoundaryPath() {
			if (!IsValid(_cachedBoundaryPath)) {
				GraphicsPath path = null;
				IEnumerable<PointF> points = GetBoundaryPoints();
				// With no boundary points, null is returned and nothing is cached.
				if (points == null) { return null; }
				switch (BoundarySettings.CornerStyle) {
					case BoundaryCornerStyle.Rounded:
						path = Geometry.GetRoundedOutline(points, BoundarySettings.CurveRadius);
						break;
					case BoundaryCornerStyle.Square:
					default:
						path = new GraphicsPath();
						// Square and any unknown style join the boundary points with straight
						// edges.
						path.AddPolygon(new List<PointF>(points).ToArray());
						break;
					case BoundaryCornerStyle.Chamfered:
						path = new GraphicsPath();
						// Chamfered corners come from the rounded outline's points being joined by
						// straight segments, which cuts the corners instead of curving them.
						using (GraphicsPath tmp = Geometry.GetRoundedOutline(points, BoundarySettings.CurveRadius)) {
							path.AddPolygon(tmp.PathPoints);
						}
						break;
				}
				_cachedBoundaryPath = path;
			}
			return (GraphicsPath)_cachedBoundaryPath.Clone();
		}
		#endregion


		#region internal GraphicsPath GetCachedBoundaryPath()
		/// <summary>
		/// Unlike BoundaryPath, this returns the shared cached instance itself, which callers must
		/// not dispose or modify. It can still be null if there are no boundary points.
		/// </summary>
		internal GraphicsPath GetCachedBoundaryPath() {
			if (!IsValid(_cachedBoundaryPath)) BoundaryPath();
			return _cachedBoundaryPath;
		}
		#endregion

		#region void TranslateBoundary(SizeF dp)
		internal void TranslateBoundary(SizeF dp) {
			// The undo action replays the move with the negated offset, so undoing a shift of
			// (5,-3) applies (-5,3).
			UndoManager.Add(this, "", delegate {
				                            this.TranslateBoundary(new SizeF(-dp.Width, -dp.Height));
			                            }
				);

			// The old area, widened by the line width, is repainted before the points move and the
			// new area after. This clears the old outline and draws the new one.
			if (IsValid(_cachedBoundaryPath)) {
				PointF[] pts = _cachedBoundaryPath.PathPoints;
				RectangleF rect = _cachedBoundaryPath.GetBounds();
				rect.Inflate(BoundarySettings.LineWidth, BoundarySettings.LineWidth);
				OnInvalidateArea(rect);
				for (int i = 0; i < pts.Length; ++i) {
					pts[i] += dp;
				}
				byte[] types = _cachedBoundaryPath.PathTypes;
				_cachedBoundaryPath.Dispose();
				// The point types are reused so curves and closed figures keep their meaning after
				// the shift.
				_cachedBoundaryPath = new GraphicsPath(pts, types);
				rect = _cachedBoundaryPath.GetBounds();
				rect.Inflate(BoundarySettings.LineWidth, BoundarySettings.LineWidth);
				OnInvalidateArea(rect);
			}
		}
		#endregion

		#region void InvalidateTree()
		internal void InvalidateTree() {
			InvalidateTree(true);
		}
		#endregion


		#region void InvalidateTree(bool onlyVisible)
		internal void InvalidateTree(bool onlyVisible) {
			// This branch's own graphics (sub-branches excluded), plus both incoming and outgoing
			// link lines, are repainted. Children are handled by the recursion below.
			foreach (NMGraphic gr in AllGraphics(false, onlyVisible, true, true)) {
				OnInvalidateArea(gr.DrawingBounds());
			}
			// Ancestors are walked only by the topmost call. A child reached through the recursion
			// sees its parent's _invalidatingTree flag set, so it does not re-invalidate the whole
			// ancestor chain once per child.
			InvalidateBoundary(Parent == null || !Parent._invalidatingTree);
			_invalidatingTree = true;
			try {
				foreach (NMMapBranch ch in Children) {
					if (!onlyVisible || !ch.IsHidden) {
						ch.InvalidateTree(onlyVisible);
					}
				}
			} finally {
				// The flag is cleared in finally so a throw during recursion cannot leave children
				// believing a tree walk is still in progress.
				_invalidatingTree = false;
			}
		}

		#endregion

		#region void InvalidateBoundary(bool invalidateParent)
		/// <summary>
		/// Nothing is repainted for a branch outside a map.
		/// </summary>
		internal void InvalidateBoundary(bool invalidateParent) {
			if (Map == null) return;
			// Invalidate the old path
			if (IsValid(_cachedBoundaryPath)) {
				RectangleF rect = _cachedBoundaryPath.GetBounds();
				rect.Inflate(BoundarySettings.LineWidth, BoundarySettings.LineWidth);
				// Clearing the cache makes the BoundaryPath call below rebuild the outline from
				// the current geometry.
				_cachedBoundaryPath = null;
				OnInvalidateArea(rect);
			}
			//Invalidate the new path if it exists
			if (HasBoundary) {
				// BoundaryPath returns a clone, so disposing it here leaves the freshly built
				// cache intact.
				using (GraphicsPath pathForRect = BoundaryPath()) {
					if (pathForRect != null) {
                       RectangleF rect = pathForRect.GetBounds();
                       rect.Inflate(BoundarySettings.LineWidth, BoundarySettings.LineWidth);
						OnInvalidateArea(rect);
					}
				}
			}
			// Each ancestor then clears and rebuilds its own cached outline and repaints it, all
			// the way up to the root.
			if (invalidateParent && Parent != null) Parent.InvalidateBoundary(true);
		}
		#endregion

		#region public void InvalidateBoundaries()
		public void InvalidateBoundaries() {
			//we first invalidate ourselves
			InvalidateBoundary(false);
			foreach (NMMapBranch b in Children) {
				b.InvalidateBoundaries();
			}
		}

		#endregion

		#endregion

		#region public NMBoundary Boundary
		public NMBoundary Boundary {
			get {
				// A missing boundary is only logged. The getter still returns null to the caller.
				if (_boundary == null) Logger.Shared.Log(LogSeverity.Error, "uninitialized boundary");
				return _boundary;
			}
			private set {
				// A second assignment is logged but still goes ahead. It also points the boundary
				// back at this branch.
				if (_boundary != null) Logger.Shared.Log(LogSeverity.Error, "unexpected operation - you can only set the boundary once");
				_boundary = value;
				_boundary.Branch = this;
			}
		}
		#endregion

		#region public NMLayoutEngine LayoutEngine
		public NMLayoutEngine LayoutEngine {
			get {
				// The engine is resolved from the nearest setting: this branch's own, then the
				// parent chain, then the map, then the global preferences.
				if (_layoutEngine != null) return _layoutEngine;
				if (Parent != null) return Parent.LayoutEngine;
				if (Map != null) return Map.LayoutEngine;
				return NMPreferences.Instance.LayoutEngine;
			} set {
				if (ReferenceEquals(_layoutEngine, value)) return;
				using (UndoManager.BeginGroup(this, MsgStr.Layouting)) {
					NMLayoutEngine oldValue = _layoutEngine;
					_layoutEngine = value;
					// The undo restores the previous explicit value, which may be null so that the
					// inherited engine applies again. It then re-lays out through this same
					// setter.
					UndoManager.Add(this, delegate { LayoutEngine = oldValue; });
					// Setting an engine immediately re-arranges this branch with it, inside the
					// same undo group.
					this.Layout();
				}
			}
		}
		#endregion public NMLayoutEngine LayoutEngine

		#region public void Layout()
		public void Layout() {
			using (UndoManager.BeginGroup(this, MsgStr.Layouting)) {
				LayoutEngine.AutoArrange(this);
			}
		}
		#endregion

		#region public void SetFont(Font aFont)
		public void SetFont(Font aFont) {
			EnclosedTextArea.Text.SetFont(aFont);
		}
		#endregion

		#region public void InitializeText(int depth)
		/// <summary>
		/// The text is replaced with a default string and font chosen by depth: 0 for the map's
		/// central title, 1 for first-level branches, anything else for deeper branches. The branch
		/// is then resized to fit with MakeNaturalSize.
		/// </summary>
		public void InitializeText(int depth) {
			NMRichText txt = EnclosedTextArea.Text;
			if (txt == null) return; // this can happen in the internal element map
			Document doc = EnclosedTextArea.Text.Text;
			// Existing content is cleared first so the default text is not appended to old text.
			if (doc.Length > 0) doc.Remove(0, doc.Length);
			switch (depth) {
				case 0:
					doc.Append(MsgStr.MindMap_Title);
					SetFont(NMPreferences.Instance.CenterFont);
					break;
				case 1:
					doc.Append(MsgStr.New_Branch);
					SetFont(NMPreferences.Instance.FirstLevelFont);
					break;
				default:
					doc.Append(MsgStr.New_Branch);
					SetFont(NMPreferences.Instance.BranchFont);
					break;
			}
			MakeNaturalSize(false, false);
		}
		#endregion

		#region NMGraphic MainGraphic

		public virtual NMGraphic MainGraphic {
			get { return _mainGraphic; }
			set {
				if (Equals(_mainGraphic, value)) return;
				// Setting the current value again returns early, before the null check. Only a
				// real change to null throws.
				if (value == null) throw new ArgumentNullException("value");
				// While loading, the graphic is only stored and linked back. No undo,
				// invalidation, link-line remapping or events happen.
				if (IsLoading) {
					_mainGraphic = value;
					_mainGraphic.Branch = this;
					return;
				}
				using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "MainGraphic"))) {
					IsDirty = true;
					NMGraphic oldValue = _mainGraphic;
					UndoManager.Add(this, delegate { MainGraphic = oldValue; });
					BeginMovingGraphics();
					if (Map != null) Map.BeginUpdatingLinkLines();
					try {
						// The old text position is read before the old graphic is detached, so the
						// layout manager can place the text the same way on the new shape.
						PointF oldTextPos = MainGraphic != null ? MainGraphic.GetTextLocation() : PointF.Empty;
						DetachEnclosedGraphic(_mainGraphic);
						_mainGraphic = value;
						// An ordering of 0 puts the main graphic among the enclosed graphics
						// rather than before or behind them.
						_mainGraphic.InternalOrdering = 0;
						AttachEnclosedGraphic(_mainGraphic);
						MainGraphic.BranchInternalLayoutManager.MainGraphicTypeChanged(this, oldValue, oldTextPos);
						RepositionOtherEnclosedGraphics();
						if (oldValue != null && Map != null) {
							// The new graphic takes over the old one's number, and every link line
							// that ended or started on the old graphic is re-pointed, so links
							// survive a shape change.
							_mainGraphic.GraphicNumber = oldValue.GraphicNumber;
							foreach (NMLinkLine ll in Map.LinkLines.GetLinesConnectedTo(oldValue)) {
								if (ll.StartGraphic == oldValue) ll.StartGraphic = _mainGraphic;
								if (ll.EndGraphic == oldValue) ll.EndGraphic = _mainGraphic;
							}
						}
						// A branch with a connection graphic is not the root. Both its own
						// connector and its children's connectors get the new graphic. The root's
						// children use title connections, which only need their bounds refreshed.
						if (ConnectionGraphic != null) {
							ConnectionGraphic.ChildGraphic = MainGraphic;
							foreach (NMMapBranch c in Children) ((NMChildConnection)c.ConnectionGraphic).ParentGraphic = MainGraphic;
						} else {
							// root, update the children connectors
							foreach (NMMapBranch c in Children) ((NMTitleConnection)c.ConnectionGraphic).UpdateBounds();
						}
					} finally {
						if (Map != null) Map.EndUpdatingLinkLines();
						EndMovingGraphics();
					}
					// The events are raised after the moving bracket has closed, in the order
					// changed, added, then removed.
					OnMainGraphicChanged(new GenericEventArgs<NMGraphic>(value));
					OnGraphicAdded(value);
					OnGraphicRemoved(oldValue);
				}
			}
		}
		protected virtual void OnMainGraphicChanged(GenericEventArgs<NMGraphic> e) {
			if (jr != null) jr(this, e);
		}
		/// <summary>
		/// Fired when something modifies the MainGraphic property.
		/// </summary>
		public event EventHandler<GenericEventArgs<NMGraphic>> MainGraphicChanged {
			add { jr += value; }
			remove { jr -= value; }
		}
		#endregion

		#region NMImage EnclosedImage

		public virtual NMImage EnclosedImage {
			get { return _enclosedImage; }
			set {
				if (Equals(_enclosedImage, value)) return;
				using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "EnclosedImage"))) {
					IsDirty = true;
					// The new image's size, or empty when the image is removed, is passed to
					// EncloseImageChanged.
					SizeF size = value == null ? SizeF.Empty : value.Size;
					NMImage oldValue = _enclosedImage;
					// The main graphic's bounds are captured before the change so undo can put the
					// shape back exactly after restoring the old image.
					RectangleF mainGrBounds = MainGraphic.Bounds;
					UndoManager.Add(this, delegate {
						EnclosedImage = oldValue;
						MainGraphic.Bounds = mainGrBounds;
					});
					BeginMovingGraphics();
					try {
						DetachEnclosedGraphic(_enclosedImage);
						_enclosedImage = value;
						AttachEnclosedGraphic(_enclosedImage);
						EncloseImageChanged(oldValue, size);
					} finally {
						EndMovingGraphics();
					}
					OnEnclosedImageChanged(new GenericEventArgs<NMImage>(value));
					OnGraphicAdded(value);
					OnGraphicRemoved(oldValue);
				}
			}
		}
		protected virtual void OnEnclosedImageChanged(GenericEventArgs<NMImage> e) {
			if (js != null) js(this, e);
		}
		/// <summary>
		/// Fired when something modifies the EnclosedImage property.
		/// </summary>
		public event EventHandler<GenericEventArgs<NMImage>> EnclosedImageChanged {
			add { js += value; }
			remove { js -= value; }
		}
		#endregion

		#region NMTextArea EnclosedTextArea
		public NMTextArea EnclosedTextArea {
			get {
				// The first read creates a text area through the setter, so it is attached and
				// reported to the map like any other graphic. The getter therefore never returns
				// null.
				if (_enclosedTextArea == null) EnclosedTextArea = new NMTextArea();
				return _enclosedTextArea;
			}
			private set {
				if (ReferenceEquals(_enclosedTextArea, value)) return;
				BeginMovingGraphics();
				try {
					DetachEnclosedGraphic(_enclosedTextArea);
					_enclosedTextArea = value;
					_enclosedTextArea.InternalOrdering = 0;
					AttachEnclosedGraphic(_enclosedTextArea);
				} finally {
					EndMovingGraphics();
				}
			}
		}
		private void AttachEnclosedGraphic(NMGraphic gr) {
			if (gr == null) return;
			// The area is invalidated using the graphic's current bounds before the branch
			// reference is set.
			OnInvalidateArea(gr.DrawingBounds());
			gr.Branch = this;
			if (Map != null) {
				Map.Graphic_Added(gr);
			}
		}
		private void DetachEnclosedGraphic(NMGraphic gr) {
			if (gr == null) return;
			// The old area is repainted before the graphic is unlinked from the branch and
			// reported as removed to the map.
			OnInvalidateArea(gr.DrawingBounds());
			gr.Branch = null;
			if (Map != null) {
				Map.Graphic_Removed(gr);
			}
		}
		#endregion

		#region GRAPHIC_CLASS BranchType

		#region event EventHandler<GenericRoutedOldNewValueEventArgs<NMGraphic>> BranchTypeChanged

		public event EventHandler<GenericRoutedOldNewValueEventArgs<NMGraphic>> BranchTypeChanged {
			add { AddHandler(BranchTypeChangedEvent, value); }
			remove { RemoveHandler(BranchTypeChangedEvent, value); }
		}

		#endregion



		public GRAPHIC_CLASS BranchType {
			get { return MainGraphic.GraphicClass; }
			set {
				// Reassigning the current class does nothing. Otherwise a fresh graphic of the
				// requested class takes over the old one's bounds and appearance.
				if (value == BranchType) return;
				NMGraphic newGr, oldGr;
				oldGr = MainGraphic;
				newGr = NMGraphic.CreateGraphic(value);
				OnInvalidateArea(MainGraphic.DrawingBounds());
				using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "MainGraphic"))) {
					BeginMovingGraphics();
					try {
						newGr.Bounds = oldGr.Bounds;
						newGr.DrawsStroke = oldGr.DrawsStroke;
						newGr.StrokeWidth = oldGr.StrokeWidth;
						newGr.StrokeStyle = oldGr.StrokeStyle;
						newGr.StrokeColor = oldGr.StrokeColor;
						newGr.DrawsFill = oldGr.DrawsFill;
						newGr.FillColor = oldGr.FillColor;
						newGr.InheritsShadow = oldGr.InheritsShadow;
						newGr.DrawsShadow = oldGr.DrawsShadow;
					newGr.Shadow = oldGr.Shadow;
						newGr.InheritsFill = oldGr.InheritsFill;
						newGr.InheritsStroke = oldGr.InheritsStroke;
						newGr.InternalOrdering = oldGr.InternalOrdering;
						newGr.ImageFilename = oldGr.ImageFilename;
						newGr.FlippedHorizontally = oldGr.FlippedHorizontally;
						newGr.FlippedVertically = oldGr.FlippedVertically;
						newGr.CornerMode = oldGr.CornerMode;
						newGr.CornerAmount = oldGr.CornerAmount;
						newGr.ShapeName = oldGr.ShapeName;
						// Eliminate impossible combinations
						if (!oldGr.CanDrawStroke() && newGr.CanDrawStroke()) newGr.DrawsStroke = true;
						if (!oldGr.CanDrawFill() && newGr.CanDrawFill()) newGr.DrawsFill = true;
						// The actual swap, link-line remapping and events happen in the
						// MainGraphic setter. The text position is then reset to the preference
						// for the new shape.
						MainGraphic = newGr;
						TextRelativePosition = NMPreferences.Instance.GetTextRelativePositionForGraphic(newGr);
					} finally {
						EndMovingGraphics();
					}
					OnBranchTypeChanged(new GenericRoutedOldNewValueEventArgs<NMGraphic>(oldGr, newGr));
				}
				// The area is repainted both before the swap (using the old shape) and after it
				// (using the new shape), since the two can differ in size.
				OnInvalidateArea(MainGraphic.DrawingBounds());
			}
		}
		protected virtual void OnBranchTypeChanged(GenericRoutedOldNewValueEventArgs<NMGraphic> e) {
			RaiseEvent(BranchTypeChangedEvent, e);
		}
		#endregion

		#region public RectangleF DrawingBounds()
		/// <summary>
		/// The bounds are the union of the visible enclosed graphics' drawing bounds. When a
		/// show/hide image exists, it is grown by 1 on each side and added to the union. Attached
		/// graphics and link lines are not included.
		/// </summary>
		public RectangleF DrawingBounds() {
			using (IEnumerator<NMGraphic> e = AllEnclosedGraphics(true).GetEnumerator()) {
				if (!e.MoveNext()) return RectangleF.Empty;
				RectangleF rect = e.Current.DrawingBounds();
				while (e.MoveNext()) {
					rect = RectangleF.Union(rect, e.Current.DrawingBounds());
				}
				RectangleF hideRect = BoundsOfShowAndHideImage();
				if (!hideRect.IsEmpty) {
					hideRect.Inflate(1, 1);
					rect = RectangleF.Union(rect, hideRect);
				}
				return rect;
			}
		}
		#endregion

		#region public RectangleF BranchBounds
		public RectangleF BranchBounds {
			get { return MainGraphic.GetBranchBounds(); }
		}
		#endregion

		#region public SizeF BranchSize
		public SizeF BranchSize {
			get { return BranchBounds.Size; }
		}
		#endregion

		#region public PointF BranchLocation
		public PointF BranchLocation {
			get { return BranchBounds.Location; }
			// Only the main graphic is moved, by the offset between the new and the current
			// top-left. For example, setting (15,20) on a branch at (10,20) moves it by (5,0).
			set {
				PointF oldLocation = BranchLocation;
				SizeF delta = new SizeF(value.X - oldLocation.X, value.Y - oldLocation.Y);
				MainGraphic.Location += delta;
			}
		}
		#endregion

		#region public IEnumerable<NMMapBranch> AllBranches()

		public IEnumerable<NMMapBranch> AllBranches() {
			return AllBranches(false);
		}
		#endregion

		#region AllBranches(bool onlyVisible)

		/// <summary>
		/// This is a pre-order walk: the branch itself, then each child's subtree in child order.
		/// The SyncRoot lock is taken on the first MoveNext and held until the enumeration ends or
		/// is disposed. With onlyVisible, a hidden child is skipped along with its whole subtree.
		/// </summary>
		public IEnumerable<NMMapBranch> AllBranches(bool onlyVisible) {
			lock (SyncRoot) {
				yield return this;
				foreach (NMMapBranch ch in Children) {
					if (onlyVisible && ch.IsHidden) continue;
					foreach (NMMapBranch ch2 in ch.AllBranches(onlyVisible))
						yield return ch2;
				}
			}
		}
		#endregion

		#region public IEnumerable<NMGraphic> AllGraphics()
		public IEnumerable<NMGraphic> AllGraphics() {
			// Defaults: include sub-branches, ignore visibility, and include both link-line
			// directions.
			return AllGraphics(true, false, true, true);
		}
		#endregion

		#region IEnumerable<NMGraphic> AllGraphics(bool onlyVisible, bool includeOutgoingLinkline, bool includeIncomingLinkline)
		/// <summary>
		/// Yields in drawing order: attached graphics with negative ordering, then enclosed
		/// graphics, then attached graphics with positive ordering, then link lines. Attached
		/// graphics with an ordering of exactly 0 are never yielded. When visibility matters and
		/// the map hides attached graphics, both attached groups are skipped.
		/// </summary>
		public IEnumerable<NMGraphic> AllGraphics(bool onlyVisible, bool includeOutgoingLinkline, bool includeIncomingLinkline) {
			if (!onlyVisible || Map == null || Map.ShowingAttachedGraphics.Value) {
				foreach (NMGraphic gr in AttachedGraphics) {
					if (gr.InternalOrdering < 0) yield return gr;
				}
			}
			foreach (NMGraphic gr in AllEnclosedGraphics(onlyVisible)) {
				yield return gr;
			}
			if (!onlyVisible || Map == null || Map.ShowingAttachedGraphics.Value) {
				foreach (NMGraphic gr in AttachedGraphics) {
					if (gr.InternalOrdering > 0) yield return gr;
				}
			}
			// AllLinkLines takes the incoming (ending) flag first and the outgoing (starting) flag
			// second, hence the swapped argument order.
			foreach (NMLinkLine ll in AllLinkLines(includeIncomingLinkline, includeOutgoingLinkline)) {
				yield return ll;
			}
		}
		#endregion

		#region AllEnclosedGraphics(bool onlyVisible)
		public IEnumerable<NMGraphic> AllEnclosedGraphics(bool onlyVisible) {
			lock (SyncRoot) {
				// The main graphic, enclosed image and text area are yielded whatever onlyVisible
				// is. The visibility test applies only to the extra enclosed graphics.
				yield return MainGraphic;
				if (EnclosedImage != null) yield return EnclosedImage;
				if (EnclosedTextArea != null) yield return EnclosedTextArea;
				foreach (NMEnclosedGraphic eGr in EnclosedGraphics) {
					// With onlyVisible set, an extra graphic is skipped when the map hides
					// attached graphics, or when the graphic itself is not visible.
					if (onlyVisible) { if (Map != null && !Map.ShowingAttachedGraphics.Value || !eGr.IsVisible) continue; }
					yield return eGr.Graphic;
				}
			}
		}
		#endregion

		#region IEnumerable<NMLinkLine> AllLinkLines(bool endingWithThis, bool startingWithThis)
		/// <param name="endingWithThis">whether to include lines that end with this branch</param>
		/// <param name="startingWithThis">whether to include lines that start with this branch</param>
		public IEnumerable<NMLinkLine> AllLinkLines(bool endingWithThis, bool startingWithThis) {
			// Lines are matched against this branch's main graphic only. The continue statements
			// mean a line that both starts and ends here is yielded once.
			lock (SyncRoot) {
				if (Map == null) yield break;
				foreach (NMLinkLine l in Map.LinkLines) {
					if (endingWithThis && l.EndGraphic == MainGraphic) {
						yield return l;
						continue;
					}
					if (startingWithThis && l.StartGraphic == MainGraphic) {
						yield return l;
						continue;
					}
				}
			}
		}
		#endregion

		#region public IEnumerable<NMGraphic> AllGraphics(bool includeSubBranches, bool onlyVisible, bool includeOutgoingLinkline, bool includeIncomingLinkline)
		public IEnumerable<NMGraphic> AllGraphics(bool includeSubBranches, bool onlyVisible, bool includeOutgoingLinkline, bool includeIncomingLinkline) {
			lock (SyncRoot) {
				foreach (NMGraphic g in AllGraphics(onlyVisible, includeOutgoingLinkline, includeIncomingLinkline)) {
					yield return g;
				}
				if (includeSubBranches) {
					foreach (NMMapBranch mb in Children) {
						// Hidden children and their whole subtrees are skipped when onlyVisible is
						// set, just as in AllBranches.
						if (onlyVisible && mb.IsHidden) continue;
						foreach (NMGraphic g in mb.AllGraphics(true, onlyVisible, includeOutgoingLinkline, includeIncomingLinkline)) {
							yield return g;
						}
					}
				}
			}
		}
		#endregion

		#region public bool IsAncestor(NMMapBranch aChild)
		/// <summary>
		/// A branch is not its own ancestor. Otherwise the walk climbs aChild's parents until it
		/// reaches this branch (true) or runs out (false, also for a null argument).
		/// </summary>
		public bool IsAncestor(NMMapBranch aChild) {
			if (ReferenceEquals(this, aChild)) return false;
			while (aChild != null && !ReferenceEquals(aChild, this))
				aChild = aChild.Parent;
			return ReferenceEquals(aChild, this);
		}
		#endregion

		#region public bool IsRoot

		public bool IsRoot {
			get {
				if (Map == null || Map.Root == null) return false;
				return Map.Root == this;
			}
		}
		#endregion

		#region public bool IsLeftOfRoot
		public bool IsLeftOfRoot {
			get {
				if (Map == null || Map.Root == null) return false;
				// The comparison uses the centres of the main graphics. A branch whose centre X
				// equals the root's counts as not left.
				PointF m = Geometry.Middle(MainGraphic.Bounds);
				return m.X < Geometry.Middle(Map.Root.MainGraphic.Bounds).X;
			}
		}
		#endregion

		#region public bool IsRightOfRoot
		public bool IsRightOfRoot {
			// This is also true for an exactly centred branch and for a branch with no map or
			// root, since both of the other tests are false then.
			get { return !IsLeftOfRoot && !IsRoot; }
		}
		#endregion

		#region public bool IsLeftOfParent
		public bool IsLeftOfParent {
			get {
				if (Parent == null) return false;
				PointF m = Geometry.Middle(MainGraphic.Bounds);
				return m.X < Geometry.Middle(Parent.MainGraphic.Bounds).X;
			}
		}
		#endregion

		#region public bool IsAboveParent
		public bool IsAboveParent {
			get {
				if (Parent == null) return false;
				PointF m = Geometry.Middle(MainGraphic.Bounds);
				return m.Y < Geometry.Middle(Parent.MainGraphic.Bounds).Y;
			}
		}
		#endregion

		#region public int GetMaximumBranchLevel()
		public int GetMaximumBranchLevel() {
			// Uses the absolute Level, not depth below this branch. For example, a level-2 branch
			// with a grandchild returns 4.
			int max = Level;
			foreach (NMMapBranch child in Children) {
				int m = child.GetMaximumBranchLevel();
				if (m > max) max = m;
			}
			return max;
		}
		#endregion

		#region public int Level
		public int Level {
			get {
				int level = 0;
				NMMapBranch branch = this;
				while ((branch = branch.Parent) != null) ++level;
				return level;
			}
		}
		#endregion

		#region public bool IsHidden
		public bool IsHidden {
			get {
				// A branch is hidden if any ancestor has collapsed its children, regardless of the
				// map's settings.
				for (NMMapBranch b = Parent; b != null; b = b.Parent) {
					if (b.ChildrenHidden) return true;
				}
				if (Map == null) return false;
				// A non-negative hide level hides every branch deeper than it. For example, with
				// level 1, branches at level 2 and below are hidden; a negative value turns this
				// off.
				if (Map.BranchHideLevel < Level && Map.BranchHideLevel >= 0) return true;
				return false;
			}
		}
		#endregion

		#region public NMMapBranch FirstLevelAncestor
		public NMMapBranch FirstLevelAncestor {
			get {
				// Climbs until the parent is the root and returns the branch just below it. The
				// root itself, and a subtree that never reaches the root, give null.
				if (Parent == null) return null;
				if (Parent.IsRoot) return this;
				return Parent.FirstLevelAncestor;
			}
		}
		#endregion

		#region public override string ToString()
		public override string ToString() {
			return String.Format("{{NMMapBranch({0}, {1})}}", MainGraphic, EnclosedTextArea);
		}
		#endregion

		#region public Document ToTextDocument()
		public Document ToTextDocument(TextExportOption o) {
			var doc = new Document();
			// Export always starts at depth 0, whichever branch it is called on.
			AppendTextDocument(o, doc, 0);
			return doc;
		}
		#endregion

		#region public void AppendTextDocument(Document doc)
		public void AppendTextDocument(TextExportOption o, Document doc) {
			AppendTextDocument(o, doc, 0);
		}
		#endregion
	}
}
