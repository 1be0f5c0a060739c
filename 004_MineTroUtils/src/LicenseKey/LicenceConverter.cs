#region Using Directives

using System;

#endregion

namespace MineTro.Utils.LicenseKey
{
    /// <summary>
    /// Wraps license key bytes and offers converting to several data.
    /// </summary>
    public class LicenceConverter
    {
        #region Constants (1) 

        /// <summary>
        /// The size in bytes of a valid date representation in license keys.
        /// </summary>
        public const int DateLength = 2;

        #endregion Constants

        #region Fields (2) 

        /// <summary>
        /// This is the key's own byte array, not a copy, so every setter writes straight into the
        /// key.
        /// </summary>
        private byte[] buffer;
        /// <summary>
        /// The position is not range-checked here; multi-byte reads and writes at the end of the
        /// buffer fail in the array access or conversion.
        /// </summary>
        private int position;

        #endregion Fields

        #region Constructors (2)

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenceConverter" /> class.
        /// </summary>
        public LicenceConverter(LicenceKey key) : this(key, 0) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenceConverter" /> class.
        /// </summary>
        /// <param name="key">The associated <see cref="LicenceKey"/>.</param>
        /// <param name="position">The position in <paramref name="key"/>.</param>
        public LicenceConverter(LicenceKey key, int position)
        {
            this.buffer = key.bytes;
            this.position = position; 
        }

        #endregion

        #region Public Properties (8) 

