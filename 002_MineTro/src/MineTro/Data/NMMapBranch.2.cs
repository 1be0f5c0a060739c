using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Xml.Serialization;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using System.Windows.Forms;
using MineTro.Data.Graphics;
using MineTro.Data.Collections;
namespace MineTro.Data {
	public partial class NMMapBranch : NMBase, ICommonDataObject, IUndoSource, IXmlSerializable {
		#region Item Bounds
		/// <summary>
		/// returns the bounds of the show/hide image that appears at the edge of a branch with children.  
		/// If the mouse is released within this image, then the branch tree is either expanded or collapsed.
		/// Normally this is at the right edge of the branch  (and it is only returned if this is not the root branch).
		/// </summary>
		public RectangleF BoundsOfShowAndHideImage() {
			// The root always puts its toggle on the right edge, whatever ChildrenConnectionSide
			// says; other branches follow the side their children connect to.
			var rect = RectSide.Right;
			if(Map != null && this == Map.Root) {
				rect = RectSide.Right;
			} else {
				switch(ChildrenConnectionSide) {
					case ConnectionSide.Right:
						rect = RectSide.Right;
						break;
					case ConnectionSide.Left:
						rect = RectSide.Left;
						break;
					case ConnectionSide.Top:
						rect = RectSide.Top;
						break;
					case ConnectionSide.Bottom:
					// VerticalSpread lays children out below, so the toggle goes on the bottom
					// edge with Bottom.
					case ConnectionSide.VerticalSpread:
						rect = RectSide.Bottom;
						break;
					default:
					case ConnectionSide.NoOverride:
					case ConnectionSide.Natural:
					case ConnectionSide.HorizontalSpread:
						// Default, NoOverride, Natural and HorizontalSpread pick a side from where
						// the branch sits relative to the root.
						rect = (IsLeftOfRoot) ? RectSide.Left : RectSide.Right;
						break;
				}
			}
			// The toggle is a 13x13 square. A branch left of the root shifts it 13 left so it sits
			// outside the connection point, and every toggle shifts 7 up to centre on that point.
			// For a connection point at (100, 50) on a left-side branch, the square spans x
			// 87..100 and y 43..56.
			var adjust = new SizeF((IsLeftOfRoot) ? -13 : 0, -7);
			return new RectangleF(MainGraphic.GetConnectionPoint(rect) + adjust, new SizeF(13, 13));//bounds of the toggle indicator
		}
		
		/// <summary>
		/// The strip at the right end of the branch where the suffix images sit. Its width comes
		/// from TotalWidthForSuffixImages less 3 pixels of padding, and its height is fixed at 16.
		/// Each indicator's bounds narrow this strip to 16 wide at its own offset.
		/// </summary>
		public RectangleF RectOfRightEndGraphics() {
			var b = MainGraphic.Bounds;

			var width = TotalWidthForSuffixImages();
			var resp = new RectangleF();
			resp.X = b.Right - width;
			resp.Width = width - 3;
			resp.Height = 16;

			// A line branch with no enclosed image has nothing to centre on, so the strip sits 3
			// pixels above the line. A flexi branch sets its own baseline. Everything else places
			// the strip to match the text position.
			if(MainGraphic is NMLine && EnclosedImage == null) {
				//the magic number 3 pixels in these statements is a padding between branch and the suffix images
				resp.Y = b.Top - 3 - resp.Height;
			} else if (MainGraphic is NMFlexiBranch) {
				resp.Y = ((NMFlexiBranch)MainGraphic).YPositionForRightEndGraphics - resp.Height;
			} else {
				switch(TextRelativePosition) {
					case TextRelativePosition.Above:
						resp.Y = b.Top + 3;
						break;
					default:
					case TextRelativePosition.Centered:
						resp.Y = Geometry.Middle(b).Y - (resp.Height / 2);
						break;
					case TextRelativePosition.Below:
						resp.Y = b.Bottom - 3 - resp.Height;
						break;
				}
			}
			return resp;
		}
		/// <summary>
		/// Return the bounds of the attached text indicator at the specified index.
		/// </summary>
		public RectangleF BoundsOfAttachedTextIndicatorAtIndex(int _index) {
			// Returns Empty when the branch is not on a map, so callers must check IsEmpty before
			// hit-testing.
			if(Map == null || Map.HideTextIndicators.Value) {
				return RectangleF.Empty;
			}
			var resp = RectOfRightEndGraphics();
			resp.X += GetSuffixImageOffset(SuffixImageType.AttachedText, _index);
			resp.Width = 16;
			return resp;
		}
		
