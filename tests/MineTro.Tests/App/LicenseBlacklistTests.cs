/*
 * Checks that a serial range read from blacklist XML covers the serials between its bounds. The
 * test parses a small list through the private FromXml, puts it in place of the shared instance's
 * Data, and asks the private IsSerialBlacklisted about serials on both sides of the range.
 */
using System.Reflection;
using MineTro.Licensing;
using Xunit;

namespace MineTro.Tests.App
{
    public class LicenseBlacklistTests
    {
        /// <summary>
        /// These flags reach the private instance members by reflection.
        /// </summary>
        static readonly BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        [Fact]
        public void ARangeHoldsTheSerialsBetweenItsBounds()
        {
            LicenseBlacklist blacklist = LicenseBlacklist.Instance;

            // A list in the shape blacklist.xml has, with one range (a range with a v3_prefix is
            // skipped), read as the shipped one is; the range is tried as IsLicenseKeyBlacklisted tries it.
            string xml = "<blacklist><resellers/><license_keys/><serial_numbers>"
                + "<serial_number_range><start_number>100</start_number><end_number>200</end_number></serial_number_range>"
                + "<serial_number_range><v3_prefix>X</v3_prefix><start_number>1</start_number><end_number>9</end_number></serial_number_range>"
                + "</serial_numbers></blacklist>";
            LicenseBlacklistData data = (LicenseBlacklistData)typeof(LicenseBlacklist).GetMethod("FromXml", Private).Invoke(blacklist, new object[] { xml });
            Assert.Single(data.SerialKeys);
            PropertyInfo dataProperty = typeof(LicenseBlacklist).GetProperty("Data");
            MethodInfo isSerialBlacklisted = typeof(LicenseBlacklist).GetMethod("IsSerialBlacklisted", Private);
            LicenseBlacklistData shipped = blacklist.Data;
            try
            {
                dataProperty.SetValue(blacklist, data, null);
                // 100 and 200 are the bounds themselves, so both ends count as inside the range.
                foreach (string serial in new[] { "100", "200" })
                    Assert.True((bool)isSerialBlacklisted.Invoke(blacklist, new object[] { serial }), serial);
                foreach (string serial in new[] { "201", "1500" })
                    Assert.False((bool)isSerialBlacklisted.Invoke(blacklist, new object[] { serial }), serial);
            }
            finally
            {
                // This runs in finally, so a failed assertion still puts the shared instance's own
                // data back for other tests.
                dataProperty.SetValue(blacklist, shipped, null);
            }
        }
    }
}
