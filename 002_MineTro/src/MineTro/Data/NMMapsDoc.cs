/*
 * Holds a document of one or more mind maps together with its shared resources, document-wide
 * view, layout, outline, screenwriting and metadata settings, and reads, writes, saves and opens
 * it. Most settings follow one pattern: the setter ignores an unchanged value, opens an undo
 * group, marks the document dirty, records an action that restores the old value, and raises a
 * change event; several of those events then fan out to every map. Dirtiness is combined from the
 * maps, the resources and the document's own flag, and the Maps collection hooks tie each map to
 * at most one document. The constructor seeds settings from NMPreferences and XML reading
 * overrides them element by element; both paths end by clearing the dirty flag and the undo
 * history, so setup leaves nothing to undo. Saving stamps metadata, cleans up resources against
 * those still referenced and writes through NMDocumentPackage, and opening repairs resource
 * references whose data the package lacks or whose image bytes do not decode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using MineTro.Data.Collections;
using MineTro.Data.Graphics;
using MineTro.Data.Utils;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Logging;
using PowerGui.Utils;

namespace MineTro.Data
{
    /// <summary>
    /// A document holding one or more maps together with their shared resources and settings.
    /// </summary>
    public partial class NMMapsDoc : NMMapBase, ICommonDataObject, IUndoSource, IDisposable, IXmlSerializable
    {
        #region Fields

        /// <summary>
        /// Read through Maps, which creates the collection on first access and attaches the
        /// ownership and dirty-tracking handlers at the same time.
        /// </summary>
        private CommonDataObjectCollection<NMMap> _maps;
        private string _name;
        /// <summary>
        /// Assigned in the constructor; the UndoManager getter creates a fresh manager whenever
        /// this is null, so callers always get one.
        /// </summary>
        private UndoManager _undoManager;
        private CommonDataObjectCollection<NMResource> _resources;
        private PrintDictionary _printDictionary;
        /// <summary>
        /// Document-specific layout engine; null means the LayoutEngine getter falls back to the
        /// engine held by NMPreferences.
        /// </summary>
        private NMLayoutEngine _layoutEngine;
        private bool _isSwDialogueBOPage;
        private string _swDialogueBOPageText;
        private bool _isSwDialogueTONPage;
        private string _swDialogueTONPageText;
        private bool _isSwDialogueAutoChar;
        private bool _isSwSceneBOPage;
        private string _swSceneBOPageText;
        private bool _isSwSceneTONPage;
        private string _swSceneTONPageText;
        private bool _isSceneContNoSwitch;
        /// <summary>
        /// Stays null for a new document until a file that supplies lastSavedWith is read, or until
        /// Save(Stream) assigns the running editor's information.
        /// </summary>
        private EditorInformation _lastSavedWith;
        private string _fileName;
        /// <summary>
        /// Index into Maps of the selected map; the CurrentMapNumber getter pulls it back when it
        /// has run past the end of the list.
        /// </summary>
        private int _currentMapNumber;
        private UndoAbleList<OutlineFormat> _outlineFormatSettings;
        private Font _outlineFont;
        private bool _textMaxWidthSet;
        private float _textMaxWidth;
        private bool _continuousSpellCheck;
        private NMBackgroundSettings _backgroundSettings;
        private bool _hideAllCheckboxes;
        private bool _hidePriorities;
        private bool _hidePercentComplete;
        private bool _hideTextIndicators;
        private bool _hideSWTextIndicators;
        private bool _automaticCheckBoxes;
        private bool _showPageFrames;
        private bool _showingCollapseSign;
        private BoundarySettings _defaultBoundarySettings;
        /// <summary>
        /// True only while ReadXml parses the XPath document; it is reset in a finally block before
        /// the per-map sizing pass starts.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Package that stores resource data; ResourceProvider returns this same object, so
        /// resource loading, cleanup, consistency checks and disposal all reach it.
        /// </summary>
        private NMDocumentPackage _package;
        private string _creator;
        private string _organization;
        private UndoAbleList<string> _keywords;
        private string _comments;
        private DateTime _creationDate;
        private DateTime _lastSaveDate;
        private int _revisionNumber;

        /// <summary>
        /// Seeded from preferences when the object is created; the constructor later assigns the
        /// same preference values through the setters, which raise no event when the value is
        /// equal.
        /// </summary>
        private GRAPHIC_CLASS _graphicClassIdentifier = NMPreferences.Instance.BranchType;
        private GRAPHIC_CLASS _attachedGraphicClassIdentifier = NMPreferences.Instance.AttachedGraphicType;
        /// <summary>
        /// A new document records the running editor; ReadXml fills the application and platform
        /// parts of this same object from the file instead.
        /// </summary>
        private EditorInformation _createdWith = EditorInformation.CreateInstance();
        /// <summary>
        /// These true defaults match the explicit true assignments in the constructor, so those
        /// assignments return at once without recording undo steps.
        /// </summary>
        private bool _displayingBoundaries = true;
        /// <summary>
        /// Key/value settings for HTML export; ReadMiscDataFromXml fills it from the file and
        /// WriteMiscDataToXml writes it back as a dictionary element.
        /// </summary>
        private DictionaryBase<string, string> _htmlSetupDictionary = new DictionaryBase<string, string>();
        private bool _showingLinks = true;
        private bool _showingAttachedGraphics = true;
        private bool _showingShadows = true;
        private bool _showCollapseSign = true;

        /// <summary>
        /// Routed-event key registered once for the type; OutlineFontChanged stores its handlers
        /// under this key through AddHandler and RemoveHandler, and OnOutlineFontChanged raises it
        /// with RaiseEvent instead of invoking a delegate field.
        /// </summary>
        public static readonly NMEventKey OutlineFontChangedEvent = ElementBase.RegisterEvent("OutlineFontChangedEvent", typeof(NMMapsDoc), typeof(EventHandler<GenericRoutedOldNewValueEventArgs<Font>>));

        #endregion

        #region Constructors

        /// <summary>
        /// Builds a document whose settings all come from NMPreferences. The list hooks and the
        /// undo manager are set up first because every property setter further down opens an undo
        /// group and marks the document dirty; the last two statements then discard that dirtiness
        /// and those undo steps.
        /// </summary>
        public NMMapsDoc() : base(false)
        {
            _resources = new CommonDataObjectCollection<NMResource>(this);
            // The resource collection refuses duplicates; Maps configures the map collection the
            // same way when it first creates it.
            _resources.AllowDuplicates = false;
            _keywords = new UndoAbleList<string>(this);
            _outlineFormatSettings = new UndoAbleList<OutlineFormat>(this);
            // A pending change to the resources, keywords or outline formats marks the document
            // dirty through the shared ListChanging handler.
            _resources.ListChanging += _list_Changing;
            _keywords.ListChanging += _list_Changing;
            _outlineFormatSettings.ListChanging += _list_Changing;
            // After the outline format list changes, maps that rely on the document's formats
            // renumber their branches.
            _outlineFormatSettings.ListChanged += _outlineFormatSettings_ListChanged;
            _resources.ItemAdded += _resources_ItemAdded;
            _resources.ItemRemoved += _resources_ItemRemoved;
            // Must come before every setter below, since each of them calls
            // UndoManager.BeginGroup.
            UndoManager = new UndoManager();
            Package = new NMDocumentPackage();
            _backgroundSettings = new NMBackgroundSettings(this);
            _backgroundSettings.BackgroundSettingsChanged += _backgroundSettings_BackgroundSettingsChanged;
            // The lambda reads ResourceProvider at each call, so the background settings always
            // reach the current Package rather than the one present during construction.
            _backgroundSettings.GetResourceProvider = () => ResourceProvider;
            _defaultBoundarySettings = new BoundarySettings();
            _defaultBoundarySettings.BaseObject = this;

            // These subscriptions come before the preference assignments below, so those
            // assignments already run OnViewSettingsChanged; Maps is still empty at that point, so
            // no map is notified.
            ShowingAttachedGraphicsChanged += NMMapsDoc_ViewSettingChanged;
            HideAllCheckboxesChanged += NMMapsDoc_ViewSettingChanged;
            HidePercentCompleteChanged += NMMapsDoc_ViewSettingChanged;
            HidePrioritiesChanged += NMMapsDoc_ViewSettingChanged;
            HideSWTextIndicatorsChanged += NMMapsDoc_ViewSettingChanged;
            HideTextIndicatorsChanged += NMMapsDoc_ViewSettingChanged;
            ShowingLinksChanged += NMMapsDoc_ViewSettingChanged;
            ShowingCollapseSignChanged += NMMapsDoc_ViewSettingChanged;
            ShowingShadowsChanged += NMMapsDoc_ViewSettingChanged;
            ShowPageFramesChanged += NMMapsDoc_ViewSettingChanged;
            DisplayingOutlineNumbersChanged += NMMapsDoc_ViewSettingChanged;
            DisplayingBoundariesChanged += NMMapsDoc_ViewSettingChanged;

            // A new document takes creator and organization from preferences, is stamped with the
            // current time, and marks its never-saved state with DateTime.MinValue as the last
            // save date.
            Creator = NMPreferences.Instance.Creator;
            Organization = NMPreferences.Instance.Organization;
            CreationDate = DateTime.Now;
            LastSaveDate = DateTime.MinValue;
            Comments = null;

            // Screenwriting page and character options copy the user's preference values one by
            // one.
            IsSwDialogueBOPage = NMPreferences.Instance.IsSwDialogueBOPage;
            SwDialogueBOPageText = NMPreferences.Instance.SwDialogueBOPageText;
            IsSwDialogueTONPage = NMPreferences.Instance.IsSwDialogueTONPage;
            SwDialogueTONPageText = NMPreferences.Instance.SwDialogueTONPageText;
            IsSwDialogueAutoChar = NMPreferences.Instance.IsSwDialogueAutoChar;
            IsSwSceneBOPage = NMPreferences.Instance.IsSwSceneBOPage;
            SwSceneBOPageText = NMPreferences.Instance.SwSceneBOPageText;
            IsSwSceneTONPage = NMPreferences.Instance.IsSwSceneTONPage;
            SwSceneTONPageText = NMPreferences.Instance.SwSceneTONPageText;
            IsSceneContNoSwitch = NMPreferences.Instance.IsSceneContNoSwitch;

            this.BranchOrderingMode = NMPreferences.Instance.BranchOrderingMode;
            this.GraphicColoringMode = NMPreferences.Instance.ColoringMode;
            DisplayingOutlineNumbers = NMPreferences.Instance.DisplayingOutlineNumbers;
            OutlineNumbersToLevel = NMPreferences.Instance.OutlineNumbersToLevel;
            // A preference value of -1 is stored in the document as 0.
            if (OutlineNumbersToLevel == -1)
            {
                OutlineNumbersToLevel = 0;
            }
            // Replaces the outline formats with the preference list; the ListChanged handler runs
            // but finds no maps to renumber yet.
            OutlineFormatSettings.Clear();
            OutlineFormatSettings.AddRange(NMPreferences.Instance.OutlineFormat);
            OutlineFont = NMPreferences.Instance.OutlineNumberFont;
            ChildOutlineNumberingTopDown = NMPreferences.Instance.ChildOutlineNumberingTopDown;
            TextMaxWidthSet = NMPreferences.Instance.TextMaxWidthSet;
            TextMaxWidth = NMPreferences.Instance.TextMaxWidth;
            DefaultFillColor = NMPreferences.Instance.FillColor;
            DefaultStrokeColor = NMPreferences.Instance.LineColor;
            FirstLevelSpacing = NMPreferences.Instance.BranchSpacingFirstLevel;
            InterChildSpacing = NMPreferences.Instance.BranchSpacingBetweenChildren;
            RepelDistance = NMPreferences.Instance.BranchRepelDistance;
            ContinuousSpellCheck = NMPreferences.Instance.ContinuousSpellCheck;
            // These four match the field initializers, so the setters return at once.
            ShowingLinks = true;
            ShowingAttachedGraphics = true;
            ShowingShadows = true;
            DisplayingBoundaries = true;
            RainbowSaturation = NMPreferences.Instance.RainbowSaturation;
            RainbowAngle = NMPreferences.Instance.RainbowAngle;
            // Background colour, image opacity and tiling come from preferences; no background
            // image file is assigned here.
            BackgroundSettings.Color = NMPreferences.Instance.BackgroundColor;
            BackgroundSettings.ImageOpacity = NMPreferences.Instance.BackgroundImageOpacity;
            BackgroundSettings.ImageTileMode = NMPreferences.Instance.BackgroundImageTileMode;
            this.LayoutAssistanceMode = NMPreferences.Instance.LayoutAssistanceMode;
            ShowCollapseSign = NMPreferences.Instance.ShowCollapseSign;
            ShowPageFrames = NMPreferences.Instance.ShowPageFrames;
            GraphicClassIdentifier = NMPreferences.Instance.BranchType;
            AttachedGraphicClassIdentifier = NMPreferences.Instance.AttachedGraphicType;

            // Boundary defaults are written straight onto the settings object, outside the
            // document's undo-recording setters.
            _defaultBoundarySettings.LineColor = NMPreferences.Instance.BoundaryDefaultLineColor;
            _defaultBoundarySettings.FillColor = NMPreferences.Instance.BoundaryDefaultFillColor;
            _defaultBoundarySettings.LineStyle = NMPreferences.Instance.BoundaryDefaultLineStyle;
            _defaultBoundarySettings.LineWidth = NMPreferences.Instance.BoundaryDefaultLineWidth;
            _defaultBoundarySettings.CurveRadius = NMPreferences.Instance.BoundaryDefaultCurveRadius;
            _defaultBoundarySettings.CornerStyle = NMPreferences.Instance.BoundaryDefaultCornerStyle;
            _defaultBoundarySettings.Margin = NMPreferences.Instance.BoundaryDefaultMargin;
            _defaultBoundarySettings.InheritsLineColor = NMPreferences.Instance.BoundaryDefaultInheritsLineColor;
            _defaultBoundarySettings.DrawsFill = NMPreferences.Instance.BoundaryDefaultDrawsFill;
            _defaultBoundarySettings.DrawsLine = NMPreferences.Instance.BoundaryDefaultDrawsLine;

            // Every setter above marked the document dirty and recorded undo actions; clearing
            // both leaves a fresh document clean with nothing to undo.
            IsDirty = false;
            UndoManager.Clear();
        }

        #endregion

        #region Maps and resources

        /// <summary>
        /// Created on first access with duplicates refused and with hooks that mark the document
        /// dirty, validate incoming maps, and attach or detach each map's Document link and dirty
        /// forwarding.
        /// </summary>
        public NMList<NMMap> Maps
        {
            get
            {
                if (_maps == null)
                {
                    _maps = new CommonDataObjectCollection<NMMap>(this);
                    _maps.AllowDuplicates = false;
                    _maps.ListChanging += _list_Changing;
                    _maps.ItemAdding += _maps_ItemAdding;
                    _maps.ItemAdded += _maps_ItemAdded;
                    _maps.ItemRemoved += _maps_ItemRemoved;
                }
                return _maps;
            }
        }

        /// <summary>
        /// Shared ListChanging handler for the maps, resources, keywords and outline format lists:
        /// any change to them makes the document dirty.
        /// </summary>
        private void _list_Changing(object sender, EventArgs e)
        {
            IsDirty = true;
        }

        /// <summary>
        /// Rejects a null map with ArgumentNullException and a map whose Document is already set
        /// with ArgumentException, so a map must leave its current document, which resets its
        /// Document to null, before it can join this one.
        /// </summary>
        private void _maps_ItemAdding(object sender, NMList<NMMap>.ItemAddEventArgs e)
        {
            if (e.Value == null)
            {
                throw new ArgumentNullException();
            }
            if (e.Value.Document != null)
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Detaches a removed map by clearing its Document link and stopping the forwarding of its
        /// dirty changes; a null value is ignored.
        /// </summary>
        private void _maps_ItemRemoved(object sender, GenericEventArgs<NMMap> e)
        {
            if (e.Value == null)
            {
                return;
            }
            e.Value.Document = null;
            e.Value.IsDirtyChanged -= child_IsDirtyChanged;
        }

        /// <summary>
        /// Attaches an added map to this document and forwards its dirty changes; paired with
        /// _maps_ItemRemoved so the subscriptions stay balanced.
        /// </summary>
        private void _maps_ItemAdded(object sender, GenericEventArgs<NMMap> e)
        {
            if (e.Value == null)
            {
                return;
            }
            e.Value.Document = this;
            e.Value.IsDirtyChanged += child_IsDirtyChanged;
        }

        /// <summary>
        /// Localized display name, the same for every document.
        /// </summary>
        public string FriendlyName
        {
            get { return MsgStr.Document; }
        }

        /// <summary>
        /// Maps with their own outline formats keep their numbering; only maps whose own
        /// OutlineFormatSettings list is empty, and so follow the document's formats, have
        /// RefreshOutlineNumbers called on each child of their root.
        /// </summary>
        private void _outlineFormatSettings_ListChanged(object sender, EventArgs e)
        {
            foreach (NMMap map in Maps)
            {
                if (map.OutlineFormatSettings.Count == 0)
                {
                    foreach (NMMapBranch branch in map.Root.Children)
                    {
                        branch.RefreshOutlineNumbers();
                    }
                }
            }
        }

        /// <summary>
        /// Hands the resource provider the names still referenced, as yielded by ResourcesInUse, so
        /// it can clean up against that list; Save(Stream) calls this before packaging.
        /// </summary>
        private void CleanUpResources()
        {
            ResourceProvider.CleanUp(ResourcesInUse);
        }

        /// <summary>
        /// Plain field with no undo step, dirty marking or change event.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Adapter from the typed bool change events subscribed in the constructor to
        /// OnViewSettingsChanged; the new value itself is not used.
        /// </summary>
        private void NMMapsDoc_ViewSettingChanged(object sender, GenericEventArgs<bool> e)
        {
            OnViewSettingsChanged();
        }

        public event EventHandler ViewSettingsChanged;

        /// <summary>
        /// Notifies each map through DocumentViewSettingsChangedHandler first and only then raises
        /// ViewSettingsChanged, so external listeners see maps that have already reacted.
        /// </summary>
        protected virtual void OnViewSettingsChanged()
        {
            foreach (NMMap map in Maps)
            {
                map.DocumentViewSettingsChangedHandler(this, EventArgs.Empty);
            }
            if (ViewSettingsChanged != null)
            {
                ViewSettingsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Re-raises the background settings' change with this document as sender and the original
        /// event arguments.
        /// </summary>
        private void _backgroundSettings_BackgroundSettingsChanged(object sender, EventArgs e)
        {
            if (BackgroundSettingsChanged != null)
            {
                BackgroundSettingsChanged(this, e);
            }
        }

        /// <summary>
        /// Stops forwarding dirty changes of a removed resource; the UndoTarget assigned when it
        /// was added is left unchanged.
        /// </summary>
        private void _resources_ItemRemoved(object sender, GenericEventArgs<NMResource> e)
        {
            e.Value.IsDirtyChanged -= child_IsDirtyChanged;
        }

        /// <summary>
        /// Each added resource gets this document as UndoTarget and pushes its dirtiness up through
        /// child_IsDirtyChanged.
        /// </summary>
        private void _resources_ItemAdded(object sender, GenericEventArgs<NMResource> e)
        {
            e.Value.UndoTarget = this;
            e.Value.IsDirtyChanged += child_IsDirtyChanged;
        }

        /// <summary>
        /// Forwards only a child becoming dirty; a child turning clean never clears the document,
        /// which may still have other dirty parts.
        /// </summary>
        private void child_IsDirtyChanged(object sender, GenericEventArgs<bool> e)
        {
            if (e.Value)
            {
                IsDirty = e.Value;
            }
        }

        /// <summary>
        /// True only for an untouched single-map document: it must be clean, hold exactly one map,
        /// and that map must itself report IsDefault. Two maps, or any edit, make it false.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                if (IsDirty)
                {
                    return false;
                }
                if (Maps.Count != 1)
                {
                    return false;
                }
                return Maps[0].IsDefault;
            }
        }

        /// <summary>
        /// Dirty if any resource or any map is dirty, checked in that order, and otherwise the
        /// document's own flag kept by the base class.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                foreach (NMResource resource in Resources)
                {
                    if (resource.IsDirty)
                    {
                        return true;
                    }
                }
                foreach (NMMap map in Maps)
                {
                    if (map.IsDirty)
                    {
                        return true;
                    }
                }
                return base.IsDirty;
            }
            // Setting false cleans every resource and every map and then the document's own flag,
            // all in one undo group. Setting true only sets the document's own flag and leaves the
            // children as they are.
            set
            {
                // Compares against the combined getter: with a dirty map the document already
                // reads true, so setting true returns here without touching the base flag.
                if (Equals(IsDirty, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this))
                {
                    if (!value)
                    {
                        foreach (NMResource resource in Resources)
                        {
                            resource.IsDirty = false;
                        }
                        foreach (NMMap map in Maps)
                        {
                            map.IsDirty = false;
                        }
                    }
                    base.IsDirty = value;
                }
            }
        }

        /// <summary>
        /// Never returns null: a missing manager, for example after assigning null, is replaced by
        /// a new empty one on the next read.
        /// </summary>
        public override UndoManager UndoManager
        {
            get
            {
                if (_undoManager == null)
                {
                    _undoManager = new UndoManager();
                }
                return _undoManager;
            }
            set { _undoManager = value; }
        }

        /// <summary>
        /// Resource collection created in the constructor, where duplicates are refused and the
        /// change hooks are attached.
        /// </summary>
        public NMList<NMResource> Resources
        {
            get { return _resources; }
        }

        #endregion

        #region Screenwriting lookups

        /// <summary>
        /// Returns, in map and branch order, every scene name that starts with the prefix, using
        /// the default culture-sensitive StartsWith. A name listed by several branches appears once
        /// per branch; an empty prefix returns all scenes, and a null prefix makes StartsWith
        /// throw.
        /// </summary>
        public string[] GetFilteredScenes(string startsWith)
        {
            List<string> scenes = new List<string>();
            foreach (string scene in AllScenes())
            {
                if (scene.StartsWith(startsWith))
                {
                    scenes.Add(scene);
                }
            }
            return scenes.ToArray();
        }

        /// <summary>
        /// Lazily walks every branch of every map and yields each screenwriter scene name as found,
        /// without removing duplicates; nothing is gathered until the sequence is enumerated.
        /// </summary>
        public IEnumerable<string> AllScenes()
        {
            foreach (NMMap map in Maps)
            {
                foreach (NMMapBranch branch in map.AllBranches())
                {
                    foreach (string scene in branch.ScreenwriterScenes)
                    {
                        yield return scene;
                    }
                }
            }
        }

        /// <summary>
        /// Same walk as AllScenes, yielding screenwriter character names instead, duplicates
        /// included.
        /// </summary>
        public IEnumerable<string> AllCharacters()
        {
            foreach (NMMap map in Maps)
            {
                foreach (NMMapBranch branch in map.AllBranches())
                {
                    foreach (string character in branch.ScreenwriterCharacters)
                    {
                        yield return character;
                    }
                }
            }
        }

        /// <summary>
        /// Same filtering as GetFilteredScenes applied to AllCharacters: culture-sensitive prefix
        /// match, one entry per occurrence, and a null prefix throws.
        /// </summary>
        public string[] GetScreenwritingCharacters(string startsWith)
        {
            List<string> characters = new List<string>();
            foreach (string character in AllCharacters())
            {
                if (character.StartsWith(startsWith))
                {
                    characters.Add(character);
                }
            }
            return characters.ToArray();
        }

        #endregion

        #region Disposal

        /// <summary>
        /// Disposes the base object first and then the package, if one is set.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (Package != null)
            {
                Package.Dispose();
            }
        }

        /// <summary>
        /// Explicit IDisposable implementation: called through an IDisposable reference it disposes
        /// only ResourceProvider, which is the Package object, and does not run the public Dispose
        /// or base.Dispose.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (ResourceProvider != null)
            {
                ResourceProvider.Dispose();
            }
        }

        #endregion

        #region Graphic classes

        /// <summary>
        /// Unlike most settings here, changing it records no undo step and does not mark the
        /// document dirty; it only raises GraphicClassIdentifierChanged.
        /// </summary>
        public virtual GRAPHIC_CLASS GraphicClassIdentifier
        {
            get { return _graphicClassIdentifier; }
            set
            {
                if (Equals(_graphicClassIdentifier, value))
                {
                    return;
                }
                _graphicClassIdentifier = value;
                OnGraphicClassIdentifierChanged(new GenericEventArgs<GRAPHIC_CLASS>(value));
            }
        }

        protected virtual void OnGraphicClassIdentifierChanged(GenericEventArgs<GRAPHIC_CLASS> e)
        {
            if (GraphicClassIdentifierChanged != null)
            {
                GraphicClassIdentifierChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<GRAPHIC_CLASS>> GraphicClassIdentifierChanged;

        /// <summary>
        /// Behaves like GraphicClassIdentifier: no undo step and no dirty marking, only the change
        /// event.
        /// </summary>
        public virtual GRAPHIC_CLASS AttachedGraphicClassIdentifier
        {
            get { return _attachedGraphicClassIdentifier; }
            set
            {
                if (Equals(_attachedGraphicClassIdentifier, value))
                {
                    return;
                }
                _attachedGraphicClassIdentifier = value;
                OnAttachedGraphicClassIdentifierChanged(new GenericEventArgs<GRAPHIC_CLASS>(value));
            }
        }

        protected virtual void OnAttachedGraphicClassIdentifierChanged(GenericEventArgs<GRAPHIC_CLASS> e)
        {
            if (AttachedGraphicClassIdentifierChanged != null)
            {
                AttachedGraphicClassIdentifierChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<GRAPHIC_CLASS>> AttachedGraphicClassIdentifierChanged;

        #endregion

        #region Indicator colors

        /// <summary>
        /// Each of these indicator colour methods returns a fixed opaque colour (alpha 255) that
        /// does not depend on the document's state.
        /// </summary>
        public Color HyperlinkFileImageDefaultColor()
        {
            return Color.FromArgb(255, 201, 226, 241);
        }

        public Color HyperlinkURLImageDefaultColor()
        {
            return Color.FromArgb(255, 232, 229, 168);
        }

        public Color HyperlinkNMFileImageDefaultColor()
        {
            return Color.FromArgb(255, 201, 246, 221);
        }

        public Color HyperlinkNMURLImageDefaultColor()
        {
            return Color.FromArgb(255, 201, 241, 215);
        }

        public Color HyperlinkMailImageDefaultColor()
        {
            return Color.FromArgb(255, 232, 203, 255);
        }

        public Color HasScreenwriterTextImageDefaultColor()
        {
            return Color.FromArgb(255, 255, 164, 196);
        }

        public Color HasTextImageDefaultColor()
        {
            return Color.FromArgb(255, 165, 202, 255);
        }

        public Color BranchHiddenLevelImageDefaultColor()
        {
            return Color.FromArgb(255, 255, 212, 247);
        }

        public Color BranchHiddenManualImageDefaultColor()
        {
            return Color.FromArgb(255, 195, 217, 255);
        }

        public Color BranchHideImageDefaultColor()
        {
            return Color.White;
        }

        #endregion

        #region Resources in use

        /// <summary>
        /// Lazily yields the background image file name, when set and non-empty, followed by every
        /// name each map reports; duplicates are not removed and the map names are passed on
        /// unfiltered.
        /// </summary>
        public override IEnumerable<string> ResourcesInUse
        {
            get
            {
                if (BackgroundSettings != null && !string.IsNullOrEmpty(BackgroundSettings.ImageFilename))
                {
                    yield return BackgroundSettings.ImageFilename;
                }
                foreach (NMMap map in Maps)
                {
                    foreach (string resourceName in map.ResourcesInUse)
                    {
                        yield return resourceName;
                    }
                }
            }
        }

        /// <summary>
        /// If the background image has the old name it is renamed and the method returns, so maps
        /// are only searched when the background did not match; otherwise every map gets the rename
        /// request. Passing null as newName is how CheckResourcesConsistency drops a reference.
        /// </summary>
        public override void RenameResource(string oldName, string newName)
        {
            if (BackgroundSettings != null && BackgroundSettings.ImageFilename == oldName)
            {
                BackgroundSettings.ImageFilename = newName;
                return;
            }
            foreach (NMMap map in Maps)
            {
                map.RenameResource(oldName, newName);
            }
        }

        #endregion

        #region Default document

        /// <summary>
        /// Builds a new document with map printing enabled and one default map, then clears the
        /// dirty flag and undo history, so adding that map cannot be undone and the result counts
        /// as IsDefault.
        /// </summary>
        public static NMMapsDoc CreateDefaultDocument()
        {
            NMMapsDoc doc = new NMMapsDoc();
            // Set before AddDefaultMap, which sizes the canvas from the print settings through
            // DefaultCanvasSize.
            doc.PrintSetupDictionary.PrintMap = true;
            doc.AddDefaultMap();
            doc.IsDirty = false;
            doc.UndoManager.Clear();
            return doc;
        }

        /// <summary>
        /// Creates a map sized to the printable page with a rectangle root branch whose text is
        /// MsgStr.MindMap_Title, centred on the canvas, and adds it inside one undo group so the
        /// addition undoes as a single step.
        /// </summary>
        public NMMap AddDefaultMap()
        {
            NMMap map = new NMMap();
            map.CanvasSize = DefaultCanvasSize;
            NMMapBranch root = new NMMapBranch(new NMRectangle());
            root.EnclosedTextArea.Text.Text.Append(MsgStr.MindMap_Title);
            root.InitializeText(0);
            // Centres the root: each coordinate is half the canvas minus half the branch. A 612 by
            // 792 canvas and a 100 by 40 branch give the location (256, 376).
            root.BranchLocation = new PointF(map.CanvasSize.Width / 2f - root.BranchSize.Width / 2f, map.CanvasSize.Height / 2f - root.BranchSize.Height / 2f);
            map.Root = root;
            // Flagged default here and again after Maps.Add and UpdateCanvas, so the flag holds at
            // the end even if either of those calls changed it.
            map.IsDefault = true;
            using (UndoManager.BeginGroup(this, MsgStr.Map))
            {
                Maps.Add(map);
                map.UpdateCanvas();
                map.IsDefault = true;
            }
            return map;
        }

        /// <summary>
        /// Printable area scaled by 72/100 on each side, the factor that turns hundredths of an
        /// inch into points; an 850 by 1100 area gives a 612 by 792 canvas.
        /// </summary>
        public SizeF DefaultCanvasSize
        {
            get
            {
                Size printableArea = PrintSetupDictionary.MapPrintableArea;
                return new SizeF(printableArea.Width * 72f / 100f, printableArea.Height * 72f / 100f);
            }
        }

        public SizeF GetPageSize()
        {
            return GetPageSize(PrintSetupDictionary);
        }

        /// <summary>
        /// Same conversion as DefaultCanvasSize for any print dictionary; the instance overload
        /// passes this document's dictionary.
        /// </summary>
        public static SizeF GetPageSize(PrintDictionary pd)
        {
            Size printableArea = pd.MapPrintableArea;
            return new SizeF(printableArea.Width * 72f / 100f, printableArea.Height * 72f / 100f);
        }

        #endregion

        #region Text export

        /// <summary>
        /// Creates a fresh text document and fills it through AppendTextDocument.
        /// </summary>
        public PowerGui.Text.Document ToTextDocument(TextExportOption o)
        {
            PowerGui.Text.Document doc = new PowerGui.Text.Document();
            AppendTextDocument(o, doc);
            return doc;
        }

        /// <summary>
        /// Appends each map in order followed by two newlines, including after the last map; with
        /// no maps the text document is left unchanged.
        /// </summary>
        public void AppendTextDocument(TextExportOption o, PowerGui.Text.Document doc)
        {
            foreach (NMMap map in Maps)
            {
                map.AppendTextDocument(o, doc);
                doc.Append("\n\n");
            }
        }

        #endregion

        #region Print setup and layout

        /// <summary>
        /// Created on first read from the preference dictionary with this document attached; its
        /// Updated event then refreshes every map's canvas through OnPrintSetupDictionaryUpdated.
        /// </summary>
        public PrintDictionary PrintSetupDictionary
        {
            get
            {
                if (_printDictionary == null)
                {
                    _printDictionary = new PrintDictionary(NMPreferences.Instance.PrintSetupDictionary, this);
                    _printDictionary.Updated += (sender, e) => OnPrintSetupDictionaryUpdated();
                }
                return _printDictionary;
            }
        }

        /// <summary>
        /// Recomputes every map's canvas and then raises PrintSetupDictionaryUpdated, all inside
        /// one undo group so the canvas changes undo together.
        /// </summary>
        private void OnPrintSetupDictionaryUpdated()
        {
            using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "PrintDictionary")))
            {
                foreach (NMMap map in Maps)
                {
                    map.UpdateCanvas();
                }
                if (PrintSetupDictionaryUpdated != null)
                {
                    PrintSetupDictionaryUpdated(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler PrintSetupDictionaryUpdated;

        /// <summary>
        /// Returns the document's own engine when one is set, otherwise the preference engine;
        /// assigning null returns the document to that fallback.
        /// </summary>
        public NMLayoutEngine LayoutEngine
        {
            get
            {
                if (_layoutEngine != null)
                {
                    return _layoutEngine;
                }
                return NMPreferences.Instance.LayoutEngine;
            }
            set
            {
                // Compares with the stored field, not the getter, so assigning the preference
                // engine explicitly while the field is null still stores it and relayouts.
                if (ReferenceEquals(_layoutEngine, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, MsgStr.Layouting))
                {
                    NMLayoutEngine oldValue = _layoutEngine;
                    _layoutEngine = value;
                    // The undo action assigns the old field value, possibly null, back through
                    // this setter, which relayouts again; this setter does not set IsDirty itself.
                    UndoManager.Add(this, new SimpleAction(() => { LayoutEngine = oldValue; }));
                    Layout();
                }
            }
        }

        /// <summary>
        /// Lays out every map inside one undo group, so a full relayout undoes as one step.
        /// </summary>
        public void Layout()
        {
            using (UndoManager.BeginGroup(this, MsgStr.Layouting))
            {
                foreach (NMMap map in Maps)
                {
                    map.Layout();
                }
            }
        }

        #endregion

        #region Screenwriting settings

        /// <summary>
        /// Undoable setting pattern shared by most settings in this class. An unchanged value
        /// returns at once, so nothing is recorded or raised. Otherwise, inside one undo group
        /// named through MsgStr.ChangeX with the property name, the document is marked dirty, an
        /// action that assigns the old value back through this same setter is recorded, the field
        /// is stored and the change event is raised, so undoing raises the event again.
        /// </summary>
        public virtual bool IsSwDialogueBOPage
        {
            get { return _isSwDialogueBOPage; }
            set
            {
                if (Equals(_isSwDialogueBOPage, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "IsSwDialogueBOPage")))
                {
                    IsDirty = true;
                    bool oldValue = _isSwDialogueBOPage;
                    UndoManager.Add(this, new SimpleAction(() => { IsSwDialogueBOPage = oldValue; }));
                    _isSwDialogueBOPage = value;
                    OnIsSwDialogueBOPageChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        /// <summary>
        /// Protected virtual hook, so a subclass can react to the change before or instead of
        /// raising the event.
        /// </summary>
        protected virtual void OnIsSwDialogueBOPageChanged(GenericEventArgs<bool> e)
        {
            if (IsSwDialogueBOPageChanged != null)
            {
                IsSwDialogueBOPageChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> IsSwDialogueBOPageChanged;

        /// <summary>
        /// Same undoable pattern as IsSwDialogueBOPage; Equals compares string contents, so
        /// assigning an equal string is a no-op, and null is accepted like any other value.
        /// </summary>
        public virtual string SwDialogueBOPageText
        {
            get { return _swDialogueBOPageText; }
            set
            {
                if (Equals(_swDialogueBOPageText, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "SwDialogueBOPageText")))
                {
                    IsDirty = true;
                    string oldValue = _swDialogueBOPageText;
                    UndoManager.Add(this, new SimpleAction(() => { SwDialogueBOPageText = oldValue; }));
                    _swDialogueBOPageText = value;
                    OnSwDialogueBOPageTextChanged(new GenericEventArgs<string>(value));
                }
            }
        }

        protected virtual void OnSwDialogueBOPageTextChanged(GenericEventArgs<string> e)
        {
            if (SwDialogueBOPageTextChanged != null)
            {
                SwDialogueBOPageTextChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<string>> SwDialogueBOPageTextChanged;

        /// <summary>
        /// Same undoable pattern; the change event carries only the new value.
        /// </summary>
        public virtual bool IsSwDialogueTONPage
        {
            get { return _isSwDialogueTONPage; }
            set
            {
                if (Equals(_isSwDialogueTONPage, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "IsSwDialogueTONPage")))
                {
                    IsDirty = true;
                    bool oldValue = _isSwDialogueTONPage;
                    UndoManager.Add(this, new SimpleAction(() => { IsSwDialogueTONPage = oldValue; }));
                    _isSwDialogueTONPage = value;
                    OnIsSwDialogueTONPageChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnIsSwDialogueTONPageChanged(GenericEventArgs<bool> e)
        {
            if (IsSwDialogueTONPageChanged != null)
            {
                IsSwDialogueTONPageChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> IsSwDialogueTONPageChanged;

        /// <summary>
        /// Same undoable pattern for the matching text; an equal string is ignored.
        /// </summary>
        public virtual string SwDialogueTONPageText
        {
            get { return _swDialogueTONPageText; }
            set
            {
                if (Equals(_swDialogueTONPageText, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "SwDialogueTONPageText")))
                {
                    IsDirty = true;
                    string oldValue = _swDialogueTONPageText;
                    UndoManager.Add(this, new SimpleAction(() => { SwDialogueTONPageText = oldValue; }));
                    _swDialogueTONPageText = value;
                    OnSwDialogueTONPageTextChanged(new GenericEventArgs<string>(value));
                }
            }
        }

        protected virtual void OnSwDialogueTONPageTextChanged(GenericEventArgs<string> e)
        {
            if (SwDialogueTONPageTextChanged != null)
            {
                SwDialogueTONPageTextChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<string>> SwDialogueTONPageTextChanged;

        /// <summary>
        /// Same undoable pattern for the automatic character option.
        /// </summary>
        public virtual bool IsSwDialogueAutoChar
        {
            get { return _isSwDialogueAutoChar; }
            set
            {
                if (Equals(_isSwDialogueAutoChar, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "IsSwDialogueAutoChar")))
                {
                    IsDirty = true;
                    bool oldValue = _isSwDialogueAutoChar;
                    UndoManager.Add(this, new SimpleAction(() => { IsSwDialogueAutoChar = oldValue; }));
                    _isSwDialogueAutoChar = value;
                    OnIsSwDialogueAutoCharChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnIsSwDialogueAutoCharChanged(GenericEventArgs<bool> e)
        {
            if (IsSwDialogueAutoCharChanged != null)
            {
                IsSwDialogueAutoCharChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> IsSwDialogueAutoCharChanged;

        /// <summary>
        /// Scene counterpart of IsSwDialogueBOPage, with the same undoable pattern.
        /// </summary>
        public virtual bool IsSwSceneBOPage
        {
            get { return _isSwSceneBOPage; }
            set
            {
                if (Equals(_isSwSceneBOPage, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "IsSwSceneBOPage")))
                {
                    IsDirty = true;
                    bool oldValue = _isSwSceneBOPage;
                    UndoManager.Add(this, new SimpleAction(() => { IsSwSceneBOPage = oldValue; }));
                    _isSwSceneBOPage = value;
                    OnIsSwSceneBOPageChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnIsSwSceneBOPageChanged(GenericEventArgs<bool> e)
        {
            if (IsSwSceneBOPageChanged != null)
            {
                IsSwSceneBOPageChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> IsSwSceneBOPageChanged;

        /// <summary>
        /// Scene counterpart of SwDialogueBOPageText; an equal string is ignored.
        /// </summary>
        public virtual string SwSceneBOPageText
        {
            get { return _swSceneBOPageText; }
            set
            {
                if (Equals(_swSceneBOPageText, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "SwSceneBOPageText")))
                {
                    IsDirty = true;
                    string oldValue = _swSceneBOPageText;
                    UndoManager.Add(this, new SimpleAction(() => { SwSceneBOPageText = oldValue; }));
                    _swSceneBOPageText = value;
                    OnSwSceneBOPageTextChanged(new GenericEventArgs<string>(value));
                }
            }
        }

        protected virtual void OnSwSceneBOPageTextChanged(GenericEventArgs<string> e)
        {
            if (SwSceneBOPageTextChanged != null)
            {
                SwSceneBOPageTextChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<string>> SwSceneBOPageTextChanged;

        /// <summary>
        /// Scene counterpart of IsSwDialogueTONPage, with the same undoable pattern.
        /// </summary>
        public virtual bool IsSwSceneTONPage
        {
            get { return _isSwSceneTONPage; }
            set
            {
                if (Equals(_isSwSceneTONPage, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "IsSwSceneTONPage")))
                {
                    IsDirty = true;
                    bool oldValue = _isSwSceneTONPage;
                    UndoManager.Add(this, new SimpleAction(() => { IsSwSceneTONPage = oldValue; }));
                    _isSwSceneTONPage = value;
                    OnIsSwSceneTONPageChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnIsSwSceneTONPageChanged(GenericEventArgs<bool> e)
        {
            if (IsSwSceneTONPageChanged != null)
            {
                IsSwSceneTONPageChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> IsSwSceneTONPageChanged;

        /// <summary>
        /// Scene counterpart of SwDialogueTONPageText; an equal string is ignored.
        /// </summary>
        public virtual string SwSceneTONPageText
        {
            get { return _swSceneTONPageText; }
            set
            {
                if (Equals(_swSceneTONPageText, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "SwSceneTONPageText")))
                {
                    IsDirty = true;
                    string oldValue = _swSceneTONPageText;
                    UndoManager.Add(this, new SimpleAction(() => { SwSceneTONPageText = oldValue; }));
                    _swSceneTONPageText = value;
                    OnSwSceneTONPageTextChanged(new GenericEventArgs<string>(value));
                }
            }
        }

        protected virtual void OnSwSceneTONPageTextChanged(GenericEventArgs<string> e)
        {
            if (SwSceneTONPageTextChanged != null)
            {
                SwSceneTONPageTextChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<string>> SwSceneTONPageTextChanged;

        /// <summary>
        /// Same undoable pattern; the last of the screenwriting options read and written by the two
        /// helpers below.
        /// </summary>
        public virtual bool IsSceneContNoSwitch
        {
            get { return _isSceneContNoSwitch; }
            set
            {
                if (Equals(_isSceneContNoSwitch, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "IsSceneContNoSwitch")))
                {
                    IsDirty = true;
                    bool oldValue = _isSceneContNoSwitch;
                    UndoManager.Add(this, new SimpleAction(() => { IsSceneContNoSwitch = oldValue; }));
                    _isSceneContNoSwitch = value;
                    OnIsSceneContNoSwitchChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnIsSceneContNoSwitchChanged(GenericEventArgs<bool> e)
        {
            if (IsSceneContNoSwitchChanged != null)
            {
                IsSceneContNoSwitchChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> IsSceneContNoSwitchChanged;

        /// <summary>
        /// Applies each screenwriting element found under the root; a missing element leaves the
        /// current value, which for a new document is the preference value set in the constructor.
        /// Each assignment goes through the undoable setter, and ReadXml clears the resulting undo
        /// steps and dirty flag afterwards.
        /// </summary>
        private void ReadScreenWritingDataFromXml(XPathNavigator navigator)
        {
            XPathNavigator node = navigator.SelectSingleNode("/NMMapsDoc/isSwDialogueBOPage");
            if (node != null)
            {
                IsSwDialogueBOPage = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/swDialogueBOPageText");
            if (node != null)
            {
                // Text settings take the element's text content as is, including an empty string.
                SwDialogueBOPageText = node.Value;
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/isSwDialogueTONPage");
            if (node != null)
            {
                IsSwDialogueTONPage = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/swDialogueTONPageText");
            if (node != null)
            {
                SwDialogueTONPageText = node.Value;
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/isSwDialogueAutoChar");
            if (node != null)
            {
                IsSwDialogueAutoChar = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/isSwSceneBOPage");
            if (node != null)
            {
                IsSwSceneBOPage = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/swSceneBOPageText");
            if (node != null)
            {
                SwSceneBOPageText = node.Value;
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/isSwSceneTONPage");
            if (node != null)
            {
                IsSwSceneTONPage = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/swSceneTONPageText");
            if (node != null)
            {
                SwSceneTONPageText = node.Value;
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/isSceneContNoSwitch");
            if (node != null)
            {
                IsSceneContNoSwitch = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
        }

        /// <summary>
        /// Writes all ten screenwriting elements unconditionally, under the names that
        /// ReadScreenWritingDataFromXml looks for.
        /// </summary>
        private void WriteScreenWritingDataToXml(XmlWriter writer)
        {
            NMXmlHelper.WriteBoolean(writer, "isSwDialogueBOPage", IsSwDialogueBOPage);
            NMXmlHelper.WriteString(writer, "swDialogueBOPageText", SwDialogueBOPageText);
            NMXmlHelper.WriteBoolean(writer, "isSwDialogueTONPage", IsSwDialogueTONPage);
            NMXmlHelper.WriteString(writer, "swDialogueTONPageText", SwDialogueTONPageText);
            NMXmlHelper.WriteBoolean(writer, "isSwDialogueAutoChar", IsSwDialogueAutoChar);
            NMXmlHelper.WriteBoolean(writer, "isSwSceneBOPage", IsSwSceneBOPage);
            NMXmlHelper.WriteString(writer, "swSceneBOPageText", SwSceneBOPageText);
            NMXmlHelper.WriteBoolean(writer, "isSwSceneTONPage", IsSwSceneTONPage);
            NMXmlHelper.WriteString(writer, "swSceneTONPageText", SwSceneTONPageText);
            NMXmlHelper.WriteBoolean(writer, "isSceneContNoSwitch", IsSceneContNoSwitch);
        }

        #endregion

        #region Editor information and current map

        /// <summary>
        /// ReadXml fills the parts of this object in place rather than replacing it.
        /// </summary>
        public EditorInformation CreatedWith
        {
            get { return _createdWith; }
            private set { _createdWith = value; }
        }

        /// <summary>
        /// Replaced on each Save(Stream) with the running editor's information; otherwise it comes
        /// from the file.
        /// </summary>
        public EditorInformation LastSavedWith
        {
            get { return _lastSavedWith; }
            private set { _lastSavedWith = value; }
        }

        /// <summary>
        /// Plain field with no undo or dirty marking; set by Save when saveFileName is true, by
        /// Open, and from the filename element when reading.
        /// </summary>
        public string Filename
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        /// <summary>
        /// The getter corrects an index past the end of Maps by one step per read and raises
        /// CurrentMapNumberChanged without undo or dirty marking. With three maps and index 2,
        /// removing one map makes the next read return 1; index 2 with a single map needs two reads
        /// to reach 0, and with no maps an index of 0 reads as -1.
        /// </summary>
        public virtual int CurrentMapNumber
        {
            get
            {
                if (_currentMapNumber >= Maps.Count)
                {
                    _currentMapNumber--;
                    OnCurrentMapNumberChanged(new GenericEventArgs<int>(_currentMapNumber));
                }
                return _currentMapNumber;
            }
            // Private undoable setter reached through SelectMap and XML reading; it marks the
            // document dirty, so selecting another map counts as an edit.
            private set
            {
                if (Equals(_currentMapNumber, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "CurrentMapNumber")))
                {
                    IsDirty = true;
                    int oldValue = _currentMapNumber;
                    UndoManager.Add(this, new SimpleAction(() => { CurrentMapNumber = oldValue; }));
                    _currentMapNumber = value;
                    OnCurrentMapNumberChanged(new GenericEventArgs<int>(value));
                }
            }
        }

        protected virtual void OnCurrentMapNumberChanged(GenericEventArgs<int> e)
        {
            if (CurrentMapNumberChanged != null)
            {
                CurrentMapNumberChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<int>> CurrentMapNumberChanged;

        /// <summary>
        /// Does nothing for a map that is not in this document; otherwise selects it by its
        /// position from IndexOf.
        /// </summary>
        public void SelectMap(NMMap map)
        {
            if (Maps.Contains(map))
            {
                CurrentMapNumber = Maps.IndexOf(map);
            }
        }

        #endregion

        #region View settings

        /// <summary>
        /// Undoable boundary visibility toggle; the constructor routes its change event to
        /// OnViewSettingsChanged, so every map is notified as well.
        /// </summary>
        public virtual bool DisplayingBoundaries
        {
            get { return _displayingBoundaries; }
            set
            {
                if (Equals(_displayingBoundaries, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "DisplayingBoundaries")))
                {
                    IsDirty = true;
                    bool oldValue = _displayingBoundaries;
                    UndoManager.Add(this, new SimpleAction(() => { DisplayingBoundaries = oldValue; }));
                    _displayingBoundaries = value;
                    OnDisplayingBoundariesChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnDisplayingBoundariesChanged(GenericEventArgs<bool> e)
        {
            if (DisplayingBoundariesChanged != null)
            {
                DisplayingBoundariesChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> DisplayingBoundariesChanged;

        /// <summary>
        /// Document-wide outline formats; maps with an empty list of their own follow these, and
        /// edits renumber those maps through _outlineFormatSettings_ListChanged.
        /// </summary>
        public UndoAbleList<OutlineFormat> OutlineFormatSettings
        {
            get
            {
                if (_outlineFormatSettings == null)
                {
                    _outlineFormatSettings = new UndoAbleList<OutlineFormat>(this);
                }
                return _outlineFormatSettings;
            }
        }

        /// <summary>
        /// Undoable; Equals uses Font's own equality, so an equal font is ignored. The event
        /// carries the old and new font and is raised as a routed event under
        /// OutlineFontChangedEvent.
        /// </summary>
        public virtual Font OutlineFont
        {
            get { return _outlineFont; }
            set
            {
                if (Equals(_outlineFont, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "OutlineFont")))
                {
                    IsDirty = true;
                    Font oldValue = _outlineFont;
                    UndoManager.Add(this, new SimpleAction(() => { OutlineFont = oldValue; }));
                    _outlineFont = value;
                    OnOutlineFontChanged(new GenericRoutedOldNewValueEventArgs<Font>(oldValue, value));
                }
            }
        }

        protected virtual void OnOutlineFontChanged(GenericRoutedOldNewValueEventArgs<Font> e)
        {
            base.RaiseEvent(OutlineFontChangedEvent, e);
        }

        public event EventHandler<GenericRoutedOldNewValueEventArgs<Font>> OutlineFontChanged
        {
            add { base.AddHandler(OutlineFontChangedEvent, value); }
            remove { base.RemoveHandler(OutlineFontChangedEvent, value); }
        }

        /// <summary>
        /// Undoable switch for a document-wide maximum text width. Turning it on resizes the
        /// enclosed text areas only of maps whose own TextMaxWidthSet inherits from the document;
        /// turning it off resizes nothing here.
        /// </summary>
        public virtual bool TextMaxWidthSet
        {
            get { return _textMaxWidthSet; }
            set
            {
                if (Equals(_textMaxWidthSet, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "TextMaxWidthSet")))
                {
                    IsDirty = true;
                    bool oldValue = _textMaxWidthSet;
                    UndoManager.Add(this, new SimpleAction(() => { TextMaxWidthSet = oldValue; }));
                    _textMaxWidthSet = value;
                    OnTextMaxWidthSetChanged(new GenericEventArgs<bool>(value));
                    // The resize runs inside the same undo group as the flag change, so both undo
                    // together.
                    if (_textMaxWidthSet)
                    {
                        foreach (NMMap map in Maps)
                        {
                            if (map.TextMaxWidthSet.Inherits)
                            {
                                map.ResizeAllEnclosedTextAreas();
                            }
                        }
                    }
                }
            }
        }

        protected virtual void OnTextMaxWidthSetChanged(GenericEventArgs<bool> e)
        {
            if (TextMaxWidthSetChanged != null)
            {
                TextMaxWidthSetChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> TextMaxWidthSetChanged;

        /// <summary>
        /// Undoable width value. When the limit is on, every map resizes its text areas, not only
        /// the inheriting ones; when it is off the value is just stored.
        /// </summary>
        public virtual float TextMaxWidth
        {
            get { return _textMaxWidth; }
            set
            {
                if (Equals(_textMaxWidth, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "TextMaxWidth")))
                {
                    IsDirty = true;
                    float oldValue = _textMaxWidth;
                    UndoManager.Add(this, new SimpleAction(() => { TextMaxWidth = oldValue; }));
                    _textMaxWidth = value;
                    OnTextMaxWidthChanged(new GenericEventArgs<float>(value));
                    // Reads the property rather than the field, so a subclass overriding
                    // TextMaxWidthSet decides whether resizing happens.
                    if (TextMaxWidthSet)
                    {
                        foreach (NMMap map in Maps)
                        {
                            map.ResizeAllEnclosedTextAreas();
                        }
                    }
                }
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
        /// No setter: the dictionary's entries are filled by FillDictionaryFromNSDictionaryNode
        /// when reading and serialized as a dictionary element when writing.
        /// </summary>
        public DictionaryBase<string, string> HtmlSetupDictionary
        {
            get { return _htmlSetupDictionary; }
        }

        /// <summary>
        /// Undoable spell-check flag; unlike the display toggles it is not routed to
        /// OnViewSettingsChanged.
        /// </summary>
        public virtual bool ContinuousSpellCheck
        {
            get { return _continuousSpellCheck; }
            set
            {
                if (Equals(_continuousSpellCheck, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "ContinuousSpellCheck")))
                {
                    IsDirty = true;
                    bool oldValue = _continuousSpellCheck;
                    UndoManager.Add(this, new SimpleAction(() => { ContinuousSpellCheck = oldValue; }));
                    _continuousSpellCheck = value;
                    OnContinuousSpellCheckChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnContinuousSpellCheckChanged(GenericEventArgs<bool> e)
        {
            if (ContinuousSpellCheckChanged != null)
            {
                ContinuousSpellCheckChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> ContinuousSpellCheckChanged;

        /// <summary>
        /// Undoable; the constructor routes its change event to OnViewSettingsChanged, so maps hear
        /// of it before external listeners.
        /// </summary>
        public virtual bool ShowingLinks
        {
            get { return _showingLinks; }
            set
            {
                if (Equals(_showingLinks, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "ShowingLinks")))
                {
                    IsDirty = true;
                    bool oldValue = _showingLinks;
                    UndoManager.Add(this, new SimpleAction(() => { ShowingLinks = oldValue; }));
                    _showingLinks = value;
                    OnShowingLinksChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnShowingLinksChanged(GenericEventArgs<bool> e)
        {
            if (ShowingLinksChanged != null)
            {
                ShowingLinksChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> ShowingLinksChanged;

        /// <summary>
        /// Undoable; also routed to OnViewSettingsChanged by the constructor.
        /// </summary>
        public virtual bool ShowingAttachedGraphics
        {
            get { return _showingAttachedGraphics; }
            set
            {
                if (Equals(_showingAttachedGraphics, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "ShowingAttachedGraphics")))
                {
                    IsDirty = true;
                    bool oldValue = _showingAttachedGraphics;
                    UndoManager.Add(this, new SimpleAction(() => { ShowingAttachedGraphics = oldValue; }));
                    _showingAttachedGraphics = value;
                    OnShowingAttachedGraphicsChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnShowingAttachedGraphicsChanged(GenericEventArgs<bool> e)
        {
            if (ShowingAttachedGraphicsChanged != null)
            {
                ShowingAttachedGraphicsChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> ShowingAttachedGraphicsChanged;

        /// <summary>
        /// Undoable shadow toggle; also routed to OnViewSettingsChanged.
        /// </summary>
        public virtual bool ShowingShadows
        {
            get { return _showingShadows; }
            set
            {
                if (Equals(_showingShadows, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "ShowingShadows")))
                {
                    IsDirty = true;
                    bool oldValue = _showingShadows;
                    UndoManager.Add(this, new SimpleAction(() => { ShowingShadows = oldValue; }));
                    _showingShadows = value;
                    OnShowingShadowsChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnShowingShadowsChanged(GenericEventArgs<bool> e)
        {
            if (ShowingShadowsChanged != null)
            {
                ShowingShadowsChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> ShowingShadowsChanged;

        /// <summary>
        /// Created in the constructor; its own change event is re-raised by this document as
        /// BackgroundSettingsChanged.
        /// </summary>
        public virtual NMBackgroundSettings BackgroundSettings
        {
            get { return _backgroundSettings; }
        }

        public event EventHandler BackgroundSettingsChanged;

        /// <summary>
        /// Undoable; unlike ShowingCollapseSign this flag is not routed to OnViewSettingsChanged,
        /// and its On-method repaints the maps instead.
        /// </summary>
        public virtual bool ShowCollapseSign
        {
            get { return _showCollapseSign; }
            set
            {
                if (Equals(_showCollapseSign, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "ShowCollapseSign")))
                {
                    IsDirty = true;
                    bool oldValue = _showCollapseSign;
                    UndoManager.Add(this, new SimpleAction(() => { ShowCollapseSign = oldValue; }));
                    _showCollapseSign = value;
                    OnShowCollapseSignChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        /// <summary>
        /// Invalidates each map's whole canvas, from the origin to CanvasSize, before raising the
        /// event, so every map redraws.
        /// </summary>
        protected virtual void OnShowCollapseSignChanged(GenericEventArgs<bool> e)
        {
            foreach (NMMap map in Maps)
            {
                map.OnInvalidateArea(new RectangleF(PointF.Empty, map.CanvasSize));
            }
            if (ShowCollapseSignChanged != null)
            {
                ShowCollapseSignChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> ShowCollapseSignChanged;

        /// <summary>
        /// Undoable; one of the view toggles routed to OnViewSettingsChanged.
        /// </summary>
        public virtual bool HideAllCheckboxes
        {
            get { return _hideAllCheckboxes; }
            set
            {
                if (Equals(_hideAllCheckboxes, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "HideAllCheckboxes")))
                {
                    IsDirty = true;
                    bool oldValue = _hideAllCheckboxes;
                    UndoManager.Add(this, new SimpleAction(() => { HideAllCheckboxes = oldValue; }));
                    _hideAllCheckboxes = value;
                    OnHideAllCheckboxesChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnHideAllCheckboxesChanged(GenericEventArgs<bool> e)
        {
            if (HideAllCheckboxesChanged != null)
            {
                HideAllCheckboxesChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> HideAllCheckboxesChanged;

        /// <summary>
        /// Undoable; routed to OnViewSettingsChanged like the other hide toggles.
        /// </summary>
        public virtual bool HidePriorities
        {
            get { return _hidePriorities; }
            set
            {
                if (Equals(_hidePriorities, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "HidePriorities")))
                {
                    IsDirty = true;
                    bool oldValue = _hidePriorities;
                    UndoManager.Add(this, new SimpleAction(() => { HidePriorities = oldValue; }));
                    _hidePriorities = value;
                    OnHidePrioritiesChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnHidePrioritiesChanged(GenericEventArgs<bool> e)
        {
            if (HidePrioritiesChanged != null)
            {
                HidePrioritiesChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> HidePrioritiesChanged;

        /// <summary>
        /// Undoable; routed to OnViewSettingsChanged like the other hide toggles.
        /// </summary>
        public virtual bool HidePercentComplete
        {
            get { return _hidePercentComplete; }
            set
            {
                if (Equals(_hidePercentComplete, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "HidePercentComplete")))
                {
                    IsDirty = true;
                    bool oldValue = _hidePercentComplete;
                    UndoManager.Add(this, new SimpleAction(() => { HidePercentComplete = oldValue; }));
                    _hidePercentComplete = value;
                    OnHidePercentCompleteChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnHidePercentCompleteChanged(GenericEventArgs<bool> e)
        {
            if (HidePercentCompleteChanged != null)
            {
                HidePercentCompleteChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> HidePercentCompleteChanged;

        /// <summary>
        /// Undoable; routed to OnViewSettingsChanged like the other hide toggles.
        /// </summary>
        public virtual bool HideTextIndicators
        {
            get { return _hideTextIndicators; }
            set
            {
                if (Equals(_hideTextIndicators, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "HideTextIndicators")))
                {
                    IsDirty = true;
                    bool oldValue = _hideTextIndicators;
                    UndoManager.Add(this, new SimpleAction(() => { HideTextIndicators = oldValue; }));
                    _hideTextIndicators = value;
                    OnHideTextIndicatorsChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnHideTextIndicatorsChanged(GenericEventArgs<bool> e)
        {
            if (HideTextIndicatorsChanged != null)
            {
                HideTextIndicatorsChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> HideTextIndicatorsChanged;

        /// <summary>
        /// Undoable; routed to OnViewSettingsChanged like the other hide toggles.
        /// </summary>
        public virtual bool HideSWTextIndicators
        {
            get { return _hideSWTextIndicators; }
            set
            {
                if (Equals(_hideSWTextIndicators, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "HideSWTextIndicators")))
                {
                    IsDirty = true;
                    bool oldValue = _hideSWTextIndicators;
                    UndoManager.Add(this, new SimpleAction(() => { HideSWTextIndicators = oldValue; }));
                    _hideSWTextIndicators = value;
                    OnHideSWTextIndicatorsChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnHideSWTextIndicatorsChanged(GenericEventArgs<bool> e)
        {
            if (HideSWTextIndicatorsChanged != null)
            {
                HideSWTextIndicatorsChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> HideSWTextIndicatorsChanged;

        /// <summary>
        /// Undoable; instead of going through OnViewSettingsChanged, each map is told directly
        /// through Document_AutomaticCheckboxesChangedHandler after the event, inside the same undo
        /// group, so the maps' reactions undo together with the flag.
        /// </summary>
        public virtual bool AutomaticCheckBoxes
        {
            get { return _automaticCheckBoxes; }
            set
            {
                if (Equals(_automaticCheckBoxes, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "AutomaticCheckBoxes")))
                {
                    IsDirty = true;
                    bool oldValue = _automaticCheckBoxes;
                    UndoManager.Add(this, new SimpleAction(() => { AutomaticCheckBoxes = oldValue; }));
                    _automaticCheckBoxes = value;
                    OnAutomaticCheckBoxesChanged(new GenericEventArgs<bool>(value));
                    foreach (NMMap map in Maps)
                    {
                        map.Document_AutomaticCheckboxesChangedHandler(value);
                    }
                }
            }
        }

        protected virtual void OnAutomaticCheckBoxesChanged(GenericEventArgs<bool> e)
        {
            if (AutomaticCheckBoxesChanged != null)
            {
                AutomaticCheckBoxesChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> AutomaticCheckBoxesChanged;

        /// <summary>
        /// Undoable page frame toggle; routed to OnViewSettingsChanged by the constructor.
        /// </summary>
        public virtual bool ShowPageFrames
        {
            get { return _showPageFrames; }
            set
            {
                if (Equals(_showPageFrames, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "ShowPageFrames")))
                {
                    IsDirty = true;
                    bool oldValue = _showPageFrames;
                    UndoManager.Add(this, new SimpleAction(() => { ShowPageFrames = oldValue; }));
                    _showPageFrames = value;
                    OnShowPageFramesChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnShowPageFramesChanged(GenericEventArgs<bool> e)
        {
            if (ShowPageFramesChanged != null)
            {
                ShowPageFramesChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> ShowPageFramesChanged;

        /// <summary>
        /// Undoable and routed to OnViewSettingsChanged; kept apart from ShowCollapseSign, which
        /// has its own field, event and repaint.
        /// </summary>
        public virtual bool ShowingCollapseSign
        {
            get { return _showingCollapseSign; }
            set
            {
                if (Equals(_showingCollapseSign, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "ShowingCollapseSign")))
                {
                    IsDirty = true;
                    bool oldValue = _showingCollapseSign;
                    UndoManager.Add(this, new SimpleAction(() => { ShowingCollapseSign = oldValue; }));
                    _showingCollapseSign = value;
                    OnShowingCollapseSignChanged(new GenericEventArgs<bool>(value));
                }
            }
        }

        protected virtual void OnShowingCollapseSignChanged(GenericEventArgs<bool> e)
        {
            if (ShowingCollapseSignChanged != null)
            {
                ShowingCollapseSignChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<bool>> ShowingCollapseSignChanged;

        /// <summary>
        /// Default boundary look for the document; its fields are set directly by the constructor
        /// and the XML reader, and written back one by one.
        /// </summary>
        public BoundarySettings DefaultBoundarySettings
        {
            get { return _defaultBoundarySettings; }
        }

        #endregion

        #region XML serialization

        /// <summary>
        /// Follows the IXmlSerializable convention of supplying no schema.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// ReadXml sets this around the parse and clears it in a finally block.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            internal set { _isLoading = value; }
        }

        /// <summary>
        /// Two phases: parse everything with IsLoading set, then, with IsLoading cleared, size each
        /// map's branches while canvas updates are suspended and refresh outline numbers. Finally
        /// the dirty flag and undo history are cleared, since every setter used while reading
        /// recorded undo steps.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            IsLoading = true;
            try
            {
                // Loads the reader into an XPathDocument so the private overload can query
                // elements by path in any order.
                ReadXml(new XPathDocument(reader));
            }
            finally
            {
                IsLoading = false;
            }
            foreach (NMMap map in Maps)
            {
                // Canvas updates are suspended for the sizing pass and resumed in finally even if
                // a branch throws.
                map.BeginUpdatingMapCanvas();
                try
                {
                    foreach (NMMapBranch branch in map.AllBranches(false))
                    {
                        // The map's loading flag is raised only around the two resize calls for
                        // each branch.
                        map.IsLoading = true;
                        branch.ResizeForEnclosedGraphics();
                        branch.ResizeForSuffixImages();
                        map.IsLoading = false;
                        // Branches whose text uses an unknown font, other than NMFlexiBranch ones,
                        // are brought to their natural size.
                        if (!(branch.MainGraphic is NMFlexiBranch) && branch.EnclosedTextArea.Text.HasUnknownFont())
                        {
                            branch.MakeNaturalSize(true);
                        }
                    }
                    // Numbers are refreshed once the branches are sized in their document.
                    map.RefreshAllOutlineNumbers();
                }
                finally
                {
                    map.EndUpdatingMapCanvas();
                }
            }
            IsDirty = false;
            UndoManager.Clear();
        }

        /// <summary>
        /// Reads in a fixed order: editor information, maps, metadata, screenwriting data, then the
        /// remaining settings. Maps come before the remaining settings, so the current map index
        /// read there already has maps to refer to.
        /// </summary>
        private void ReadXml(XPathDocument document)
        {
            XPathNavigator navigator = document.CreateNavigator();
            // Paths relative to the root navigator resolve to the same elements as the absolute
            // /NMMapsDoc paths used by the other readers.
            XPathNavigator node = navigator.SelectSingleNode("NMMapsDoc/createdWith/application");
            if (node != null)
            {
                // CreatedWith always exists from its field initializer; only its application and
                // platform parts may need creating.
                if (CreatedWith.ApplicationInformation == null)
                {
                    CreatedWith.ApplicationInformation = new ApplicationInformation();
                }
                CreatedWith.ApplicationInformation.ReadXml(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("NMMapsDoc/createdWith/platform");
            if (node != null)
            {
                if (CreatedWith.PlatformInformation == null)
                {
                    CreatedWith.PlatformInformation = new PlatformInformation();
                }
                CreatedWith.PlatformInformation.ReadXml(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("NMMapsDoc/lastSavedWith/application");
            if (node != null)
            {
                // A new document has no LastSavedWith, so it is created on demand by whichever
                // part is found first.
                if (LastSavedWith == null)
                {
                    LastSavedWith = new EditorInformation();
                }
                if (LastSavedWith.ApplicationInformation == null)
                {
                    LastSavedWith.ApplicationInformation = new ApplicationInformation();
                }
                LastSavedWith.ApplicationInformation.ReadXml(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("NMMapsDoc/lastSavedWith/platform");
            if (node != null)
            {
                if (LastSavedWith == null)
                {
                    LastSavedWith = new EditorInformation();
                }
                if (LastSavedWith.PlatformInformation == null)
                {
                    LastSavedWith.PlatformInformation = new PlatformInformation();
                }
                LastSavedWith.PlatformInformation.ReadXml(node.ReadSubtree());
            }
            // Each map element wraps an NMMap element; every one is parsed into a new NMMap and
            // added through Maps, so the ownership hooks attach it.
            foreach (XPathNavigator mapNode in navigator.Select("NMMapsDoc/maps/map/NMMap"))
            {
                // Empty map elements, or ones without children, are skipped.
                if (!mapNode.IsEmptyElement && mapNode.HasChildren)
                {
                    NMMap map = new NMMap();
                    map.ReadXml(mapNode.ReadSubtree());
                    Maps.Add(map);
                }
            }
            ReadMetadataFromXml(navigator);
            ReadScreenWritingDataFromXml(navigator);
            ReadMiscDataFromXml(navigator);
        }

        /// <summary>
        /// Writes only the content; the enclosing element is left to the caller, as with
        /// IXmlSerializable. The element order matches what ReadXml reads: editor information,
        /// maps, metadata, screenwriting data, other settings.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // Numbers the branches across all maps, starting at 0, before anything is written.
            SetBranchesNumber(0);
            if (CreatedWith != null)
            {
                writer.WriteStartElement("createdWith");
                CreatedWith.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (LastSavedWith != null)
            {
                writer.WriteStartElement("lastSavedWith");
                LastSavedWith.WriteXml(writer);
                writer.WriteEndElement();
            }
            // The maps element is always written, empty when there are no maps; each map goes
            // inside its own map element.
            writer.WriteStartElement("maps");
            foreach (NMMap map in Maps)
            {
                writer.WriteStartElement("map");
                map.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            WriteMetadataToXml(writer);
            WriteScreenWritingDataToXml(writer);
            WriteMiscDataToXml(writer);
        }

        /// <summary>
        /// Threads the counter through the maps: each map starts from the value the previous map
        /// returned, so numbering continues across maps instead of restarting.
        /// </summary>
        internal void SetBranchesNumber(int seed)
        {
            foreach (NMMap map in Maps)
            {
                seed = map.SetBranchesNumber(seed);
            }
        }

        /// <summary>
        /// Applies each remaining setting only when its element exists. Integer and floating-point
        /// elements are read with ValueAsInt or ValueAsDouble, which throw when the text does not
        /// parse.
        /// </summary>
        private void ReadMiscDataFromXml(XPathNavigator navigator)
        {
            XPathNavigator node = navigator.SelectSingleNode("/NMMapsDoc/filename");
            if (node != null)
            {
                Filename = node.Value;
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/currentMapNumber");
            if (node != null)
            {
                // Goes through the private undoable setter; the maps are already loaded at this
                // point.
                CurrentMapNumber = node.ValueAsInt;
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/orderingMode");
            if (node != null)
            {
                int orderingMode = node.ValueAsInt;
                // Numeric values not defined in BranchOrderingMode are logged as warnings and
                // ignored, keeping the mode set by the constructor.
                if (Enum.IsDefined(typeof(BranchOrderingMode), orderingMode))
                {
                    this.BranchOrderingMode = (BranchOrderingMode)orderingMode;
                }
                else
                {
                    Logger.Shared.Log(LogSeverity.Warning, string.Format("BranchOrderingMode value was not recognized: {0}", orderingMode));
                }
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/graphicColoringMode");
            if (node != null)
            {
                int coloringMode = node.ValueAsInt;
                // Same check for the colouring mode: unknown numbers are logged and the current
                // mode kept.
                if (Enum.IsDefined(typeof(GraphicColoringMode), coloringMode))
                {
                    this.GraphicColoringMode = (GraphicColoringMode)coloringMode;
                }
                else
                {
                    Logger.Shared.Log(LogSeverity.Warning, string.Format("GraphicColoringMode value was not recognized: {0}", coloringMode));
                }
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/displayingOutlineNumbers");
            if (node != null)
            {
                DisplayingOutlineNumbers = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/outlineNumbersToLevel");
            if (node != null)
            {
                OutlineNumbersToLevel = node.ValueAsInt;
            }
            // Outline formats read from the file replace the list the constructor filled from
            // preferences. Unknown format names are logged and skipped.
            if (navigator.SelectSingleNode("/NMMapsDoc/outlineFormatSettings") != null)
            {
                OutlineFormatSettings.Clear();
            }
            foreach (XPathNavigator formatNode in navigator.Select("/NMMapsDoc/outlineFormatSettings/string"))
            {
                string format = formatNode.Value;
                if (OutlineFormatEnumHelper.Instance.IsDefined(format))
                {
                    OutlineFormatSettings.Add(OutlineFormatEnumHelper.Instance.FromString(format));
                }
                else
                {
                    Logger.Shared.Log(LogSeverity.Warning, string.Format("OutlineFormat value was not recognized: {0}", format));
                }
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/childOutlineNumberingTopDown");
            if (node != null)
            {
                ChildOutlineNumberingTopDown = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/textMaxWidthSet");
            if (node != null)
            {
                TextMaxWidthSet = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/textMaxWidth");
            if (node != null)
            {
                TextMaxWidth = (float)node.ValueAsDouble;
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/defaultGraphicColor");
            if (node != null)
            {
                DefaultFillColor = NMXmlHelper.ReadColorElement(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/defaultStrokeColor");
            if (node != null)
            {
                DefaultStrokeColor = NMXmlHelper.ReadColorElement(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/printSetupDictionary");
            if (node != null)
            {
                // Fills the document's print dictionary, which the getter creates from preferences
                // first if needed.
                NMXmlHelper.FillDictionaryFromNSDictionaryNode(PrintSetupDictionary, node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/htmlSetupDictionary");
            if (node != null)
            {
                NMXmlHelper.FillDictionaryFromNSDictionaryNode(HtmlSetupDictionary, node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/firstLevelSpacing");
            if (node != null)
            {
                FirstLevelSpacing = node.ValueAsInt;
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/interChildSpacing");
            if (node != null)
            {
                InterChildSpacing = node.ValueAsInt;
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/repelDistance");
            if (node != null)
            {
                RepelDistance = node.ValueAsInt;
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/continuousSpellCheck");
            if (node != null)
            {
                ContinuousSpellCheck = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/showingLinks");
            if (node != null)
            {
                ShowingLinks = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/showingAttachedGraphics");
            if (node != null)
            {
                ShowingAttachedGraphics = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/displayingBoundaries");
            if (node != null)
            {
                DisplayingBoundaries = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/showingShadows");
            if (node != null)
            {
                ShowingShadows = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/rainbowSaturation");
            if (node != null)
            {
                RainbowSaturation = (float)node.ValueAsDouble;
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/rainbowAngle");
            if (node != null)
            {
                RainbowAngle = (float)node.ValueAsDouble;
            }
            // The background settings read their own elements under the NMMapsDoc root.
            BackgroundSettings.ReadXml(navigator, "NMMapsDoc");
            node = navigator.SelectSingleNode("/NMMapsDoc/layoutAssistanceMode");
            if (node != null)
            {
                // Converted through EnumReader rather than through the Enum.IsDefined check with
                // logging used above.
                this.LayoutAssistanceMode = NMXmlHelper.EnumReader<LayoutAssistanceMode>.Read(node.ValueAsInt);
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/showCollapseSign");
            if (node != null)
            {
                ShowCollapseSign = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/hideAllCheckBoxes");
            if (node != null)
            {
                HideAllCheckboxes = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/hidePriorities");
            if (node != null)
            {
                HidePriorities = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/hidePercentComplete");
            if (node != null)
            {
                HidePercentComplete = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/hideTextIndicators");
            if (node != null)
            {
                HideTextIndicators = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/hideSWTextIndicators");
            if (node != null)
            {
                HideSWTextIndicators = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/automaticCheckBoxes");
            if (node != null)
            {
                AutomaticCheckBoxes = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            // Each resource is read on its own: one that fails with XmlException is logged with
            // its inner XML and skipped while the rest still load; other exception types
            // propagate.
            foreach (XPathNavigator resourceNode in navigator.Select("/NMMapsDoc/resources/resource/NMResource"))
            {
                NMResource resource = new NMResource();
                try
                {
                    resource.ReadXml(resourceNode.ReadSubtree());
                    Resources.Add(resource);
                }
                catch (XmlException ex)
                {
                    Logger.Shared.Log(LogSeverity.Error, "could not read NMResource - ignoring resource", ex, "from:", resourceNode.InnerXml);
                }
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/showPageFrames");
            if (node != null)
            {
                ShowPageFrames = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            // Boundary defaults are assigned directly on the settings object, so they record no
            // undo step through the document.
            node = navigator.SelectSingleNode("/NMMapsDoc/boundaryDefaultLineColor");
            if (node != null)
            {
                _defaultBoundarySettings.LineColor = NMXmlHelper.ReadColorElement(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/boundaryDefaultFillColor");
            if (node != null)
            {
                _defaultBoundarySettings.FillColor = NMXmlHelper.ReadColorElement(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/boundaryDefaultLineStyle");
            if (node != null)
            {
                _defaultBoundarySettings.LineStyle = NMXmlHelper.EnumReader<LineStyle>.Read(node.ValueAsInt);
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/boundaryDefaultLineWidth");
            if (node != null)
            {
                _defaultBoundarySettings.LineWidth = (float)node.ValueAsDouble;
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/boundaryDefaultCurveRadius");
            if (node != null)
            {
                _defaultBoundarySettings.CurveRadius = (float)node.ValueAsDouble;
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/boundaryDefaultCornerStyle");
            if (node != null)
            {
                _defaultBoundarySettings.CornerStyle = NMXmlHelper.EnumReader<BoundaryCornerStyle>.Read(node.ValueAsInt);
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/boundaryDefaultMargin");
            if (node != null)
            {
                _defaultBoundarySettings.Margin = (float)node.ValueAsDouble;
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/boundaryDefaultInheritsLineColor");
            if (node != null)
            {
                _defaultBoundarySettings.InheritsLineColor = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/boundaryDefaultDrawsFill");
            if (node != null)
            {
                _defaultBoundarySettings.DrawsFill = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/boundaryDefaultDrawsLine");
            if (node != null)
            {
                _defaultBoundarySettings.DrawsLine = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
        }

        /// <summary>
        /// Writes every remaining setting in the order ReadMiscDataFromXml reads it, with enums
        /// stored as their integer values.
        /// </summary>
        private void WriteMiscDataToXml(XmlWriter writer)
        {
            NMXmlHelper.WriteString(writer, "filename", Filename);
            // Reads through the getter, which may first pull an out-of-range index back by one.
            NMXmlHelper.WriteString(writer, "currentMapNumber", CurrentMapNumber.ToString());
            NMXmlHelper.WriteString(writer, "orderingMode", ((int)this.BranchOrderingMode).ToString());
            NMXmlHelper.WriteString(writer, "graphicColoringMode", ((int)this.GraphicColoringMode).ToString());
            NMXmlHelper.WriteBoolean(writer, "displayingOutlineNumbers", DisplayingOutlineNumbers);
            NMXmlHelper.WriteString(writer, "outlineNumbersToLevel", OutlineNumbersToLevel.ToString());
            // The outlineFormatSettings element is written only for a non-empty list; when it is
            // absent, reading keeps the list the constructor took from preferences.
            if (OutlineFormatSettings.Count > 0)
            {
                writer.WriteStartElement("outlineFormatSettings");
                foreach (OutlineFormat format in OutlineFormatSettings)
                {
                    NMXmlHelper.WriteString(writer, "string", OutlineFormatEnumHelper.Instance.ToString(format));
                }
                writer.WriteEndElement();
            }
            NMXmlHelper.WriteBoolean(writer, "childOutlineNumberingTopDown", ChildOutlineNumberingTopDown);
            NMXmlHelper.WriteBoolean(writer, "textMaxWidthSet", TextMaxWidthSet);
            NMXmlHelper.WriteFloat(writer, "textMaxWidth", TextMaxWidth);
            writer.WriteStartElement("defaultGraphicColor");
            NMXmlHelper.WriteNSColor(writer, DefaultFillColor);
            writer.WriteEndElement();
            writer.WriteStartElement("defaultStrokeColor");
            NMXmlHelper.WriteNSColor(writer, DefaultStrokeColor);
            writer.WriteEndElement();
            NMXmlHelper.WriteNSDictionary(writer, "printSetupDictionary", PrintSetupDictionary);
            NMXmlHelper.WriteNSDictionary(writer, "htmlSetupDictionary", HtmlSetupDictionary);
            NMXmlHelper.WriteString(writer, "firstLevelSpacing", FirstLevelSpacing.ToString());
            NMXmlHelper.WriteString(writer, "interChildSpacing", InterChildSpacing.ToString());
            NMXmlHelper.WriteString(writer, "repelDistance", RepelDistance.ToString());
            NMXmlHelper.WriteBoolean(writer, "continuousSpellCheck", ContinuousSpellCheck);
            NMXmlHelper.WriteBoolean(writer, "showingLinks", ShowingLinks);
            NMXmlHelper.WriteBoolean(writer, "showingAttachedGraphics", ShowingAttachedGraphics);
            NMXmlHelper.WriteBoolean(writer, "displayingBoundaries", DisplayingBoundaries);
            NMXmlHelper.WriteBoolean(writer, "showingShadows", ShowingShadows);
            NMXmlHelper.WriteFloat(writer, "rainbowSaturation", RainbowSaturation);
            NMXmlHelper.WriteFloat(writer, "rainbowAngle", RainbowAngle);
            BackgroundSettings.WriteXml(writer);
            NMXmlHelper.WriteString(writer, "layoutAssistanceMode", ((int)this.LayoutAssistanceMode).ToString());
            NMXmlHelper.WriteBoolean(writer, "showCollapseSign", ShowCollapseSign);
            NMXmlHelper.WriteBoolean(writer, "hideAllCheckBoxes", HideAllCheckboxes);
            NMXmlHelper.WriteBoolean(writer, "hidePriorities", HidePriorities);
            NMXmlHelper.WriteBoolean(writer, "hidePercentComplete", HidePercentComplete);
            NMXmlHelper.WriteBoolean(writer, "hideTextIndicators", HideTextIndicators);
            NMXmlHelper.WriteBoolean(writer, "hideSWTextIndicators", HideSWTextIndicators);
            NMXmlHelper.WriteBoolean(writer, "automaticCheckBoxes", AutomaticCheckBoxes);
            // Resources are written only when there are any, each inside a resource element.
            if (Resources.Count > 0)
            {
                writer.WriteStartElement("resources");
                foreach (NMResource resource in Resources)
                {
                    writer.WriteStartElement("resource");
                    resource.WriteXml(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            NMXmlHelper.WriteBoolean(writer, "showPageFrames", ShowPageFrames);
            NMXmlHelper.WriteNSColor(writer, "boundaryDefaultLineColor", _defaultBoundarySettings.LineColor);
            NMXmlHelper.WriteNSColor(writer, "boundaryDefaultFillColor", _defaultBoundarySettings.FillColor);
            NMXmlHelper.WriteString(writer, "boundaryDefaultLineStyle", ((int)_defaultBoundarySettings.LineStyle).ToString());
            NMXmlHelper.WriteFloat(writer, "boundaryDefaultLineWidth", _defaultBoundarySettings.LineWidth);
            NMXmlHelper.WriteFloat(writer, "boundaryDefaultCurveRadius", _defaultBoundarySettings.CurveRadius);
            NMXmlHelper.WriteString(writer, "boundaryDefaultCornerStyle", ((int)_defaultBoundarySettings.CornerStyle).ToString());
            NMXmlHelper.WriteFloat(writer, "boundaryDefaultMargin", _defaultBoundarySettings.Margin);
            NMXmlHelper.WriteBoolean(writer, "boundaryDefaultInheritsLineColor", _defaultBoundarySettings.InheritsLineColor);
            NMXmlHelper.WriteBoolean(writer, "boundaryDefaultDrawsFill", _defaultBoundarySettings.DrawsFill);
            NMXmlHelper.WriteBoolean(writer, "boundaryDefaultDrawsLine", _defaultBoundarySettings.DrawsLine);
        }

        #endregion

        #region Package, saving and opening

        /// <summary>
        /// Set to a new empty package by the constructor.
        /// </summary>
        internal NMDocumentPackage Package
        {
            get { return _package; }
            set { _package = value; }
        }

        /// <summary>
        /// The package doubles as the resource provider for background settings, cleanup,
        /// consistency checks and disposal.
        /// </summary>
        internal override IResourceProvider ResourceProvider
        {
            get { return Package; }
        }

        /// <summary>
        /// The file is created or overwritten before any data is written. If saving to the stream
        /// fails, the file can be left truncated. Filename is changed, and the document left clean,
        /// only when saveFileName is true, so an export-style save keeps the current name and state.
        /// </summary>
        public void Save(string filePath, bool saveFileName)
        {
            if (saveFileName)
            {
                Filename = filePath;
            }
            using (Stream stream = File.Create(filePath))
            {
                Save(stream);
            }
            if (saveFileName)
            {
                // Saving is no edit: marking clean adds no undo step.
                UndoManager.BeginDisableRegistration();
                IsDirty = false;
                UndoManager.EndDisableRegistration();
            }
        }

        /// <summary>
        /// Stamps the save date, the editor information and a revision number one higher before
        /// writing, so the saved file carries the new values; the revision stays incremented if a
        /// later step throws. Resources are then cleaned up against those still referenced.
        /// </summary>
        public void Save(Stream stream)
        {
            LastSaveDate = DateTime.Now;
            LastSavedWith = EditorInformation.CreateInstance();
            RevisionNumber += 1;
            CleanUpResources();
            // The document is handed to the package first; SavePackage then writes the whole
            // package to the stream.
            Package.SaveDocument(this);
            Package.SavePackage(stream);
        }

        /// <summary>
        /// Opens the package file while reporting progress to the callback, takes the document from
        /// it, repairs resource references, then records the file name and clears dirty state and
        /// undo history, since reading and repairs go through undoable setters.
        /// </summary>
        public static NMMapsDoc Open(string inputFile, ProgressChangedEventHandler progressCallback)
        {
            NMDocumentPackage package = new NMDocumentPackage(inputFile);
            package.ProgressChanged += progressCallback;
            // The progress handler is detached in finally, whether opening succeeds or throws.
            try
            {
                package.OpenPackage();
                NMMapsDoc doc = package.GetDocument();
                CheckResourcesConsistency(doc);
                doc.Filename = inputFile;
                doc.IsDirty = false;
                doc.UndoManager.Clear();
                return doc;
            }
            finally
            {
                package.ProgressChanged -= progressCallback;
            }
        }

        /// <summary>
        /// For each referenced resource name: removes references to data the provider lacks, and
        /// for images under Images/ with an extension beginning .nm whose data does not decode,
        /// tries reordered byte layouts and stores the first one that decodes under a shorter
        /// extension.
        /// </summary>
        private static void CheckResourcesConsistency(NMMapsDoc doc)
        {
            // Copied into a list first, because RenameResource changes what ResourcesInUse would
            // yield during the loop.
            List<string> resourceNames = new List<string>(doc.ResourcesInUse);
            foreach (string resourceName in resourceNames)
            {
                // Null or empty names are skipped.
                if (string.IsNullOrEmpty(resourceName))
                {
                    continue;
                }
                if (!doc.ResourceProvider.HasData(resourceName))
                {
                    Logger.Shared.Log(LogSeverity.Warning, "resourceprovider doesn't contain specified resource", resourceName, "removing resource");
                    // Renaming to null removes the reference from the background or the maps.
                    doc.RenameResource(resourceName, null);
                }
                else if (resourceName.StartsWith("Images/", StringComparison.InvariantCultureIgnoreCase))
                {
                    string extension = Path.GetExtension(resourceName);
                    // The prefix test ignores case, and extensions beginning .nml also pass it.
                    if (extension.StartsWith(".nm", StringComparison.InvariantCultureIgnoreCase))
                    {
                        byte[] data = doc.ResourceProvider.LoadData(resourceName);
                        // Only non-empty data that ImageUtil cannot decode is reworked; decodable
                        // or empty data is left as it is.
                        if (data != null && data.Length > 0 && ImageUtil.GetImage(data) == null)
                        {
                            // The first attempt passes false, moving a 432-byte tail, and is made
                            // for every extension that passed the test.
                            byte[] reordered = ReorderImageData(data, false);
                            string newName = null;
                            if (ImageUtil.GetImage(reordered) != null)
                            {
                                // Drops the two characters after the dot, so an extension .nmxyz
                                // becomes .xyz; Replace substitutes every occurrence of the
                                // extension text in the name, not only the final one.
                                newName = resourceName.Replace(extension, extension.Remove(1, 2));
                            }
                            else if (extension.StartsWith(".nml", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Reached only for .nml extensions after the first layout failed:
                                // passes true, moving a 321-byte tail, and on success drops three
                                // characters after the dot, so .nmlxyz becomes .xyz.
                                reordered = ReorderImageData(data, true);
                                if (ImageUtil.GetImage(reordered) != null)
                                {
                                    newName = resourceName.Replace(extension, extension.Remove(1, 3));
                                }
                            }
                            if (!string.IsNullOrEmpty(newName))
                            {
                                // The name AddData returns is the one used for the rename; the old
                                // data is removed only after the references point at the new name.
                                newName = doc.ResourceProvider.AddData(newName, reordered);
                                doc.RenameResource(resourceName, newName);
                                doc.ResourceProvider.RemoveObject(resourceName);
                                Logger.Shared.Log(LogSeverity.Warning, "corrected corrupted image data", string.Format("replaced resource {0} with {1}", resourceName, newName));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a copy with the data's last bytes moved to the front: true moves 321 bytes,
        /// false moves 432. For bytes A B C D E and a tail of 2 the result is D E A B C. The input
        /// array is untouched, and data shorter than the tail makes BlockCopy throw.
        /// </summary>
        private static byte[] ReorderImageData(byte[] data, bool platinum)
        {
            byte[] result = data.Clone() as byte[];
            int tailLength = platinum ? 321 : 432;
            byte[] tail = new byte[tailLength];
            // Saves the tail, shifts the rest right within the same array, an overlapping copy
            // that Buffer.BlockCopy handles, then writes the saved tail at the start.
            Buffer.BlockCopy(result, result.Length - tailLength, tail, 0, tailLength);
            Buffer.BlockCopy(result, 0, result, tailLength, result.Length - tailLength);
            Buffer.BlockCopy(tail, 0, result, 0, tailLength);
            return result;
        }

        #endregion

        #region Metadata

        /// <summary>
        /// Undoable metadata text; WriteMetadataToXml writes it only when non-empty.
        /// </summary>
        public virtual string Creator
        {
            get { return _creator; }
            set
            {
                if (Equals(_creator, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Creator")))
                {
                    IsDirty = true;
                    string oldValue = _creator;
                    UndoManager.Add(this, new SimpleAction(() => { Creator = oldValue; }));
                    _creator = value;
                    OnCreatorChanged(new GenericEventArgs<string>(value));
                }
            }
        }

        protected virtual void OnCreatorChanged(GenericEventArgs<string> e)
        {
            if (CreatorChanged != null)
            {
                CreatorChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<string>> CreatorChanged;

        /// <summary>
        /// Undoable like Creator and likewise written only when non-empty.
        /// </summary>
        public virtual string Organization
        {
            get { return _organization; }
            set
            {
                if (Equals(_organization, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Organization")))
                {
                    IsDirty = true;
                    string oldValue = _organization;
                    UndoManager.Add(this, new SimpleAction(() => { Organization = oldValue; }));
                    _organization = value;
                    OnOrganizationChanged(new GenericEventArgs<string>(value));
                }
            }
        }

        protected virtual void OnOrganizationChanged(GenericEventArgs<string> e)
        {
            if (OrganizationChanged != null)
            {
                OrganizationChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<string>> OrganizationChanged;

        /// <summary>
        /// Undoable keyword list; its ListChanging hook from the constructor marks the document
        /// dirty, and reading appends the file's keywords to it.
        /// </summary>
        public UndoAbleList<string> Keywords
        {
            get { return _keywords; }
        }

        /// <summary>
        /// Undoable; unlike Creator and Organization it is passed to the writer even when null or
        /// empty.
        /// </summary>
        public virtual string Comments
        {
            get { return _comments; }
            set
            {
                if (Equals(_comments, value))
                {
                    return;
                }
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Comments")))
                {
                    IsDirty = true;
                    string oldValue = _comments;
                    UndoManager.Add(this, new SimpleAction(() => { Comments = oldValue; }));
                    _comments = value;
                    OnCommentsChanged(new GenericEventArgs<string>(value));
                }
            }
        }

        protected virtual void OnCommentsChanged(GenericEventArgs<string> e)
        {
            if (CommentsChanged != null)
            {
                CommentsChanged(this, e);
            }
        }

        public event EventHandler<GenericEventArgs<string>> CommentsChanged;

        /// <summary>
        /// Private setters: the creation and save dates and the revision number change without undo
        /// steps or dirty marking, through the constructor, saving and reading.
        /// </summary>
        public DateTime CreationDate
        {
            get { return _creationDate; }
            private set { _creationDate = value; }
        }

        public DateTime LastSaveDate
        {
            get { return _lastSaveDate; }
            private set { _lastSaveDate = value; }
        }

        public int RevisionNumber
        {
            get { return _revisionNumber; }
            private set { _revisionNumber = value; }
        }

        /// <summary>
        /// Applies the metadata elements found in the file. Keywords are appended with empty ones
        /// skipped; dates apply only when they parse to a value, otherwise the constructor's
        /// creation time and DateTime.MinValue stay.
        /// </summary>
        private void ReadMetadataFromXml(XPathNavigator navigator)
        {
            XPathNavigator node = navigator.SelectSingleNode("/NMMapsDoc/creator");
            if (node != null)
            {
                Creator = node.Value;
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/organization");
            if (node != null)
            {
                Organization = node.Value;
            }
            foreach (XPathNavigator keywordNode in navigator.Select("/NMMapsDoc/keywords/string"))
            {
                string keyword = keywordNode.Value;
                if (!string.IsNullOrEmpty(keyword))
                {
                    Keywords.Add(keyword);
                }
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/comments");
            if (node != null)
            {
                Comments = node.Value;
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/creationDate");
            if (node != null)
            {
                DateTime? creationDate = NMXmlHelper.ReadElementAsNSCalendarDate(node.ReadSubtree(), true);
                if (creationDate.HasValue)
                {
                    CreationDate = creationDate.Value;
                }
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/lastSaveDate");
            if (node != null)
            {
                DateTime? lastSaveDate = NMXmlHelper.ReadElementAsNSCalendarDate(node.ReadSubtree(), true);
                if (lastSaveDate.HasValue)
                {
                    LastSaveDate = lastSaveDate.Value;
                }
            }
            node = navigator.SelectSingleNode("/NMMapsDoc/revisionNumber");
            if (node != null)
            {
                RevisionNumber = node.ValueAsInt;
            }
        }

        /// <summary>
        /// Creator, organization and keywords are left out when empty; empty keywords inside the
        /// list are skipped, so a list holding only empty keywords writes an empty keywords
        /// element.
        /// </summary>
        private void WriteMetadataToXml(XmlWriter writer)
        {
            if (!string.IsNullOrEmpty(Creator))
            {
                NMXmlHelper.WriteString(writer, "creator", Creator);
            }
            if (!string.IsNullOrEmpty(Organization))
            {
                NMXmlHelper.WriteString(writer, "organization", Organization);
            }
            if (Keywords.Count > 0)
            {
                writer.WriteStartElement("keywords");
                foreach (string keyword in Keywords)
                {
                    if (!string.IsNullOrEmpty(keyword))
                    {
                        NMXmlHelper.WriteString(writer, "string", keyword);
                    }
                }
                writer.WriteEndElement();
            }
            NMXmlHelper.WriteString(writer, "comments", Comments);
            // Both dates are always written; a document serialized through Save(Stream) has
            // LastSaveDate set just before.
            NMXmlHelper.WriteNSCalendarDate(writer, "creationDate", CreationDate);
            NMXmlHelper.WriteNSCalendarDate(writer, "lastSaveDate", LastSaveDate);
            NMXmlHelper.WriteString(writer, "revisionNumber", RevisionNumber.ToString());
        }

        #endregion
    }
}
