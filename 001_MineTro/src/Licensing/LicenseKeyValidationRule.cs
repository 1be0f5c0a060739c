/*
 * A WPF validation rule that passes only strings IsLicenseKey accepts and LicenseUtil judges
 * valid. Null and non-string values fail with the same invalid-key message.
 */
using System.Windows.Controls;

namespace MineTro.Licensing
{
    class LicenseKeyValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            if (value is string && NM4LicenseKey.IsLicenseKey(value as string)
                   && LicenseUtil.IsValidKey(new NM4LicenseKey(value as string)))
            {
                return new ValidationResult(true, null);
            }
            else
            {
                return new ValidationResult(false, MsgStr.InvalidLicenseKey);
            }
        }
    }
}