		/// <summary>
		/// returns the bounds of the percentage complete indicator accounting for offset to this branch's other suffix images.
		/// </summary>
		public RectangleF BoundsOfPercentageCompleteIndicator() {
			// Map is not null-checked here, so a branch that is not on a map throws. A
			// PercentageComplete of -1 means none is set, and no indicator is shown.
			if(Map.HidePercentComplete.Value || PercentageComplete == -1.0F) {
				return RectangleF.Empty;
			}
			var resp = RectOfRightEndGraphics();
			resp.X += GetSuffixImageOffset(SuffixImageType.PercentComplete, 0);
			resp.Width = 16;
			return resp;
		}
		/// <summary>
		/// returns the bounds of the hyperlink indicator at the specified index, accounting for offset to this branch's other suffix images.
		/// </summary>
		public RectangleF BoundsOfHyperlinkAtIndex(int index) {
			var resp = RectOfRightEndGraphics();
			resp.X += GetSuffixImageOffset(SuffixImageType.Hyperlink, index);
			resp.Width = 16;
			return resp;
		}
		/// <summary>
		/// returns the bounds of this branch's check box indicator, accounting for offset to this branch's other suffix images.  Returns RectangleF.Empty if ShowCheckbox is false.
		/// </summary>
		public RectangleF BoundsOfCheckbox() {
            // A null Map counts as not hidden here, unlike the priority and screenwriter checks,
            // which read Map directly.
            if (!ShowCheckBox || (Map != null && Map.HideAllCheckboxes.Value)) {
                return RectangleF.Empty;
            }
            var resp = RectOfRightEndGraphics();
            resp.X += GetSuffixImageOffset(SuffixImageType.Checkbox, 0);
            resp.Width = 16;
            return resp;
        }
        /// <summary>
        /// Returns the bounds of the screenwriter indicator, accounting for the offset of this branch's other suffix images.  Returns RectangleF.Empty if this branch does not have associated screenwriter text.
        /// </summary>
        public RectangleF BoundsOfScreenwriterTextIndicator() {
            if (Map.HideSWTextIndicators.Value || !HasScreenwriterText) { return RectangleF.Empty; }
            var resp = RectOfRightEndGraphics();
            resp.X += GetSuffixImageOffset(SuffixImageType.ScreenWriter, 0);
            resp.Width = 16;
            return resp;
        }
        /// <summary>
        /// Returns the bounds of the priority indicator, accounting for the offset of this branch's other suffix images.  Returns RectangleF.Empty if this branch has no priority.
        /// </summary>
        public RectangleF BoundsOfPriorityIcon() {
            // A Priority of 0 (or less) means no priority is set.
            if (Map.HidePriorities.Value || this.Priority <= 0) { return RectangleF.Empty; }
            var resp = RectOfRightEndGraphics();
            resp.X += GetSuffixImageOffset(SuffixImageType.Priority, 0);
            resp.Width = 16;
            return resp;
        }
		#endregion
		/// <summary>
		/// Returns the direction this branch grows away from its parent. A child connected on its
		/// left side grows right, and one connected on its right side grows left. The root, a
		/// branch with no map, and a branch with no connection graphic grow both ways.
		/// </summary>
		public BranchExpands ExpansionSide() {
			if(Map == null || this == Map.Root || ConnectionGraphic == null) { return BranchExpands.BothSides; }

			switch(ConnectionGraphic.SideToParent) {
				case ConnectionSide.Left:
					return BranchExpands.Right;
				case ConnectionSide.Right:
					return BranchExpands.Left;
				case ConnectionSide.Top:
				case ConnectionSide.Bottom:
				case ConnectionSide.VerticalSpread:
					return BranchExpands.BothSides;
				default:
				case ConnectionSide.Natural:
				case ConnectionSide.HorizontalSpread:
					return IsLeftOfParent ? BranchExpands.Left : BranchExpands.Right;
			}
		}

