/*
 * Holds the application's user preferences as one shared object: each property maps to a string
 * key in the configuration store inherited from DefaultConfigurationBase, read through GetValue,
 * GetArrayValue or the indexer and written back through the matching setter. Outside code cannot
 * construct it, so it is reached through Instance. Besides stored settings it hands out lazily
 * created layout helpers, a few fixed values that are never stored, a rule for placing text next
 * to a graphic, and an event raised when the snap-lines setting changes. Upgrade hands back the
 * version it is given without migrating anything.
 */
namespace MineTro.Data
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using GNUstep.AppKit;
    using MineTro.Utils;
    using MineTro.Utils.Configuration;

    public class NMPreferences : DefaultConfigurationBase
    {
        /// <summary>
        /// Created on the first read of LayoutEngine and then reused, so every caller going through
        /// the shared instance gets the same engine.
        /// </summary>
        private NMLayoutEngine _layoutEngine;
        /// <summary>
        /// Backing field for BranchInternalLayoutManager, filled on first access and reused after
        /// that.
        /// </summary>
        private BranchInternalLayoutManager _branchSizeManager;
        
        /// <summary>
        /// Private so no other class can create a second preferences object with `new`; the shared
        /// one comes from Instance.
        /// </summary>
        private NMPreferences()
        {
        }

        public static NMPreferences Instance
        {
            // Delegates to the generic Singleton helper, so all reads and writes of preferences
            // act on the same object and the same stored values.
            get { return Singleton<NMPreferences>.Instance; }
        }

        public NMLayoutEngine LayoutEngine
        {
            get
            {
                // The null check makes creation happen once per preferences object; later reads
                // return the stored engine.
                if (_layoutEngine == null)
                {
                    _layoutEngine = new NMLayoutEngine();
                }

                return _layoutEngine;
            }
        }

        public BranchInternalLayoutManager BranchInternalLayoutManager
        {
            get
            {
                // Same lazy pattern as LayoutEngine: the manager is built on first use and the
                // same object is returned afterwards.
                if (_branchSizeManager == null)
                {
                    _branchSizeManager = new BranchInternalLayoutManager();
                }

                return _branchSizeManager;
            }
        }

        #region User Settings
        public string Creator
        {
            // Read through the indexer's Value rather than GetValue, so no default is supplied
            // here; what an unset key yields depends on the base class.
            get { return this["Creator"].Value; }
            set { this["Creator"].Value = value; }
        }

        public string Organization
        {
            // Same indexer access as Creator, with no default given in this class.
            get { return this["Organization"].Value; }
            set { this["Organization"].Value = value; }
        }

        #endregion

        public NSShadow Shadow
        {
            get
            {
                // Builds a fresh NSShadow on every read and stores nothing, so changes made to the
                // returned object are not kept and the next read gets a new one.
                return new NSShadow();
            }
        }

        public bool CheckForUpdatesOnStartup
        {
            // Each GetValue call passes a default, and the setter passes the same default; if a
            // default changes, both places must be updated to match.
            get { return GetValue<bool>("CheckForUpdatesOnStartup", true); }
            set { SetValue("CheckForUpdatesOnStartup", true, value); }
        }

        public TextRelativePosition GetTextRelativePositionForGraphic(NMGraphic aGraphic)
        {
            // A null graphic gets Below, the same answer as the line-like classes and the default
            // case.
            if (ReferenceEquals(null, aGraphic))
            {
                return TextRelativePosition.Below;
            }

            // Closed shapes get their text centered inside, while everything else gets it below;
            // for example an OVAL returns Centered, while LINE, FLEXIBRANCH, WINDOWS_IMAGE or any
            // class not listed, such as TEXT, returns Below.
            switch (aGraphic.GraphicClass)
            {
                case GRAPHIC_CLASS.RECTANGLE:
                case GRAPHIC_CLASS.OVAL:
                case GRAPHIC_CLASS.CLOUD:
                case GRAPHIC_CLASS.CUSTOM:
                    return TextRelativePosition.Centered;

                case GRAPHIC_CLASS.LINE:
                case GRAPHIC_CLASS.FLEXIBRANCH:
                case GRAPHIC_CLASS.WINDOWS_IMAGE:     
                    return TextRelativePosition.Below;

                // Any GRAPHIC_CLASS not named above, including values added later, falls through
                // to Below.
                default:
                    return TextRelativePosition.Below;
            }
        }

        public PrintDictionary PrintSetupDictionary
        {
            get
            {
             
                // A new PrintDictionary is built and filled from the stored string dictionary on
                // every read, so editing the returned object does not change the stored settings
                // until it is assigned back through the setter.
                PrintDictionary newDict = new PrintDictionary();
                newDict.SetValues(this["PrintSetupDictionary"].stringDictionary);
                return newDict;
            }

            set
            {
                // The setter stores the given dictionary directly under the same key that the
                // getter copies from.
                this["PrintSetupDictionary"].stringDictionary = value;
            }
        }

        public LayoutAssistanceMode LayoutAssistanceMode
        {
            get
            {
                // hard wiring assisted layout, because it should always be on 
                return LayoutAssistanceMode.AssistedLayout;
            }

            set
            {
                // The value is still written to the store under LayoutAssistanceMode, but the
                // getter above ignores the stored entry, so reads always give AssistedLayout
                // whatever was set.
                SetValue("LayoutAssistanceMode", LayoutAssistanceMode.AssistedLayout, value);
            }
        }

        public bool SnapLines
        {
            // Defaults to false when nothing has been stored under SnapLines.
            get { return GetValue<bool>("SnapLines", false); }
            set
            {
                // Assigning the current value returns early, so nothing is written and
                // SnapLinesChanged is not raised; for example setting true twice raises the event
                // only the first time.
                if (SnapLines == value)
                {
                    return;
                }

                // write this over so the delegate gets called
                SetValue("SnapLines", false, value);

                // let whoever cares know it's changed.
                if (SnapLinesChanged != null)
                {
                    // Raised after the new value has been stored, so a handler that reads
                    // SnapLines sees the new state; the event argument carries the same value.
                    SnapLinesChanged(this, new GenericEventArgs<bool>(value));
                }
            }
        }

        /// <summary>
        /// Raised only by the SnapLines setter when the value actually changes; no other property
        /// here raises it.
        /// </summary>
        public event EventHandler<GenericEventArgs<bool>> SnapLinesChanged;

        public BranchOrderingMode BranchOrderingMode
        {
            // Enum settings pass a typed enum default; ClockwiseFromVertical is used when nothing
            // is stored.
            get { return GetValue<BranchOrderingMode>("BranchOrderingMode", BranchOrderingMode.ClockwiseFromVertical); }
            set { SetValue("BranchOrderingMode", BranchOrderingMode.ClockwiseFromVertical, value); }
        }

        public bool DisplayingOutlineNumbers
        {
            get { return GetValue<bool>("DisplayingOutlineNumbers", false); }
            set { SetValue("DisplayingOutlineNumbers", false, value); }
        }

        public SizeF CanvasSize
        {
            // The default is supplied as text holding width and height rather than as a SizeF, so
            // the base class's conversion of that text gives the effective default size.
            get { return GetValue<SizeF>("CanvasSize", "4441, 2100"); }
            set { SetValue("CanvasSize", "4441, 2100", value); }
        }

        // default type of root branch
        public GRAPHIC_CLASS BranchType
        {
            // GRAPHIC_CLASS.LINE is the default kind of root branch when nothing is stored.
            get { return GetValue<GRAPHIC_CLASS>("BranchType", GRAPHIC_CLASS.LINE); }
            set { SetValue("BranchType", GRAPHIC_CLASS.LINE, value); }
        }

        public string CustomBranchTypeName
        {
            // Read through the indexer with no default, like Creator and Organization.
            get { return this["CustomBranchTypeName"].Value; }
            set { this["CustomBranchTypeName"].Value = value; }
        }

        public bool AutoSave
        {
            get { return GetValue<bool>("AutoSave", false); }
            set { SetValue("AutoSave", false, value); }
        }

        public int AutoSaveTime
        {
            // Defaults to 30 when no value is stored under AutoSaveTime.
            get { return GetValue<int>("AutoSaveTime", 30); }
            set { SetValue("AutoSaveTime", 30, value); }
        }

        public bool SaveBackup
        {
            get { return GetValue<bool>("SaveBackup", true); }
            set { SetValue("SaveBackup", true, value); }
        }

        public bool TextMaxWidthSet
        {
            // The stored key is WidthConstrained, not the property name; code that reads the store
            // directly must use that key, and changing it means values saved under the old key are
            // no longer read.
            get { return GetValue<bool>("WidthConstrained", false); }
            set { SetValue("WidthConstrained", false, value); }
        }

        public float TextMaxWidth
        {
            // Stored under ConstrainedWidth and paired with TextMaxWidthSet; the default width is
            // 50.
            get { return GetValue<float>("ConstrainedWidth", 50.0f); }
            set { SetValue("ConstrainedWidth", 50.0f, value); }
        }

        public int BranchSpacingFirstLevel
        {
            // Spacing for first-level branches defaults to 100, and spacing between children
            // defaults to 30 below.
            get { return GetValue<int>("BranchSpacingFirstLevel", 100); }
            set { SetValue("BranchSpacingFirstLevel", 100, value); }
        }

        public int BranchSpacingBetweenChildren
        {
            get { return GetValue<int>("BranchSpacingBetweenChildren", 30); }
            set { SetValue("BranchSpacingBetweenChildren", 30, value); }
        }

        public int BranchRepelDistance
        {
            // Stored under RepelDistance rather than the property name, with a default of 10.
            get { return GetValue<int>("RepelDistance", 10); }
            set { SetValue("RepelDistance", 10, value); }
        }

        public Color FillColor
        {
            // Color defaults are given as color names in text form, here White, and the base class
            // converts them to a Color.
            get { return this.GetValue<Color>("FillColor", "White"); }
            set { this.SetValue("FillColor", "White", value); }
        }

        public bool ContinuousSpellCheck
        {
            get { return GetValue<bool>("ContinuousSpellCheck", true); }
            set { SetValue("ContinuousSpellCheck", true, value); }
        }

        public Font CenterFont
        {
            // Font defaults are given as text holding a family and a size; the center font
            // defaults larger than first-level branches, which default larger than the remaining
            // fonts.
            get { return this.GetValue<Font>("CenterFont", "Tahoma, 22"); }
            set { this.SetValue("CenterFont", "Tahoma, 22", value); }
        }

        public Font FirstLevelFont
        {
            get { return this.GetValue<Font>("FirstLevelFont", "Tahoma, 16"); }
            set { this.SetValue("FirstLevelFont", "Tahoma, 16", value); }
        }

        public Font OutlineNumberFont
        {
            get { return this.GetValue<Font>("OutlineNumberFont", "Tahoma, 12"); }
            set { this.SetValue("OutlineNumberFont", "Tahoma, 12", value); }
        }

        public Font AttachedGraphicFont
        {
            get { return this.GetValue<Font>("AttachedGraphicFont", "Tahoma, 12"); }
            set { this.SetValue("AttachedGraphicFont", "Tahoma, 12", value); }
        }

        public Font BranchNotesFont
        {
            get { return this.GetValue<Font>("BranchNotesFont", "Tahoma, 12"); }
            set { this.SetValue("BranchNotesFont", "Tahoma, 12", value); }
        }

        public Font BranchFont
        {
            get { return this.GetValue<Font>("BranchFont", "Tahoma, 12"); }
            set { this.SetValue("BranchFont", "Tahoma, 12", value); }
        }

        public LinkLineColorMode LinkColorMode
        {
            // LinkColorMode defaults to StartColor; LinkLineColor below is a separate stored color
            // with its own default.
            get { return GetValue<LinkLineColorMode>("LinkColorMode", LinkLineColorMode.StartColor); }
            set { SetValue("LinkColorMode", LinkLineColorMode.StartColor, value); }
        }

        public Color LinkLineColor
        {
            get { return GetValue<Color>("LinkLineColor", "Black"); }
            set { SetValue("LinkLineColor", "Black", value); }
        }

        public float LinkLineWidth
        {
            get { return GetValue<float>("LinkLineWidth", 1.0f); }
            set { SetValue("LinkLineWidth", 1.0f, value); }
        }

        public LineStyle LinkLineStyle
        {
            get { return GetValue<LineStyle>("LinkLineStyle", LineStyle.Solid); }
            set { SetValue("LinkLineStyle", LineStyle.Solid, value); }
        }

        public LinkLineArrowStyle LinkLineStartArrowStyle
        {
            // Arrow style, fill, length and width are stored separately for each end of a link
            // line, so start and end settings can differ.
            get { return GetValue<LinkLineArrowStyle>("LinkLineStartArrowStyle", LinkLineArrowStyle.None); }
            set { SetValue("LinkLineStartArrowStyle", LinkLineArrowStyle.None, value); }
        }

        public LinkLineArrowStyle LinkLineEndArrowStyle
        {
            get { return GetValue<LinkLineArrowStyle>("LinkLineEndArrowStyle", LinkLineArrowStyle.None); }
            set { SetValue("LinkLineEndArrowStyle", LinkLineArrowStyle.None, value); }
        }

        public bool LinkEndFilled
        {
            get { return GetValue<bool>("LinkEndFilled", true); }
            set { SetValue("LinkEndFilled", true, value); }
        }

        public bool LinkStartFilled
        {
            get { return GetValue<bool>("LinkStartFilled", true); }
            set { SetValue("LinkStartFilled", true, value); }
        }

        public float LinkLineStartArrowLength
        {
            // Start and end arrows share the same default length of 15 and width of 8.
            get { return GetValue<float>("LinkLineStartArrowLength", 15.0f); }
            set { SetValue("LinkLineStartArrowLength", 15.0f, value); }
        }

        public float LinkLineStartArrowWidth
        {
            get { return GetValue<float>("LinkLineStartArrowWidth", 8.0f); }
            set { SetValue("LinkLineStartArrowWidth", 8.0f, value); }
        }

        public float LinkLineEndArrowLength
        {
            get { return GetValue<float>("LinkLineEndArrowLength", 15.0f); }
            set { SetValue("LinkLineEndArrowLength", 15.0f, value); }
        }

        public float LinkLineEndArrowWidth
        {
            get { return GetValue<float>("LinkLineEndArrowWidth", 8.0f); }
            set { SetValue("LinkLineEndArrowWidth", 8.0f, value); }
        }

        public GRAPHIC_CLASS AttachedGraphicType
        {
            // Attached graphics default to GRAPHIC_CLASS.TEXT when no type is stored.
            get { return GetValue<GRAPHIC_CLASS>("AttachedGraphicType", GRAPHIC_CLASS.TEXT); }
            set { SetValue("AttachedGraphicType", GRAPHIC_CLASS.TEXT, value); }
        }

        public float LineWidth
        {
            get { return GetValue<float>("LineWidth", 1.0f); }
            set { SetValue("LineWidth", 1.0f, value); }
        }

        public Color LineColor
        {
            get { return GetValue<Color>("LineColor", "Black"); }
            set { SetValue("LineColor", "Black", value); }
        }

        public float RectCornerAmount
        {
            // Corner amount and corner mode are separate keys; Rounded is the default mode.
            get { return GetValue<float>("RectCornerAmount", 15.0f); }
            set { SetValue("RectCornerAmount", 15.0f, value); }
        }

        public CornerStyle RectCornerMode
        {
            get { return GetValue<CornerStyle>("RectCornerMode", CornerStyle.Rounded); }
            set { SetValue("RectCornerMode", CornerStyle.Rounded, value); }
        }

        public GraphicColoringMode ColoringMode
        {
            // Rainbow is the default coloring mode; RainbowSaturation and RainbowAngle below
            // default to 1 and 0.
            get { return GetValue<GraphicColoringMode>("ColoringMode", GraphicColoringMode.Rainbow); }
            set { SetValue("ColoringMode", GraphicColoringMode.Rainbow, value); }
        }

        public float RainbowSaturation
        {
            get { return GetValue<float>("RainbowSaturation", 1.0f); }
            set { SetValue("RainbowSaturation", 1.0f, value); }
        }

        public float RainbowAngle
        {
            get { return GetValue<float>("RainbowAngle", 0.0f); }
            set { SetValue("RainbowAngle", 0.0f, value); }
        }

        public Color BackgroundColor
        {
            get { return GetValue<Color>("BackgroundColor", "White"); }
            set { SetValue("BackgroundColor", "White", value); }
        }

        public float BackgroundImageOpacity
        {
            // Opacity defaults to 1.0 when nothing is stored.
            get { return GetValue<float>("BackgroundImageOpacity", 1.0f); }
            set { SetValue("BackgroundImageOpacity", 1.0f, value); }
        }

        public ImageTileMode BackgroundImageTileMode
        {
            get { return GetValue<ImageTileMode>("BackgroundImageTileMode", ImageTileMode.CenterTile); }
            set { SetValue("BackgroundImageTileMode", ImageTileMode.CenterTile, value); }
        }

        public bool ShowCollapseSign
        {
            get { return GetValue<bool>("ShowCollapseSign", true); }
            set { SetValue("ShowCollapseSign", true, value); }
        }

        public bool ShowPageFrames
        {
            get { return GetValue<bool>("ShowPageFrames", true); }
            set { SetValue("ShowPageFrames", true, value); }
        }

        public OutlineFormat[] OutlineFormat
        {
            // Unlike the string arrays below, no default items are passed, so what an unset key
            // yields depends on GetArrayValue in the base class.
            get { return GetArrayValue<OutlineFormat>("OutlineFormat"); }
            set { SetArrayValue<OutlineFormat>("OutlineFormat", value); }
        }

        public int OutlineNumbersToLevel
        {
            // Defaults to -1 when nothing has been stored under OutlineNumbersToLevel.
            get { return GetValue<int>("OutlineNumbersToLevel", -1); }
            set { SetValue("OutlineNumbersToLevel", -1, value); }
        }

        public bool ChildOutlineNumberingTopDown
        {
            get { return GetValue<bool>("ChildOutlineNumberingTopDown", true); }
            set { SetValue("ChildOutlineNumberingTopDown", true, value); }
        }

        public bool DisplayingBoundaries
        {
            // Boundary display is on by default; the BoundaryDefault settings that follow supply
            // the look used for boundaries.
            get { return GetValue<bool>("DisplayingBoundaries", true); }

            set { SetValue("DisplayingBoundaries", true, value); }
        }

        public Color BoundaryDefaultLineColor
        {
            get { return GetValue<Color>("BoundaryDefaultLineColor", "Black"); }
            set { SetValue("BoundaryDefaultLineColor", "Black", value); }
        }

        public Color BoundaryDefaultFillColor
        {
            get { return GetValue<Color>("BoundaryDefaultFillColor", "White"); }
            set { SetValue("BoundaryDefaultFillColor", "White", value); }
        }

        public LineStyle BoundaryDefaultLineStyle
        {
            get { return GetValue<LineStyle>("BoundaryDefaultLineStyle", LineStyle.Solid); }
            set { SetValue("BoundaryDefaultLineStyle", LineStyle.Solid, value); }
        }

        public float BoundaryDefaultLineWidth
        {
            get { return GetValue<float>("BoundaryDefaultLineWidth", 1.0f); }
            set { SetValue("BoundaryDefaultLineWidth", 1.0f, value); }
        }

        public float BoundaryDefaultCurveRadius
        {
            get { return GetValue<float>("BoundaryDefaultCurveRadius", 10.0f); }
            set { SetValue("BoundaryDefaultCurveRadius", 10.0f, value); }
        }

        public BoundaryCornerStyle BoundaryDefaultCornerStyle
        {
            get { return GetValue<BoundaryCornerStyle>("BoundaryDefaultCornerStyle", BoundaryCornerStyle.Rounded); }
            set { SetValue("BoundaryDefaultCornerStyle", BoundaryCornerStyle.Rounded, value); }
        }

        public float BoundaryDefaultMargin
        {
            get { return GetValue<float>("BoundaryDefaultMargin", 3.0f); }
            set { SetValue("BoundaryDefaultMargin", 3.0f, value); }
        }

        /// <summary>
        /// The inherit-line-color flag is stored separately from BoundaryDefaultLineColor.
        /// </summary>
        public bool BoundaryDefaultInheritsLineColor
        {
            get { return GetValue<bool>("BoundaryDefaultInheritsLineColor", true); }
            set { SetValue("BoundaryDefaultInheritsLineColor", true, value); }
        }

        public bool BoundaryDefaultDrawsFill
        {
            // Fill is off and line is on by default, so a boundary with stored defaults draws only
            // its outline.
            get { return GetValue<bool>("BoundaryDefaultDrawsFill", false); }
            set { SetValue("BoundaryDefaultDrawsFill", false, value); }
        }

        public bool BoundaryDefaultDrawsLine
        {
            get { return GetValue<bool>("BoundaryDefaultDrawsLine", true); }
            set { SetValue("BoundaryDefaultDrawsLine", true, value); }
        }

        public bool IsSwDialogueBOPage
        {
            // The screenplay settings come in pairs: a flag stored under an Is key and the text
            // stored under the matching Text key, each with its own default.
            get { return GetValue<bool>("IsSwDialogueBOPage", true); }
            set { SetValue("IsSwDialogueBOPage", true, value); }
        }

        public bool IsSwDialogueTONPage
        {
            get { return GetValue<bool>("IsSwDialogueTONPage", true); }
            set { SetValue("IsSwDialogueTONPage", true, value); }
        }

        public bool IsSwDialogueAutoChar
        {
            get { return GetValue<bool>("IsSwDialogueAutoChar", true); }
            set { SetValue("IsSwDialogueAutoChar", true, value); }
        }

        public string SwSceneBOPageText
        {
            // The default text is stored as given, including its parentheses.
            get { return GetValue<string>("SwSceneBOPageText", "(CONTINUED)"); }
            set { SetValue("SwSceneBOPageText", "(CONTINUED)", value); }
        }

        public string SwSceneTONPageText
        {
            get { return GetValue<string>("SwSceneTONPageText", "CONTINUED"); }
            set { SetValue("SwSceneTONPageText", "CONTINUED", value); }
        }

        public bool IsSwSceneBOPage
        {
            get { return GetValue<bool>("IsSwSceneBOPage", true); }
            set { SetValue("IsSwSceneBOPage", true, value); }
        }

        public bool IsSwSceneTONPage
        {
            get { return GetValue<bool>("IsSwSceneTONPage", true); }
            set { SetValue("IsSwSceneTONPage", true, value); }
        }

        /// <summary>
        /// Defaults to true like the other screenplay flags.
        /// </summary>
        public bool IsSceneContNoSwitch
        {
            get { return GetValue<bool>("IsSceneContNoSwitch", true); }
            set { SetValue("IsSceneContNoSwitch", true, value); }
        }

        public string SwDialogueBOPageText
        {
            get { return GetValue<string>("SwDialogueBOPageText", "(MORE)"); }
            set { SetValue("SwDialogueBOPageText", "(MORE)", value); }
        }

        public string SwDialogueTONPageText
        {
            get { return GetValue<string>("SwDialogueTONPageText", "(cont'd)"); }
            set { SetValue("SwDialogueTONPageText", "(cont'd)", value); }
        }

        public String[] TransitionPrefixArray
        {
            // Default items are passed after the key; with nothing stored, the nine listed
            // transitions are used in the order given.
            get { return GetArrayValue<string>("TransitionPrefixArray", "CUT TO:", "FADE IN:", "FADE OUT.", "FADE TO:", "DISSOLVE TO:", "BACK TO:", "MATCH CUT TO:", "JUMP CUT TO:", "FADE TO BLACK."); }
            set { SetArrayValue("TransitionPrefixArray", value); }
        }

        public string[] CharacterExtensionArray
        {
            // Five default character extensions are used when nothing is stored under this key.
            get { return GetArrayValue<string>("CharacterExtensionArray", "(V.O.)", "(O.S.)", "(O.C.)", "(CONT'D)", "(SUBTITLE)"); }
            set { SetArrayValue("CharacterExtensionArray", value); }
        }

        public string[] ScenePrefixArray
        {
            // Each of the four defaults ends with a space that is part of the value, so edits to
            // these defaults need to keep it where it is wanted.
            get { return GetArrayValue<string>("ScenePrefixArray", "INT. ", "EXT. ", "I/E ", "INT./EXT "); }
            set { SetArrayValue("ScenePrefixArray", value); }
        }

        public string[] SceneTimeArray
        {
            // Ten default scene times are used when nothing is stored under this key.
            get { return GetArrayValue<string>("SceneTimeArray", "DAY", "NIGHT", "LATER", "MOMENTS LATER", "CONTINUOUS", "MORNING", "AFTERNOON", "EVENING", "MAGIC HOUR", "THE NEXT DAY"); }
            set { SetArrayValue("SceneTimeArray", value); }
        }

        public Color KnobColor
        {
            // Fixed value with no setter and no stored key, so it cannot be changed through
            // preferences.
            get { return Color.DarkGray; }
        }

        public Color ControlDarkShadowColor
        {
            // Also fixed and never stored, like KnobColor.
            get { return Color.Black; }
        }
        #region IXMLConfigurationBase Members

        /// <summary>
        /// Overrides the base class's version hook; it returns the version it receives and changes
        /// no stored values, whatever that version is.
        /// </summary>
        protected override int Upgrade(int currentVersion)
        {
            return currentVersion;
        }

        #endregion
    }
}
