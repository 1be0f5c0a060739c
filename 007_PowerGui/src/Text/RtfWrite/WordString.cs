/*
 * Holds one text fragment and writes it as bytes to a stream for the RTF writer.
 */
using System.IO;
using System;

namespace PowerGui.Text.RtfWrite {
    class WordString : IWordStreamer {
        private string _value;
        
        public WordString(string Value, Boolean DoEncoding) {
            // Encoding happens once, here at construction, so RenderToStream only converts the
            // stored text to bytes.
            if (DoEncoding) {
                _value = Utility.Encode(Value);
            } else {
                _value = Value;
            }
        }

        #region IWordStreamer Members
        public void RenderToStream(Stream ms) {
            byte[] temp;

            temp = Utility.StringToByte(_value);
            ms.Write(temp, 0, (int) temp.Length);
        }
        #endregion
    }
}
