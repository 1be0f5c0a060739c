using System;
using System.Net;
using MineTro.Common;
using MineTro.Licensing;
using MineTro.Tests.Services;
using MineTro.Utils.LicenseKey;
using Xunit;

namespace MineTro.Tests.Licensing
{
    /// <summary>
    /// Only refusals: no test here makes a key that the licence check accepts.
    /// </summary>
    public class LicenseKeyTests : IClassFixture<VendorServerFixture>
    {
        // Text in LicenceKey's form (Base32 digits and a right check digit) whose bytes do not
        // decrypt to a licence key.
        static readonly string NotALicenceKey = new LicenceKey(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 }).ToString();

        [Fact]
        public void TypedTextThatIsNoLicenceKeyIsRefused()
        {
            Assert.True(LicenceKey.IsLicenseKey(NotALicenceKey));
            Assert.False(NM4LicenseKey.IsLicenseKey(NotALicenceKey));

            // wrong form: a mistyped digit, nothing
            string typo = NotALicenceKey.Substring(0, 3) + (NotALicenceKey[3] == 'A' ? 'B' : 'A') + NotALicenceKey.Substring(4);
            Assert.False(NM4LicenseKey.IsLicenseKey(typo));
            Assert.False(NM4LicenseKey.IsLicenseKey(null));
            Assert.Throws<ArgumentException>(() => new NM4LicenseKey(typo));
        }

        [Fact]
        public void RegistrationReportsTheRefusal()
        {
            NM4LicenseKey key = new NM4LicenseKey(NotALicenceKey.ToLowerInvariant());
            string answer = Registration.Register(key, "Ada", "Lovelace", "Engines Ltd", "ada@example.com", true);
            // anything but "OK" is a refusal, shown to the user as the server words it
            Assert.False("OK".Equals(answer, StringComparison.InvariantCultureIgnoreCase));
            Assert.NotEmpty(answer);
        }
    }
}
