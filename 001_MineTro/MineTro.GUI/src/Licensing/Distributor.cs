using MineTro.Utils;
using MineTro.Utils.Configuration;

namespace MineTro.Licensing
{
    /// <summary>
    /// The seller the copy came from. A reseller's installer may store its own purchase address
    /// in the settings; when the trial ends it is reset to the vendor's.
    /// </summary>
    public class Distributor : DefaultConfigurationBase
    {
        public const string DefaultPurchaseUrl = "http://www.vendor.example/purchase";

        private Distributor()
        {
        }

        public static Distributor Instance
        {
            get { return Singleton<Distributor>.Instance; }
        }

        public string PurchaseUrl
        {
            get { return GetValue<string>("PurchaseUrl", DefaultPurchaseUrl); }
        }

        public void ResetToDefaultValues()
        {
            // A value equal to the default is removed from the settings.
            SetValue("PurchaseUrl", DefaultPurchaseUrl, DefaultPurchaseUrl);
            Save();
        }
    }
}
