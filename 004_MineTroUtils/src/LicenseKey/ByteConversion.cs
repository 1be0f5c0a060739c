using System;

namespace MineTro.Utils.LicenseKey
{
    /// <summary>
    /// Int to bytes helper
    /// </summary>
    public class ByteConversion
    {
        /// <summary>
        /// Fetches all 4 bytes from buffer into the resulting "int" value
        /// </summary>
        public static uint ToUint(byte[] buf, int offset)
        {
            // Reads four bytes big-endian: the byte at offset is the most significant.
            return ToUint(ByteSize.Int32, buf, offset);
        }

        /// <summary>
        /// Writes all 4 bytes of the "int" value into the buffer
        /// </summary>
        public static void ToBytes(uint val, byte[] dst, int offset)
        {
            ToBytes(ByteSize.Int32, val, dst, offset);
        }

        /// <summary>
        /// Collects the bytes from the buffer 
        /// </summary>
        public static uint ToUint(ByteSize size, byte[] buf, int offset)
        {
            // Big-endian: the byte at offset ends up most significant. Example: bytes 01 02 03 04
            // give 0x01020304; with Int16 only 01 02 are read, giving 0x0102.
            uint result = buf[offset];

            if (size == ByteSize.Int8)
                return (result);

            result = (result << 8) | buf[offset + 1];

            if (size == ByteSize.Int16)
                return (result);

            // Int32 reads offset..offset+3; the caller must supply at least that many bytes past
            // offset.
            result = (result << 8) | buf[offset + 2];
            result = (result << 8) | buf[offset + 3];

            return (result);
        }

        /// <summary>
        /// Cuts the int value checksum/version into bytes
        /// </summary>
        public static void ToBytes(ByteSize size, uint val, byte[] dst, int offset)
        {
            //no breaks, fetching 4 onwards
            switch (size)
            {
                // Writes from the last byte back to offset, so the output is big-endian and
                // matches ToUint. The goto cases fall through to the smaller sizes. Example:
                // 0x01020304 as Int32 gives 01 02 03 04.
                case ByteSize.Int32:
                    dst[offset + 3] = (byte)(val % 256);
                    val >>= 8;

                    dst[offset + 2] = (byte)(val % 256);
                    val >>= 8;
                    goto case ByteSize.Int16;

                // For Int16 only the low 16 bits are kept: 0x1234ABCD becomes AB CD.
                case ByteSize.Int16:
                    dst[offset + 1] = (byte)(val % 256);
                    val >>= 8;

                    goto case ByteSize.Int8;

                case ByteSize.Int8:
                    dst[offset] = (byte)(val % 256);
                    break;
            }
        }
    }
}
