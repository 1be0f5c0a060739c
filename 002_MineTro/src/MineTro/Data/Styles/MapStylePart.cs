/*
 * Holds map-level style values — background, coloring, layout and outline numbering — in the base
 * StylePart's keyed store. Each property reads and writes one string key through
 * GetValue/SetValue. Apply copies only the background group onto each NMMap among the given
 * objects and skips other objects; CanApply reports whether any NMMap is present.
 * OutlineFormatSettings keeps its values as strings in the store and converts them when read or
 * written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using MineTro.Data.Utils;
using PowerGui.Utils;

namespace MineTro.Data.Styles
{
    public class MapStylePart : StylePart
    {
        internal MapStylePart(IStyleDataProvider provider)
            : base(provider)
        {
        }
        public override string ClassIdentifier
        {
            get
            {
                return "map";
            }
        }
        /// <summary>
        /// Objects that are not NMMap are skipped. When ApplyBackground is false, nothing is
        /// written to any map.
        /// </summary>
        public override void Apply(IEnumerable<object> objects)
        {
            foreach (object obj in objects)
            {
                if (obj is NMMap)
                {
                    NMMap map = obj as NMMap;
                    if (ApplyBackground)
                    {
                        map.BackgroundSettings.Inherits = false;
                        // Every background field below is written through the object returned by
                        // Value, after Inherits has been cleared on the map's setting.
                        NMBackgroundSettings settings = map.BackgroundSettings.Value;

                        // Apply background color
                        settings.Color = BackgroundColor;

                        // Apply background image
                        settings.Image = GetBackgroundImage();
                        // The two integer offsets become one PointF. For example, offsets 10 and
                        // -5 give (10, -5).
                        settings.ImageOffset = new PointF(BackgroundImageOffsetX, BackgroundImageOffsetY);
                        settings.ImageOpacity = BackgroundImageOpacity;
                        // This must come after the Image assignment, because the size is read from
                        // the image just set; a style without an image gives an empty size.
                        settings.ImageSize = settings.Image != null ? (SizeF)settings.Image.Size : SizeF.Empty;
                        // The tile mode comes from the lower-case-named property, which reads the
                        // "backgroundImageTileMode" key.
                        settings.ImageTileMode = backgroundImageTileMode;
                    }
                }
            }
        }
        /// <summary>
        /// Returns at the first NMMap found. An empty sequence, or one without maps, gives false;
        /// those are exactly the cases in which Apply changes nothing.
        /// </summary>
        public override bool CanApply(IEnumerable<object> objects)
        {
            foreach (object obj in objects)
            {
                if (obj is NMMap)
                    return true;
            }
            return false;
        }

        #region style properties
        // Background properties
        public bool ApplyBackground
        {
            // Each getter returns whatever the base store holds for its key. Renaming a key string
            // would stop earlier stored values from being found.
            get
            {
                return GetValue<Boolean>("applyBackground");
            }
            set
            {
                SetValue("applyBackground", value);
            }
        }
        // Image offsets
        public int BackgroundImageOffsetX
        {
            get
            {
                return GetValue<int>("backgroundImageOffsetX");
            }
            set
            {
                SetValue("backgroundImageOffsetX", value);
            }
        }
        public int BackgroundImageOffsetY
        {
            get
            {
                return GetValue<int>("backgroundImageOffsetY");
            }
            set
            {
                SetValue("backgroundImageOffsetY", value);
            }
        }
        // Background image properties
        // Background image opacity
        public float BackgroundImageOpacity
        {
            get
            {
                return GetValue<float>("backgroundImageOpacity");
            }
            set
            {
                SetValue("backgroundImageOpacity", value);
            }
        }
        // Background image
        public byte[] BackgroundImageData
        {
            // The image is kept only as bytes. GetBackgroundImage and SetBackgroundImage convert
            // between these bytes and an Image through ImageUtil.
            get
            {
                return GetValue<byte[]>("backgroundImageData");
            }
            set
            {
                SetValue("backgroundImageData", value);
            }
        }

        // access helpers for getting the background image
        public Image GetBackgroundImage()
        {
            // Builds an Image from the stored bytes on every call, so Apply always gets an image
            // made from the current data.
            return ImageUtil.GetImage(BackgroundImageData);
        }
        public void SetBackgroundImage(Image image)
        {
            // Converts the image to bytes and stores those, replacing any earlier image data.
            BackgroundImageData = ImageUtil.GetData(image);
        }

        // Background color
        public Color BackgroundColor
        {
            get
            {
                return GetValue<Color>("backgroundColor");
            }
            set
            {
                SetValue("backgroundColor", value);
            }
        }
        public ImageTileMode backgroundImageTileMode
        {
            get
            { return GetValue<ImageTileMode>("backgroundImageTileMode"); }
            set
            { SetValue("backgroundImageTileMode", value); }
        }
        // Coloring properties
        public bool ApplyColoring
        {
            get
            {
                return GetValue<Boolean>("applyColoring");
            }
            set
            {
                SetValue("applyColoring", value);
            }
        }
        // The graphic coloring mode
        public GraphicColoringMode GraphicColoringMode
        {
            get
            {
                return GetValue<GraphicColoringMode>("graphicColoringMode");
            }
            set
            {
                SetValue("graphicColoringMode", value);
            }
        }
        // The starting angle of the topmost branch in rainbow coloring mode
        public float RainbowAngle
        {
            get
            {
                return GetValue<float>("rainbowAngle");
            }
            set
            {
                SetValue("rainbowAngle", value);
            }
        }
        // The saturation of colors in rainbow coloring mode
        public float RainbowSaturation
        {
            get
            {
                return GetValue<float>("rainbowSaturation");
            }
            set
            {
                SetValue("rainbowSaturation", value);
            }
        }
        // Layout properties
        public bool ApplyAutolayout
        {
            get
            {
                return GetValue<Boolean>("applyAutolayout");
            }
            set
            {
                SetValue("applyAutolayout", value);
            }
        }
        // Assistance mode
        public LayoutAssistanceMode LayoutAssistanceMode
        {
            get
            {
                // This is the only getter here that passes a fallback, AssistedLayout, to
                // GetValue. The other getters use the single-argument overload.
                return GetValue<LayoutAssistanceMode>("layoutAssistanceMode",
                    LayoutAssistanceMode.AssistedLayout);
            }
            set
            {
                SetValue("layoutAssistanceMode", value);
            }
        }
        // Spacing
        public int FirstLevelSpacing
        {
            get
            {
                return GetValue<int>("firstLevelSpacing");
            }
            set
            {
                SetValue("firstLevelSpacing", value);
            }
        }
        public int InterChildSpacing
        {
            get
            {
                return GetValue<int>("interChildSpacing");
            }
            set
            {
                SetValue("interChildSpacing", value);
            }
        }
        public int RepelDistance
        {
            get
            {
                return GetValue<int>("repelDistance");
            }
            set
            {
                SetValue("repelDistance", value);
            }
        }
        // Outline number properties
        public bool ApplyOutlineNumbering
        {
            get
            {
                return GetValue<Boolean>("applyOutlineNumbering");
            }
            set
            {
                SetValue("applyOutlineNumbering", value);
            }
        }
        public bool ShowOutlineNumbers
        {
            get
            {
                return GetValue<Boolean>("showOutlineNumbers");
            }
            set
            {
                SetValue("showOutlineNumbers", value);
            }
        }
        public BranchOrderingMode OrderingMode
        {
            get
            {
                return GetValue<BranchOrderingMode>("orderingMode");
            }
            set
            {
                SetValue<BranchOrderingMode>("orderingMode", value);
            }
        }
        public int OutlineNumbersToLevel
        {
            get
            {
                return GetValue<int>("outlineNumbersToLevel");
            }
            set
            {
                SetValue("outlineNumbersToLevel", value);
            }
        }
        public bool ChildOutlineNumberingTopDown
        {
            get
            {
                return GetValue<bool>("childOutlineNumberingTopDown");
            }
            set
            {
                SetValue("childOutlineNumberingTopDown", value);
            }
        }
        /// <summary>
        /// Raw stored form of the outline formats: an object array that the OutlineFormatSettings
        /// setter fills with strings.
        /// </summary>
        private object[] InternalOutlineFormatSettings
        {
            get
            {
                return GetValue<object[]>("outlineFormatSettings");
            }
            set
            {
                SetValue("outlineFormatSettings", value);
            }
        }
        public OutlineFormat[] OutlineFormatSettings
        {          
            get
            {
                // UGLY HACK to avoid unmarshalling errors in case type defs change
                List<OutlineFormat> settings = new List<OutlineFormat>();
                // Only string entries the helper still recognizes survive, in stored order. For
                // example, three stored strings of which one is no longer defined yield a
                // two-element array.
                object[] objs = InternalOutlineFormatSettings;
                foreach (object obj in objs)
                {
                    if (obj != null && obj is string)
                    {
                        string s = obj as string;
                        if (OutlineFormatEnumHelper.Instance.IsDefined(s))
                        {
                            settings.Add(OutlineFormatEnumHelper.Instance.FromString(s));
                        }
                    }
                }
                return settings.ToArray();
            }
            set
            {
                // Each format is written as its helper string, keeping the given order. Reading
                // back drops any string that stops being defined.
                List<string> values = new List<string>();
                value.ToList().ForEach(item => {
                    values.Add(OutlineFormatEnumHelper.Instance.ToString(item));
                } );
                InternalOutlineFormatSettings = values.ToArray();
            }
        }

        #endregion
    }
}
