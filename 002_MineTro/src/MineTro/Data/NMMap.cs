/*
 * NMMap models one map: it owns the root branch tree, the link lines between graphics, per-map
 * settings that can follow the owning document through InheritedObject wrappers, and the canvas
 * the map is drawn on. Most property setters run inside an undo group on the document's
 * UndoManager, record their reverse, mark the map dirty and raise a change event. Change handlers
 * then re-sort, renumber, resize, relayout or repaint. Begin/EndUpdatingMapCanvas counters batch
 * that work, so UpdateCanvas, which sizes the canvas to whole pages around all graphics and shifts
 * the root when needed, runs once at the outermost end. ReadXml and WriteXml load and save the
 * map, with IsLoading raised during reads so the loading-aware handlers stay idle. XmlCopy and
 * FromXmlCopy round-trip a map with its resources and cached branch widths for cloning and
 * copying.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.XPath;
using MineTro.Data.Collections;
using MineTro.Data.Graphics;
using MineTro.Data.Utils;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Drawing;
using MineTro.Utils.Logging;
using PowerGui.Text;
using Document = PowerGui.Text.Document;
using Color = System.Drawing.Color;

namespace MineTro.Data
{
    public partial class NMMap : NMMapBase, ICommonDataObject, IUndoSource, IXmlSerializable
    {
        #region InheritedObjects

        /// <summary>
        /// Each wrapper pairs the map's own value with a delegate that reads the matching setting
        /// from Document; the wrapper's Inherits flag marks whether the map follows the document
        /// for that setting.
        /// </summary>
        private InheritedObject<bool> _isSWDialogueBOPage;
        private InheritedObject<string> _swDialogueBOPageText;
        private InheritedObject<bool> _isSwDialogueTONPage;
        private InheritedObject<string> _swDialogueTONPageText;
        private InheritedObject<bool> _isSwDialogueAutoChar;
        private InheritedObject<bool> _isSwSceneBOPage;
        private InheritedObject<string> _swSceneBOPageText;
        private InheritedObject<bool> _isSwSceneTONPage;
        private InheritedObject<string> _swSceneTONPageText;
        private InheritedObject<bool> _isSceneContNoSwitch;
        /// <summary>
        /// Builds the ten screenwriting wrappers. Each starts from the current NMPreferences value,
        /// names this map as owner and gets a delegate that reads Document only when it is invoked,
        /// so construction works while Document is still null. The string names are wrapper names,
        /// not the XML element names used by the read and write methods below.
        /// </summary>
        private void InitializeScreenwritingDataFields()
        {
            _isSWDialogueBOPage = new
                InheritedObject
                <bool>(NMPreferences.Instance.IsSwDialogueBOPage, this,
                       delegate { return Document.IsSwDialogueBOPage; },
                       "IsSwDialogueBOPage");
            _swDialogueBOPageText = new InheritedObject<string>(
                NMPreferences.Instance.SwDialogueBOPageText, this,
                delegate { return Document.SwDialogueBOPageText; },
                "SwDialogueBOPageText");
            _isSwDialogueTONPage = new InheritedObject<bool>(
                NMPreferences.Instance.IsSwDialogueTONPage, this,
                delegate { return Document.IsSwDialogueTONPage; },
                "SwDialogueTONPage");
            _swDialogueTONPageText = new InheritedObject<string>(
                NMPreferences.Instance.SwDialogueTONPageText, this,
                delegate { return Document.SwDialogueTONPageText; },
                "SwDialogueTONPageText");
            _isSwDialogueAutoChar = new InheritedObject<bool>(
                NMPreferences.Instance.IsSwDialogueAutoChar, this,
                delegate { return Document.IsSwDialogueAutoChar; },
                "IsSwDialogueAutoChar");
            _isSwSceneBOPage = new
                InheritedObject
                <bool>(NMPreferences.Instance.IsSwSceneBOPage, this,
                       delegate { return Document.IsSwSceneBOPage; },
                       "IsSwSceneBOPage");
            _swSceneBOPageText = new InheritedObject<string>(
                NMPreferences.Instance.SwSceneBOPageText, this,
                delegate { return Document.SwSceneBOPageText; },
                "SwSceneBOPageText");
            _isSwSceneTONPage = new InheritedObject<bool>(
                NMPreferences.Instance.IsSwSceneTONPage, this,
                delegate { return Document.IsSwSceneTONPage; },
                "IsSwSceneTONPage");
            _swSceneTONPageText = new InheritedObject<string>(
                NMPreferences.Instance.SwSceneTONPageText, this,
                delegate { return Document.SwSceneTONPageText; },
                "SwSceneTONPageText");
            _isSceneContNoSwitch = new InheritedObject<bool>(
                NMPreferences.Instance.IsSceneContNoSwitch, this,
                delegate { return Document.IsSceneContNoSwitch; },
                "IsSceneContNoSwitch");
        }

        public InheritedObject<bool> IsSWDialogueBOPage
        {
            get { return _isSWDialogueBOPage; }
        }

        public InheritedObject<string> SwDialogueBOPageText
        {
            get { return _swDialogueBOPageText; }
        }

        public InheritedObject<bool> IsSwDialogueTONPage
        {
            get { return _isSwDialogueTONPage; }
        }

        public InheritedObject<string> SwDialogueTONPageText
        {
            get { return _swDialogueTONPageText; }
        }

        public InheritedObject<bool> IsSwDialogueAutoChar
        {
            get { return _isSwDialogueAutoChar; }
        }

        public InheritedObject<bool> IsSwSceneBOPage
        {
            get { return _isSwSceneBOPage; }
        }

        public InheritedObject<string> SwSceneBOPageText
        {
            get { return _swSceneBOPageText; }
        }

        public InheritedObject<bool> IsSwSceneTONPage
        {
            get { return _isSwSceneTONPage; }
        }

        public InheritedObject<string> SwSceneTONPageText
        {
            get { return _swSceneTONPageText; }
        }

        public InheritedObject<bool> IsSceneContNoSwitch
        {
            get { return _isSceneContNoSwitch; }
        }
        /// <summary>
        /// Restores the ten screenwriting settings. Each element is looked up by its own path, so
        /// their order in the file does not matter, and an absent element gives a null navigator
        /// that is passed on to NMXmlHelper as is. The element names must match those written by
        /// WriteScreenwritingDataToXml.
        /// </summary>
        public void ReadScreenwritingDataFromXml(XPathNavigator navigator)
        {
            XPathNavigator localMapSettings;

            localMapSettings = navigator.SelectSingleNode("NMMap/isSwDialogueBOPage");
            NMXmlHelper.InitDefaultInheritedBool(localMapSettings, IsSWDialogueBOPage);
            
            localMapSettings = navigator.SelectSingleNode("NMMap/swDialogueBOPageText");
            NMXmlHelper.InitDefaultInheritedString(localMapSettings, SwDialogueBOPageText);

            localMapSettings = navigator.SelectSingleNode("NMMap/isSwDialogueTONPage");
            NMXmlHelper.InitDefaultInheritedBool(localMapSettings, IsSwDialogueTONPage);

            localMapSettings = navigator.SelectSingleNode("NMMap/swDialogueTONPageText");
            NMXmlHelper.InitDefaultInheritedString(localMapSettings, SwDialogueTONPageText);

            localMapSettings = navigator.SelectSingleNode("NMMap/isSwDialogueAutoChar");
            NMXmlHelper.InitDefaultInheritedBool(localMapSettings, IsSwDialogueAutoChar);
            
            localMapSettings = navigator.SelectSingleNode("NMMap/isSwSceneBOPage");
            NMXmlHelper.InitDefaultInheritedBool(localMapSettings, IsSwSceneBOPage);
            
            localMapSettings = navigator.SelectSingleNode("NMMap/swSceneBOPageText");
            NMXmlHelper.InitDefaultInheritedString(localMapSettings, SwSceneBOPageText);

            localMapSettings = navigator.SelectSingleNode("NMMap/isSwSceneTONPage");
            NMXmlHelper.InitDefaultInheritedBool(localMapSettings, IsSwSceneTONPage);

            localMapSettings = navigator.SelectSingleNode("NMMap/swSceneTONPageText");
            NMXmlHelper.InitDefaultInheritedString(localMapSettings, SwSceneTONPageText);

            localMapSettings = navigator.SelectSingleNode("NMMap/isSceneContNoSwitch");
            NMXmlHelper.InitDefaultInheritedBool(localMapSettings, IsSceneContNoSwitch);

        }
        /// <summary>
        /// Writes the same ten settings under the element names ReadScreenwritingDataFromXml looks
        /// for. WriteXml calls it while the NMMap element is open, so they land as its children.
        /// </summary>
        public void WriteScreenwritingDataToXml(XmlWriter writer)
        {
            NMXmlHelper.WriteDefaultInheritedBool(writer, "isSwDialogueBOPage", IsSWDialogueBOPage);
            NMXmlHelper.WriteDefaultInheritedString(writer, "swDialogueBOPageText", SwDialogueBOPageText);
            NMXmlHelper.WriteDefaultInheritedBool(writer, "isSwDialogueTONPage", IsSwDialogueTONPage);
            NMXmlHelper.WriteDefaultInheritedString(writer, "swDialogueTONPageText", SwDialogueTONPageText);
            NMXmlHelper.WriteDefaultInheritedBool(writer, "isSwDialogueAutoChar", IsSwDialogueAutoChar);
            NMXmlHelper.WriteDefaultInheritedBool(writer, "isSwSceneBOPage", IsSwSceneBOPage);
            NMXmlHelper.WriteDefaultInheritedString(writer, "swSceneBOPageText", SwSceneBOPageText);
            NMXmlHelper.WriteDefaultInheritedBool(writer, "isSwSceneTONPage", IsSwSceneTONPage);
            NMXmlHelper.WriteDefaultInheritedString(writer, "swSceneTONPageText", SwSceneTONPageText);
            NMXmlHelper.WriteDefaultInheritedBool(writer, "isSceneContNoSwitch", IsSceneContNoSwitch);
        }

        #endregion

        #region Constructors and Initializers

        /// <summary>
        /// Initialize must run before anything reads the inherited settings or LinkLines.
        /// _isDefault is assigned directly, bypassing the undo-recording IsDefault setter, since a
        /// new map has no Document and so no UndoManager yet.
        /// </summary>
        public NMMap() : base(true)
        {
            Initialize();
            _isDefault = true;
        }

        /// <summary>
        /// Order matters: the data fields must exist before the view-settings lists take references
        /// to them, and the link-line collection is created before its handlers are hooked.
        /// </summary>
        private void Initialize()
        {
            InitializeDataFields();
            InitializeScreenwritingDataFields();
            _linkLines = new LinkLineCollection(this);
            // Adding a link line passes it to Graphic_Added and repaints the line's drawing
            // bounds.
            _linkLines.ItemAdded += delegate(object sender,GenericEventArgs<NMLinkLine> e) {Graphic_Added(e.Value); OnInvalidateArea(e.Value.DrawingBounds()); };
            // Before the add, a line is rejected when it has neither a StartGraphic reference nor
            // a non-zero StartGraphicNumber, and likewise for the end. Either form is enough, so a
            // line that still carries only graphic numbers is accepted. The exception is thrown
            // before the line enters the list.
            _linkLines.ItemAdding +=
                delegate(object sender, NMList<NMLinkLine>.ItemAddEventArgs e)
                    {
                        if (e.Value.StartGraphicNumber == 0 && e.Value.StartGraphic == null)
                            throw new ArgumentException(
                                "linkLine with no StartGraphic can not be added to linkLine list");
                        if (e.Value.EndGraphicNumber == 0 && e.Value.EndGraphic == null)
                            throw new ArgumentException(
                                "linkLine with no EndGraphic can not be added to linkLine list");
                    };
            // Removing a line repaints where it was drawn and passes it to Graphic_Removed, which
            // also drops any other line whose start or end was that line or that has lost an end.
            _linkLines.ItemRemoved += delegate(object sender,GenericEventArgs<NMLinkLine> e) {Graphic_Removed(e.Value); OnInvalidateArea(e.Value.DrawingBounds()); };

            // The nine boolean view settings. A change to any of them raises ViewSettingsChanged
            // and repaints the canvas through viewProperty_Changed.
            _viewSettingsProperties.Add(ShowingAttachedGraphics);
            _viewSettingsProperties.Add(HideAllCheckboxes);
            _viewSettingsProperties.Add(HidePercentComplete);
            _viewSettingsProperties.Add(HidePriorities);
            _viewSettingsProperties.Add(HideSWTextIndicators);
            _viewSettingsProperties.Add(HideTextIndicators);
            _viewSettingsProperties.Add(ShowingLinks);
            _viewSettingsProperties.Add(ShowingShadows);
            _viewSettingsProperties.Add(DisplayingBoundaries);

            // these cause the suffix images to be resized if the value changes
            _viewSettingsPropertiesCauseResizeSuffixImages.Add(HideAllCheckboxes);
            _viewSettingsPropertiesCauseResizeSuffixImages.Add(HidePercentComplete);
            _viewSettingsPropertiesCauseResizeSuffixImages.Add(HidePriorities);
            _viewSettingsPropertiesCauseResizeSuffixImages.Add(HideSWTextIndicators);
            _viewSettingsPropertiesCauseResizeSuffixImages.Add(HideTextIndicators);

            // each change of viewSetting generates an OnViewSettingsChanged
            foreach (InheritedObject<bool> viewProperty in _viewSettingsProperties)
            {
                viewProperty.ObjectChanged += viewProperty_Changed;
            }
        }

        #endregion

        #region IsDefault and DirtyFlag

        /// <summary>
        /// True until the map is first made dirty; IsDirty's setter clears it.
        /// </summary>
        private bool _isDefault = true;

        public bool IsDefault
        {
            get { return _isDefault; }
            // The internal setter records an undo entry that restores the previous flag. Assigning
            // the current value does nothing and records nothing.
            internal set
            {
                if (_isDefault == value) return;

                bool oldValue = _isDefault;
                UndoManager.Add(
                    this,
                    String.Format(MsgStr.ChangeX, "IsDefault"),
                    delegate { IsDefault = oldValue; }
                    );
                _isDefault = value;
            }
        }

        /// <summary>
        /// Setting true also clears IsDefault within the same undo group, so undoing the change
        /// restores both flags together. Setting false leaves IsDefault as it is.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                return base.IsDirty;
            }
            set
            {
                if (Equals(IsDirty, value))
                    return;

                using (UndoManager.BeginGroup(this))
                   {
                       if (value)
                       {
                           IsDefault = false;
                       }
                       base.IsDirty = value;
                   }
            }
        }

        #endregion

        public string UserName
        {
            get
            {
                return GetUserName();
            }
        }

        /// <summary>The map tabs, the map picker and the template list show a map by this.</summary>
        public override string ToString()
        {
            return UserName;
        }
        /// <summary>
        /// The display name is the explicit MapName when set. Otherwise it is the root branch's
        /// text, flattened by StringManipulator, trimmed and cut to 80 characters plus an ellipsis.
        /// A 100-character root text gives its first 80 characters followed by "...", 83 in all. An
        /// empty root text gives an empty string.
        /// </summary>
        public string GetUserName()
        {
            if (!string.IsNullOrEmpty(MapName)) return MapName;

            string s = Root.EnclosedTextArea.Text.String;
            if (string.IsNullOrEmpty(s))
                return "";
            s = StringManipulator.FlattenString(s,true).Trim();

            if (s.Length > 80)
                s = string.Format("{0}...", s.Substring(0, 80));
            return s;
        }

        #region MapNameChanged

        private string _mapName;
        
        /// <summary>
        /// Setting a different name, including null, runs in one undo group. It marks the map
        /// dirty, records an undo entry that restores the old name, stores the new one and raises
        /// MapNameChanged. An equal value is ignored, and no event fires.
        /// </summary>
        public string MapName
        {
            get
            {
                return _mapName;
            }
            set
            {
                if (Equals(_mapName, value))
                    return;

                using (UndoManager.BeginGroup(this, "Change MapName"))
                {
                    IsDirty = true;
                    
                    string oldValue = _mapName;
                    UndoManager.Add(this, delegate
                                    {
                                        MapName = oldValue;
                                    });
                    
                    _mapName = value;

                    OnMapNameChanged(EventArgs.Empty);
                }
            }
        }

        protected virtual void OnMapNameChanged(EventArgs e)
        {
            if (MapNameChanged != null)
            {
                MapNameChanged(this, e);
            }
        }

        public event EventHandler MapNameChanged;

        #endregion MapNameChanged

        private NMMapsDoc _document;

        public NMMapsDoc Document
        {
            get { return _document; }
            // The setter unhooks from the previous document before the fields change, because
            // UnregisterDocumentEvents reads _document. ParentElement and _document then both move
            // to the new document, which may be null, and only a non-null document gets the
            // handler.
            internal set
            {
                if (_document != null)
                {
                    UnregisterDocumentEvents();
                }

                ParentElement = value;
                _document = value;

                if (_document != null)
                {
                    RegisterDocumentEvents();
                }
            }
        }

        private void RegisterDocumentEvents()
        {
            _document.BackgroundSettingsChanged += _document_BackgroundSettingsChanged;
        }

        private void UnregisterDocumentEvents()
        {
            _document.BackgroundSettingsChanged -= _document_BackgroundSettingsChanged;
        }

        /// <summary>
        /// Document background changes matter only while this map inherits its background. When the
        /// map has its own background, InternalValue_BackgroundSettingsChanged reports changes
        /// instead, so exactly one source drives the repaint.
        /// </summary>
        private void _document_BackgroundSettingsChanged(object sender, EventArgs e)
        {
            if (BackgroundSettings.Inherits)
            {
                OnBackgroundSettingsChanged();
            }
        }

        public event EventHandler BackgroundSettingsChanged;

        /// <summary>
        /// Repaints the whole canvas, from the origin to CanvasSize, before telling listeners.
        /// </summary>
        protected virtual void OnBackgroundSettingsChanged()
        {
            OnInvalidateArea(new RectangleF(new PointF(0, 0), CanvasSize));
            if (BackgroundSettingsChanged != null)
                BackgroundSettingsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// All undo recording goes through the owning document. The value is null while the map is
        /// not attached to one, and UpdateCanvas checks for that.
        /// </summary>
        public override UndoManager UndoManager
        {
            get
            {
                if (Document == null) return null;

                return Document.UndoManager;
            }
        }


        private LinkLineCollection _linkLines;

        public LinkLineCollection LinkLines
        {
            get { return _linkLines; }
        }


        /// <summary>
        /// Builds a fresh text document from the branch tree. AppendTextDocument adds to an
        /// existing document instead, starting the root at level 0.
        /// </summary>
        public Document ToTextDocument(TextExportOption o)
        {
            Document doc = new Document();
            AppendTextDocument(o, doc);
            return doc;
        }

        public void AppendTextDocument(TextExportOption o, Document doc)
        {
            Root.AppendTextDocument(o, doc, 0);
            
        }

        #region ISelectableUnit Members

        public string FriendlyName
        {
            get { return MsgStr.Map; }
        }

        #endregion

        #region Branches

        /// <summary>
        /// Both overloads hand off to Root and so need a root. The Boolean is passed straight
        /// through to Root.AllBranches.
        /// </summary>
        public virtual IEnumerable<NMMapBranch> AllBranches()
        {
            return Root.AllBranches();
        }

        public virtual IEnumerable<NMMapBranch> AllBranches(Boolean visible)
        {
            return Root.AllBranches(visible);
        }

        #endregion Branches

        #region OutlineFormatSettings

        /// <summary>
        /// The effective outline formats are the map's own list when it has any entries. Otherwise
        /// they are the document's list when there is a document with one, and failing that the
        /// map's own empty list. A map with no formats of its own thus picks up the document's
        /// formats without copying them.
        /// </summary>
        public virtual IList<OutlineFormat> DerivedOutlineFormatSettings()
        {
            if(OutlineFormatSettings.Count > 0)
                return OutlineFormatSettings;
            if (Document != null && Document.OutlineFormatSettings != null)
                return Document.OutlineFormatSettings;

            return OutlineFormatSettings;
        }

        #endregion OutlineFormatSettings

        #region TextMaxWidth

        public virtual bool DerivedTextMaxWidthSet()
        {
            return TextMaxWidthSet.Value;
        }

        /// <summary>
        /// Uses the document's TextMaxWidth only when the TextMaxWidthSet wrapper inherits and a
        /// document exists. Otherwise it uses the map's own width, which GetTextMaxWidth returns
        /// unconditionally.
        /// </summary>
        public virtual float DerivedTextMaxWidth()
        {
            if (TextMaxWidthSet.Inherits && Document != null)
            {
                return Document.TextMaxWidth;
            }

            return TextMaxWidth;
        }

        public virtual float GetTextMaxWidth()
        {
            return TextMaxWidth;
        }

        #endregion TextMaxWidth

        #region copying (clipboard)

        /// <summary>
        /// Adds a separate copy built through the XML round trip, so the source map stays with its
        /// own document.
        /// </summary>
        public virtual void PublicCopyMapToDocument(NMMapsDoc doc)
        {
            doc.Maps.Add(Clone());
        }

        /// <summary>
        /// Cloning serialises and reparses the map, then renumbers the clone's branches and link
        /// lines from 0.
        /// </summary>
        public NMMap Clone()
        {
            NMMap clone = FromXmlCopy(XmlCopy());
            clone.SetBranchesNumber(0);
            return clone;
        }

        /// <summary>
        /// Produces a MapXmlCopy element holding the resource data, the map XML and each branch's
        /// cached widths keyed by branch number. Branches and link lines on this map are renumbered
        /// from 0 first. The numbers inside the map XML and in BranchesExtraInfo therefore come
        /// from the same pass, so FromXmlCopy can pair them.
        /// </summary>
        public string XmlCopy()
        {
            SetBranchesNumber(0);

            StringBuilder sb = new StringBuilder();
            XmlWriter writer = System.Xml.XmlWriter.Create(sb);
            writer.WriteStartElement("MapXmlCopy");

            writer.WriteStartElement("ResourceData");
            ResourcesHelper.WriteXml(writer, ResourcesInUse, ResourceProvider);
            writer.WriteEndElement();

            writer.WriteStartElement("Map-xml");
            WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteStartElement("BranchesExtraInfo");
            // Walks the same AllBranches(false) enumeration as FromXmlCopy does when it restores
            // the widths.
            foreach (NMMapBranch b in Root.AllBranches(false))
            {
                writer.WriteStartElement("Branch");
                writer.WriteElementString("Number", XmlConvert.ToString(b.BranchNumber));
                writer.WriteElementString("EnclosedGraphicsWidth",
                                          XmlConvert.ToString(b.CachedEnclosedGraphicWidth));
                writer.WriteElementString("SuffixImagesWidth",
                                          XmlConvert.ToString(b.CachedSuffixImageWidth));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
            writer.Close();
            return sb.ToString();
        }

        /// <summary>
        /// Sets the branch number for each branch in the branch tree.
        /// Usefull for copy/paste.
        /// </summary>
        /// <param name="seed">The starting number</param>
        /// <returns>The next number which has not been used</returns>
        internal int SetBranchesNumber(int seed)
        {
            // Root numbers the branch tree first and returns the next free number, and link lines
            // then take consecutive numbers after it. If Root returns 5, two link lines get 5 and
            // 6, and 7 is returned.
            seed = Root.SetBranchesNumber(seed);
            foreach (NMLinkLine ll in LinkLines)
            {
                ll.GraphicNumber = seed++;
            }
            return seed;
        }

        /// <summary>
        /// Cached widths for one branch, read back from BranchesExtraInfo. Null means the element
        /// was absent, and the branch keeps its own value.
        /// </summary>
        private sealed class BranchExtraInfo
        {
            public float? EnclosedGraphicsWidth;
            public float? SuffixImagesWidth;
        }

        /// <returns>returns null if the xml did not contain a Map</returns>
        public static NMMap FromXmlCopy(string xml)
        {
            // Reads in three steps. First comes the map itself, and an absent NMMap element
            // returns null at once. Next come the resources: FillFromXml may give them new names,
            // and those renames are applied to the map so its references match. Last come the
            // cached branch widths.
            NMMap map = null;
            using (StringReader stringReader = new StringReader(xml))
            {
                XPathDocument xPathDocument = new XPathDocument(stringReader);
                XPathNavigator navigator = xPathDocument.CreateNavigator();
                XPathNavigator mapNavigator = null;

                mapNavigator = navigator.SelectSingleNode("MapXmlCopy/Map-xml/NMMap");
                if (mapNavigator != null)
                {
                    map = new NMMap();
                    map.ReadXml(mapNavigator.ReadSubtree());
                }
                else
                {
                    return null;
                }

                mapNavigator = navigator.SelectSingleNode("MapXmlCopy/ResourceData");
                if (mapNavigator != null)
                {
                    Dictionary<string, string> renames =
                        ResourcesHelper.FillFromXml(mapNavigator.InnerXml,
                                                    map.ResourceProvider);
                    // Each pair goes to RenameResource as old name and new name, updating the
                    // map's own background and every branch.
                    foreach (KeyValuePair<string, string> pair in renames)
                        map.RenameResource(pair.Key, pair.Value);
                }


                BranchExtraInfo bei;
                {
                    // Entries are keyed by branch number. An entry without Number is skipped, and
                    // a repeated number keeps the last entry read.
                    Dictionary<int, BranchExtraInfo> branchExtraInfo =
                       new Dictionary<int, BranchExtraInfo>();

                    foreach (XPathNavigator n in
                       navigator.Select("MapXmlCopy/BranchesExtraInfo/Branch"))
                    {
                       mapNavigator = n.SelectSingleNode("Number");
                       if (mapNavigator != null)
                       {
                          BranchExtraInfo value = new BranchExtraInfo();
                          branchExtraInfo[XmlConvert.ToInt32(mapNavigator.Value)] = value;

                          mapNavigator = n.SelectSingleNode("EnclosedGraphicsWidth");
                          if (mapNavigator != null)
                             value.EnclosedGraphicsWidth =
                                XmlConvert.ToSingle(mapNavigator.Value);
                          mapNavigator = n.SelectSingleNode("SuffixImagesWidth");
                          if (mapNavigator != null)
                             value.SuffixImagesWidth =
                                XmlConvert.ToSingle(mapNavigator.Value);
                       }
                    }


                       // Each branch's loading flag is raised while its cached widths are restored
                       // and lowered straight after, so the width setters run under the branch's
                       // loading state.
                       foreach (NMMapBranch branch in map.Root.AllBranches(false))
                       {
                          branch.IsLoading = true;
                          if (branchExtraInfo.TryGetValue(branch.BranchNumber, out bei))
                          {
                             if (bei.EnclosedGraphicsWidth.HasValue)
                                branch.CachedEnclosedGraphicWidth =
                                   bei.EnclosedGraphicsWidth.Value;
                             if (bei.SuffixImagesWidth.HasValue)
                                branch.CachedSuffixImageWidth = bei.SuffixImagesWidth.Value;
                          }
                          branch.IsLoading = false;
                       }
                       // Numbers are refreshed once the cached widths are back, as the reader's
                       // numbering is skipped while loading.
                       map.RefreshAllOutlineNumbers();
                }
            }
            return map;
        }

        #endregion copying (clipboard)

        /// <summary>
        /// Lazily lists resource names: first the background image file when one is set, then every
        /// non-empty name from every branch. A name used in several places comes out several times.
        /// </summary>
        public override IEnumerable<string> ResourcesInUse
        {
            get
            {
                if (BackgroundSettings != null && BackgroundSettings.Value != null &&
                    !string.IsNullOrEmpty(BackgroundSettings.Value.ImageFilename))
                {
                    yield return BackgroundSettings.Value.ImageFilename;
                }

                foreach (NMMapBranch branch in AllBranches())
                {
                    foreach (string resource in branch.ResourcesInUse)
                    {
                        if (!string.IsNullOrEmpty(resource))
                        {
                            yield return resource;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The map's background image is renamed only when the map does not inherit its background.
        /// Branches are always visited.
        /// </summary>
        public override void RenameResource(string oldName, string newName)
        {
            if (BackgroundSettings != null && !BackgroundSettings.Inherits)
            {
                if (BackgroundSettings.Value.ImageFilename == oldName)
                {
                    BackgroundSettings.Value.ImageFilename = newName;
                }
            }

            foreach (NMMapBranch branch in AllBranches())
            {
                branch.RenameResource(oldName, newName);
            }
        }
        
        #region DataFields

        /// <summary>
        /// Defaults differ per setting. DisplayingBoundaries comes from preferences, the Showing
        /// options and ContinuousSpellCheck start true, and the Hide options, TextMaxWidthSet and
        /// AutomaticCheckboxes start false. Change handlers are attached here, so these wrappers
        /// must exist before Initialize fills the view-settings lists.
        /// </summary>
        private void InitializeDataFields()
        {
            _displayingBoundaries =
               new InheritedObject<bool>(
                  NMPreferences.Instance.DisplayingBoundaries, this,
                  delegate { return Document.DisplayingBoundaries; },
                  "DisplayingBoundaries");
            _textMaxWidthSet = new InheritedObject<bool>(
                false, this,
                delegate { return Document.TextMaxWidthSet; },
                "TextMaxWidthSet"
                );

            _textMaxWidthSet.ObjectChanged += _textMaxWidthSet_ObjectChanged;
            _continuousSpellCheck = new InheritedObject<bool>(
                true, this,
                delegate { return Document.ContinuousSpellCheck; },
                "ContinuousSpellCheck");

            _showingLinks = new InheritedObject<bool>(
                true, this,
                delegate { return Document.ShowingLinks; }, "ShowingLinks");

            _showingAttachedGraphics = new InheritedObject<bool>(
                true, this,
                delegate { return Document.ShowingAttachedGraphics; }, "ShowingAttachedGraphics");

            _showingShadows = new InheritedObject<bool>(
                true, this,
                delegate { return Document.ShowingShadows; }, "ShowingShadows");


            // The background wrapper owns an NMBackgroundSettings tied to this map. The lines
            // below wire its own change event, its resource provider and the wrapper's
            // ObjectChanged and InheritsChanged events.
            _backgroundSettings = new InheritedObject
                 <NMBackgroundSettings>(new NMBackgroundSettings(this), this,
                               delegate { return Document.BackgroundSettings; },
                               "BackgroundSettings");
            _backgroundSettings.InternalValue.BackgroundSettingsChanged +=
                InternalValue_BackgroundSettingsChanged;
            // The delegate resolves ResourceProvider each time it is called, so the background
            // settings always use the map's current provider.
            _backgroundSettings.InternalValue.GetResourceProvider =
                delegate { return ResourceProvider; };
            _backgroundSettings.ObjectChanged += _backgroundSettings_ObjectChanged;

            _hideAllCheckboxes = new InheritedObject<bool>(
                false, this,
                delegate { return Document.HideAllCheckboxes; },
                "HideAllCheckboxes"
                );
            _hidePriorities = new InheritedObject<bool>(
                false, this,
                delegate { return Document.HidePriorities; },
                "HidePriorities"
                );
            _hidePercentComplete = new InheritedObject<bool>(
                false, this,
                delegate { return Document.HidePercentComplete; },
                "HidePercentComplete"
                );

            _hideTextIndicators = new InheritedObject<bool>(
                false, this,
                delegate { return Document.HideTextIndicators; },
                "HideTextIndicators"
                );

            _hideSWTextIndicators = new InheritedObject<bool>(
                false, this,
                delegate { return Document.HideSWTextIndicators; },
                "HideSWTextIndicators"
                );

            _automaticCheckboxes = new InheritedObject<bool>(
               false, this,
               delegate { return Document.AutomaticCheckBoxes; },
               "AutomaticCheckboxes"
               );

            // Changes to the outline format list renumber the branches, except while loading.
            _outlineFormatSettings = new UndoAbleList<OutlineFormat>(this);
            _outlineFormatSettings.ListChanged += _outlineFormatSettings_ListChanged;

            _backgroundSettings.InheritsChanged += _backgroundSettings_InheritsChanged;
            _automaticCheckboxes.ObjectChanged += _automaticCheckboxes_ObjectChanged;
        }

        /// <summary>
        /// Recomputes the automatic checkbox state across the tree when the map's own setting
        /// changes. Document-level changes come in through
        /// Document_AutomaticCheckboxesChangedHandler instead.
        /// </summary>
        private void _automaticCheckboxes_ObjectChanged(object sender, EventArgs e)
        {
            if(Root != null)
                Root.RefreshAutomaticCheckboxState();
        }
        
        /// <summary>
        /// Re-sorting must come before renumbering, because outline numbers follow the child order
        /// that the sort sets.
        /// </summary>
        protected override void OnChildOutlineNumberingTopDownChanged()
        {
            base.OnChildOutlineNumberingTopDownChanged();

            if (Root != null)
            {
                Root.ReSortChildrenByPositionRecursively(true);
                RefreshAllOutlineNumbers();
            }
        }

        /// <summary>
        /// Uses the same sequence as top-down numbering: re-sort every branch's children by
        /// position, then renumber.
        /// </summary>
        protected override void OnBranchOrderingModeChanged()
        {
            base.OnBranchOrderingModeChanged();

            if (Root != null)
            {
                Root.ReSortChildrenByPositionRecursively(true);
                RefreshAllOutlineNumbers();
            }
        }

        private void outlineSettingsChanged(object sender, EventArgs e)
        {
            RefreshAllOutlineNumbers();
        }

        /// <summary>
        /// Starts from the root's children, so the root itself is not renumbered here. Does nothing
        /// without a root.
        /// </summary>
        internal void RefreshAllOutlineNumbers()
        {
            if (Root == null) return;
            
            foreach (NMMapBranch branch in Root.Children)
            {
                branch.RefreshOutlineNumbers();
            }

        }

        /// <summary>
        /// Skipped while loading, because ReadDataFromXml adds formats one at a time and
        /// FromXmlCopy renumbers once at the end.
        /// </summary>
        private void _outlineFormatSettings_ListChanged(object sender, EventArgs e)
        {
            if(IsLoading || Root == null) return;

            foreach (NMMapBranch branch in Root.Children)
            {
                branch.RefreshOutlineNumbers();
            }
        }

        /// <summary>
        /// Any change to whether a maximum text width applies re-measures every branch's text.
        /// </summary>
        private void _textMaxWidthSet_ObjectChanged(object sender, EventArgs e)
        {
            ResizeAllEnclosedTextAreas();
        }

        /// <summary>
        /// Switching to inherit clears the map's own image. Switching to own settings copies the
        /// document's image, offset, opacity, size, tile mode and colour, so the map keeps showing
        /// the same background until edited. Ignored while loading, so values read from XML are not
        /// overwritten. Without a document, nothing is copied.
        /// </summary>
        private void _backgroundSettings_InheritsChanged(object sender, GenericEventArgs<bool> e)
        {
            if (IsLoading) return;

            if (e.Value)
            {
                BackgroundSettings.InternalValue.Image = null;
                return;
            }

            if (Document != null)
            {
                NMBackgroundSettings docSettings = Document.BackgroundSettings;
                NMBackgroundSettings mySettings = BackgroundSettings.InternalValue;

                mySettings.Image = docSettings.Image;
                mySettings.ImageOffset = docSettings.ImageOffset;
                mySettings.ImageOpacity = docSettings.ImageOpacity;
                mySettings.ImageSize = docSettings.ImageSize;
                mySettings.ImageTileMode = docSettings.ImageTileMode;
                mySettings.Color = docSettings.Color;
            }
        }

        private void _backgroundSettings_ObjectChanged(object sender, EventArgs e)
        {
            OnBackgroundSettingsChanged();
        }

        /// <summary>
        /// Changes to the map's own background settings repaint only while the map uses them rather
        /// than the document's.
        /// </summary>
        private void InternalValue_BackgroundSettingsChanged(object sender, EventArgs e)
        {
            if (!BackgroundSettings.Inherits)
            {
                OnBackgroundSettingsChanged();
            }
        }

        /// <summary>
        /// A new outline-number depth resizes every branch for its enclosed graphics. Skipped while
        /// loading or without a root.
        /// </summary>
        protected override void OnOutlineNumbersToLevelChanged()
        {
            base.OnOutlineNumbersToLevelChanged();

            if (Root == null || IsLoading) return;

            ResizeAllBranchesForEnclosedGraphics();
        }

        /// <summary>
        /// Spacing changes trigger a relayout only in ControlledLayout mode; in other modes nothing
        /// is laid out here.
        /// </summary>
        protected override void OnFirstLevelSpacingChanged()
        {
            base.OnFirstLevelSpacingChanged();
            if (Root == null || IsLoading) return;

            if (LayoutAssistanceMode == LayoutAssistanceMode.ControlledLayout)
                Layout();
        }

        protected override void OnInterChildSpacingChanged()
        {
            base.OnInterChildSpacingChanged();
            if (Root == null || IsLoading) return;

            if (LayoutAssistanceMode == LayoutAssistanceMode.ControlledLayout)
                Layout();
        }

        /// <summary>
        /// Boundaries are invalidated whatever the layout mode, while a relayout happens only in
        /// ControlledLayout.
        /// </summary>
        protected override void OnRepelDistanceChanged()
        {
            base.OnRepelDistanceChanged();
            if (Root == null || IsLoading) return;

            Root.InvalidateBoundaries();
            if (LayoutAssistanceMode == LayoutAssistanceMode.ControlledLayout)
                Layout();
        }

        /// <summary>
        /// Rainbow saturation and angle enter the colours only in Rainbow mode, so other modes skip
        /// the repaint.
        /// </summary>
        protected override void OnRainbowSaturationChanged()
        {
            base.OnRainbowSaturationChanged();
            if (GraphicColoringMode == GraphicColoringMode.Rainbow)
                InvalidateAllVisibleGraphics();
        }

        protected override void OnRainbowAngleChanged()
        {
            base.OnRainbowAngleChanged();
            if (GraphicColoringMode == GraphicColoringMode.Rainbow)
                InvalidateAllVisibleGraphics();
        }

        protected override void OnGraphicColoringModeChanged()
        {
            base.OnGraphicColoringModeChanged();
            InvalidateAllVisibleGraphics();
        }

        /// <summary>
        /// In Rainbow mode, DefaultColor ignores the default colours for every branch except the
        /// root, so only the root's drawing bounds need repainting. In other modes every visible
        /// graphic may change colour.
        /// </summary>
        protected override void OnDefaultFillColorChanged()
        {
            base.OnDefaultFillColorChanged();

            if (GraphicColoringMode != GraphicColoringMode.Rainbow)
            {
                InvalidateAllVisibleGraphics();
            }
            else if (Root != null)
            {
                OnInvalidateArea(Root.DrawingBounds());
            }
        }

        protected override void OnDefaultStrokeColorChanged()
        {
            base.OnDefaultStrokeColorChanged();
            if (GraphicColoringMode != GraphicColoringMode.Rainbow)
            {
                InvalidateAllVisibleGraphics();
            }
            else if (Root != null)
            {
                OnInvalidateArea(Root.DrawingBounds());
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Each instance gets a new random id. ReadXml replaces it with the stored one when that
        /// parses as a Guid.
        /// </summary>
        private Guid _identifier = Guid.NewGuid();

        public Guid Identifier
        {
            get { return _identifier; }
            private set { _identifier = value; }
        }

        /// <summary>
        /// Both dictionaries live on the document and are null for a detached map.
        /// </summary>
        public PrintDictionary PrintSetupDictionary
        {
            get { return Document == null ? null : Document.PrintSetupDictionary; }
        }

        public DictionaryBase<string, string> HtmlSetupDictionary
        {
            get { return Document == null ? null : Document.HtmlSetupDictionary; }
        }

        private InheritedObject<bool> _displayingBoundaries;

        public InheritedObject<bool> DisplayingBoundaries
        {
            get { return _displayingBoundaries; }
        }

        private UndoAbleList<OutlineFormat> _outlineFormatSettings;

        public UndoAbleList<OutlineFormat> OutlineFormatSettings
        {
            get { return _outlineFormatSettings; }
        }

        private InheritedObject<bool> _textMaxWidthSet;

        public InheritedObject<bool> TextMaxWidthSet
        {
            get { return _textMaxWidthSet; }
        }

        private InheritedObject<bool> _continuousSpellCheck;

        public InheritedObject<bool> ContinuousSpellCheck
        {
            get { return _continuousSpellCheck; }
        }

        private float _textMaxWidth;

        /// <summary>
        /// Setting runs in one undo group: it marks the map dirty, records the old width and raises
        /// TextMaxWidthChanged. Texts are re-measured only when TextMaxWidthSet.Value is true;
        /// otherwise the new width is just stored.
        /// </summary>
        public virtual float TextMaxWidth
        {
            get { return _textMaxWidth; }
            set
            {
                if (Equals(_textMaxWidth, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "TextMaxWidth")))
                {
                    IsDirty = true;
                    
                    Single oldValue = _textMaxWidth;
                    UndoManager.Add(this, delegate { TextMaxWidth = oldValue; });
                    
                    _textMaxWidth = value;

                    OnTextMaxWidthChanged(new GenericEventArgs<float>(value));
                    if (TextMaxWidthSet.Value)
                    {
                        ResizeAllEnclosedTextAreas();
                    }
                }
            }
        }

        /// <summary>
        /// Re-measures every branch's text inside one canvas batch, so the canvas is resized once
        /// at the end rather than once per branch. The try/finally keeps the counter balanced if a
        /// branch throws. Does nothing without a root or while loading.
        /// </summary>
        internal void ResizeAllEnclosedTextAreas()
        {
            if (Root == null || IsLoading) return;

            BeginUpdatingMapCanvas();
            try
            {
                foreach (NMMapBranch branch in Root.AllBranches(false))
                {
                    branch.EnclosedText_Changed();
                }
            }
            finally
            {
                EndUpdatingMapCanvas();
            }
        }

        protected virtual void OnTextMaxWidthChanged(GenericEventArgs<float> e)
        {
            if (TextMaxWidthChanged != null)
            {
                TextMaxWidthChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<float>> TextMaxWidthChanged;

        /// <summary>
        /// Zoom is in percent and defaults to 100. Unlike most setters here, changing it does not
        /// mark the map dirty, though the change is still undoable.
        /// </summary>
        private float _zoomAmount = 100;

        /// <summary>
        /// Zoom, scale, root and layout-engine changes are routed events registered on ElementBase.
        /// The event accessors add and remove handlers by these keys.
        /// </summary>
        public static readonly NMEventKey ZoomAmountChangedEvent =
           ElementBase.RegisterEvent("ZoomAmountChangedEvent", typeof(NMMap),
                                     typeof(EventHandler<GenericRoutedOldNewValueEventArgs<float>>));

        public virtual float ZoomAmount
        {
            get { return _zoomAmount; }
            set
            {
                if (Equals(_zoomAmount, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ZoomAmount")))
                {
                    Single oldValue = _zoomAmount;
                    UndoManager.Add(this, delegate { ZoomAmount = oldValue; });
                    
                    _zoomAmount = value;
                    OnZoomAmountChanged(
                       new GenericRoutedOldNewValueEventArgs<float>(oldValue, value));
                }
            }
        }

        protected virtual void OnZoomAmountChanged(GenericRoutedOldNewValueEventArgs<float> e)
        {
            RaiseEvent(ZoomAmountChangedEvent, e);
        }

        public event EventHandler<GenericRoutedOldNewValueEventArgs<float>> ZoomAmountChanged
        {
            add { AddHandler(ZoomAmountChangedEvent, value); }
            remove { RemoveHandler(ZoomAmountChangedEvent, value); }
        }

        private float _scaleAmount = 100;

        public static readonly NMEventKey ScaleAmountChangedEvent =
           ElementBase.RegisterEvent("ScaleAmountChangedEvent", typeof(NMMap),
                                     typeof(EventHandler<GenericRoutedOldNewValueEventArgs<float>>));

        /// <summary>
        /// Scale is in percent, defaults to 100 and is divided by 100 wherever it is applied. The
        /// canvas is recomputed before listeners hear of the change, so they already see the new
        /// CanvasSize. During FitToPages the canvas counter is raised, so that recomputation is
        /// deferred.
        /// </summary>
        public virtual float ScaleAmount
        {
            get { return _scaleAmount; }
            set
            {
                if (Equals(_scaleAmount, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ScaleAmount")))
                {
                    Single oldValue = _scaleAmount;
                    UndoManager.Add(this, delegate { ScaleAmount = oldValue; });

                    _scaleAmount = value;
                    UpdateCanvas();
                    OnScaleAmountChanged(new GenericRoutedOldNewValueEventArgs<float>(oldValue, value));
                }
            }
        }

        protected virtual void OnScaleAmountChanged(GenericRoutedOldNewValueEventArgs<float> e)
        {
            RaiseEvent(ScaleAmountChangedEvent, e);
        }

        public event EventHandler<GenericRoutedOldNewValueEventArgs<float>> ScaleAmountChanged
        {
            add { AddHandler(ScaleAmountChangedEvent, value); }
            remove { RemoveHandler(ScaleAmountChangedEvent, value); }
        }

        private int _branchHideLevel;

        /// <summary>
        /// A new level records undo, raises BranchHideLevelChanged and invalidates the whole tree,
        /// but does not mark the map dirty. WriteDataToXml overwrites the level from the tree
        /// before saving.
        /// </summary>
        public virtual int BranchHideLevel
        {
            get { return _branchHideLevel; }
            set
            {
                if (Equals(_branchHideLevel, value))
                    return;

                using(UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "BranchHideLevel")))
                {
                    int oldValue = _branchHideLevel;
                    UndoManager.Add(this, delegate { BranchHideLevel = oldValue; });
                        
                    _branchHideLevel = value;
                    OnBranchHideLevelChanged(new GenericEventArgs<int>(value));
                    if (Root != null)
                        Root.InvalidateTree(false);
                }
            }
        }


        protected virtual void OnBranchHideLevelChanged(GenericEventArgs<int> e)
        {
            if (BranchHideLevelChanged != null)
            {
                BranchHideLevelChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<int>> BranchHideLevelChanged;

        private InheritedObject<bool> _showingLinks;

        public InheritedObject<bool> ShowingLinks
        {
            get { return _showingLinks; }
        }

        private InheritedObject<bool> _showingAttachedGraphics;

        public InheritedObject<bool> ShowingAttachedGraphics
        {
            get { return _showingAttachedGraphics; }
        }

        private InheritedObject<bool> _showingShadows;

        public InheritedObject<bool> ShowingShadows
        {
            get { return _showingShadows; }
        }

        private InheritedObject<NMBackgroundSettings> _backgroundSettings;

        public InheritedObject<NMBackgroundSettings> BackgroundSettings
        {
            get { return _backgroundSettings; }
        }

        private NMMapBranch _root;

        /// <summary>
        /// Replacing the root detaches the old root by setting its Map to null, then attaches the
        /// new one, all in one undo group together with a dirty mark. Undo restores the previous
        /// root through this same setter, which re-links it. Assigning the current root does
        /// nothing.
        /// </summary>
        public virtual NMMapBranch Root
        {
            get { return _root; }
            set
            {
                if (Equals(_root, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "Root")))
                {
                    IsDirty = true;
                    NMMapBranch oldValue = _root;
                    UndoManager.Add(this, delegate { Root = oldValue; });

                    if (_root != null)
                        _root.Map = null;
                    _root = value;
                    if (_root != null)
                        _root.Map = this;

                    OnRootChanged(new GenericRoutedOldNewValueEventArgs<NMMapBranch>(oldValue, value));
                }
            }
        }

        public static readonly NMEventKey RootChangedEvent =
           ElementBase.RegisterEvent("RootChangedEvent", typeof(NMMap),
                                     typeof(EventHandler<GenericRoutedOldNewValueEventArgs<NMMapBranch>>));

        protected virtual void OnRootChanged(GenericRoutedOldNewValueEventArgs<NMMapBranch> e)
        {
            RaiseEvent(RootChangedEvent, e);
        }

        public event EventHandler<GenericRoutedOldNewValueEventArgs<NMMapBranch>> RootChanged
        {
            add { AddHandler(RootChangedEvent, value); }
            remove { RemoveHandler(RootChangedEvent, value); }
        }

        private InheritedObject<bool> _hideAllCheckboxes;

        public InheritedObject<bool> HideAllCheckboxes
        {
            get { return _hideAllCheckboxes; }
        }

        private InheritedObject<bool> _hidePriorities;

        public InheritedObject<bool> HidePriorities
        {
            get { return _hidePriorities; }
        }

        private InheritedObject<bool> _hidePercentComplete;

        public InheritedObject<bool> HidePercentComplete
        {
            get { return _hidePercentComplete; }
        }

        private InheritedObject<bool> _hideTextIndicators;

        public InheritedObject<bool> HideTextIndicators
        {
            get { return _hideTextIndicators; }
        }

        private bool _showResourcesAllocated = true;

        /// <summary>
        /// A plain undoable flag that is saved as an ordinary boolean rather than an inherited
        /// setting.
        /// </summary>
        public virtual bool ShowResourcesAllocated
        {
            get { return _showResourcesAllocated; }
            set
            {
                if (Equals(_showResourcesAllocated, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ShowResourcesAllocated")))
                {
                    IsDirty = true;
                    
                    bool oldValue = _showResourcesAllocated;
                    UndoManager.Add(this, delegate { ShowResourcesAllocated = oldValue; });
                    
                    _showResourcesAllocated = value;

                    OnShowResourcesAllocatedChanged(new GenericEventArgs<bool>(value));
                }
            }
        }
        

        protected virtual void OnShowResourcesAllocatedChanged(GenericEventArgs<bool> e)
        {
            if (ShowResourcesAllocatedChanged != null)
            {
                ShowResourcesAllocatedChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> ShowResourcesAllocatedChanged;

        /// <summary>Whether the percentage-complete indicators show (the map's own HidePercentComplete).</summary>
        public bool ShowPercentageComplete
        {
            get { return !HidePercentComplete.Value; }
            set { HidePercentComplete.Value = !value; }
        }

        /// <summary>Whether the priority indicators show (the map's own HidePriorities).</summary>
        public bool ShowPriorities
        {
            get { return !HidePriorities.Value; }
            set { HidePriorities.Value = !value; }
        }

        /// <summary>Whether the screenwriting text indicators show (the map's own HideSWTextIndicators).</summary>
        public bool ShowScreenwritingTextIndicators
        {
            get { return !HideSWTextIndicators.Value; }
            set { HideSWTextIndicators.Value = !value; }
        }

        private InheritedObject<bool> _hideSWTextIndicators;

        public InheritedObject<bool> HideSWTextIndicators
        {
            get { return _hideSWTextIndicators; }
        }
        private InheritedObject<bool> _automaticCheckboxes;

        public InheritedObject<bool> AutomaticCheckboxes
        {
            get { return _automaticCheckboxes; }
        }
        /// <summary>
        /// View settings whose changes raise ViewSettingsChanged, plus the subset that also forces
        /// suffix images to be resized. Both lists are filled in Initialize.
        /// </summary>
        private List<InheritedObject<bool>> _viewSettingsProperties =
           new List<InheritedObject<bool>>();

        private List<InheritedObject<bool>> _viewSettingsPropertiesCauseResizeSuffixImages =
            new List<InheritedObject<bool>>();

        #endregion

        #region Xml Save / Load

        /// <summary>
        /// Applies each saved setting through its normal setter or wrapper, looking each one up by
        /// its own path, so element order in the file does not matter. ReadXml runs it with
        /// IsLoading raised, which keeps the loading-aware handlers idle. Numeric values absent
        /// from the file leave the current values in place.
        /// </summary>
        private void ReadDataFromXml(XPathNavigator navigator)
        {
            XPathNavigator localMapSettings;

            localMapSettings = navigator.SelectSingleNode("NMMap/orderingMode");
            NMXmlHelper.InheritedEnumHelper<BranchOrderingMode>.InitFromNode(
                localMapSettings,
                delegate(Boolean b) { InheritsBranchOrderingMode = b; },
                delegate(BranchOrderingMode bom) { BranchOrderingMode = bom; }
                );
            localMapSettings = navigator.SelectSingleNode("NMMap/graphicColoringMode");
            NMXmlHelper.InheritedEnumHelper<GraphicColoringMode>.InitFromNode(
                localMapSettings,
                delegate(Boolean b) { InheritsGraphicColoringMode = b; },
                delegate(GraphicColoringMode gcm) { GraphicColoringMode = gcm; }
                );

            localMapSettings =
                navigator.SelectSingleNode("NMMap/displayingOutlineNumbers");
            NMXmlHelper.InitDefaultInheritedBool(localMapSettings,
                delegate(Boolean b) { InheritsDisplayingOutlineNumbers = b; },
                delegate(Boolean b) { DisplayingOutlineNumbers = b; });

            localMapSettings =
                navigator.SelectSingleNode("NMMap/outlineNumbersToLevel");
            NMXmlHelper.InitDefaultInheritedInt(localMapSettings,
                delegate(Boolean b) { InheritsOutlineNumbersToLevel = b; },
                delegate(int i) { OutlineNumbersToLevel = i; });

            // This path starts at the document root, the same place the relative NMMap/ paths
            // start from. Unknown format names are logged as warnings and skipped, so the list can
            // be shorter than in the file.
            foreach (XPathNavigator format in
                navigator.Select("/NMMap/outlineFormatSettings/string"))
            {
                string @of = format.Value;
                if (OutlineFormatEnumHelper.Instance.IsDefined(@of))
                    OutlineFormatSettings.Add(OutlineFormatEnumHelper.Instance.FromString(@of));
                else
                    Logger.Shared.Log(LogSeverity.Warning, string.Format("OutlineFormat value was not recognized: {0}", @of));
            }

            localMapSettings =
                navigator.SelectSingleNode("NMMap/childOutlineNumberingTopDown");
            NMXmlHelper.InitDefaultInheritedBool(localMapSettings,
                delegate(Boolean b) { InheritsChildOutlineNumberingTopDown = b; },
                delegate(Boolean b) { ChildOutlineNumberingTopDown = b; });

            localMapSettings =
                navigator.SelectSingleNode("NMMap/textMaxWidthSet");
            // TextMaxWidthSet is read before textMaxWidth, but both run while loading, so
            // ResizeAllEnclosedTextAreas returns at once either way.
            NMXmlHelper.InitDefaultInheritedBool(localMapSettings, TextMaxWidthSet);


            localMapSettings =
                navigator.SelectSingleNode("NMMap/textMaxWidth");
            if (localMapSettings != null)
                TextMaxWidth = (float)localMapSettings.ValueAsDouble;

            localMapSettings =
                navigator.SelectSingleNode("NMMap/defaultGraphicColor");
            NMXmlHelper.InitDefaultInheritedColor(localMapSettings,
                delegate(bool b) { InheritsDefaultFillColor = b; },
                delegate(Color c) { DefaultFillColor = c; });

            localMapSettings =
                navigator.SelectSingleNode("NMMap/defaultStrokeColor");
            NMXmlHelper.InitDefaultInheritedColor(localMapSettings,
                delegate(Boolean b) { InheritsDefaultStrokeColor = b; },
                delegate(Color c) { DefaultStrokeColor = c; });

            localMapSettings =
                navigator.SelectSingleNode("NMMap/firstLevelSpacing");
            NMXmlHelper.InitDefaultInheritedInt(localMapSettings,
                delegate(Boolean b) { InheritsFirstLevelSpacing = b; },
                delegate(int i) { FirstLevelSpacing = i; });

            localMapSettings =
                navigator.SelectSingleNode("NMMap/interChildSpacing");
            NMXmlHelper.InitDefaultInheritedInt(localMapSettings,
                delegate(Boolean b) { InheritsInterChildSpacing = b; },
                delegate(int i) { InterChildSpacing = i; });

            localMapSettings =
                navigator.SelectSingleNode("NMMap/repelDistance");
            NMXmlHelper.InitDefaultInheritedInt(localMapSettings,
                delegate(Boolean b) { InheritsRepelDistance = b; },
                delegate(int i) { RepelDistance = i; });

            localMapSettings =
                navigator.SelectSingleNode("NMMap/continuousSpellCheck");
            NMXmlHelper.InitDefaultInheritedBool(localMapSettings, ContinuousSpellCheck);

            localMapSettings = navigator.SelectSingleNode("NMMap/zoomAmount");
            if (localMapSettings != null)
                ZoomAmount = (float)localMapSettings.ValueAsDouble;

            localMapSettings = navigator.SelectSingleNode("NMMap/scaleAmount");
            if (localMapSettings != null)
                ScaleAmount = (float)localMapSettings.ValueAsDouble;

            localMapSettings = navigator.SelectSingleNode("NMMap/branchHideLevel");
            if (localMapSettings != null)
                BranchHideLevel = localMapSettings.ValueAsInt;

            localMapSettings = navigator.SelectSingleNode("NMMap/showingLinks");
            NMXmlHelper.InitDefaultInheritedBool(localMapSettings, ShowingLinks);

            localMapSettings =
                navigator.SelectSingleNode("NMMap/showingAttachedGraphics");
            NMXmlHelper.InitDefaultInheritedBool(localMapSettings, ShowingAttachedGraphics);

            localMapSettings =
               navigator.SelectSingleNode("NMMap/displayingBoundaries");
            NMXmlHelper.InitDefaultInheritedBool(localMapSettings, DisplayingBoundaries);

            localMapSettings = navigator.SelectSingleNode("NMMap/showingShadows");
            NMXmlHelper.InitDefaultInheritedBool(localMapSettings, ShowingShadows);
            localMapSettings = navigator.SelectSingleNode("NMMap/rainbowSaturation");
            NMXmlHelper.InitDefaultInheritedFloat(localMapSettings,
                delegate(Boolean b) { InheritsRainbowSaturation = b; },
                delegate(float f) { RainbowSaturation = f; });

            localMapSettings = navigator.SelectSingleNode("NMMap/canvasSize");
            if (localMapSettings != null)
                CanvasSize = NMXmlHelper.ReadSizeF(localMapSettings.ReadSubtree());

            localMapSettings = navigator.SelectSingleNode("NMMap/rainbowAngle");
            NMXmlHelper.InitDefaultInheritedFloat(localMapSettings,
                delegate(Boolean b) { InheritsRainbowAngle = b; },
                delegate(float f) { RainbowAngle = f; });

           // The background is read into the map's own settings object and assigned back as the
           // wrapper's value. The inherit flag is then set from useMyOwnBackgroundSettings,
           // inverted, and left as it is when that element is absent. InheritsChanged is ignored
           // while loading, so the values just read are kept.
           NMBackgroundSettings bgs = _backgroundSettings.InternalValue;
           bgs.ReadXml(navigator,"NMMap");
           BackgroundSettings.Value = bgs;

            localMapSettings =
                navigator.SelectSingleNode("NMMap/useMyOwnBackgroundSettings");
            if (localMapSettings != null)
                BackgroundSettings.Inherits =
                    !NMXmlHelper.ReadBoolean(localMapSettings.ReadSubtree());

            localMapSettings = navigator.SelectSingleNode("NMMap/layoutAssistanceMode");
            NMXmlHelper.InheritedEnumHelper<LayoutAssistanceMode>.InitFromNode(
                localMapSettings,
                delegate(Boolean b) { InheritsLayoutAssistanceMode = b; },
                delegate(LayoutAssistanceMode lam) { LayoutAssistanceMode = lam; });

            // The new branch becomes Root before it reads its subtree, so it is already attached
            // to this map while its subtree is loaded.
            localMapSettings = navigator.SelectSingleNode("NMMap/root/NMMapBranch");
            if (localMapSettings != null)
            {
                NMMapBranch nmMapBranch = new NMMapBranch();
                Root = nmMapBranch;
                nmMapBranch.ReadXml(localMapSettings.ReadSubtree());
            }


            localMapSettings = navigator.SelectSingleNode("NMMap/hideAllCheckboxes");
            NMXmlHelper.InitDefaultInheritedBool(localMapSettings, HideAllCheckboxes);

            localMapSettings = navigator.SelectSingleNode("NMMap/hidePriorities");
            NMXmlHelper.InitDefaultInheritedBool(localMapSettings, HidePriorities);

            localMapSettings =
                navigator.SelectSingleNode("NMMap/hidePercentComplete");
            NMXmlHelper.InitDefaultInheritedBool(localMapSettings, HidePercentComplete);

            localMapSettings =
                navigator.SelectSingleNode("NMMap/hideTextIndicators");
            NMXmlHelper.InitDefaultInheritedBool(localMapSettings, HideTextIndicators);

            localMapSettings =
                navigator.SelectSingleNode("NMMap/hideSWTextIndicators");
            NMXmlHelper.InitDefaultInheritedBool(localMapSettings, HideSWTextIndicators);

            localMapSettings =
                navigator.SelectSingleNode("NMMap/showResourcesAllocated");
            if (localMapSettings != null)
                ShowResourcesAllocated =
                    NMXmlHelper.ReadBoolean(localMapSettings.ReadSubtree());

            localMapSettings =
               navigator.SelectSingleNode("NMMap/automaticCheckboxes");
            NMXmlHelper.InitDefaultInheritedBool(localMapSettings, AutomaticCheckboxes);

            // Link lines are read after the tree, because UpdateGraphicsFromNumbers resolves their
            // ends from graphic numbers on this map. Entries that fail to parse or are not link
            // lines are skipped.
            foreach (XPathNavigator linkLine in
                navigator.Select("NMMap/linkLines/linkLine/NMGraphic"))
            {
                NMGraphic graphic = NMGraphic.InitFromXml(linkLine.ReadSubtree());
                if (graphic == null || !(graphic is NMLinkLine)) continue;

                NMLinkLine linkline = (NMLinkLine)graphic;
                linkline.UpdateGraphicsFromNumbers(this);
                LinkLines.Add(linkline);
            }
        }

        /// <summary>
        /// Mirrors ReadDataFromXml. Element order differs a little from the read side, which is
        /// fine because reading finds each element by its path. outlineFormatSettings and linkLines
        /// are written only when non-empty.
        /// </summary>
        private void WriteDataToXml(XmlWriter writer)
        {
            NMXmlHelper.InheritedEnumHelper<BranchOrderingMode>.Write(writer,
                                                               "orderingMode",
                                                               InheritsBranchOrderingMode,
                                                               BranchOrderingMode);
            NMXmlHelper.InheritedEnumHelper<GraphicColoringMode>.Write(writer,
                                                                "graphicColoringMode",
                                                                InheritsGraphicColoringMode,
                                                                GraphicColoringMode);
            NMXmlHelper.WriteDefaultInheritedBool(writer, "displayingOutlineNumbers",
                                           InheritsDisplayingOutlineNumbers,
                                           DisplayingOutlineNumbers);

            NMXmlHelper.WriteDefaultInheritedInt(writer, "outlineNumbersToLevel",
                                          InheritsOutlineNumbersToLevel,
                                          OutlineNumbersToLevel);

            if (OutlineFormatSettings.Count > 0)
            {
                writer.WriteStartElement("outlineFormatSettings");

                foreach (OutlineFormat of in OutlineFormatSettings)
                    NMXmlHelper.WriteString(writer, "string", OutlineFormatEnumHelper.Instance.ToString(of));

                writer.WriteEndElement();
            }
            NMXmlHelper.WriteDefaultInheritedBool(writer, "childOutlineNumberingTopDown",
                                           InheritsChildOutlineNumberingTopDown,
                                           ChildOutlineNumberingTopDown);
            NMXmlHelper.WriteDefaultInheritedBool(writer, "textMaxWidthSet",
                                           TextMaxWidthSet);
            NMXmlHelper.WriteFloat(writer, "textMaxWidth", TextMaxWidth);

            NMXmlHelper.WriteDefaultInheritedColor(writer, "defaultGraphicColor",
                                            InheritsDefaultFillColor,
                                            DefaultFillColor);

            NMXmlHelper.WriteDefaultInheritedColor(writer, "defaultStrokeColor",
                                            InheritsDefaultStrokeColor,
                                            DefaultStrokeColor);

            NMXmlHelper.WriteDefaultInheritedInt(writer, "firstLevelSpacing",
                                          InheritsFirstLevelSpacing,
                                          FirstLevelSpacing);

            NMXmlHelper.WriteDefaultInheritedInt(writer, "interChildSpacing",
                                          InheritsInterChildSpacing,
                                          InterChildSpacing);

            NMXmlHelper.WriteDefaultInheritedInt(writer, "repelDistance",
                                          InheritsRepelDistance,
                                          RepelDistance);

            NMXmlHelper.WriteDefaultInheritedBool(writer, "continuousSpellCheck",
                                           ContinuousSpellCheck);

           NMXmlHelper.WriteFloat(writer, "zoomAmount", ZoomAmount);
           NMXmlHelper.WriteFloat(writer, "scaleAmount", ScaleAmount);


           // Saving first sets BranchHideLevel to Root's deepest branch level through the undoable
           // setter, so the written value is that level rather than the one set before.
           if (Root != null) BranchHideLevel = Root.GetMaximumBranchLevel();

           NMXmlHelper.WriteString(writer, "branchHideLevel", BranchHideLevel.ToString());

           NMXmlHelper.WriteDefaultInheritedBool(writer, "showingLinks", ShowingLinks);

           NMXmlHelper.WriteDefaultInheritedBool(writer, "showingAttachedGraphics", ShowingAttachedGraphics);

           NMXmlHelper.WriteDefaultInheritedBool(writer, "displayingBoundaries",
                                                 DisplayingBoundaries);

           NMXmlHelper.WriteDefaultInheritedBool(writer, "showingShadows", ShowingShadows);

           NMXmlHelper.WriteDefaultInheritedFloat(writer, "rainbowSaturation", InheritsRainbowSaturation, RainbowSaturation);

           NMXmlHelper.WriteSizeF(writer, "canvasSize", CanvasSize);

           NMXmlHelper.WriteDefaultInheritedFloat(writer, "rainbowAngle", InheritsRainbowAngle, RainbowAngle);

           // The background settings write their own elements, and the inherit flag is stored
           // inverted as useMyOwnBackgroundSettings.
           BackgroundSettings.InternalValue.WriteXml(writer);

           NMXmlHelper.WriteBoolean(writer, "useMyOwnBackgroundSettings",
                             !BackgroundSettings.Inherits);

           NMXmlHelper.InheritedEnumHelper<LayoutAssistanceMode>.Write(writer,
                     "layoutAssistanceMode",
                     InheritsLayoutAssistanceMode,
                     LayoutAssistanceMode);

           // The root branch is wrapped in a root element, matching the NMMap/root/NMMapBranch
           // path used when reading.
           writer.WriteStartElement("root");

           Root.WriteXml(writer);

           writer.WriteEndElement();

           NMXmlHelper.WriteDefaultInheritedBool(writer, "hideAllCheckboxes",
                                          HideAllCheckboxes);
           NMXmlHelper.WriteDefaultInheritedBool(writer, "hidePriorities", HidePriorities);
           NMXmlHelper.WriteDefaultInheritedBool(writer, "hidePercentComplete",
                                          HidePercentComplete);
           NMXmlHelper.WriteDefaultInheritedBool(writer, "hideTextIndicators",
                                          HideTextIndicators);

            NMXmlHelper.WriteBoolean(writer, "showResourcesAllocated",
                                 ShowResourcesAllocated);

           NMXmlHelper.WriteDefaultInheritedBool(writer, "hideSWTextIndicators",
                                          HideSWTextIndicators);

           NMXmlHelper.WriteDefaultInheritedBool(writer, "automaticCheckboxes",
                                          AutomaticCheckboxes);

           if (LinkLines.Count > 0)
           {
              writer.WriteStartElement("linkLines");

              foreach (NMLinkLine linkLine in LinkLines)
              {
                 linkLine.WriteXml(writer, "linkLine");
              }

              writer.WriteEndElement();
           }
        }

        /// <summary>
        /// Only a map that inherits AutomaticCheckboxes follows document changes. Changes to the
        /// map's own setting go through _automaticCheckboxes_ObjectChanged.
        /// </summary>
        internal void Document_AutomaticCheckboxesChangedHandler(Boolean automaticCheckBoxes)
        {
            if (AutomaticCheckboxes.Inherits && Root != null)
                Root.RefreshAutomaticCheckboxState();
        }
        #endregion

        #region Graphics

        public NMGraphic GraphicUnderPoint(PointF point, ICollection<NMGraphic> localSelectedGraphics)
        {
            return GraphicUnderPoint(point, localSelectedGraphics, false);
        }
        
        /// <summary>
        /// Finds what sits at a point, in a fixed priority. First come the resize knobs of selected
        /// graphics, then link lines whose two end branches are both shown. Then, for each visible
        /// branch, come its right-end area and show/hide image, both answering with the branch's
        /// main graphic, before its own graphics. Branch boundaries come last. A null selection
        /// counts as empty, and selected items are hit-tested with their selected flag. Returns
        /// null when nothing matches.
        /// </summary>
        public NMGraphic GraphicUnderPoint(PointF point, ICollection<NMGraphic> localSelectedGraphics, bool onlySelectable)
        {
            if (localSelectedGraphics == null)
                localSelectedGraphics = new List<NMGraphic>();

            //higest priority to handles to selected Graphics
            foreach (NMGraphic gr in localSelectedGraphics) {
               if (gr.KnobAt(point) != NMKnob.None)
                  return gr;
            }
            // then link lines
            foreach (NMLinkLine ll in LinkLines) {
                if (ll.EndGraphic != null && ll.EndGraphic.Branch != null && !ll.EndGraphic.Branch.IsHidden &&
                    ll.StartGraphic != null && ll.StartGraphic.Branch != null && !ll.StartGraphic.Branch.IsHidden &&
                    ll.HitTest(point, localSelectedGraphics.Contains(ll)))
                    return ll;
            }

            foreach (NMMapBranch branch in AllBranches(true))
            {
                RectangleF rectOfRightEndGraphics = branch.RectOfRightEndGraphics();
                if (rectOfRightEndGraphics.Contains(point))
                {
                   return branch.MainGraphic;
                }
                if (branch.BoundsOfShowAndHideImage().Contains(point))
                {
                   return branch.MainGraphic;
                }

                foreach (NMGraphic gr in branch.AllGraphics(false, true,false,false))
                {
                    if (onlySelectable && !gr.CanBeSelected()) 
                        continue;

                    // In selectable-only mode, a graphic that encloses another graphic is
                    // skipped, as it is not selected itself.
                    if(onlySelectable && gr.EnclosedGraphic != null)
                        continue;
                    if (gr.HitTest(point, localSelectedGraphics.Contains(gr)))
                    {
                        return gr;
                    }
                }
            }

           // AllBoundaries walks the branches in reverse, so a later branch's boundary is tested
           // before an earlier one's.
           foreach (NMGraphic boundary in AllBoundaries(true))
           {
              if (boundary.HitTest(point, localSelectedGraphics.Contains(boundary)))
              {
                 return boundary;
              }
           }

            return null;
        }

        #endregion

        #region Layouting

        private NMLayoutEngine _layoutEngine;

        public static readonly NMEventKey LayoutEngineChangedEvent =
           ElementBase.RegisterEvent("LayoutEngineChangedEvent", typeof(NMMap),
                                     typeof(EventHandler<GenericRoutedOldNewValueEventArgs<NMLayoutEngine>>));

        /// <summary>
        /// Falls back from the map's own engine to the document's, then to the preferences';
        /// setting null restores that fallback. A change relayouts the map at once, inside a
        /// Layouting undo group, before LayoutEngineChanged is raised.
        /// </summary>
        public NMLayoutEngine LayoutEngine
        {
            get
            {
                if (_layoutEngine != null)
                    return _layoutEngine;
                if (Document != null)
                    return Document.LayoutEngine;
               return NMPreferences.Instance.LayoutEngine;
            }
            set
            {
                if (_layoutEngine == value)
                    return;

                using (UndoManager.BeginGroup(this, MsgStr.Layouting))
                {
                    NMLayoutEngine oldValue = _layoutEngine;
                    _layoutEngine = value;
                    Layout();
                    OnLayoutEngineChanged(new GenericRoutedOldNewValueEventArgs<NMLayoutEngine>(oldValue, value));
                }
            }
        }

        protected virtual void OnLayoutEngineChanged(GenericRoutedOldNewValueEventArgs<NMLayoutEngine> e)
        {
            RaiseEvent(LayoutEngineChangedEvent, e);
        }

        public event EventHandler<GenericRoutedOldNewValueEventArgs<NMLayoutEngine>> LayoutEngineChanged
        {
            add { AddHandler(LayoutEngineChangedEvent, value); }
            remove { RemoveHandler(LayoutEngineChangedEvent, value); }
        }

        /// <summary>
        /// Lays out the tree from the root as one undo group, so it needs a root.
        /// </summary>
        public void Layout()
        {
            using (UndoManager.BeginGroup(this, MsgStr.Layouting))
            {
                Root.Layout();
            }
        }

        /// <summary>
        /// While loading or without a root, this returns before both the engine notification and
        /// the base call, so the base handling is skipped too.
        /// </summary>
        protected override void OnLayoutAssistanceModeChanged()
        {
            if (IsLoading || Root == null) return;
            LayoutEngine.LayoutModeChanged(this);

            base.OnLayoutAssistanceModeChanged();
        }

        #endregion Layouting

        #region graphics/branches helper methods

        /// <summary>
        /// A linear search over every graphic, hidden ones and link lines included. The first
        /// graphic with that number wins; null comes back when none has it.
        /// </summary>
        public NMGraphic FindGraphic(int number)
        {
            foreach (NMGraphic gr in AllGraphics(false))
            {
                if (gr.GraphicNumber == number)
                    return gr;
            }

            return null;
        }

        public IEnumerable<NMGraphic> AllGraphics()
        {
            return AllGraphics(true);
        }
        /// <summary>
        /// Link lines come first and are always all listed, whatever the flag. Branch graphics
        /// follow, skipping hidden branches when only visible graphics are wanted. Yields nothing
        /// without a root.
        /// </summary>
        public IEnumerable<NMGraphic> AllGraphics(bool onlyVisibleGraphics)
        {
            if (Root == null)
                yield break;

            // link lines
            foreach (NMLinkLine ll in LinkLines)
            {
                yield return ll;
            }

            foreach (NMMapBranch branch in Root.AllBranches())
            {
                if (onlyVisibleGraphics && branch.IsHidden)
                    continue;

                foreach (NMGraphic gr in branch.AllGraphics(onlyVisibleGraphics, false, false))
                {
                    yield return gr;
                }
            }
        }

        /// <summary>
        /// Returns the colors for the given Graphic.
        /// You can ignore colors defined on the NMBranch. They are not sent to Graphic.Fillcolor.
        /// </summary>
        /// <param name="stroke">true if returning stroke (NMGraphic.StrokeColor), false if returning colors for NMGraphic.FillColor</param>
        public Color DefaultColor(NMGraphic gr, bool stroke)
        {
            // The graphic must belong to this map. In Rainbow mode every non-root branch takes a
            // hue from its first-level ancestor's direction around the root's centre: Atan2 of the
            // two offsets is negated and RainbowAngle subtracted, then the result is turned into
            // degrees, shifted by 180 and wrapped into 0..360. With a zero Atan2 result and a
            // RainbowAngle of 0 the hue is 180. The same hue serves stroke and fill. Otherwise the
            // default stroke or fill colour is used, or the preference colour when the default is
            // Color.Empty.
            if (gr.Branch.Map != this)
                throw new ArgumentException("Graphic is not on this map");

            NMMapBranch branch = gr.Branch;
            if (branch != Root && GraphicColoringMode == GraphicColoringMode.Rainbow)
            {
                // Climbs to the ancestor directly under the root, so a whole first-level subtree
                // shares one hue.
                while(branch.Parent != Root)
                {
                    branch = branch.Parent;
                }
                PointF center = Geometry.Middle(Root.MainGraphic.Bounds);
                PointF posB = Geometry.Middle(branch.MainGraphic.Bounds);

                float dy = posB.X - center.X;
                float dx = posB.Y - center.Y;
                float dA = -(float) System.Math.Atan2(dy,dx) - RainbowAngle;

                dA = (float)(dA * 180.0 / System.Math.PI + 180.0);

                while (dA < 0) dA += 360;
                dA %= 360;

                HsvaColor hsva = new HsvaColor(dA, RainbowSaturation*100, 100,255,HsvScalingMode.H360_S100_V100);
                return hsva.ToColor();
            }
            else
            {
                if (stroke)
                {
                    if (DefaultStrokeColor != Color.Empty)
                        return DefaultStrokeColor;
                    else return NMPreferences.Instance.LineColor;
                }
                else
                {
                    if (DefaultFillColor != Color.Empty)
                        return DefaultFillColor;
                    else return NMPreferences.Instance.FillColor;
                }
            }
        }

        /// <summary>
        /// Returns null if either end is null. The new line goes through the collection's add check
        /// and its events.
        /// </summary>
        public NMLinkLine CreateLinkLine(NMGraphic from, NMGraphic to)
        {
            if (from == null || to == null) return null;
            NMLinkLine linkLine = new NMLinkLine();
            linkLine.StartGraphic = from;
            linkLine.EndGraphic = to;

            LinkLines.Add(linkLine);
            return linkLine;
        }

        #endregion

        #region Graphics updates

        /// <summary>
        /// Ignores graphics without a branch and calls that leave the bounds unchanged. Any real
        /// change recomputes the canvas. When the root's main graphic changes while a background
        /// image is set, the whole canvas is repainted as well.
        /// </summary>
        internal void Graphic_BoundsChanged(NMGraphic graphic, RectangleF oldBounds)
        {
            if (graphic == null || graphic.Branch == null || graphic.Bounds == oldBounds)
                return;
            UpdateCanvas();
            if (graphic.Branch.MainGraphic == graphic)
                if (graphic.Branch.IsRoot)
                {
                    if (BackgroundSettings.Value.Image != null)
                        OnInvalidateArea(new RectangleF(new PointF(0,0),CanvasSize));
                }
        }

        /// <summary>
        /// Reports each graphic of the added subtree inside one canvas batch, so the canvas is
        /// recomputed once at the end.
        /// </summary>
        internal void Branch_Added(NMMapBranch branch)
        {
            BeginUpdatingMapCanvas();
            try
            {
                {
                    foreach (NMMapBranch branch1 in branch.AllBranches(false))
                    {
                        foreach (NMGraphic graphic in branch1.AllGraphics(false, false, false, false))
                        {
                            Graphic_Added(graphic);
                        }
                    }
                }
            }
            finally
            {
                EndUpdatingMapCanvas();
            }
        }

        /// <summary>
        /// Runs the same batch for a removed subtree. Each removed graphic also drops the link
        /// lines attached to it.
        /// </summary>
        internal void Branch_Removed(NMMapBranch branch)
        {
            BeginUpdatingMapCanvas();
            try
            {
                foreach (NMMapBranch branch1 in branch.AllBranches(false))
                {
                    foreach (NMGraphic graphic in branch1.AllGraphics(false, false, false, false))
                    {
                        Graphic_Removed(graphic);
                    }
                }
            }
            finally
            {
                EndUpdatingMapCanvas();
            }
        }

        internal void Graphic_Added(NMGraphic graphic)
        {
        }

        /// <summary>
        /// Drops the link lines touching the removed graphic unless a link-line update is in
        /// progress. It is batched, so the canvas is recomputed once afterwards.
        /// </summary>
        internal void Graphic_Removed(NMGraphic graphic)
        {
            BeginUpdatingMapCanvas();
            try
            {
               if(!IsUpdatingLinkLines)
                   UpdateLinkLinesWithRemoved(graphic);
            }
            finally
            {
                EndUpdatingMapCanvas();
            }
        }

        /// <summary>
        /// Walks the list backward, so RemoveAt never shifts an index not yet visited. Besides
        /// lines touching the graphic, any line that has lost an end is removed too. With lines [A,
        /// B, C] where only B touches the graphic, i goes 2, 1, 0 and removes index 1.
        /// </summary>
        private void UpdateLinkLinesWithRemoved(NMGraphic graphic)
        {
            int i = LinkLines.Count;
            while (i-- > 0)
            {
                NMLinkLine link = LinkLines[i];

                // remove inconsistent links
                if(link.StartGraphic == null || link.EndGraphic == null)
                {
                    LinkLines.RemoveAt(i);
                }
                else if (link.StartGraphic == graphic || link.EndGraphic == graphic)
                {
                    LinkLines.RemoveAt(i);
                }
            }
        }

        public bool IsUpdatingLinkLines
        {
            get { return _isUpdatingLinkLines > 0; }
        }

        private int _isUpdatingLinkLines;

        /// <summary>
        /// A nesting counter. Each Begin and End records the opposite call on the undo stack, so
        /// undo winds the counter back in step. End without a matching Begin throws.
        /// </summary>
        public void BeginUpdatingLinkLines()
        {
            _isUpdatingLinkLines++;
            UndoManager.Add(this, MsgStr.Layouting, delegate { EndUpdatingLinkLines(); });
        }

        public void EndUpdatingLinkLines()
        {
            if (!IsUpdatingLinkLines)
                throw new InvalidOperationException();
            _isUpdatingLinkLines--;
            UndoManager.Add(this, MsgStr.Layouting, delegate { BeginUpdatingLinkLines(); });
        }

        public bool IsUpdatingMapCanvas
        {
            get { return _isUpdatingMapCanvas > 0; }
        }

        private int _isUpdatingMapCanvas;

        /// <summary>
        /// A counter that batches canvas updates. Nested Begin/End pairs defer UpdateCanvas until
        /// the outermost End, and while loading no update runs at all. Begin, Begin, End leaves the
        /// count at 1 with no update; the final End brings it to 0 and updates once. Each call
        /// records its opposite for undo.
        /// </summary>
        public void BeginUpdatingMapCanvas()
        {
            _isUpdatingMapCanvas++;
            UndoManager.Add(this, MsgStr.Layouting, delegate { EndUpdatingMapCanvas(); });
        }

        public void EndUpdatingMapCanvas()
        {
            if (!IsUpdatingMapCanvas)
                throw new InvalidOperationException();

            _isUpdatingMapCanvas--;
            UndoManager.Add(this, MsgStr.Layouting, delegate { BeginUpdatingMapCanvas(); });

            if (IsLoading) return;
            if (!IsUpdatingMapCanvas)
            {
                UpdateCanvas();
            }
        }

        /// <summary>
        /// A boundary nesting counter. Unlike the other two, it records nothing for undo, and it
        /// carries NonClonedAttribute.
        /// </summary>
        [NonClonedAttribute]
        private int _updatingBoundaryCount;

        internal bool IsUpdatingBoundary
        {
            get { return _updatingBoundaryCount > 0; }
        }

        internal void BeginUpdateBoundary()
        {
            _updatingBoundaryCount++;
        }

        internal void EndUpdateBoundary()
        {
            _updatingBoundaryCount--;
        }

        public RectangleF GetDrawingBoundsForAllGraphics()
        {
            return GetDrawingBoundsForAllGraphics(true);
        }

        internal void InvalidateAllVisibleGraphics()
        {
            OnInvalidateArea(GetDrawingBoundsForAllGraphics(true));
        }

        /// <summary>
        /// Returns the union of the drawing bounds of all graphics plus the boundary paths of
        /// branches that have one. The first rectangle seeds the union, because RectangleF.Union
        /// with Empty would stretch the result to the origin. With no graphics at all the result is
        /// RectangleF.Empty, and boundaries are not looked at.
        /// </summary>
        public RectangleF GetDrawingBoundsForAllGraphics(bool visible)
        {
            using (IEnumerator<NMGraphic> enumerator = AllGraphics(visible).GetEnumerator())
            {
                var drawingBounds = RectangleF.Empty;
                if (!enumerator.MoveNext())
                {
                    return drawingBounds;
                }

                drawingBounds = enumerator.Current.DrawingBounds();
                while (enumerator.MoveNext())
                {
                    drawingBounds = RectangleF.Union(drawingBounds, enumerator.Current.DrawingBounds());
                }

                foreach (var branch in AllBranches(visible))
                {
                    if (branch.HasBoundary)
                    {
                        drawingBounds = RectangleF.Union(drawingBounds, branch.GetCachedBoundaryPath().GetBounds());
                    }
                }
                return drawingBounds;

            }
        }

        private static bool IsOutsideAllBounds(RectangleF all, RectangleF r)
        {
            if (r.Left < all.Left) return true;
            if (r.Right > all.Right) return true;
            if (r.Top < all.Top) return true;
            if (r.Bottom > all.Bottom) return true;
            return false;
        }

        public event EventHandler ViewSettingsChanged;

        /// <summary>
        /// Listeners hear first, then the whole canvas is repainted.
        /// </summary>
        protected virtual void OnViewSettingsChanged()
        {
            if (ViewSettingsChanged != null)
                ViewSettingsChanged(this, EventArgs.Empty);
            OnInvalidateArea(new RectangleF(new PointF(0, 0), CanvasSize));
        }

        /// <summary>
        /// A document view change may resize suffix images and enclosed graphics on every branch,
        /// and all of it runs in one canvas batch.
        /// </summary>
        internal void DocumentViewSettingsChangedHandler(object sender, EventArgs e)
        {
            BeginUpdatingMapCanvas();
            try
            {
                OnViewSettingsChanged();
                ResizeAllBranchesForSuffixImages();
                ResizeAllBranchesForEnclosedGraphics();
                OnInvalidateArea(new RectangleF(PointF.Empty, CanvasSize));
            }
            finally
            {
                EndUpdatingMapCanvas();
            }
        }

        /// <summary>
        /// When outline numbers are shown or hidden, branches resize for enclosed graphics (not
        /// while loading), then the base handler runs and view listeners are told.
        /// </summary>
        protected override void OnDisplayingOutlineNumbersChanged()
        {
            if(!IsLoading)
            {
            ResizeAllBranchesForEnclosedGraphics();            
            }
            base.OnDisplayingOutlineNumbersChanged();
            OnViewSettingsChanged();
        }

        /// <summary>
        /// Every view setting raises ViewSettingsChanged, but only those listed in
        /// _viewSettingsPropertiesCauseResizeSuffixImages also resize suffix images.
        /// </summary>
        private void viewProperty_Changed(object sender, EventArgs e)
        {
            OnViewSettingsChanged();
            if (sender is InheritedObject<bool> 
                && _viewSettingsPropertiesCauseResizeSuffixImages.Contains(sender as InheritedObject<bool>))
            {
                ResizeAllBranchesForSuffixImages();
            }
        }

        /// <summary>
        /// Iterates a snapshot of the branches, so resizing cannot disturb the enumeration. The
        /// loop is batched, so the canvas is recomputed once.
        /// </summary>
        internal void ResizeAllBranchesForEnclosedGraphics()
        {
            BeginUpdatingMapCanvas();
            try
            {
                foreach (NMMapBranch branch in new List<NMMapBranch>(AllBranches()))
                {
                    branch.ResizeForEnclosedGraphics();
                }
            }
            finally
            {
                EndUpdatingMapCanvas();
            }
       }

        private void ResizeAllBranchesForSuffixImages()
        {
            BeginUpdatingMapCanvas();
            try
            {
                foreach (NMMapBranch branch in new List<NMMapBranch>(AllBranches()))
                {
                    branch.ResizeForSuffixImages();
                }
            }
            finally
            {
                EndUpdatingMapCanvas();
            }
        }

        private SizeF _canvasSize;

        /// <summary>
        /// The setter is undoable and marks the map dirty. The repaint runs from the origin to the
        /// larger of the old and new sizes in each direction: going from 800x600 to 1000x500
        /// invalidates 1000x600, which also clears the area a shrinking canvas gives up.
        /// </summary>
        public virtual SizeF CanvasSize
        {
            get { return _canvasSize; }
            set
            {
                if (Equals(_canvasSize, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "CanvasSize")))
                {
                    IsDirty = true;
                    
                    SizeF oldValue = _canvasSize;
                    UndoManager.Add(this, delegate { CanvasSize = oldValue; });
                    _canvasSize = value;

                    OnCanvasSizeChanged(new GenericOldNewValueEventArgs<SizeF>(oldValue, value));
                    OnInvalidateArea(new RectangleF(0, 0,
                                                    (value.Width > oldValue.Width
                                                         ? value.Width
                                                         : oldValue.Width),
                                                    (value.Height > oldValue.Height
                                                         ? value.Height
                                                         : oldValue.Height)));
                }
            }
        }

        protected virtual void OnCanvasSizeChanged(GenericOldNewValueEventArgs<SizeF> e)
        {
            if (CanvasSizeChanged != null)
            {
                CanvasSizeChanged(this, e);
            }
        }

        public event EventHandler<GenericOldNewValueEventArgs<SizeF>> CanvasSizeChanged;

        /// <summary>
        /// Gets the page size from the document's print settings; it is the unit in which the
        /// canvas grows.
        /// </summary>
        public SizeF GetPageSize()
        {
            return NMMapsDoc.GetPageSize(PrintDictionary.FromDocument(Document));
        }

        public void UpdateCanvas()
        {
            UpdateCanvas(GetPageSize(), true);
        }

        /// <summary>
        /// Adjusts the visible drawing canvas.
        /// </summary>
        /// <param name="minimize">if true, all the negative area of the canvas will be collapsed, so the new canvas area will only expand with possitive change on the bounds of the drawing graphics. Use false only for copy to clipboard so the upperleft is not weared</param>
        public void UpdateCanvas(bool minimize)
        {
            UpdateCanvas(GetPageSize(), minimize);
        }

        public void UpdateCanvas(SizeF pageSize)
        {
            UpdateCanvas(pageSize, true);
        }

        /// <summary>
        /// Sizes the canvas to a whole number of pages around all graphics, in unscaled map units.
        /// Page indexes are found on the scaled bounds. With minimize, or when graphics reach past
        /// the left or top edge, the tree shifts by whole pages so the first used page becomes page
        /// 0. Example at scale 1 with 800x1000 pages and graphics from (-100, 50) to (900, 1200):
        /// px=-1, py=0, pxn=2, pyn=2. deltax=1 then gives 3x2 pages, a 2400x2000 canvas, and the
        /// root moves 800 right.
        /// </summary>
        public void UpdateCanvas(SizeF pageSize, bool minimize)
        {
            // Skipped inside a canvas batch, before the map is loaded, and while undo or redo
            // replays recorded changes.
            if (IsUpdatingMapCanvas || Root == null || Root.IsLoading)
                return;//map not loaded yet
            if (UndoManager != null && UndoManager.IsUndoingOrRedoing) 
                return;
            if (pageSize.Width <= 0 || pageSize.Height <= 0)
                throw new ArgumentOutOfRangeException("pageSize");

            // A zero or negative ScaleAmount is treated as 100 percent here.
            float scale = ScaleAmount/100;
            if (scale <= 0) scale = 1;

            RectangleF allGraphics = GetDrawingBoundsForAllGraphics();
            RectangleF scaledRect = new RectangleF(scale*allGraphics.X, scale*allGraphics.Y,
                                                   scale*allGraphics.Width, scale*allGraphics.Height);

            int px = (int)Math.Floor(scaledRect.X / pageSize.Width);
            int py = (int)Math.Floor(scaledRect.Y / pageSize.Height);

            int pxn = (int)Math.Ceiling(scaledRect.Right / pageSize.Width);
            int pyn = (int)Math.Ceiling(scaledRect.Bottom / pageSize.Height);

            // Without minimize, a first page at or beyond 0 leaves the tree in place, so blank
            // pages above or left of the graphics are kept.
            int deltax = minimize || px < 0 ? -px : 0;
            int deltay = minimize || py < 0 ? -py : 0;
            pxn += deltax;
            pyn += deltay;

            if (pxn <= 0) pxn = 1; //0 isn't allowed
            if (pyn <= 0) pyn = 1; //0 isn't allowed

            SizeF newCanvasBounds = new SizeF(pxn*pageSize.Width/scale,
                                              pyn*pageSize.Height/scale);
            SizeF deltaCanvasBounds = new SizeF(deltax*pageSize.Width/scale,
                                                deltay*pageSize.Height/scale);
            // Nothing is recorded when the size and the shift are both within
            // FLOATING_ERROR_MARGIN of unchanged.
            if (Geometry.IsAlmostEquals(newCanvasBounds, CanvasSize, FLOATING_ERROR_MARGIN) &&
                Geometry.IsAlmostEmpty(deltaCanvasBounds, FLOATING_ERROR_MARGIN))
            {
                return; // nothing changed
            }

            using (UndoManager.BeginGroup(this,
                                          String.Format(MsgStr.ChangeX, "CanvasSize")))
            {
                // The counter is raised directly rather than through BeginUpdatingMapCanvas.
                // Moving the root and setting CanvasSize therefore cannot re-enter UpdateCanvas,
                // and no further update runs when the counter drops again.
                _isUpdatingMapCanvas++;
                try
                {
                    Root.MainGraphic.Location += deltaCanvasBounds;
                    CanvasSize = newCanvasBounds;

                    OnMapCanvasTranslated(deltaCanvasBounds);
                }
                finally
                {
                    _isUpdatingMapCanvas--;
                }
            }
        }

        /// <summary>
        /// Tells views the drawing moved by dp. The undo entry replays the event with the opposite
        /// offset, so views move back on undo. A zero offset does nothing.
        /// </summary>
        private void OnMapCanvasTranslated(SizeF dp)
        {
            if (dp.IsEmpty) return;
            UndoManager.Add(this,
                            delegate
                            { OnMapCanvasTranslated(new SizeF(-dp.Width, -dp.Height)); });

            if(MapCanvasTranslated != null)
                MapCanvasTranslated(this,new GenericEventArgs<SizeF>(dp));
        }

        public event EventHandler<GenericEventArgs<SizeF>> MapCanvasTranslated;

        public void FitToPages(int nx, int ny)
        {
            FitToPages(GetPageSize(), nx, ny);
        }

        /// <summary>
        /// Picks a scale so that the graphics plus a 5-unit margin fit into nx by ny pages. It then
        /// moves the root by the Geometry.Deplacement offset between the graphics' top-left and
        /// half the leftover page space, sets ScaleAmount and recomputes the canvas once. Example
        /// with 800x1000 pages, nx=2, ny=1 and graphics of 3195x995: scaleH=0.5 and scaleV=1, so
        /// scale=0.5 and ScaleAmount is 50. The scaled 1597.5x497.5 needs 2x1 pages, leaving
        /// 2.5x502.5, halved to 1.25x251.25.
        /// </summary>
        public void FitToPages(SizeF page, int nx, int ny)
        {
            if (page.Width <= 0 || page.Height <= 0)
                throw new ArgumentOutOfRangeException("page");
            if (nx < 1)
                throw new ArgumentOutOfRangeException("nx", "(nx = " + nx + ") < 1");
            if (ny < 1)
                throw new ArgumentOutOfRangeException("ny", "(ny = " + ny + ") < 1");

            SizeF pageCount = new SizeF(nx*page.Width, ny*page.Height);

            RectangleF allGraphics = GetDrawingBoundsForAllGraphics();

            float margin = 5; //5 pixels at 100% scaling

            float scaleH = pageCount.Width/(allGraphics.Width + margin);
            float scaleV = pageCount.Height/(allGraphics.Height + margin);
            float scale = Math.Min(scaleH, scaleV);

            SizeF sc = new SizeF(allGraphics.Width*scale, allGraphics.Height*scale);

            int pxn = (int) Math.Ceiling(sc.Width/page.Width);
            int pyn = (int) Math.Ceiling(sc.Height/page.Height);

            SizeF newCanvasBounds = new SizeF(pxn*page.Width, pyn*page.Height);
            SizeF diff = new SizeF(newCanvasBounds.Width - sc.Width,
                                   newCanvasBounds.Height - sc.Height);

            diff.Width /= 2;
            diff.Height /= 2;


            SizeF deltaCanvasBounds = Geometry.Deplacement(allGraphics.Location, new PointF(diff.Width, diff.Height));

            using (UndoManager.BeginGroup(this,
                                          String.Format(MsgStr.ChangeX, "CanvasSize")))
            {
                _isUpdatingMapCanvas++; //we don't want canvas update until we are done
                try
                {
                    Root.MainGraphic.Location += deltaCanvasBounds;
                    ScaleAmount = scale*100;
                }
                finally
                {
                    _isUpdatingMapCanvas--;
                } //let us end update
                //and then update the canvas
                UpdateCanvas(page, true);
            }
        }

        public void GetPageCount(out int Nx, out int Ny)
        {
            GetPageCount(GetPageSize(), out Nx, out Ny);
        }

        /// <summary>
        /// Counts the pages needed at the current scale to reach the right and bottom edges of the
        /// scaled drawing, counted from page 0, with at least 1 each way. Graphics ending at x=1700
        /// on 800-wide pages at scale 1 give Nx=3.
        /// </summary>
        public void GetPageCount(SizeF page, out int Nx, out int Ny)
        {
            float scale = ScaleAmount/100;
            RectangleF allGraphics = GetDrawingBoundsForAllGraphics();

            RectangleF scaledRect = new RectangleF(scale*allGraphics.X, scale*allGraphics.Y,
                                                   scale*allGraphics.Width, scale*allGraphics.Height);

            Nx = (int) Math.Ceiling(scaledRect.Right/page.Width);
            Ny = (int) Math.Ceiling(scaledRect.Bottom/page.Height);

            if (Nx <= 0) Nx = 1; //0 isn't allowed
            if (Ny <= 0) Ny = 1; //0 isn't allowed
        }

        #endregion Graphics UPdates

        #region boundary

        /// <summary>
        /// Lists the boundaries of branches that have one, in reverse branch order, so hit testing
        /// meets the last branch's boundary first.
        /// </summary>
        private IEnumerable<NMGraphic> AllBoundaries(bool visible)
        {
           List<NMMapBranch> branches = new List<NMMapBranch>(AllBranches(visible));
           branches.Reverse();
            foreach (var branch in branches)
            {
                if (branch.HasBoundary)
                    yield return branch.Boundary;
            }
        }

        #endregion

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        private bool _isLoading;

        /// <summary>
        /// True while the owning document loads or while this map's own flag is set. The setter
        /// changes only the map's flag.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                if (Document != null && Document.IsLoading) return true;
                return _isLoading;
            }
            internal set { _isLoading = value; }
        }

        /// <summary>
        /// Parses the reader into an XPathDocument and reads the identifier, name, map data and
        /// screenwriting data with IsLoading raised. The finally block lowers IsLoading again even
        /// when reading throws. An empty or malformed identifier keeps the map's existing Guid, and
        /// a malformed one is logged.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            IsLoading = true;
            try
            {
                XPathDocument document = new XPathDocument(reader);
                XPathNavigator navigator = document.CreateNavigator();

                XPathNavigator localMapSettings =
                    navigator.SelectSingleNode("/NMMap/identifier");
                if (localMapSettings != null)
                {
                    string stringId = localMapSettings.Value;
                    if (!string.IsNullOrEmpty(stringId))
                    {
                        try
                        {
                            Identifier = new Guid(stringId);
                        }
                        catch (FormatException e)
                        {
                            Logger.Shared.Log(LogSeverity.Error,"couldn't create Guid from string", stringId, e);
                        }
                    }
                }

                localMapSettings =
                   navigator.SelectSingleNode("/NMMap/mapName");
                if (localMapSettings != null)
                {
                    MapName = localMapSettings.Value;
                }

                ReadDataFromXml(navigator);
                ReadScreenwritingDataFromXml(navigator);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Writes one NMMap element: the identifier, mapName only when set, then the map data and
        /// screenwriting settings, in the layout ReadXml reads.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("NMMap");
            NMXmlHelper.WriteString(writer, "identifier", Identifier);
            if (!string.IsNullOrEmpty(MapName))
                NMXmlHelper.WriteString(writer, "mapName", MapName);
            WriteDataToXml(writer);
            WriteScreenwritingDataToXml(writer);
            writer.WriteEndElement();
        }

        #endregion
    }
}
