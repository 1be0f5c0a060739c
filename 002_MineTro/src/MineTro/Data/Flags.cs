/*
 * Declares two bit-flag enums in which each member takes one bit, and a value combines members
 * with bitwise OR. Each All member ORs every named bit: TX_INCL.All is 0x1F and SW_INCL.All is
 * 0x3F.
 */
using System;


namespace MineTro.Data
{
    [Flags()]
    public enum TX_INCL
    {
        None = 0,

        LONG_TEXT = 0x01,
        ATTACHED_GR_TEXT = 0x02,
        SW_SCRIPT = 0x04,
        HIDDEN = 0x08,
        BR_TEXT = 0x10,
        All = LONG_TEXT|ATTACHED_GR_TEXT|SW_SCRIPT|HIDDEN|BR_TEXT
    }
    [Flags()]
    public enum SW_INCL
    {
        None = 0,

        ATTACHED_GR_TEXT = 0x01,
        BR_WO_SCRIPT = 0x02,
        HIDDEN = 0x04,
        LONG_TEXT = 0x08,
        MM_TEXT = 0x10,
        ALL_SCRIPT = 0x20,
        All = ALL_SCRIPT|ATTACHED_GR_TEXT | BR_WO_SCRIPT | HIDDEN | LONG_TEXT | MM_TEXT

    }


}