        /// <summary>
        /// Gets or sets the position in the key bytes.
        /// </summary>
        /// <value>The position.</value>
        public int Offset
        {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// Gets the byte8.
        /// </summary>
        /// <value>The byte8.</value>
        public byte Byte
        {
            // One byte is read or written at Offset; SByte, HiHex, LowHex and the bit indexer all
            // go through this byte.
            get { return (byte)ByteConversion.ToUint(ByteSize.Int8, buffer, position); }
            set { ByteConversion.ToBytes(ByteSize.Int8, (uint)value, buffer, position); }
        }

        /// <summary>
        /// Gets the date.
        /// </summary>
        public DateTime? Date
        {
            // A date takes DateLength bytes, at Offset and Offset + 1.
            get { return GetDateTime(buffer[position], buffer[position + 1]); }
            set 
            {
                byte b1, b2;
                SetDateTime(value, out b1, out b2);
                buffer[position] = b1;
                buffer[position + 1] = b2;
            }
        }

        /// <summary>
        /// Gets the sbyte8.
        /// </summary>
        /// <value>The byte8.</value>
        public sbyte SByte
        {
            get { return (sbyte)this.Byte; }
            set { this.Byte = (byte)value; }
        }

        /// <summary>
        /// Gets or sets an Int32.
        /// </summary>
        public int Int
        {
            // The cast reinterprets the bits, so a stored 0xFFFFFFFF reads back as -1.
            get { return (int)UInt; }
            set { UInt = (uint)value; }
        }

        /// <summary>
        /// Gets or sets a Int16.
        /// </summary>
        public short Short
        {
            get { return (short)UShort; }
            set { UShort = (ushort)value; }
        }

        /// <summary>
        /// Gets or sets a UInt32.
        /// </summary>
        public uint UInt
        {
            get { return ByteConversion.ToUint(ByteSize.Int32, buffer,position); }
            set { ByteConversion.ToBytes(ByteSize.Int32, value, buffer,position); }
        }

        /// <summary>
        /// Gets or sets a UInt16.
        /// </summary>
        public ushort UShort
        {
            get { return (ushort)ByteConversion.ToUint(ByteSize.Int16, buffer, position); }
            set { ByteConversion.ToBytes(ByteSize.Int16, (uint)value, buffer, position); }
        }

        #endregion Public Properties

        #region Private static methods (2)

        private static DateTime? GetDateTime(byte b1, byte b2)
        {
            // Layout: 7 bits of year offset from 2000, then 5 bits of day and 4 bits of month. For
            // example, 15 March 2010 is stored as 0x14 0xF3: year 10 << 1 = 0x14, the day's high
            // bit 0 leaves 0x14, then (15 & 0x0F) << 4 = 0xF0 with month 3 gives 0xF3.
            int y = 2000 + ((b1 >> 1) & (0x7F));
            int d = ((b1 & 1) << 4 | ((b2 & 0xF0) >> 4));
            int m = b2 & 0x0F;

            // Two zero bytes encode "no date", matching what SetDateTime writes for null.
            if (y == 2000 && d == 0 && m == 0)
                return null;

            // Bytes that decode to an invalid day or month make the DateTime constructor throw
            // ArgumentOutOfRangeException.
            return new DateTime(y, m, d);
        }

        private static void SetDateTime(DateTime? aDate, out byte b1, out byte b2)
        {
            if (!aDate.HasValue)
            {
                b1 = 0;
                b2 = 0;
                return;
            }

            DateTime date = aDate.Value;

            // Years 2000 to 2127 pass this check.
            if (date.Year < 2000 || date.Year > (2000 + 0x7f))
                throw new ArgumentException("Years should be in the range [2000 - 2127]");

            int year = date.Year - 2000;
            int month = date.Month;
            int day = date.Day;

            // Shifting the 7-bit year left by one leaves the low bit free for the day's top bit.
            b1 = (byte)(year << 1); // 127 = 0111_1111 15 -> ok
            b1 = (byte)(b1 | (day >> 4));

            // The byte cast drops the day's top bit, which b1 already holds; the low four bits of
            // the day go into the high nibble.
            b2 = (byte)(day << 4);
            b2 = (byte)(b2 | month); // month: 12 -> ok
        }

        #endregion

        #region Public Methods (2)

        /// <summary>
        /// Gets the hi hex.
        /// </summary>
        /// <value>The hi hex.</value>
        public byte HiHex
        {
            // The value is read-modify-written through Byte, so the other nibble is kept.
            get { return (byte)((this.Byte >> 4) % 16); }
            set
            {
                // Only values 0 to 15 fit in a nibble; larger values throw instead of being
                // truncated.
                if (value >= 16)
                    throw new ArgumentOutOfRangeException("0 <= value < 16");
                byte oldval = this.Byte;
                oldval &= 0x0F;
                oldval |= (byte)(value << 4);
                this.Byte = oldval;
            }
        }

        /// <summary>
        /// Gets or sets the index-th bit.
        /// </summary>
        /// <value>The index-th bit.</value>
        public bool this[int bitIndex] 
        {
	        get
	        {
                if (bitIndex < 0 || bitIndex > 7)
                    throw new ArgumentOutOfRangeException();

                // Bit 0 is the least significant bit of the byte at Offset.
                int res = buffer[position] >> bitIndex;

                return ((res & 1) != 0);
	        }
	        set 
	        {
                if (bitIndex < 0 || bitIndex > 7)
                    throw new ArgumentOutOfRangeException();

                // Setting a bit ORs in the mask; clearing it ANDs with the inverted mask, leaving
                // the other bits unchanged.
                if(value)
                    buffer[position] = (byte)(buffer[position] | 1<<bitIndex);
                else
                    buffer[position] = (byte)(buffer[position] & (0xFF ^ (1<<bitIndex)));
	        }
        }
    
        /// <summary>
        /// Gets the low hex.
        /// </summary>
        /// <value>The low hex.</value>
        public byte LowHex
        {
            get { return (byte)(this.Byte % 16); }
            set
            {
                if (value >= 16)
                    throw new ArgumentOutOfRangeException("0 <= value < 16");
                // The high nibble is kept and only the low four bits are replaced.
                byte oldval = this.Byte;
                oldval &= 0xF0;
                oldval |= (byte)value;
                this.Byte = oldval;
            }
        }
        
        #endregion
    }
}
