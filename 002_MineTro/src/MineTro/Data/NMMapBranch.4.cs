/*
 * Reads and writes a map branch and its whole subtree as XML, links branches to their parent and
 * map, and provides geometry, resource, outline and checkbox helpers. ReadXml looks up each
 * optional element by XPath and calls itself to build each child branch, while WriteXml writes the
 * same element names, with child branches nested recursively. XmlCopy wraps WriteXml output
 * together with resource data and per-branch cached widths keyed by BranchNumber, and FromXmlCopy
 * reads that back, renames the resources and restores the widths. Setting Map or Parent passes the
 * change down to the children, and checkbox states are worked out from the leaves upward.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Schema;

using MineTro.Utils;
using MineTro.Utils.Logging;
using System.Windows.Forms;
using MineTro.Utils.Collections.Generic;
using MineTro.Data.Utils;
using MineTro.Data.Graphics;

namespace MineTro.Data
{
	public partial class NMMapBranch : NMBase, ICommonDataObject, IUndoSource, IXmlSerializable
	{
		#region initiialization and destruction - init, dealloc, init_from_xml,
		/// <summary>
		/// permananet ctor
		/// </summary>
		public NMMapBranch()
			: this(null, null, PointF.Empty)
		{
		}
		#endregion

		#region read, write, copy
		#region read (XML-reading)
		/// <summary>
		/// Fills this branch from an NMMapBranch element. Every element is optional, so a missing
		/// one leaves the current value as it is, and lists are appended to, not replaced. The
		/// loading flag and the BeginUpdate/EndUpdate pair are undone in the finally block even if
		/// a read throws.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			_isLoading = true;
			BeginUpdate();
			try {
				// The whole subtree is loaded into memory, so the navigator starts at the document
				// root and every path below begins with the NMMapBranch element name.
				XPathDocument doc = new XPathDocument(reader);
				XPathNavigator nav = doc.CreateNavigator();
				XPathNavigator navSub = null;

				navSub = nav.SelectSingleNode("NMMapBranch/mainGraphic/NMGraphic");
				if (navSub != null)
				{
					// The result is assigned even when InitFromXml returns null.
					NMGraphic graphic = NMGraphic.InitFromXml(navSub.ReadSubtree());
					MainGraphic = graphic;
				}

				navSub = nav.SelectSingleNode("NMMapBranch/enclosedImage/NMGraphic");
				if (navSub != null)
				{
					// We can be lenient with the type here
					NMGraphic graphic = NMGraphic.InitFromXml(navSub.ReadSubtree());
					// Only an NMImage is kept; a graphic of any other type is dropped without a
					// message.
					if (graphic != null && graphic is MineTro.Data.Graphics.NMImage)
					{
						EnclosedImage = graphic as MineTro.Data.Graphics.NMImage;
					}
				}

				// Each readable graphic is added to AttachedGraphics, and results that come back
				// null are skipped.
				foreach (XPathNavigator linkedGraphic in nav.Select("NMMapBranch/linkedGraphics/linkedGraphic/NMGraphic"))
				{
					if (linkedGraphic != null)
					{
						NMGraphic graphic = NMGraphic.InitFromXml(linkedGraphic.ReadSubtree());
						if (graphic != null)
						{
							AttachedGraphics.Add(graphic);
						}
					}
				}

				navSub = nav.SelectSingleNode("NMMapBranch/enclosedTextArea/NMGraphic");
				if (navSub != null)
				{
					// Unlike the checks above, this is a direct cast, so a graphic of another type
					// throws here and ends the read once the finally block has run.
					NMTextArea textArea = (NMTextArea)NMGraphic.InitFromXml(navSub.ReadSubtree());
					EnclosedTextArea = textArea;
				}

				navSub = nav.SelectSingleNode("NMMapBranch/enclosedImageLayoutMode");
				if (navSub != null)
				{
					// The enum is stored as its integer value and converted through EnumReader, as
					// WriteXml writes it with an int cast.
					this.EnclosedImageLayoutMode = NMXmlHelper.EnumReader<EnclosedImageLayoutMode>.Read(navSub.ValueAsInt);
				}

				foreach (XPathNavigator otherItem in nav.Select("NMMapBranch/otherEnclosedGraphics/otherEnclosedGraphic/NMEnclosedGraphic"))
				{
					if (otherItem != null)
					{
						NMEnclosedGraphic item = new NMEnclosedGraphic();
						item.ReadXml(otherItem.ReadSubtree());

						// The enclosed graphic is pointed back at this branch before it joins the
						// list.
						item.Graphic.Branch = this;

						EnclosedGraphics.Add(item);
					}
				}

				navSub = nav.SelectSingleNode("NMMapBranch/branchNumber");
				if (navSub != null) {
					BranchNumber = navSub.ValueAsInt;
				}

				// Must be after reading main graphic
				navSub = nav.SelectSingleNode("NMMapBranch/connectionGraphic/NMGraphic");
				if (navSub != null)
				{
					NMGraphic cnGraphic = NMGraphic.InitFromXml(navSub.ReadSubtree());
					if (cnGraphic != null && cnGraphic is MineTro.Data.Graphics.NMConnectionGraphic)
					{
						// Branch is set on the graphic before it is assigned as this branch's
						// connection.
						cnGraphic.Branch = this;
						ConnectionGraphic = cnGraphic as MineTro.Data.Graphics.NMConnectionGraphic;
					}
				}

				foreach (XPathNavigator notesEntry in nav.Select("NMMapBranch/attachedTextArray/item/NMAttachedText"))
				{
					NMAttachedText item = new NMAttachedText();
					// Each note is read from its own subtree, and the notes are appended in
					// document order.
					item.ReadXml(notesEntry.ReadSubtree());
					BranchNotes.Add(item);
				}

				foreach (XPathNavigator childBranch in nav.Select("NMMapBranch/children/NMMapBranch"))
				{
					if (childBranch != null)
					{
						// Each child is a new branch filled by a recursive ReadXml on its own
						// subtree, so the depth of the XML sets the depth of the recursion.
						NMMapBranch branch = new NMMapBranch();
						branch.ReadXml(childBranch.ReadSubtree());
						Children.Add(branch);
					}
				}
				// Runs only after every child has been added, so the outline numbers are worked
				// out from the complete child list.
				RefreshOutlineNumbers();

				navSub = nav.SelectSingleNode("NMMapBranch/textMaxWidthSet");
				if (navSub != null){
					this.TextMaxWidthSet = NMXmlHelper.ReadBoolean(navSub.ReadSubtree());
				}

				navSub = nav.SelectSingleNode("NMMapBranch/textMaxWidth");
				if (navSub != null){
					// The double value is narrowed to float, as it is for the other float fields
					// below.
					this.TextMaxWidth = (float)navSub.ValueAsDouble;
				}

				foreach(XPathNavigator hyperlink in nav.Select("NMMapBranch/hyperlinks/hyperlink"))
				{
					if (hyperlink != null)
					{
						NMHyperlink item = new NMHyperlink();
						// Unlike the other items, NMHyperlink reads straight from the navigator
						// rather than from a subtree reader.
						item.ReadXml(hyperlink);
						Hyperlinks.Add(item);
					}
				}

				navSub = nav.SelectSingleNode("NMMapBranch/childrenHidden");
				if (navSub != null)
				{
					ChildrenHidden = NMXmlHelper.ReadBoolean(navSub.ReadSubtree());
				}

				navSub = nav.SelectSingleNode("NMMapBranch/screenWriterText");
				if (navSub != null) {
					// The element holds the screenwriter markup as a string, which FromXmlString
					// turns back into the value wrapped by NMRichText.
					ScreenwriterText = new NMRichText(this, ScreenWriterXml.FromXmlString(navSub.Value));
				}

				navSub = nav.SelectSingleNode("NMMapBranch/currentDisplay");
				if (navSub != null) {
					CurrentDisplay = navSub.ValueAsInt;
				}

				navSub = nav.SelectSingleNode("NMMapBranch/printScreenWriterText");
				if (navSub != null)
				{
					PrintScreenWriterText = NMXmlHelper.ReadBoolean(navSub.ReadSubtree());
				}

				navSub = nav.SelectSingleNode("NMMapBranch/textRelativePosition");
				if (navSub != null)
				{
					this.TextRelativePosition = NMXmlHelper.EnumReader<TextRelativePosition>.Read(navSub.ValueAsInt);
				}

				navSub = nav.SelectSingleNode("NMMapBranch/expandedInOutlineView");
				if (navSub != null)
				{
					ExpandedInOutlineView = NMXmlHelper.ReadBoolean(navSub.ReadSubtree());
				}

				navSub = nav.SelectSingleNode("NMMapBranch/hasBoundary");
				if (navSub != null)
				{
					HasBoundary = NMXmlHelper.ReadBoolean(navSub.ReadSubtree());
				}

				navSub = nav.SelectSingleNode("NMMapBranch/boundaryLineColor");
				if (navSub != null)
				{
					_boundarySettings.LineColor = NMXmlHelper.ReadColorElement(navSub.ReadSubtree());
				}

				navSub = nav.SelectSingleNode("NMMapBranch/boundaryFillColor");
				if (navSub != null)
				{
					_boundarySettings.FillColor = NMXmlHelper.ReadColorElement(navSub.ReadSubtree());
				}

				navSub = nav.SelectSingleNode("NMMapBranch/boundaryLineStyle");
				if (navSub != null)
				{
					this._boundarySettings.LineStyle = NMXmlHelper.EnumReader<LineStyle>.Read(navSub.ValueAsInt);
				}

				navSub = nav.SelectSingleNode("NMMapBranch/boundaryLineWidth");
				if (navSub != null)
				{
					_boundarySettings.LineWidth = (float)navSub.ValueAsDouble;
				}

				navSub = nav.SelectSingleNode("NMMapBranch/boundaryCurveRadius");
				if (navSub != null)
				{
					_boundarySettings.CurveRadius = (float)navSub.ValueAsDouble;
				}

				navSub = nav.SelectSingleNode("NMMapBranch/boundaryCornerStyle");
				if (navSub != null)
				{
					this._boundarySettings.CornerStyle = NMXmlHelper.EnumReader<BoundaryCornerStyle>.Read(navSub.ValueAsInt);
				}

				navSub = nav.SelectSingleNode("NMMapBranch/boundaryMargin");
				if (navSub != null)
				{
					_boundarySettings.Margin = (float)navSub.ValueAsDouble;
				}

				navSub = nav.SelectSingleNode("NMMapBranch/boundaryInheritsLineColor");
				if (navSub != null)
				{
					_boundarySettings.InheritsLineColor = NMXmlHelper.ReadBoolean(navSub.ReadSubtree());
				}

				navSub = nav.SelectSingleNode("NMMapBranch/boundaryDrawsFill");
				if (navSub != null)
				{
					_boundarySettings.DrawsFill = NMXmlHelper.ReadBoolean(navSub.ReadSubtree());
				}

				navSub = nav.SelectSingleNode("NMMapBranch/boundaryDrawsLine");
				if (navSub != null)
				{
					_boundarySettings.DrawsLine = NMXmlHelper.ReadBoolean(navSub.ReadSubtree());
				}

				navSub = nav.SelectSingleNode("NMMapBranch/hideChildrenOutlineNumbers");
				if (navSub != null)
				{
					HideChildrenOutlineNumbers = NMXmlHelper.ReadBoolean(navSub.ReadSubtree());
				}

				navSub = nav.SelectSingleNode("NMMapBranch/resetChildrenOutlineNumbers");
				if (navSub != null)
				{
					ResetChildrenOutlineNumbers = NMXmlHelper.ReadBoolean(navSub.ReadSubtree());
				}

				// Single string array element
				foreach (XPathNavigator item in nav.Select("/NMMapBranch/childrenOutlineNumberFormatOverride/string"))
				{
					String itemValue = item.Value;
					// A name that is not recognised is logged and skipped, so the override list
					// only ever holds known formats.
					if (OutlineFormatEnumHelper.Instance.IsDefined(itemValue))
					{
						((NMList<OutlineFormat>)ChildrenOutlineNumberFormatOverride).Add(OutlineFormatEnumHelper.Instance.FromString(itemValue));
					}
					else
					{
						Logger.Shared.Log(LogSeverity.Error, String.Format("OutlineFormat value was not recognized: {0}", itemValue));
					}
				}

				navSub = nav.SelectSingleNode("NMMapBranch/showCheckBox");
				if (navSub != null)
				{
					ShowCheckBox = NMXmlHelper.ReadBoolean(navSub.ReadSubtree());
				}

				navSub = nav.SelectSingleNode("NMMapBranch/checkBoxState");
				if (navSub != null)
				{
					// The stored integer is mapped back through CheckStateEnumHelper, the reverse
					// of the ToValue call in WriteXml.
					CheckBoxState = CheckStateEnumHelper.FromValue(navSub.ValueAsInt);
				}

				navSub = nav.SelectSingleNode("NMMapBranch/priority");
				if (navSub != null)
				{
					Priority = navSub.ValueAsInt;
				}

				navSub = nav.SelectSingleNode("NMMapBranch/startDate");
				if (navSub != null)
				{
					// The date is applied only when the helper returns a value; otherwise
					// StartDate keeps its current value.
					Nullable<DateTime> date = NMXmlHelper.ReadElementAsNSCalendarDate(navSub.ReadSubtree());
					if (date.HasValue){
						StartDate = date.Value;
					}
				}

				navSub = nav.SelectSingleNode("NMMapBranch/endDate");
				if (navSub != null)
				{
					Nullable<DateTime> date = NMXmlHelper.ReadElementAsNSCalendarDate(navSub.ReadSubtree());
					if (date.HasValue){
						EndDate = date.Value;
					}
				}

				navSub = nav.SelectSingleNode("NMMapBranch/percentageComplete");
				if (navSub != null)
				{
					PercentageComplete = (float)navSub.ValueAsDouble;
				}

				// String array of GUIDs - may not actually contain necessary resource information
				foreach (XPathNavigator item in nav.Select("NMMapBranch/resourcesAllocated/string"))
				{
					// Identifiers are added as raw strings, with no check for duplicates or
					// format.
					ResourcesAllocated.Add(item.Value);
				}

				navSub = nav.SelectSingleNode("NMMapBranch/duration");
				if (navSub != null)
				{
					Duration = (float)navSub.ValueAsDouble;
				}

				navSub = nav.SelectSingleNode("NMMapBranch/durationUnits");
				if (navSub != null)
				{
					int value = navSub.ValueAsInt;
					if (value == 0)
					{
						// 0 is read as days
						DurationUnits = ResourcesDurationUnit.Days;
					}
					else
					{
						// Any value other than zero is converted through EnumReader, as the other
						// enums are.
						DurationUnits = NMXmlHelper.EnumReader<ResourcesDurationUnit>.Read(navSub.ValueAsInt);
					}
				}
			}
			finally {
				// The flag is cleared before EndUpdate, so any work EndUpdate sets off sees the
				// branch as no longer loading.
				_isLoading = false;
				EndUpdate();
			}
		}
		#endregion

		#region write
		/// <summary>
		/// Writes the element that ReadXml reads. Optional graphics are written only when set, and
		/// lists only when not empty, while every scalar and boundary setting is always written.
		/// The element order differs from the read order, which does no harm because ReadXml finds
		/// each element by XPath.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("NMMapBranch");

			if (MainGraphic != null)
			{
				// ReadXml looks for an NMGraphic element under mainGraphic, and the same holds for
				// the other graphic wrappers below.
				MainGraphic.WriteXml(writer, "mainGraphic");
			}

			if (EnclosedImage != null)
			{
				EnclosedImage.WriteXml(writer, "enclosedImage");
			}
			// Always written as an integer, even when no enclosed image exists.
			writer.WriteString("enclosedImageLayoutMode", ((int)this.EnclosedImageLayoutMode).ToString());
			if (AttachedGraphics != null && AttachedGraphics.Count > 0) {
				writer.WriteStartElement("linkedGraphics");
				foreach (NMGraphic item in this._attachedGraphics) {
					item.WriteXml(writer, "linkedGraphic");
				}
				writer.WriteEndElement();
			}

			if (EnclosedTextArea != null)
			{
				EnclosedTextArea.WriteXml(writer, "enclosedTextArea");
			}

			if (EnclosedGraphics != null && EnclosedGraphics.Count > 0)
			{
				writer.WriteStartElement("otherEnclosedGraphics");

				foreach (NMEnclosedGraphic item in EnclosedGraphics)
				{
					item.WriteXml(writer, "otherEnclosedGraphic");
				}

				writer.WriteEndElement();
			}

			// Always written. XmlCopy renumbers the subtree before calling this, because the
			// numbers later match cached widths back to branches.
			writer.WriteString("branchNumber", this.BranchNumber.ToString());

			if (ConnectionGraphic != null)
			{
				ConnectionGraphic.WriteXml(writer, "connectionGraphic");
			}

			// Attached text is written as an array of items
			if (this.BranchNotes.Count > 0) {
				writer.WriteStartElement("attachedTextArray");
				foreach (NMAttachedText obj in this.BranchNotes) {
					// Each note gets an item wrapper, and ReadXml expects an NMAttachedText
					// element inside each item.
					writer.WriteStartElement("item");
					obj.WriteXml(writer);
					writer.WriteEndElement();
				}
				writer.WriteEndElement(); //we need to close out the array element.
			}

			if (Children != null && Children.Count > 0)
			{
				writer.WriteStartElement("children");
				foreach (NMMapBranch item in this.Children)
				{
					// Each child writes its own NMMapBranch element, which matches the
					// children/NMMapBranch path that ReadXml uses.
					item.WriteXml(writer);
				}
				writer.WriteEndElement();
			}


			writer.WriteBoolean("textMaxWidthSet", this.TextMaxWidthSet);
			writer.WriteFloat("textMaxWidth", this.TextMaxWidth);
			
			// Another XML array
			if (this.Hyperlinks.Count > 0)
			{
				writer.WriteStartElement("hyperlinks");
				foreach (NMHyperlink link in this.Hyperlinks)
				{
					// The hyperlink wrapper is written here, and ReadXml passes this same
					// element's navigator to NMHyperlink.ReadXml.
					writer.WriteStartElement("hyperlink");

					link.WriteXml(writer);

					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			writer.WriteBoolean("childrenHidden", this.ChildrenHidden);

			if (this.HasScreenwriterText)
			{
				// Written only when HasScreenwriterText is true; when the element is absent, a
				// later read leaves ScreenwriterText unchanged.
				writer.WriteElementString("screenWriterText", ScreenWriterXml.ToXmlString(ScreenwriterText.Text));
			}

			writer.WriteString("currentDisplay", CurrentDisplay.ToString());

			writer.WriteBoolean("printScreenWriterText", PrintScreenWriterText);

			writer.WriteString("textRelativePosition", ((int)TextRelativePosition).ToString());

			writer.WriteBoolean("expandedInOutlineView", this.ExpandedInOutlineView);

			// Branch boundary
			writer.WriteBoolean("hasBoundary", this.HasBoundary);
			// Boundary settings
			writer.WriteNSColor("boundaryLineColor", this._boundarySettings.LineColor);
			writer.WriteNSColor("boundaryFillColor", this._boundarySettings.FillColor);
			writer.WriteString("boundaryLineStyle", ((int)this._boundarySettings.LineStyle).ToString());
			writer.WriteFloat("boundaryLineWidth", this._boundarySettings.LineWidth);
			writer.WriteFloat("boundaryCurveRadius", this._boundarySettings.CurveRadius);
			writer.WriteString("boundaryCornerStyle", ((int)this._boundarySettings.CornerStyle).ToString());
			writer.WriteFloat("boundaryMargin", this._boundarySettings.Margin);
			writer.WriteBoolean("boundaryInheritsLineColor", this._boundarySettings.InheritsLineColor);
			writer.WriteBoolean("boundaryDrawsFill", this._boundarySettings.DrawsFill);
			writer.WriteBoolean("boundaryDrawsLine", this._boundarySettings.DrawsLine);

			// Outlining
			writer.WriteBoolean("hideChildrenOutlineNumbers", this.HideChildrenOutlineNumbers);
			writer.WriteBoolean("resetChildrenOutlineNumbers", this.ResetChildrenOutlineNumbers);

			if (((NMList<OutlineFormat>)this.ChildrenOutlineNumberFormatOverride).Count > 0)
			{
				writer.WriteStartElement("childrenOutlineNumberFormatOverride");
				foreach (OutlineFormat item in (NMList<OutlineFormat>)ChildrenOutlineNumberFormatOverride)
				{
					// Formats are written by name, and ReadXml accepts only names that
					// OutlineFormatEnumHelper recognises.
					writer.WriteString("string", OutlineFormatEnumHelper.Instance.ToString(item));
				}
				writer.WriteEndElement();
			}

			writer.WriteBoolean("showCheckBox", ShowCheckBox);
			writer.WriteString("checkBoxState", CheckStateEnumHelper.ToValue(CheckBoxState).ToString());
			
			writer.WriteString("priority", Priority.ToString());

			// Both dates are always written, and on reading a date is applied only if the helper
			// can parse it.
			writer.WriteNSCalendarDate("startDate", StartDate);
			writer.WriteNSCalendarDate("endDate", EndDate);

			writer.WriteFloat("percentageComplete", PercentageComplete);

			// Write array of GUIDs
			if (this.ResourcesAllocated.Count > 0)
			{
				writer.WriteStartElement("resourcesAllocated");
				foreach (String guid in ResourcesAllocated)
				{
					writer.WriteElementString("string", guid);
				}
				writer.WriteEndElement();
			}

			writer.WriteFloat("duration", Duration);
			// Written as an integer; on reading, zero is turned into Days.
			writer.WriteString("durationUnits", ((int)DurationUnits).ToString());

			writer.WriteEndElement();
		}
		#endregion

		#endregion

		/// <summary>
		/// Gives the parent branch, or the map when the branch has no parent. The setter does
		/// nothing, so assigning this property changes nothing.
		/// </summary>
		public override ElementBase ParentElement
		{
			get
			{
				if (Parent != null)
				{
					return Parent;
				}

				return Map;
			}

			protected set
			{
			}
		}
		/// <summary>
		/// A branch with a parent always takes its map from the parent chain, so only a branch
		/// without a parent uses its own _map field.
		/// </summary>
		public NMMap Map
		{
			get
			{
				if (Parent != null)
				{
					return Parent.Map;
				}

				return _map;
			}

			internal set
			{
				// Assigning the same map again returns before any work is done.
				if (_map == value) return; // No change required
				// Going from null to a map or from a map to null is allowed, but replacing one
				// non-null map with another throws.
				if (_map != null && value != null) throw new InvalidOperationException("2 map for one branch"); // Not allowed to do this, cocoa implementation has an exception also here
				_map = value;
				// Runs after _map changes, then the connection bounds are updated, and the map is
				// passed down to every child recursively.
				AdoptLocalResources();

				if (this.ConnectionGraphic != null)
				{
					ConnectionGraphic.UpdateBounds();
				}

				foreach(NMMapBranch branch in this.Children)
				{
					branch.Map = value;
				}
			}
		}


		/// <summary>
		/// Returns null while the branch belongs to no map, so callers must handle the case of no
		/// undo support.
		/// </summary>
		public override UndoManager UndoManager
		{
			get
			{
				if (Map == null) return null;
				return Map.UndoManager;
			}
		}

		public NMList<NMMapBranch> Children { get { return this._children; } }

		public NMList<NMGraphic> AttachedGraphics { get { return _attachedGraphics; } }

		public string FriendlyName
		{
			get
			{
				return MsgStr.Branch;
			}
		}

		public NMMapBranch Parent
		{
			get { return _parent; }
		// Assigning a parent can also remove this branch's connection graphic and the connection
		// graphics of its children, so the setter does more than store a reference.
		internal set
			{
				_parent = value;
				// A connection graphic of the kind the new place needs (a title connection under a
				// root, a child connection elsewhere), or one just read while loading, is kept and
				// bound to its new ends; any other is dropped and the getter makes a new one.
				if (_connectionGraphic != null && value != null && (IsLoading || (value.Parent == null) == (_connectionGraphic is NMTitleConnection)))
					_connectionGraphic.Branch = this;
				else
					ConnectionGraphic = null;

				// Because _parent has just been set, rootchild is true only when this branch now
				// has no parent, which means its children need title connections.
				bool rootchild = (Parent == null);
				foreach (NMMapBranch branch in Children)
				{
					// A child whose connection is not of the kind needed has it cleared. For
					// example, once this branch has a parent, a child holding an NMTitleConnection
					// loses it.
					if ((rootchild && !(branch.ConnectionGraphic is NMTitleConnection)) || (!rootchild && !(branch.ConnectionGraphic is NMChildConnection)))
					{
						branch.ConnectionGraphic = null;
					}
				}
			}
		}

		#region Resource Stuff
		public bool IsResourceAllocated(NMResource resource)
		{
			// A null resource returns false instead of throwing.
			return resource != null && IsResourceAllocated(resource.ResourceIdentifier);
		}
		public bool IsResourceAllocated(String identifier)
		{
			// The identifier must match an entry in ResourcesAllocated exactly.
			return this.ResourcesAllocated.Contains(identifier);
		}

		#endregion

		#region O-C equivalents
		
		//- (unsigned) countOfAttachedTextArray;
		public virtual uint CountOfAttachedTextArray()
		{
			// The int count is returned as uint to match the unsigned counts the calling code
			// uses.
			return (uint)BranchNotes.Count;
		}
		//- (void) insertObject: (id)obj inAttachedTextArrayAtIndex: (unsigned)theIndex;
		public void InsertObjectInAttachedTextArrayAtIndex(NMAttachedText obj, uint theIndex)
		{
			// The uint index is cast to int before the insert.
			BranchNotes.Insert((int)theIndex, obj);
		}
		//- (id) objectInAttachedTextArrayAtIndex: (unsigned)theIndex;
		public NMAttachedText ObjectInAttachedTextArrayAtIndex(uint theIndex)
		{
			// An index past the end returns null instead of throwing; with three notes, for
			// example, index 3 gives null. The comparison is done as ulong so the uint index is
			// never cast to int before the bounds check.
			if ((ulong)BranchNotes.Count > theIndex)
			{
				return BranchNotes[(int)theIndex];
			}
			return null;
		}

		//- (NSArray *) attachedTextArray;
		public NMAttachedText[] AttachedTextArray()
		{
			// Returns a separate array, so changing it leaves BranchNotes as it is.
			return BranchNotes.ToArray();
		}
		//- (NMMapBranch*) addChildOfType: (GRAPHIC_CLASS)branchType;
		public NMMapBranch AddChildOfType(GRAPHIC_CLASS branchType)
		{
			return CreateChild(branchType);
		}


		/// <summary>
		/// Gives the space the boundary adds around a branch: zero when HasBoundary is false,
		/// otherwise the margin plus the line width. A margin of 4 and a width of 2 give 6.
		/// </summary>
		public float EffectiveBoundaryMargin()
		{
			if (!HasBoundary)
			{
				return 0f;
			}
			return BoundarySettings.Margin + BoundarySettings.LineWidth;
		}




		// Helpers
		public void ReSortChildrenByPositionRecursively(Boolean recursive)
		{
			// Children are reordered using the comparison LayoutEngine builds for this branch.
			// Deeper levels are sorted only when recursive is true.
			Children.CocktailSort(LayoutEngine.GetBranchPositionComparison(this));
			if (recursive)
			{
				foreach (NMMapBranch branch in Children)
				{
					branch.ReSortChildrenByPositionRecursively(true);
				}
			}
		}
		public NMMapBranch[] AllBranchesAboveMe()
		{
			return AllBranchesAboveBelowMe(true).ToArray();
		}
		public NMMapBranch[] AllBranchesBelowMe()
		{
			return AllBranchesAboveBelowMe(false).ToArray();
		}


		/// <summary>
		/// Collects the siblings on the same side whose middle Y lies strictly above, or strictly
		/// below, this branch's middle, so a sibling at exactly the same Y is never included. It
		/// then repeats the search for the parent. With root R, then A, B and C each one level
		/// deeper, C collects its own siblings and B's siblings, and stops there because B's parent
		/// A sits directly under R.
		/// </summary>
		internal List<NMMapBranch> AllBranchesAboveBelowMe(Boolean above)
		{
			List<NMMapBranch> returnBranches = new List<NMMapBranch>();
			if (Parent == null) return returnBranches; // and we got what we came for

			float myYPos, itsYPos;
			myYPos = Geometry.Middle(BranchBounds).Y;

			// Within the current parent
			foreach (NMMapBranch branch in Parent.Children)
			{
				if (branch == this) continue; // We are not interested in ourselves
				// Siblings are skipped when their IsLeftOfParent differs from this branch's
				// IsLeftOfRoot.
				if (branch.IsLeftOfParent != IsLeftOfRoot) continue; // Must be on the same side

				itsYPos = Geometry.Middle(branch.BranchBounds).Y;
				if (above ? (itsYPos < myYPos) : (itsYPos > myYPos))
				{
					returnBranches.Add(branch);
				}
			}
			// All of my parents siblings
			if (Parent != null && Parent.Parent != Map.Root)
			{
				returnBranches.AddRange(Parent.AllBranchesAboveBelowMe(above));
			}

			return returnBranches;
		}

		/// <summary>
		/// When InheritsLineColor is set, the color comes from the main graphic's inherited stroke
		/// color, and the stored LineColor is then ignored.
		/// </summary>
		public Color BoundaryLineColor
		{
			get
			{
				if (BoundarySettings.InheritsLineColor)
				{
					return MainGraphic.InheritedStrokeColor();
				}
				else
				{
					return BoundarySettings.LineColor;
				}
			}
		}

		/// <summary>
		/// Builds an outline around the corners of every bounds rectangle that AllBranches(true)
		/// yields, then widens it. With a margin of 4, a line width of 2 and a map RepelDistance of
		/// 10, the polygon is pushed out by 16. A branch with no map gets no repel distance added.
		/// </summary>
		public virtual List<PointF> GetBoundaryPoints()
		{
			List<PointF> baseOutline = Geometry.GetOutline(AllBranchOutlinePoints);

			float margin = EffectiveBoundaryMargin();
			if (Map != null)
			{
				margin += Map.RepelDistance;
			}
			return MineTro.Utils.Geometry.GetWiderPolygon(baseOutline, margin);
		}

		/// <summary>
		/// Yields the points lazily, so each enumeration reads the current bounds again.
		/// </summary>
		private IEnumerable<PointF> AllBranchOutlinePoints
		{
			get
			{
				foreach(NMMapBranch branch in AllBranches(true))
				{
					foreach (PointF point in Geometry.GetVertices(branch.BranchBounds))
					{
						yield return point;
					}
				}
			}
		}

		/// <summary>
		/// Copies the branch by writing it to a string with XmlCopy and reading it back, then
		/// renumbers the copy's subtree. Note that XmlCopy also renumbers the source branch.
		/// </summary>
		public NMMapBranch Clone()
		{
			NMMapBranch clone = NMMapBranch.FromXmlCopy(XmlCopy());
			clone.SetBranchesNumber(0);
			return clone;
		}

		public String XmlCopy()
		{
			// FromXmlCopy matches cached widths by BranchNumber, so the source subtree is
			// renumbered before anything is written.
			SetBranchesNumber(0);

			// Write out to a string
			StringBuilder builder = new StringBuilder();
			XmlWriter xmlWriter = XmlWriter.Create(builder);

			// The copy holds three parts under one root: the resources in use, the branch XML
			// itself, and the cached widths for each branch number.
			xmlWriter.WriteStartElement("BranchXmlCopy");

			xmlWriter.WriteStartElement("ResourceData");
			ResourcesHelper.WriteXml(xmlWriter, ResourcesInUse, ResourceProvider);
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("Branch-xml");
			this.WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("BranchesExtraInfo");
			foreach (NMMapBranch branch in AllBranches(false))
			{
				xmlWriter.WriteStartElement("Branch");
				// XmlConvert writes the numbers without culture formatting, and FromXmlCopy reads
				// them back with XmlConvert.ToSingle.
				xmlWriter.WriteElementString("Number", XmlConvert.ToString(branch.BranchNumber));

				// Cached widths are normally only worked out while rendering
				xmlWriter.WriteElementString("EnclosedGraphicsWidth",
					XmlConvert.ToString(branch.CachedEnclosedGraphicWidth));
				xmlWriter.WriteElementString("SuffixImagesWidth",
					XmlConvert.ToString(branch.CachedSuffixImageWidth));

				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();

			xmlWriter.WriteEndElement();

			// Closing the writer flushes the remaining output into the builder before the string
			// is taken.
			xmlWriter.Close();

			return builder.ToString();
		}

		/// <summary>
		/// Rebuilds a branch from an XmlCopy string. It returns null when there is no
		/// Branch-xml/NMMapBranch element, renames resources from the ResourceData part, then
		/// copies the cached widths onto each branch whose number matches.
		/// </summary>
		public static NMMapBranch FromXmlCopy(String xml)
		{
			NMMapBranch branch = null;

			using (StringReader sr = new StringReader(xml)){

			// Use a reader to read from the file, into k/v pairs
			XPathDocument doc = new XPathDocument(sr);
			XPathNavigator nav = doc.CreateNavigator();

			XPathNavigator navSub = null;

			navSub = nav.SelectSingleNode("BranchXmlCopy/Branch-xml/NMMapBranch");

			if (navSub != null)
			{
				// Code like this could infinitely recurse, so be careful
				branch = new NMMapBranch();
				branch.ReadXml(navSub.ReadSubtree());
			}
			else
				{
					return null;
				}

			navSub = nav.SelectSingleNode("BranchXmlCopy/ResourceData");
			if (navSub != null)
			{
				// Parse it all out, run through copy renaming them all as we go along
				Dictionary<string, string> data = ResourcesHelper.FillFromXml(
					navSub.InnerXml,
					branch.ResourceProvider);

				// All renamed resource entries are the result
				foreach (var kvp in data)
				{
					// Each pair returned by FillFromXml becomes a rename applied across the new
					// branch.
					branch.RenameResource(kvp.Key, kvp.Value);
				}
			}

			Dictionary<int, BranchExtraInfo> extraInfo = new Dictionary<int, BranchExtraInfo>();
			foreach (XPathNavigator item in nav.Select("BranchXmlCopy/BranchesExtraInfo/Branch"))
			{
				BranchExtraInfo info = null;

				// Need at least number
				navSub = item.SelectSingleNode("Number");
				if (navSub != null)
				{
					
					// A Branch entry without a Number is ignored. If two entries share a number,
					// the later one replaces the earlier in the dictionary.
					extraInfo[navSub.ValueAsInt] = info = new BranchExtraInfo();

					// Cached cell widths
					navSub = item.SelectSingleNode("EnclosedGraphicsWidth");
					if (navSub != null)
					{
						// Each width is optional, so a missing one stays null and the branch keeps
						// its current cached value.
						info.EnclosedGraphicsWidth = XmlConvert.ToSingle(navSub.Value);
					}
					navSub = item.SelectSingleNode("SuffixImagesWidth");
					if (navSub != null)
					{
						info.SuffixImagesWidth = XmlConvert.ToSingle(navSub.Value);
					}
				}
			}

			foreach (NMMapBranch loopBranch in branch.AllBranches(false))
			{
				// The flag stays set only while the cached widths are assigned. A branch whose
				// number is not in extraInfo keeps its default widths.
				loopBranch.IsLoading = true; // Dont take onwership

				BranchExtraInfo info;
				if (extraInfo.TryGetValue(loopBranch.BranchNumber, out info))
				{
					if (info.EnclosedGraphicsWidth.HasValue)
					{
						loopBranch.CachedEnclosedGraphicWidth = info.EnclosedGraphicsWidth.Value;
					}
					if (info.SuffixImagesWidth.HasValue)
					{
						loopBranch.CachedSuffixImageWidth = info.SuffixImagesWidth.Value;
					}
				}

				loopBranch.IsLoading = false;
			}
			}
			return branch;
		}

		/// <summary>
		/// Uses the same choice as the BoundaryLineColor getter: the main graphic's inherited
		/// stroke color when InheritsLineColor is set, otherwise the stored line color.
		/// </summary>
		public virtual Color BoundaryInheritedStrokeColor()
		{
			if (BoundarySettings.InheritsLineColor)
			{
				return MainGraphic.InheritedStrokeColor();
			}
			else
			{
				return BoundarySettings.LineColor;
			}
		}

		#region checkboxes

		/// <summary>
		/// Caller is repsonsible to call this when any checkbox state changes
		/// also might need an override, certainly not for the main branch (map should redirect to root)
		/// </summary>
		public void RefreshAutomaticCheckboxState()
		{
			// The children are refreshed first, so the calculation for this branch sees their
			// updated automatic states, and states therefore move up from the leaves to the top.
			_checkBoxStateRefreshing = true;
			try
			{
				foreach (NMMapBranch branch in Children)
					branch.RefreshAutomaticCheckboxState();

				CheckState calculatedState = CalculatedAutomaticCheckboxState();
				// The checkbox area is redrawn only when the automatic state actually changes.
				if (calculatedState != _automaticCheckboxState)
				{
					_automaticCheckboxState = CalculatedAutomaticCheckboxState();
					OnInvalidateArea(BoundsOfCheckbox());
				}
			}
			finally
			{
				_checkBoxStateRefreshing = false;
			}

		}

		/// <summary>
		/// Calculates a new "automatic" checkbox state based on children
		/// </summary>
		/// <returns></returns>
		public virtual CheckState CalculatedAutomaticCheckboxState()
		{
			// Returns the branch's own _checkBoxState when automatic checkboxes are off or the
			// branch has no children. Otherwise it returns the shared state when all children
			// agree and Indeterminate when they differ. For example, two Checked children give
			// Checked, while one Checked and one Unchecked give Indeterminate.
			if (!Map.AutomaticCheckboxes.Value || Children.Count == 0)
			{
				return _checkBoxState;
			}

			if (CollectionHelper<NMMapBranch>.AreAllSameValue(Children, new Converter<NMMapBranch, object>((NMMapBranch branch) =>
			{
				// The children are compared by their automatic states, which
				// RefreshAutomaticCheckboxState has already updated.
				return branch._automaticCheckboxState;
			})))
			{
				return (CheckState)Children[0]._automaticCheckboxState;
			}
			else
			{
				return CheckState.Indeterminate; // Mixed
			}
		}
		#endregion checkboxes

		#endregion

	}
}
