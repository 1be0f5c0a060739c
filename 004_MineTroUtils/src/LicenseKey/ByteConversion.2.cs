using System;
using System.Text;

namespace MineTro.Utils.LicenseKey
{
    public class ValueException : Exception
    { }

    public class ParityException : ValueException
    { }

    /// <summary>
    /// Key material is the first 16 ASCII bytes of the sentence. Shorter input is padded with
    /// zeros. A null sentence leaves an all-zero key.
    /// </summary>
    public class TeaKey
    {
        internal uint[] key;

        public TeaKey(string sentence)
        {
            this.key = new uint[4];
            if (sentence == null)
            {
                return;
            }

            byte[] key = new byte[16];
            // Characters outside ASCII are converted by the encoder, so different sentences can
            // produce the same key.
            byte[] src = Encoding.ASCII.GetBytes(sentence);

            // convert char data to acsii byte data
            for (int i = 0; i < 16 && i < src.Length; i++)
            {
                key[i] = src[i];
            }

            // convert to sin 32bit key
            for (int i = 0; i < 4; i++)
            {
                this.key[i] = ByteConversion.ToUint(key, i * 4);
            }
        }

        /// <summary>
        /// Encrypts the 8 bytes at offset in place. buf needs at least offset+8 bytes.
        /// </summary>
        public void Encrypt8(byte[] buf, int offset)
        {
            uint[] v = new uint[2];

            v[0] = ByteConversion.ToUint(buf, offset);
            v[1] = ByteConversion.ToUint(buf, offset + 4);
            Tea.Code(v, this.key);

            ByteConversion.ToBytes(v[0], buf, offset);
            ByteConversion.ToBytes(v[1], buf, offset + 4);
        }

        public void Decrypt8(byte[] buf, int offset)
        {
            uint[] v = new uint[2];

            v[0] = ByteConversion.ToUint(buf, offset);
            v[1] = ByteConversion.ToUint(buf, offset + 4);
            Tea.Decode(v, this.key);

            ByteConversion.ToBytes(v[0], buf, offset);
            ByteConversion.ToBytes(v[1], buf, offset + 4);
        }

        /// <summary>
        /// Undoes Encrypt15 by running its four block steps in reverse order with Decode. The order
        /// must mirror Encrypt15 exactly.
        /// </summary>
        public void Decrypt15(byte[] buf)
        {
            uint[] v = new uint[2];

            v[0] = ByteConversion.ToUint(buf, 3);
            v[1] = ByteConversion.ToUint(buf, 11);
            Tea.Decode(v, this.key);
            ByteConversion.ToBytes(v[0], buf, 3);
            ByteConversion.ToBytes(v[1], buf, 11);

            v[0] = ByteConversion.ToUint(buf, 0);
            v[1] = ByteConversion.ToUint(buf, 7);
            Tea.Decode(v, this.key);
            ByteConversion.ToBytes(v[0], buf, 0);
            ByteConversion.ToBytes(v[1], buf, 7);

            v[0] = ByteConversion.ToUint(buf, 7);
            v[1] = ByteConversion.ToUint(buf, 11);
            Tea.Decode(v, this.key);
            ByteConversion.ToBytes(v[0], buf, 7);
            ByteConversion.ToBytes(v[1], buf, 11);

            v[0] = ByteConversion.ToUint(buf, 0);
            v[1] = ByteConversion.ToUint(buf, 4);
            Tea.Decode(v, this.key);
            ByteConversion.ToBytes(v[0], buf, 0);
            ByteConversion.ToBytes(v[1], buf, 4);
        }

        /// <summary>
        /// Covers 15 bytes (0 to 14) with overlapping 8-byte blocks. Each byte passes through at
        /// least two encryptions, which lets a 64-bit cipher span 15 bytes. buf needs at least 15
        /// bytes.
        /// </summary>
        public void Encrypt15(byte[] buf)
        {
            uint[] v = new uint[2];

            v[0] = ByteConversion.ToUint(buf, 0);
            v[1] = ByteConversion.ToUint(buf, 4);
            Tea.Code(v, this.key);
            ByteConversion.ToBytes(v[0], buf, 0);
            ByteConversion.ToBytes(v[1], buf, 4);

            v[0] = ByteConversion.ToUint(buf, 7);
            // The second half is read from byte 7 and byte 11, so the two words overlap at bytes 7
            // to 10? No: they cover bytes 7 to 14, and byte 7 is shared with the first step.
            v[1] = ByteConversion.ToUint(buf, 11);
            Tea.Code(v, this.key);
            ByteConversion.ToBytes(v[0], buf, 7);
            ByteConversion.ToBytes(v[1], buf, 11);

            v[0] = ByteConversion.ToUint(buf, 0);
            v[1] = ByteConversion.ToUint(buf, 7);
            Tea.Code(v, this.key);
            ByteConversion.ToBytes(v[0], buf, 0);
            ByteConversion.ToBytes(v[1], buf, 7);

            v[0] = ByteConversion.ToUint(buf, 3);
            v[1] = ByteConversion.ToUint(buf, 11);
            Tea.Code(v, this.key);
            ByteConversion.ToBytes(v[0], buf, 3);
            ByteConversion.ToBytes(v[1], buf, 11);
        }
    }

    /**
    * Tiny Encryption Algorithm
    */
    public static class Tea
    {
        /** Code a unit (what if the unit is not a 64bit block? - dunno)
         * This is the TEA algorithm itself in simple form.  Greatly deobfuscated.
         * 
         * @param v         This is a 2 uint array corresponding to the block to code
         * @param k         This is a 4 uint array containing the key provided by the user
         */
        public static void Code(uint[] v, uint[] k)
        {
            uint y = v[0], z = v[1], sum = 0x00000000;
            uint delta = 0x9e3779b9, n = 32;
            // Runs 32 rounds, and sum grows by delta on each one. Decode relies on the same count.
            while (n-- > 0)
            {
                sum += delta;
                // Precedence matters here: the + operations bind tighter than ^. Adding
                // parentheses would change the cipher.
                y += (z << 4) + k[0] ^ z + sum ^ (z >> 5) + k[1];
                z += (y << 4) + k[2] ^ y + sum ^ (y >> 5) + k[3];
            }

            v[0] = y;
            v[1] = z;
        }

        /**
         * Decode a block of data
         * @param v     This is a 2 uint array - section of block to be encoded, gets modified
         * @param k     This is a 4 uint array - key
         */
        public static void Decode(uint[] v, uint[] k)
        {
            uint n = 32;
            uint sum;
            uint y = v[0], z = v[1];
            uint delta = 0x9E3779B9;

            //sum = delta<<5, in general sum = delta * n
            sum = delta << 5;


            while (n-- > 0)
            {
                // Reverses the Code steps: z before y, and sum is decreased after each round.
                z -= (y << 4) + k[2] ^ y + sum ^ (y >> 5) + k[3];
                y -= (z << 4) + k[0] ^ z + sum ^ (z >> 5) + k[1];
                sum -= delta;
            }

            v[0] = y;
            v[1] = z;
        }
    }
}
