/*
 * Plain enumerations for the data model's layout, line, arrow, color, outline, corner, knob,
 * margin and script-export options, with no behaviour of their own. Most members have explicit
 * numbers, so reordering them keeps their integer values, while editing a number changes them. The
 * two [Flags] enums combine members with bitwise OR.
 */
using System;


namespace MineTro.Data
{
    public enum EnclosedImageLayoutMode
    {
        Auto = 0,
        Custom = 1,
        StretchToFit = 2,
    }
    internal enum FlipTo
    {
        None = 0,
        Right = 1,
        Left = 2,
    }
    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no named member.
    /// </summary>
    public enum LayoutAssistanceMode
    {
        FreeLayout = 1,
        AssistedLayout = 2,
        ControlledLayout = 3,
    }
    /// <summary>
    /// INVALID takes 0, so default(LineStyle), such as an unassigned field, reads as INVALID rather
    /// than Solid.
    /// </summary>
    public enum LineStyle
    {
        INVALID = 0,
        Solid = 1,
        Dots = 2,
        ShortDash = 3,
        ShortDashDot = 4,
        LongDash = 5,
        LongDashDot = 6,
        LongDashDotDot = 7,
        None = 8,
    }
    /// <summary>
    /// Describes an enumeration for the styles possible when drawing the arrows of link lines
    /// </summary>
    public enum LinkLineArrowStyle
    {
        None = 0,
        Arrow = 1,
        Oval = 2,
        Rectangle = 3,
        Diamond = 4
    }
    public enum LinkLineColorMode
    {
        StartColor = 0,
        EndColor = 1,
        DefinedColor = 2
    }
    public enum OutlineFormat
    {
        Numeric = 0,
        UpperCaseAlpha = 1,
        LowerCaseAlpha = 2,
        UpperCaseRoman = 3,
        LowerCaseRoman = 4
    }
    /// <summary>
    /// Implicit values: Top 0, Bottom 1, Left 2, Right 3.
    /// </summary>
    public enum RectSide
    {
        Top,
        Bottom,
        Left,
        Right
    }
    public enum ImageTileMode
    {
        InCenterTile = 0,
        CenterTile = 1,
        ImageBackground = 2
    }
    public enum CornerStyle
    {
        Square = 0,
        Rounded = 1,
        Chamfered = 2,
        Angled = 3,
        Wavy = 4
    }
    /// <summary>
    /// Backed by uint; values 0 to 14 form a plain sequence, not bit masks, and the enum is not
    /// marked [Flags].
    /// </summary>
    public enum NMKnob : uint
    {
        None = 0,
        UpperLeft = 1,
        UpperMiddle = 2,
        UpperRight = 3,
        MiddleLeft = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerMiddle = 7,
        LowerRight = 8,
        LeftPoint = 9,
        RightPoint = 10,
        InnerEndLeft = 11,
        InnerEndRight = 12,
        Intermediate1 = 13,
        Intermediate2 = 14
    }
    /// <summary>
    /// Each named knob is a single bit from 2 through 256; AllKnobs is uint.MaxValue, setting every
    /// bit, so a test like (AllKnobs &amp; UpperLeft) != 0 holds for any bit.
    /// </summary>
    [Flags()]
    public enum NMKnobMasks : uint
    {
        NoneMask = 0,
        UpperLeft = 2,
        UpperMiddle = 4,
        UpperRight = 8,
        MiddleLeft = 16,
        MiddleRight = 32,
        LowerLeft = 64,
        LowerMiddle = 128,
        LowerRight = 256,
        AllKnobs = uint.MaxValue
    }
    public enum GraphicColoringMode
    {
        Rainbow = 1,
        Fixed = 2,
        Interpolated = 3
    }
    public enum MarginUnit
    {
        Inch,
        Centimetre,
        Points
    }

    /// <summary>
    /// All ORs the seven bits 0x01 through 0x40, giving 0x7F (127); None (0) sets no bit.
    /// </summary>
    [Flags()]
    public enum SCRIPT_EXPORT
    {
        None = 0,

        INCLUDE_TEXT = 0x01,
        INCLUDE_LONG_TEXT = 0x02,
        INCLUDE_ATTACHED_TEXT = 0x04,
        INCLUDE_BRANCHES_WITHOUT_SCRIPT = 0x08,
        INCLUDE_HIDDEN_BRANCHES = 0x10,
        INCLUDE_DISABLED_BRANCHES = 0x20,
        INCLUDE_RTF_COMMANDS = 0x40,
        All = INCLUDE_TEXT|
            INCLUDE_LONG_TEXT|
            INCLUDE_ATTACHED_TEXT|
            INCLUDE_BRANCHES_WITHOUT_SCRIPT|
            INCLUDE_HIDDEN_BRANCHES|
            INCLUDE_DISABLED_BRANCHES|
            INCLUDE_RTF_COMMANDS
    }
    
}
