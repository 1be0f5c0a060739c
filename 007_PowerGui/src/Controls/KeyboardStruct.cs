using System;
using System.Windows.Forms;

namespace PowerGui.Controls {
    public struct KeyboardStruct {
        
        /// <summary>
        /// Specifies the virtual-key code.
        /// </summary>
        public Keys Keys;

        /// <summary>
        /// Specifies the repeat count.
        /// </summary>
        public int RepeatCount;

        /// <summary>
        /// Specifies the scan code.
        /// </summary>
        public int ScanCode;

        /// <summary>
        /// Specifies whether the key is an extended key, such as a function key or 
        /// a key on the numeric keypad.
        /// </summary>
        public bool IsExtendedKey;

        /// <summary>
        /// Specifies the context code.
        /// </summary>
        public bool IsAltDown;

        /// <summary>
        /// Specifies the previous key state.
        /// </summary>
        public bool WasDown;
        
        /// <summary>
        /// Specifies the transition state.
        /// </summary>
        public bool IsDown;

        /// <summary>
        /// Converts the keyboard hook parameters to a KeyboardStruct.
        /// </summary>
        /// <param name="e">The hook event arguments.</param>
        /// <returns>The decoded keyboard information.</returns>
        public static KeyboardStruct FromHook(HookEventArgs e) {
            KeyboardStruct result = new KeyboardStruct();
            result.Keys = (Keys)(int)(IntPtr)e.WParam;
            // LParam bit layout: bits 0-15 repeat count, 16-23 scan code, 24 extended key, 29
            // context code, 30 previous state, 31 transition. For example, 0x001E0001 gives repeat
            // 1 and scan code 0x1E.
            int paramAsInt = (int)(IntPtr)e.LParam;
            result.RepeatCount = paramAsInt & 0xffff;
            result.ScanCode = (paramAsInt & 0xff0000) >> 16;
            result.IsExtendedKey = ((paramAsInt & 0x1000000) != 0);
            result.IsAltDown = ((paramAsInt & 0x20000000) != 0);
            result.WasDown = ((paramAsInt & 0x40000000) != 0);
            // A set bit 31 means the key is being released, so IsDown is true when the bit is
            // clear. The mask needs unchecked because 0x80000000 exceeds int.MaxValue.
            result.IsDown = ((paramAsInt & unchecked((int)0x80000000)) == 0);
            return result;
        }

        public override string ToString() {
            return string.Format("KeyboardStruct(Keys: {0}, Repeat: {1}, Code: {2}, IsExtended: {3}, IsALT: {4}, WasDown: {5}, IsDown: {6})", 
                Keys, RepeatCount, ScanCode, IsExtendedKey, IsAltDown, WasDown, IsDown);
        }
    }
}
