/*
 * Decodes a license key string into license fields and encodes those fields back into a key. A key
 * is 24 letters, shown as six hyphen-separated groups of four. Positions 0-18 carry the data, 19
 * is a checksum over them, 20-21 are fixed markers, 22 is a rotation amount and 23 is random
 * filler. GetLicenseKey rotates positions 0-21 forward by a random amount, and CheckSerialNumber
 * rotates them back before reading, so both sides compute the checksum on unrotated letters. The
 * properties are the shared state: CheckSerialNumber fills them and GetLicenseKey reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MineTro.Data
{
    public class LicenseManager
    {
        public LicenseManager()
        {
        }

        int _licenseVersionNumber;
        int _numberOfUsers;
        int _module1Expiry;
        int _module2Expiry;
        int _module3Expiry;
        int _module4Expiry;
        int _licensedModules;
        DateTime _expiryDate1;
        DateTime _expiryDate2;
        String _serialNumber;

        /// <summary>
        /// Validates and decodes a key, assigning each property as soon as its position is read. If
        /// it returns false partway through, the fields decoded before the failing position keep
        /// their new values.
        /// </summary>
        public virtual bool CheckSerialNumber(String serial)
        {
            char c;
            int ch;
            int day = 0;
            int month = 0;
            int num = 0;
            int part = 0;
            // Hyphens and surrounding whitespace are removed, so the grouped form and the bare 24
            // letters decode the same way.
            serial = serial.Replace("-", "").Trim();

            char srl0, srl1;
            int srlval;
            char c2;

            StringBuilder sn = new StringBuilder(serial);

            // Only the 24-letter form is un-rotated. A string of any other length is read as
            // already unrotated, starting directly at position 0.
            if (serial.Length == 24)
            {
                c = sn[22];
                // Position 22 holds 'A' plus the rotation amount, and it is never rotated itself.
                int shift = (int)c - 'A';
                for (int i = 0; i < 22; i++)
                {
                    ch = sn[i];
                    if (ch >= 'A' && ch <= 'Z')
                    {
                        // Uppercase letters are shifted back and wrapped within A-Z. For example,
                        // with shift 3, 'B' (66) becomes 63, which is below 'A', so 63 - 65 + 90 +
                        // 1 = 89 gives 'Y'. Any other character goes through the lowercase branch
                        // and wraps within a-z.
                        ch = ch - shift;
                        if (ch < 'A')
                            ch = ch - 'A' + 'Z' + 1;
                    }
                    else
                    {
                        ch = ch - shift;
                        if (ch < 'a')
                            ch = ch - 'a' + 'z' + 1;
                    }

                    sn[i] = (char)ch;
                }

                c = sn[20];
                // Position 20 must be the letter right after 'M', which is the 'N' that
                // GetLicenseKey writes.
                if ((int)c - (int)'M' != 1)
                    return false;

                c = sn[21];
                if (c != 'A')
                    return false;

                if (sn.Length != 20 && sn.Length != 24)
                    return false;
            }

            /* *** READ SERIAL NUMBER INTO VARIABLES *** */

            // [ 0] licensed modules
            c = sn[0];
            if (c < 'A' || c > 'P')
                return false;
            // The decoded value ranges from 0 to 15. GetLicenseKey writes it back as value + 'A'.
            this.LicensedModules = c - 'A';

            // [ 1] first digit of expiry time 1
            c = sn[1];
            // Position 1 is the expiry day: 'A'-'Z' give days 1-26 and 'a'-'e' give days 27-31.
            // The one other accepted letter, 'p', is the placeholder GetLicenseKey writes when no
            // date is set, and it leaves the day uncounted.
            if ((c < 'A' || c > 'Z') && (c < 'a' || c > 'e') && c != 'p')
                return false;
            if (c >= 'A' && c <= 'Z')
            {
                day = c - 'A' + 1;
                part++;
            }
            else if (c >= 'a' && c <= 'e')
            {
                day = c - 'a' + 27;
                part++;
            }

            // [ 2] second digit of expiry time 1
            c = sn[2];
            // Month: 'M' through 'Y' give months 1-12. 'r' is the placeholder.
            if (c < 'M' || (c > 'Y' && c != 'r'))
                return false;
            if (c >= 'M' && c <= 'Y')
            {
                month = c - 'M' + 1;
                part++;
            }

            // [ 3] third digit of expiry time 1
            c = sn[3];
            // The two year digits are the tens from 'F' here and the ones from 'K' at position 4.
            // For example, 'G','T' give 10 + 9 = 19, so num + 2000 = 2019.
            if (c < 'F' || (c > 'O' && c != 't'))
                return false;
            if (c >= 'F' && c <= 'O')
            {
                num = c - 'F';
                num *= 10;
                part++;
            }

            // [ 4] fourth digit of expiry time 1
            c = sn[4];
            if (c < 'K' || (c > 'T' && c != 'y'))
                return false;
            if (c >= 'K' && c <= 'T')
            {
                num += c - 'K';
                part++;
            }

            // part reaches 4 only when all four date letters were real values, so any placeholder
            // leaves ExpiryDate1 unassigned.
            if (part == 4)
                this.ExpiryDate1 = new DateTime(num + 2000, month, day, 0, 0, 0);

            // Reset so the four letters of the second date are counted on their own.
            part = 0;

            // [ 5] licence version number
            c = sn[5];
            if (c < 'A' || c > 'Z')
                return false;
            // The version is counted back from 'Z': 'Z' is 0, 'Y' is 1, and so on up to 25 for
            // 'A'.
            this.LicenseVersionNumber = 'Z' - c;

            // [ 6] first digit of expiry time 2
            c = sn[6];
            // Uses the same layout as the first date, with placeholders 'j','b','q','t'. The ones
            // digit at position 9 starts at 'L' rather than 'K', matching GetLicenseKey.
            if ((c < 'A' || c > 'Z') && (c < 'a' || c > 'e') && c != 'j')
                return false;
            if (c >= 'A' && c <= 'Z')
            {
                day = c - 'A' + 1;
                part++;
            }
            else if (c >= 'a' && c <= 'e')
            {
                day = c - 'a' + 27;
                part++;
            }

            // [ 7] second digit of expiry time 2
            c = sn[7];
            if (c < 'M' || (c > 'Y' && c != 'b'))
                return false;
            if (c >= 'M' && c <= 'Y')
            {
                month = c - 'M' + 1;
                part++;
            }

            // [ 8] third digit of expiry time 2
            c = sn[8];
            if (c < 'F' || (c > 'O' && c != 'q'))
                return false;
            if (c >= 'F' && c <= 'O')
            {
                num = c - 'F';
                num *= 10;
                part++;
            }

            // [ 9] fourth digit of expiry time 2
            c = sn[9];
            if (c < 'L' || (c > 'U' && c != 't'))
                return false;
            if (c >= 'L' && c <= 'U')
            {
                num += c - 'L';
                part++;
            }

            if (part == 4)
                this.ExpiryDate2 = new DateTime(num + 2000, month, day, 0, 0, 0);

            // [10] first digit of serial number
            c = sn[10];
            if (c < 'A' || c > 'Z')
                return false;
            // Undoes GetLicenseKey's forward shift of 5 with wraparound. 'F' or later steps back 5
            // ('F' becomes 'A'), while 'A'-'E' wrap to the end: 'C' gives 'Z' - (4 - 2) = 'X'.
            if (c < 'F')
                c = (char)('Z' - (4 - (c - 'A')));
            else
                c = (char)(c - 5);
            srl0 = c;

            // [11] second digit of serial number
            c = sn[11];
            if (c < 'A' || c > 'Z')
                return false;
            // Undoes the shift of 9 the same way. 'J' or later steps back 9, while 'A'-'I' wrap:
            // 'B' gives 'Z' - (8 - 1) = 'S'.
            if (c < 'J')
                c = (char)('Z' - (8 - (c - 'A')));
            else
                c = (char)(c - 9);
            srl1 = c;

            // [12] 0000's place of serial number val
            c = sn[12];
            if (c < 'A' || c > 'J')
                return false;
            // Positions 12-15 are four decimal digits, each offset from its own base letter (A, F,
            // J, M). For example, 'E','H','Q','N' give 4000 + 200 + 70 + 1 = 4271.
            srlval = (c - 'A') * 1000;
            // [13] 0000's place of serial number val
            c = sn[13];
            if (c < 'F' || c > 'O')
                return false;
            srlval += (c - 'F') * 100;
            // [14] 00's place of serial number val
            c = sn[14];
            if (c < 'J' || c > 'S')
                return false;
            srlval += (c - 'J') * 10;
            // [15] 0's place of serial number val
            c = sn[15];
            if (c < 'M' || c > 'V')
                return false;
            srlval += c - 'M';

            // Two letters plus the number zero-padded to four digits, such as "XS0042". This is
            // the six-character form GetLicenseKey requires.
            this.SerialNumber = String.Format("{0}{1}{2:D4}", srl0, srl1, srlval);

            // [16] module expiry times (for ticked modules)
            this.Module1Expiry = 2;
            this.Module2Expiry = 2;
            this.Module3Expiry = 2;
            this.Module4Expiry = 2;
            c = sn[16];
            if (c < 'D' || c > 'S')
                return false;
            // Position 16 is 'D' plus a 4-bit mask of modules whose expiry is 0, from bit 0 for
            // module 1 to bit 3 for module 4. For example, 'I' is mask 5, meaning modules 1 and 3.
            c = (char)(c - 'D');
            if ((c & 0x01) != 0)
                this.Module1Expiry = 0;
            if ((c & 0x02) != 0)
                this.Module2Expiry = 0;
            if ((c & 0x04) != 0)
                this.Module3Expiry = 0;
            if ((c & 0x08) != 0)
                this.Module4Expiry = 0;

            // [17] module expiry times (for unticked modules)
            c = sn[17];
            if (c < 'B' || c > 'Q')
                return false;
            // Position 17 is 'B' plus the mask of modules whose expiry is 1. It is applied after
            // the first mask, so a module flagged in both masks ends at 1.
            c = (char)(c - 'B');
            if ((c & 0x01) != 0)
                this.Module1Expiry = 1;
            if ((c & 0x02) != 0)
                this.Module2Expiry = 1;
            if ((c & 0x04) != 0)
                this.Module3Expiry = 1;
            if ((c & 0x08) != 0)
                this.Module4Expiry = 1;

            // [18] num users/expiry for core
            c = sn[18];
            // Only these eight letters are accepted, and each maps to a fixed user count.
            if (c != 'A' && c != 'E' && c != 'G' && c != 'J' && c != 'K' && c != 'M' && c != 'U' && c != 'N')
                return false;
            if (c == 'A')
                NumberOfUsers = 1;
            else if (c == 'E')
                NumberOfUsers = 5;
            else if (c == 'G')
                NumberOfUsers = 10;
            else if (c == 'J')
                NumberOfUsers = 20;
            else if (c == 'K')
                NumberOfUsers = 50;
            else if (c == 'M')
                NumberOfUsers = 100;
            else if (c == 'U')
                NumberOfUsers = 101;
            else if (c == 'N')
                NumberOfUsers = 30;

            // [19] checksum character
            c = sn[19];
            if (c < 'A' && c > 'Z')
                return false;

            // Each of positions 0-18 is added with its own offset; position 2 is doubled and
            // positions 16 and 17 are subtracted. The total mod 26, as a letter, must equal
            // position 19. GetLicenseKey sums the same terms, so the two lists must change
            // together.
            ch = sn[0] + 2;
            ch += sn[1] - 3;
            ch += sn[2] * 2;
            ch += sn[3] - 3;
            ch += sn[4] + 3;
            ch += sn[5] + 6;
            ch += sn[6] - 1;
            ch += sn[7];
            ch += sn[8] + 3;
            ch += sn[9] - 12;
            ch += sn[10] + 2;
            ch += sn[11] - 3;
            ch += sn[12] - 13;
            ch += sn[13] - 2;
            ch += sn[14];
            ch += sn[15];
            ch -= sn[16];
            ch -= sn[17];
            ch += sn[18];

            c2 = (char)(ch % 26 + 'A');
            if (c2 != c)
                return false;

            return true;
        }

        // returns a Registration Key correctly formatted using the specified parameters
        public String GetLicenseKey()
        {
            // Builds a key in the same position layout CheckSerialNumber reads. Returns null when
            // LicensedModules is outside 1-15, SerialNumber is not six characters, or
            // NumberOfUsers has no letter.
            char[] arr = new Char[24];

            if (this.LicensedModules < 1 || this.LicensedModules > 15)
                return null;
            arr[0] = (char)(this.LicensedModules + 'A');

            char c;
            int sum;
            int day, mon, year, ones, tens;

            // An unset date (DateTime.MinValue) is written as placeholder letters, which
            // CheckSerialNumber accepts without assigning a date.
            if (this.ExpiryDate1 == DateTime.MinValue)
            {
                arr[1] = 'p';
                arr[2] = 'r';
                arr[3] = 't';
                arr[4] = 'y';
            }
            else
            {
                day = ExpiryDate1.Day;
                mon = ExpiryDate1.Month;
                // Only the last two digits of the year are kept, so 2019 and 2119 encode alike.
                year = ExpiryDate1.Year % 100;
                tens = year / 10;
                ones = year % 10;
                // For example, 28 March 2019 encodes as 'b' (28 - 27 + 'a'), then 'O', 'G', 'T'.
                if (day <= 26)
                    arr[1] = (char)(day - 1 + 'A');
                else
                    arr[1] = (char)(day - 27 + 'a');
                arr[2] = (char)(mon - 1 + 'M');
                arr[3] = (char)(tens + 'F');
                arr[4] = (char)(ones + 'K');
            }

            // [5] License version number
            arr[5] = (char)('Z' - this.LicenseVersionNumber);

            if (this.ExpiryDate2 == DateTime.MinValue)
            {
                arr[6] = 'j';
                arr[7] = 'b';
                arr[8] = 'q';
                arr[9] = 't';
            }
            else
            {
                day = ExpiryDate2.Day;
                mon = ExpiryDate2.Month;
                year = ExpiryDate2.Year % 100;
                tens = year / 10;
                ones = year % 10;
                if (day <= 26)
                    arr[6] = (char)(day - 1 + 'A');
                else
                    arr[6] = (char)(day - 27 + 'a');
                arr[7] = (char)(mon - 1 + 'M');
                arr[8] = (char)(tens + 'F');
                arr[9] = (char)(ones + 'L');
            }

            if (this.SerialNumber == null || this.SerialNumber.Length != 6)
                return null;

            // Shifts the first serial letter forward by 5 and wraps past 'Z' to the start. 'X' + 5
            // = 93, so 93 - 90 + 65 - 1 = 67 gives 'C'.
            c = (char)(this.SerialNumber[0] + 5);
            if (c > 'Z')
                c = (char)(c - 90 + 65 - 1);
            arr[10] = c;
            c = (char)(this.SerialNumber[1] + 9);
            if (c > 'Z')
                c = (char)(c - 90 + 65 - 1);
            arr[11] = c;
            // Each digit character is moved onto its base letter, the inverse of the decoding at
            // positions 12-15.
            arr[12] = (char)(this.SerialNumber[2] - '0' + 'A');
            arr[13] = (char)(this.SerialNumber[3] - '0' + 'F');
            arr[14] = (char)(this.SerialNumber[4] - '0' + 'J');
            arr[15] = (char)(this.SerialNumber[5] - '0' + 'M');

            // Builds the bit mask of modules whose expiry is 0. Adding 68 ('D') matches what the
            // decoder subtracts.
            c = (char)0;
            if (Module1Expiry == 0)
                c = (char)(c + 1);
            if (Module2Expiry == 0)
                c = (char)(c + 2);
            if (Module3Expiry == 0)
                c = (char)(c + 4);
            if (Module4Expiry == 0)
                c = (char)(c + 8);
            arr[16] = (char)(c + 68);

            // Builds the same mask for expiry 1, offset by 66 ('B'). A module with any other
            // expiry value sets no bit in either mask.
            c = (char)0;
            if (Module1Expiry == 1)
                c = (char)(c + 1);
            if (Module2Expiry == 1)
                c = (char)(c + 2);
            if (Module3Expiry == 1)
                c = (char)(c + 4);
            if (Module4Expiry == 1)
                c = (char)(c + 8);
            arr[17] = (char)(c + 66);

            // These user-count letters must agree with the letters CheckSerialNumber accepts.
            Dictionary<int, char> dict = new Dictionary<int, char>();
            dict.Add(1, 'A');
            dict.Add(5, 'E');
            dict.Add(10, 'G');
            dict.Add(20, 'J');
            dict.Add(50, 'K');
            dict.Add(100, 'M');
            dict.Add(101, 'U');

            if (dict.ContainsKey(NumberOfUsers))
            {
                arr[18] = dict[NumberOfUsers];
            }
            else
            {
                return null;
            }
            // The checksum is computed before rotation, over the same terms CheckSerialNumber sums
            // after undoing the rotation.
            sum = arr[0] + 2;
            sum += arr[1] - 3;
            sum += arr[2] * 2;
            sum += arr[3] - 3;
            sum += arr[4] + 3;
            sum += arr[5] + 6;
            sum += arr[6] - 1;
            sum += arr[7];
            sum += arr[8] + 3;
            sum += arr[9] - 12;
            sum += arr[10] + 2;
            sum += arr[11] - 3;
            sum += arr[12] - 13;
            sum += arr[13] - 2;
            sum += arr[14];
            sum += arr[15];
            sum -= arr[16];
            sum -= arr[17];
            sum += arr[18];
            c = (char)(sum % 26 + 'A');
            arr[19] = c;
            arr[20] = 'N';
            arr[21] = 'A';

            // randomize
            Random r = new Random();

            // random index
            int iii = (r.Next(255) % 26);
            // The rotation amount is 0-25. It is stored as 'A' + iii so the decoder can recover
            // it.
            arr[22] = (char)(iii + 'A');
            // random new first character
            c = (char)(r.Next(255) % 26 + 'A');
            // Position 23 carries only a random letter, and the decoder never reads it.
            arr[23] = c;

            for (int i = 0; i < 22; i++)
            {
                int ch = arr[i];
                if (ch >= 'A' && ch <= 'Z')
                {
                    // Forward rotation with wrap: with iii 3, 'Y' (89) becomes 92, which is past
                    // 'Z', so 92 - 90 - 1 + 65 = 66 gives 'B'.
                    ch += iii;
                    if (ch > 'Z')
                        ch = ch - 'Z' - 1 + 'A';
                }
                else
                {
                    ch += iii;
                    if (ch > 'z')
                        ch = ch - 'z' - 1 + 'a';
                }
                arr[i] = (char)ch;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append(arr);
            // Hyphens are inserted from the highest index down, so each insertion leaves the
            // earlier indexes in place. The result is six groups of four.
            sb.Insert(20, "-");
            sb.Insert(16, "-");
            sb.Insert(12, "-");
            sb.Insert(8, "-");
            sb.Insert(4, "-");

            return sb.ToString();
        }

        public int LicenseVersionNumber
        {
            get
            {
                return _licenseVersionNumber;
            }
            private set
            {
                _licenseVersionNumber = value;
            }
        }
        public int NumberOfUsers
        {
            get
            {
                return _numberOfUsers;
            }
            private set
            {
                _numberOfUsers = value;
            }
        }
        public int Module1Expiry
        {
            get
            {
                return _module1Expiry;
            }
            private set
            {
                _module1Expiry = value;
            }
        }
        public int Module2Expiry
        {
            get
            {
                return _module2Expiry;
            }
            private set
            {
                _module2Expiry = value; ;
            }
        }
        public int Module3Expiry
        {
            get
            {
                return _module3Expiry;
            }
            // Module3Expiry, Module4Expiry and LicensedModules have public setters, so callers can
            // change them before GetLicenseKey. The other fields are set only by
            // CheckSerialNumber.
            set
            {
                _module3Expiry = value; ;
            }
        }
        public int Module4Expiry
        {
            get
            {
                return _module4Expiry;
            }
            set
            {
                _module4Expiry = value; ;
            }
        }
        public int LicensedModules
        {
            get
            {
                return _licensedModules;
            }
            set
            {
                _licensedModules = value; ;
            }
        }
        public DateTime ExpiryDate1
        {
            get
            {
                return _expiryDate1;
            }
            private set
            {
                _expiryDate1 = value;
            }
        }
        public DateTime ExpiryDate2
        {
            get
            {
                return _expiryDate2;
            }
            private set
            {
                _expiryDate2 = value;
            }
        }
        public String SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            private set
            {
                _serialNumber = value;
            }
        }
    }
}