		/// <summary>
		/// Handles a click on the show/hide image or on one of the suffix images at the right end of this branch.
		/// </summary>
		public void HandleRightEndGraphicsClick(PointF point, Keys keys, NMMapBranch.ClickCallbacks callbacks) {
			// Hit tests run in a fixed order: toggle, notes, hyperlinks, screenwriter, checkbox.
			// The first match returns, so an overlapping later icon never sees the click. The one
			// exception is a plain screenwriter click, which does not return and so also falls
			// through to the checkbox test.
			if(callbacks == null) { throw new ArgumentNullException("callbacks"); }
			var toggleBounds = BoundsOfShowAndHideImage();
			if(!toggleBounds.IsEmpty && toggleBounds.Contains(point)) {
				// If this branch sits exactly at the map's hide level, its children are hidden by
				// the level rather than by ChildrenHidden. Raising the level by one reveals them
				// instead of toggling the flag.
				if(Children.Count > 0 && Level == Map.BranchHideLevel) {
					Map.BranchHideLevel += 1;
					return;
				}
				if(Children.Count > 0 && ChildrenHidden) {
					ChildrenHidden = false;
					return;
				}
				// A click collapses the branch only when the document shows collapse signs;
				// otherwise an expanded branch stays as it is.
				if(Children.Count > 0 && Map.Document.ShowCollapseSign) {
					ChildrenHidden = true;
				}
				return;
			}
			if(!Map.HideTextIndicators.Value) {
				for(int i = 0; i < BranchNotes.Count; i++) {
					var noteBounds = BoundsOfAttachedTextIndicatorAtIndex(i);
					if(!noteBounds.IsEmpty && noteBounds.Contains(point)) {
						callbacks.TextIndicatorClicked(this);
						return;
					}
				}
			}
			for(int i = 0; i < Hyperlinks.Count; i++) {
				var linkBounds = BoundsOfHyperlinkAtIndex(i);
				if(!linkBounds.IsEmpty && linkBounds.Contains(point)) {
					// Ctrl+click edits the hyperlink; a plain click follows it.
					if((keys & Keys.Control) != 0) {
						callbacks.EditHyperlink(this, Hyperlinks[i]);
						return;
					}
					callbacks.FollowHyperlink(Hyperlinks[i]);
					return;
				}
			}
			if(!Map.HideSWTextIndicators.Value) {
				var swBounds = BoundsOfScreenwriterTextIndicator();
				if(!swBounds.IsEmpty && swBounds.Contains(point)) {
					// Ctrl+click toggles whether the screenwriter text is printed, without opening
					// it.
					if((keys & Keys.Control) != 0) {
						PrintScreenWriterText = !PrintScreenWriterText;
						return;
					}
					callbacks.ScreenwriterIndicatorClicked(this);
				}
			}
			var checkBounds = BoundsOfCheckbox();
			if(!checkBounds.IsEmpty && checkBounds.Contains(point)) {
				// In automatic mode the next state comes from the computed state, and that state
				// is written to every branch in the subtree. In manual mode only this branch
				// cycles. Both modes cycle Indeterminate to Unchecked to Checked to Indeterminate.
				if(Map.AutomaticCheckboxes.Value) {
					var newState = CheckState.Indeterminate;
					switch(CalculatedAutomaticCheckboxState()) {
						case CheckState.Indeterminate:
							newState = CheckState.Unchecked;
							break;
						case CheckState.Unchecked:
							newState = CheckState.Checked;
							break;
						case CheckState.Checked:
							newState = CheckState.Indeterminate;
							break;
					}
					foreach(NMMapBranch br in AllBranches()) {
						br.CheckBoxState = newState;
					}
				} else {
					switch(CheckBoxState) {
						case CheckState.Indeterminate:
							CheckBoxState = CheckState.Unchecked;
							break;
						case CheckState.Unchecked:
							CheckBoxState = CheckState.Checked;
							break;
						case CheckState.Checked:
							CheckBoxState = CheckState.Indeterminate;
							break;
					}
				}
			}
		}

		
		#region Event Handlers
		
		/// <summary>
		/// Wires each collection to the handlers that keep back-references, layout and the map in
		/// step. Adding handlers with ItemAdding guards reject items already owned by another
		/// branch.
		/// </summary>
		void InitializeCollections() {
			_children = new CommonDataObjectCollection<NMMapBranch>(this);
			_children.ItemAdding += _children_ItemAdding;
			_children.ItemAdded += _children_ItemAdded;
			_children.ItemRemoved += _children_ItemRemoved;
			_children.ListChanged += _children_ListChanged;

			_attachedGraphics = new CommonDataObjectCollection<NMGraphic>(this);
			_attachedGraphics.ItemAdding += _attachedGraphics_ItemAdding;
			_attachedGraphics.ItemAdded += _attachedGraphics_ItemAdded;
			_attachedGraphics.ItemRemoved += _attachedGraphics_ItemRemoved;

			_enclosedGraphics = new UndoAbleList<NMEnclosedGraphic>(this);
			_enclosedGraphics.ItemAdding += _enclosedGraphics_ItemAdding;
			_enclosedGraphics.ItemAdded += _enclosedGraphics_ItemAdded;
			_enclosedGraphics.ItemRemoved += _enclosedGraphics_ItemRemoved;
			_enclosedGraphics.ItemMoved += _enclosedGraphics_ItemMoved;

			_childrenOutlineNumberFormatOverride = new UndoAbleList<OutlineFormat>(this);
			_childrenOutlineNumberFormatOverride.ListChanged += _childrenOutlineNumberFormatOverride_ListChanged;

			_hyperlinks = new CommonDataObjectCollection<NMHyperlink>(this);
			_hyperlinks.ItemAdded += _hyperlinks_ItemAdded;
			_hyperlinks.ItemRemoved += _hyperlinks_ItemRemoved;

			_branchNotes = new CommonDataObjectCollection<NMAttachedText>(this);
			_branchNotes.ItemAdding += _branchNotes_ItemAdding;
			_branchNotes.ItemAdded += _branchNotes_ItemAdded;
			_branchNotes.ItemRemoved += _branchNotes_ItemRemoved;

			_resourcesAllocated = new UndoAbleList<string>(this);
		}
		
