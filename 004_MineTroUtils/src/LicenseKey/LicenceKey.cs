using System;
using System.Text;

namespace MineTro.Utils.LicenseKey
{
	/// <summary>
	/// License codec
	/// </summary>
	public class LicenceKey
	{
		#region fields
		internal byte[] bytes = new byte[15];
		#endregion

		#region construction
		/// <summary>
		/// Construct 15 byte array basic-32 based serial number
		/// </summary>
		public LicenceKey()
		{
		}
		/// <summary>
		/// Construct serial number with 15 byte array
		/// </summary>
		/// <param name="buffer">15 byte array</param>
		public LicenceKey(byte[] buffer)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (buffer.Length != 15)
				throw new ArgumentException("buffer[].Length != 15", "buffer");
			// The array is kept as given, not copied, so later changes to the caller's array
			// change this key.
			this.bytes = buffer;
		}
		/// <summary>
		/// Construct serial number with serial number string.
		/// If the string is invalid, an ArgumentException will be thrown.
		/// </summary>
		/// <param name="str">serial number string</param>
		public LicenceKey(string str)
		{
			if (str == null || str.Trim().Length == 0)
				throw new ArgumentNullException("str");

			// remove all whitespace char in head and tail.
			str = str.Trim();
			StringBuilder sb = new StringBuilder();

			int chk = 0;
			// remove all whitespace char.
			foreach (char c in str)
			{
				if (!char.IsWhiteSpace(c) && c != '-')
				{
					// Every non-separator character, including the trailing check character, is
					// folded into the XOR, so a valid key XORs to zero. Characters outside the
					// Base32 alphabet are not rejected here first.
					chk ^= Base32.ToInt(char.ToUpper(c));
					sb.Append(c);
				}
			}
			// check
			if (chk != 0)
				throw new ArgumentException("This is not a valid serial number string.");

			//take off check sum
			sb.Length -= 1;

			this.bytes = Base32.ToByte(sb.ToString());
			// Rejects strings whose length decodes to anything other than 15 bytes.
			if (this.bytes.Length != 15)
				throw new ArgumentException("byte[].Length != 15", "str");
		}
		#endregion
		/// <summary>
		/// If it is a known serial number string return true, otherwise return false.
		/// </summary>
		/// <param name="str"> serial number string.</param>
		/// <returns> true If it is a known serial number string, otherwise false.</returns>
		public static bool IsLicenseKey(string str)
		{
			if (str == null || str.Trim().Length == 0)
				return false;
			StringBuilder sb = new StringBuilder();
			// remove all whitespace char in head and tail.
			str = str.Trim();

            int chk = 0;
            // remove all whitespace char.
            foreach (char c in str)
            {
                if (!char.IsWhiteSpace(c) && c != '-')
                {
                    char x = char.ToUpper(c);
                    // Any character outside the Base32 alphabet makes the string invalid rather
                    // than throwing.
                    if (!Base32.IsDigit(x)) return false;
                    chk ^= Base32.ToInt(x);
                    sb.Append(x);
                }
            }
			// check
			if (chk != 0 || sb.Length == 0)
				return false;

			//take off check sum
			sb.Length -= 1;
			byte[] b = Base32.ToByte(sb.ToString());
			return b.Length == 15;
		}

		/// <summary>
		/// Byte array (binary) form of this serial number
		/// </summary>
		public byte[] Bytes
		{
			get { return this.bytes; }
		}

		/// <summary>
		/// Encrypt 15 byte array with TEA key. 
		/// </summary>
		/// <param name="key"> TEA Key</param>
		public void Encrypt(TeaKey key)
		{
			key.Encrypt15(this.bytes);
		}

		/// <summary>
		/// Decrypt 15 byte array with TEA key.
		/// </summary>
		/// <param name="key"> TEA Key</param>
		public void Decrypt(TeaKey key)
		{
			key.Decrypt15(this.bytes);
		}

		/// <summary>
		/// Calculate check sum. But exclude position. 
		/// </summary>
		/// <param name="excludeOffset">exclude offset position in this byte array.</param>
		public byte Checksum(int excludeOffset)
		{
			// XOR of all bytes except excludeOffset; pass an out-of-range offset to include every
			// byte.
			byte sum = 0;
			// for 15 bytes.
			for (int i = 0; i < this.bytes.Length; i++)
				if (i != excludeOffset)
					sum ^= this.bytes[i];
			return sum;
		}

		/// <summary>
		/// Index this byte array with a start offset.
		/// </summary>
		/// <param name="offset">start position to copy.</param>
		/// <returns> enumerator this byte array.</returns>
		public LicenceConverter this[int offset]
		{
			get
			{
				return new LicenceConverter(this, offset);
			}
		}

		/// <summary>
		/// Convert byte array (binary) form to serial number string.
		/// </summary>
		/// <returns>serial number</returns>
		public override string ToString()
		{
			string s = Base32.ToString(this.bytes);
			int chk = 0;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				// Inserts a dash before every fifth character, giving groups of five.
				if (i % 5 == 0 && i > 0)
				{
					sb.Append("-");
				}
				char c = s[i];
				sb.Append(c);
				chk ^= Base32.ToInt(c);
			}
			// Appends one check character equal to the XOR of all previous digit values, which the
			// string constructor expects.
			sb.Append(Base32.ToChar(chk));
			return sb.ToString();
		}

	}
}
