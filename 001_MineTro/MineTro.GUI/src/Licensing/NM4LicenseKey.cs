using System;
using MineTro.Utils.LicenseKey;

namespace MineTro.Licensing
{
    /// <summary>
    /// A version 4 licence key: 004's LicenceKey text (24 Base32 digits and a check digit, in
    /// groups of five) whose 15 bytes are TEA-encrypted. Decrypted, the bytes hold: 0 the editions
    /// (bit 0 Express, 1 Pro, 2 Platinum) and bit 3 for a site licence, 1-2 the reseller code,
    /// 3-6 the serial number, 7-8 the expiry date (two zero bytes: never), 9-10 the number of
    /// users, 11-13 zero, 14 the XOR of bytes 0-13.
    /// </summary>
    public class NM4LicenseKey
    {
        const string TeaSentence = "MineTro 4 licence key";

        readonly LicenceKey _key;

        /// <summary>
        /// Throws ArgumentException for text that is not in LicenceKey's form; callers check
        /// IsLicenseKey first.
        /// </summary>
        public NM4LicenseKey(string key)
        {
            _key = new LicenceKey(key);
            // The canonical text (upper case, dashes) is taken before the bytes are decrypted.
            this.Key = _key.ToString();
            _key.Decrypt(new TeaKey(TeaSentence));
        }

        /// <summary>
        /// True only for text in LicenceKey's form whose decrypted bytes keep the layout rules:
        /// the checksum, at least one edition and no unknown flag, the zero bytes, a readable date
        /// and at least one user.
        /// </summary>
        public static bool IsLicenseKey(string key)
        {
            if (!LicenceKey.IsLicenseKey(key))
                return false;
            NM4LicenseKey k = new NM4LicenseKey(key);
            byte[] b = k._key.Bytes;
            if (b[14] != k._key.Checksum(14) || (b[0] & 0xF0) != 0 || (b[0] & 0x07) == 0)
                return false;
            if (b[11] != 0 || b[12] != 0 || b[13] != 0 || k.NumberOfUsers == 0)
                return false;
            try
            {
                DateTime? expiry = k.ExpiryDate;
            }
            catch (ArgumentException)
            {
                return false;
            }
            return true;
        }

        public string Key { get; private set; }

        public string ResellerCode
        {
            get { return _key[1].UShort.ToString("X4"); }
        }

        public uint SerialNumber
        {
            get { return _key[3].UInt; }
        }

        /// <summary>
        /// Null means the key never expires.
        /// </summary>
        public DateTime? ExpiryDate
        {
            get { return _key[7].Date; }
        }

        public bool IsSiteLicense
        {
            get { return _key[0][3]; }
        }

        public int NumberOfUsers
        {
            get { return _key[9].UShort; }
        }

        public bool IsExpressVersionLicensed
        {
            get { return _key[0][0]; }
        }

        public bool IsProVersionLicensed
        {
            get { return _key[0][1]; }
        }

        public bool IsPlatinumVersionLicensed
        {
            get { return _key[0][2]; }
        }
    }
}