		#region Attached text
		void _branchNotes_ItemAdding(object sender, NMList<NMAttachedText>.ItemAddEventArgs e) {
			// A note may belong to only one branch, so it must be detached from its old branch
			// before it is added here.
			if(e.Value.Branch != null) { throw new ArgumentException(); }
		}
		void _branchNotes_ItemRemoved(object sender, GenericEventArgs<NMAttachedText> e) {
			// The back-reference is cleared even while loading; only the resize is skipped during
			// a load.
			e.Value.Branch = null;
			if(IsLoading) { return; }
			
			ResizeForSuffixImages();//resize for suffix images in case the last note has been removed.
			
		}
		void _branchNotes_ItemAdded(object sender, GenericEventArgs<NMAttachedText> e) {
			e.Value.Branch = this;
			if(IsLoading) { return; }
			
			ResizeForSuffixImages();
		}
		#endregion
		
		#region Graphic
		void _childrenOutlineNumberFormatOverride_ListChanged(object sender, EventArgs e) {
			if(IsLoading) { return; }
			RefreshOutlineNumbers();
		}
		#endregion
		
		#region Hyperlink
		void _hyperlinks_ItemRemoved(object sender, GenericEventArgs<NMHyperlink> e) {
			ResizeForSuffixImages();
		}
		void _hyperlinks_ItemAdded(object sender, GenericEventArgs<NMHyperlink> e) {
			ResizeForSuffixImages();
		}
		#endregion
		#region EnclosedGraphics
		void _enclosedGraphics_ItemMoved(object sender, NMList<NMEnclosedGraphic>.ItemMovedEventArgs e) {
			RepositionOtherEnclosedGraphics();
		}
		void _enclosedGraphics_ItemAdding(object sender, NMList<NMEnclosedGraphic>.ItemAddEventArgs e) {
			if(e.Value.Branch != null) { throw new ArgumentException(); }
		}
		void _enclosedGraphics_ItemRemoved(object sender, GenericEventArgs<NMEnclosedGraphic> e) {
			e.Value.Branch = null;
			OnGraphicRemoved(e.Value.Graphic);
			ResizeForEnclosedGraphics();
		}
		void _enclosedGraphics_ItemAdded(object sender, GenericEventArgs<NMEnclosedGraphic> e) {
			e.Value.Branch = this;
			OnGraphicAdded(e.Value.Graphic);
			ResizeForEnclosedGraphics();
		}
		#endregion
		#region Children
		void _children_ItemRemoved(object sender, GenericEventArgs<NMMapBranch> e) {
			// Parent and Map are cleared first, so handlers below see the removed branch as
			// detached.
			e.Value.Parent = null;
			e.Value.Map = null;
			{
				var map = Map;
				var isNull = map == null;
				if(!isNull) {
					// Canvas updates are suspended for the whole removal and always resumed in
					// finally, so the many cascading changes repaint once.
					map.BeginUpdatingMapCanvas();
				}	//stop updates to prevent this method propagating changes to the parent branch triggering innumerable extra updates when the entire map is shifted right as a response to the tempering of the height of the map.
				try {
					if(map != null) {
						map.Branch_Removed(e.Value);//this is an alternative to a BranchRemoved event
					}
						
					OnBranchRemoved(e.Value);

					// Every graphic of the removed subtree is invalidated, because none of it will
					// be drawn again.
					foreach(var gr in e.Value.AllGraphics(true, true, true, true)) {
						OnInvalidateArea(gr.DrawingBounds());
					}
					InvalidateBoundary(true);
						
					// During undo or redo the layout engine is skipped, because the undo stack
					// restores positions itself.
					if(!IsUndoingOrRedoing) {
						LayoutEngine.BranchRemoved(this, e.Value);
					}

					_childrenListChanged();
						
				} finally {
					if(!isNull) { map.EndUpdatingMapCanvas(); }//restart updates
				}
			}
		}
		void _children_ItemAdding(object sender, NMList<NMMapBranch>.ItemAddEventArgs e) {
			// A branch that already belongs to a map must be removed from it before being added as
			// a child.
			if(e.Value.Map != null) { throw new ArgumentException(); }
		}
		void _children_ItemAdded(object sender, GenericEventArgs<NMMapBranch> e) {
			// Parent and Map are set before OnBranchAdded, so event handlers see the new branch
			// fully attached. This runs even while loading.
			e.Value.Parent = this;
			e.Value.Map = Map;
			OnBranchAdded(e.Value);

			if(IsLoading) { return; }
			var map = Map;
			var isNull = map == null;
			if(!isNull) { map.BeginUpdatingMapCanvas(); }//stop updates to prevent this method propagating changes to the parent branch triggering innumerable extra updates when the entire map is shifted right as a response to the tempering of the height of the map.
			try {
				if(map != null) {
					map.Branch_Added(e.Value);//this is an alternative to a BranchAdded event.
				}

				//if the new branch's level is deeper than map.BranchHideLevel, then this branch will not be visible.
				//--> Set MappBase.BranchHideLevel = the new depth of the map.
				if(map != null) {
					// The hide level is raised to the new subtree's deepest level so that the
					// added branches are not hidden straight away.
					int maxNewBranchLevel = e.Value.GetMaximumBranchLevel();
					if(map.BranchHideLevel < maxNewBranchLevel) {
						map.BranchHideLevel = maxNewBranchLevel;
					}
				}
				//Ensure that all children of this branch are expanded in case this function is called as part of an undo and an earlier collapse action is. (i.e. ensure that an undo action will result in a successful redo. See NC-469 for details).
				NMMapBranch grand = this;
				// Expands this branch and every ancestor. Without this, a branch restored by undo
				// could stay under a collapsed ancestor, and a following redo would not act on
				// what the user sees.
				while(grand != null) {
					if(grand.ChildrenHidden == true) {
						grand.ChildrenHidden = false;
					}
					grand = grand.Parent;
				}

				//replot the new branch to calculate the suffix images, annotation and anchor point if need.
				//NCon-322 OK, we should replot all new branches that may have been added nested deep here...
				foreach(var br in e.Value.AllBranches(false)) {
					br.ResizeForSuffixImages();
					br.ResizeForEnclosedGraphics();
					br.RepositionOtherEnclosedGraphics();
				}
				// The re-sort runs over the whole tree, because the depth at which the subtree was
				// inserted is not known here.
				this.ReSortChildrenByPositionRecursively(true);	//NCon-171 -- Should do the heavy worldwide check here as we don't know which nested level this new node was added so we can't make a good decision based on Level.

				_childrenListChanged();

				foreach(var gr in e.Value.AllGraphics(true, true, true, true)) {
					OnInvalidateArea(gr.DrawingBounds());
				}
				InvalidateBoundary(true);
			} finally {
				if(!isNull) { map.EndUpdatingMapCanvas(); }//restart updates.
			}

		}
		void _children_ListChanged(object sender, EventArgs e) {
			var map = Map;
			var isNull = map == null;
			if(!isNull) { map.BeginUpdatingMapCanvas(); }
			try {
				_childrenListChanged();
			} finally {
				if(!isNull) { map.EndUpdatingMapCanvas(); }
			}
		}

