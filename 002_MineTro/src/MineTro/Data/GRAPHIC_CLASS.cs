/*
 * Numbers the graphic kinds from 1 to 10 and three text positions from 1 to 3; neither enum has a
 * zero member.
 */
namespace MineTro.Data
{
    public enum GRAPHIC_CLASS
    {
        LINE = 1,
        RECTANGLE = 2,
        OVAL = 3,
        IMAGE = 4,
        FLEXIBRANCH = 5,
        CLOUD = 6,
        CUSTOM = 7,
        TEXT = 8,
        WINDOWS_IMAGE = 9,
        BOUNDARY = 10
    }

    public enum TextRelativePosition 
    {
         Above = 1,
         Centered = 2,
         Below =3
    }
}