		void _childrenListChanged() {
			RefreshOutlineNumbers();
			OnOutlineNeedsReload();
			if(Map != null && Map.AutomaticCheckboxes.Value == true && Map.Root != null) {
				Map.Root.RefreshAutomaticCheckboxState();
			}
			// Any change to the child list expands this branch.
			ChildrenHidden = false;
		}
		#endregion

		#region AttachedGraphics
		void _attachedGraphics_ItemAdding(object sender, NMList<NMGraphic>.ItemAddEventArgs e) {
			if(e.Value.Branch != null) { throw new ArgumentException(); }
		}
		void _attachedGraphics_ItemRemoved(object sender, GenericEventArgs<NMGraphic> e) {
			e.Value.Branch = null;
			e.Value.IsLinkedGraphics = false;

			OnInvalidateArea(e.Value.Bounds);
			if(Map != null) {
				Map.Graphic_Removed(e.Value);
			}
			OnGraphicRemoved(e.Value);
		}
		void _attachedGraphics_ItemAdded(object sender, GenericEventArgs<NMGraphic> e) {
			e.Value.IsLinkedGraphics = true;
			e.Value.Branch = this;

			//before sorting, we need to make sure that e.Value.InternalOrdering property has a unique value, but equal to or less than all other InternalOrderings that have already been set.
			int lowestOrdering = 0;
			bool duplicateOrderings = false;
			foreach(var gr in AttachedGraphics) {
				if(gr == e.Value) { continue; }
				if(gr.InternalOrdering < lowestOrdering) { lowestOrdering = gr.InternalOrdering; }
				if(gr.InternalOrdering == e.Value.InternalOrdering) { duplicateOrderings = true; }
			}
			if(duplicateOrderings || e.Value.InternalOrdering == 0) {
				if(lowestOrdering > 0) { lowestOrdering = 0; }
				e.Value.InternalOrdering = --lowestOrdering;
			}

			// This sort is not stable, which is why the orderings are made unique first.
			_attachedGraphics.Sort(delegate(NMGraphic one, NMGraphic two) {
				return one.InternalOrdering == two.InternalOrdering ? 0 : (one.InternalOrdering < two.InternalOrdering) ? -1 : 1;
			});

			OnInvalidateArea(e.Value.Bounds);

			if(Map != null) {
				Map.Graphic_Added((e.Value));
			}


			OnGraphicAdded(e.Value);
		}
		#endregion
		#endregion
		#region Collections


		/// <summary>
		/// Called when a branch has been added to this branch's <see cref="Children"/> collection.
		/// Note that this event will also be called during an undo action or a paste event --- unlike <see cref="T:System.Collections.ObjectModel.Collection`1.InsertItem"/>.
		/// Overrides to this method should thus anticipate that it may be called multiple times even when a paste or an undo event is raised.
		/// </summary>
		protected virtual void OnBranchAdded(NMMapBranch br) {
			if(br == null) { return; }
			OnBranchAdded(new GenericRoutedEventArgs<NMMapBranch>(br));
		}

		/// <summary>
		/// Called when a branch has been added to this branch's <see cref="Children"/> collection.
		/// </summary>
		protected virtual void OnBranchAdded(GenericRoutedEventArgs<NMMapBranch> e) {
			RaiseEvent(OnBranchAddedEvent, e);
		}
		/// <summary>
		/// Called when a branch has been added to this branch's <see cref="Children"/> collection.
		/// Note that this event will also be called during an undo action or a paste event --- unlike <see cref="T:System.Collections.ObjectModel.Collection`1.InsertItem"/>.
		/// Overrides to this method should thus anticipate that it may be called multiple times even when a paste or an undo event is raised.
		/// </summary>
		public event EventHandler<GenericRoutedEventArgs<NMMapBranch>> BranchAdded {
			add { this.AddHandler(OnBranchAddedEvent, value); }
			remove { this.RemoveHandler(OnBranchAddedEvent, value); }
		}

		/// <summary>
		/// Called when a branch has been removed from this branch's <see cref="Children"/> collection.
		/// </summary>
		protected virtual void OnBranchRemoved(NMMapBranch br) {
			if(br == null) { return; }
			OnBranchRemoved(new GenericRoutedEventArgs<NMMapBranch>(br));
		}
		/// <summary>
		/// Called when a branch has been removed from this branch's <see cref="Children"/> collection.
		/// </summary>
		protected virtual void OnBranchRemoved(GenericRoutedEventArgs<NMMapBranch> e) {
			RaiseEvent(BranchRemovedEvent, e);
		}
		/// <summary>
		/// Called when a branch has been removed from this branch's <see cref="Children"/> collection.
		/// </summary>
		public event EventHandler<GenericRoutedEventArgs<NMMapBranch>> BranchRemoved {
			add { this.AddHandler(BranchRemovedEvent, value); }
			remove { this.RemoveHandler(BranchRemovedEvent, value); }
		}
		/// <summary>
		/// Called when a graphic has been added to either <see cref="EnclosedGraphics"/> or <see cref="AttachedGraphics"/>.
		/// Note that this event will also be called during an undo action or a paste event --- unlike <see cref="T:System.Collections.ObjectModel.Collection`1.InsertItem"/>.
		/// Overrides to this method should thus anticipate that it may be called multiple times even when a paste or an undo event is raised.
		/// </summary>
		/// <param name="gr">the graphic added.</param>
		protected virtual void OnGraphicAdded(NMGraphic gr) {
			if(gr == null) { return; }
			OnGraphicAdded(new GenericRoutedEventArgs<NMGraphic>(gr));
		}
		/// <summary>
		/// Called when a graphic has been added to either <see cref="EnclosedGraphics"/> or <see cref="AttachedGraphics"/>.
		/// </summary>
		protected virtual void OnGraphicAdded(GenericRoutedEventArgs<NMGraphic> e) {
			RaiseEvent(GraphicAddedEvent, e);
		}
		/// <summary>
		/// Called when a graphic has been added to either <see cref="EnclosedGraphics"/> or <see cref="AttachedGraphics"/>.
		/// </summary>
		public event EventHandler<GenericRoutedEventArgs<NMGraphic>> GraphicAdded {
			add { this.AddHandler(GraphicAddedEvent, value); }
			remove { this.RemoveHandler(GraphicAddedEvent, value); }
		}
		/// <summary>
		/// Called when a graphic has been removed from either <see cref="EnclosedGraphics"/> or <see cref="AttachedGraphics"/>.
		/// </summary>
		protected virtual void OnGraphicRemoved(NMGraphic gr) {
			if(gr == null) { return; }
			OnGraphicRemoved(new GenericRoutedEventArgs<NMGraphic>(gr));
		}
		/// <summary>
		/// Called when a graphic has been removed from either <see cref="EnclosedGraphics"/> or <see cref="AttachedGraphics"/>.
		/// </summary>
		protected virtual void OnGraphicRemoved(GenericRoutedEventArgs<NMGraphic> e) {
			RaiseEvent(GraphicRemovedEvent, e);
		}
		/// <summary>
		/// Called when a graphic has been removed from either <see cref="EnclosedGraphics"/> or <see cref="AttachedGraphics"/>.
		/// </summary>
		public event EventHandler<GenericRoutedEventArgs<NMGraphic>> GraphicRemoved {
			add { this.AddHandler(GraphicRemovedEvent, value); }
			remove { this.RemoveHandler(GraphicRemovedEvent, value); }
		}
		#endregion
		#region Properties
		
		#region ChildrenConnectionSide
		/// <summary>
		/// Specify the vertical or horizontal side to which child branches should connect.
		/// 
		/// This sets the default <see cref="MineTro.Data.NMMapBranch.ConnectionSide">ConnectionSide</see> property for all children of this branch.
		/// Altering the <see cref="MineTro.Data.NMMapBranch.ConnectionSide">ConnectionSide</see> property will override the value of this property when the map is displayed or printed, or when any calculation based on the length of the connection to the parent is required.
		/// </summary>
		public virtual ConnectionSide ChildrenConnectionSide {
			get { return _chidrenConnectSide; }
			set {
				if(Equals(_chidrenConnectSide, value)) { return; }
				// The undo label is passed as the literal "ChildrenConnectionSize", not the
				// property name.
				using(UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ChildrenConnectionSize"))) {
					this.IsDirty = true;
					var oldValue = _chidrenConnectSide;
					// The undo action restores the old value through the setter, so undoing it
					// re-records an action and raises the changed event again.
					UndoManager.Add(this, new SimpleAction(delegate {
						ChildrenConnectionSide = oldValue;
					}));
					_chidrenConnectSide = value;
					OnChildrenConnectionSideChanged(new GenericOldNewValueEventArgs<ConnectionSide>(oldValue, value));
				}
			}
		}
		/// <summary>
		/// Raises the <see cref="ChildrenConnectionSideChanged"/> event.
		/// </summary>
		protected virtual void OnChildrenConnectionSideChanged(GenericOldNewValueEventArgs<ConnectionSide> e) {
			if(ChildrenConnectionSideChanged != null) { ChildrenConnectionSideChanged.Invoke(this, e); }
		}
		/// <summary>
		/// Occurs when the value of the <see cref="ChildrenConnectionSide"/> property changes.
		/// </summary>
		public event EventHandler<GenericOldNewValueEventArgs<ConnectionSide>> ChildrenConnectionSideChanged;
		#endregion
		#region EnclosedGraphics
		/// <summary>
		/// Gets the collection of enclosed graphics for this branch. Enclosed graphics are drawn below the branch's parenet branch and the connection graphic.
		/// </summary>
		public NMList<NMEnclosedGraphic> EnclosedGraphics {
			get { return _enclosedGraphics; }
		}
		#endregion
		#region BranchNumber
		/// <summary>
		/// Gets or sets an arbitrary number attached to this branch. <see cref="Map"/> will automatically update the branch number of all branches on a map.  The branch number is used in e.g. the "phase of development" annotation and <see cref="NMCheckboxStates.ByAge"/> checkbox automation.
		/// be careful to avoid collisions if you are setting the property directly.
		/// </summary>
		public int BranchNumber {
			get { return _branchNumber; }
			internal set { _branchNumber = value; }
		}
		/// <summary>
		/// Numbers every branch in this subtree, followed by its graphics, with consecutive values
		/// starting at seed. It returns the next unused number, so a caller can chain subtrees.
		/// With seed 10, one branch and two graphics take 10, 11 and 12, and 13 is returned.
		/// </summary>
		internal int SetBranchesNumber(int seed) {
			foreach(var branch in AllBranches(false)) {
				branch.BranchNumber = seed++;
				foreach(var graphic in branch.AllGraphics(false, false, false)) {
					graphic.GraphicNumber = seed++;
				}
			}
			return seed;
		}
		#endregion
		#region IsEnclosedGraphic(NMGraphic gr)
		/// <summary>
		/// Compares the specified <paramref name="gr">graphic</paramref> to each member of <see cref="EnclosedGraphics"/>, returning true if there is a match.
		/// </summary>
		/// <param name="gr">Graphic to compare</param>
		/// <returns>True if the graphic is an enclosed graphic for this branch.</returns>
		public bool IsEnclosedGraphic(NMGraphic gr) {
			if(gr == null) { return false; }
			if(_enclosedGraphics == null) { return false; }
			foreach(var enclosed in EnclosedGraphics) {
				if(enclosed.Graphic == gr) { return true; }
			}
			return false;
		}
		#endregion
		#region ConnectionGraphic
		/// <summary>
		/// Gets or sets the graphic used to connect this branch with a link to its parent branch.  If this is the first child path of the root branch, then this value will be <see cref="NMTitleConnection"/> by default, otherwise it will be <see cref="NMChildConnection"/>.
		/// </summary>
		public virtual NMConnectionGraphic ConnectionGraphic {
			get {
				//ensure the connection is set to appropriate defaults if the map has been changed
				if(this._connectionGraphic == null && Parent != null) {
					if(Parent.Parent == null) {
						ConnectionGraphic = new NMTitleConnection();
					} else {
						ConnectionGraphic = new NMChildConnection();
					}
				}
				return _connectionGraphic;
			}
			set {
				if(Equals(_connectionGraphic, value)) { return; }
				using(UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ConnectionGraphic"))) {
					this.IsDirty = true;
					var oldValue = _connectionGraphic;
					UndoManager.Add(this, new SimpleAction(delegate {
						ConnectionGraphic = oldValue;
					}));
					// The old graphic's area is invalidated and its Branch cleared before the
					// swap, so it stops being drawn and stops pointing at this branch.
					if(_connectionGraphic != null) {
						OnInvalidateArea(_connectionGraphic.Bounds);
						_connectionGraphic.Branch = null;
					}
					_connectionGraphic = value;
					if(_connectionGraphic != null) {
						_connectionGraphic.Branch = this;
						_connectionGraphic.UpdateBounds();
					}
					OnConnectionGraphicChanged(new GenericEventArgs<NMConnectionGraphic>(value));
				}
			}
		}
		/// <summary>
		/// Raises the <see cref="ConnectionGraphicChanged"/> event.
		/// </summary>
		protected virtual void OnConnectionGraphicChanged(GenericEventArgs<NMConnectionGraphic> e) {
			if(ConnectionGraphicChanged != null) { ConnectionGraphicChanged.Invoke(this, e); }
		}
		/// <summary>
		/// Occurs when the value of the <see cref="ConnectionGraphic"/> property changes.
		/// </summary>
		public event EventHandler<GenericEventArgs<NMConnectionGraphic>> ConnectionGraphicChanged;
		#endregion
		#region BranchNotes
		/// <summary>
		/// Gets a collection of <see cref="NMAttachedText"/> objects attached to this branch.
		/// </summary>
		public NMList<NMAttachedText> BranchNotes {
			get { return _branchNotes; }
		}
		#endregion
		#region TextMaxWidth
		/// <summary>
		/// Gets or sets whether the <see cref="TextMaxWidth"/> property is limited to 300.
		/// </summary>
		public virtual bool TextMaxWidthSet {
			get { return _textMaxWidthSet; }
			set {
				if(Equals(_textMaxWidthSet, value)) { return; }
				using(UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "TextMaxWidthSet"))) {
					this.IsDirty = true;
					var oldValue = _textMaxWidthSet;
					UndoManager.Add(this, new SimpleAction(delegate {
						TextMaxWidthSet = oldValue;
					}));
					_textMaxWidthSet = value;
					OnTextMaxWidthSetChanged(new GenericEventArgs<bool>(value));
					// Turning the limit on clamps any existing TextMaxWidth above 300 down to 300,
					// inside the same undo group, so one undo reverts both changes.
					if(_textMaxWidthSet == true && TextMaxWidth > 300) {
						TextMaxWidth = 300;
					}
					EnclosedText_Changed();
				}
			}
		}
		#endregion
		#endregion
	}
}
