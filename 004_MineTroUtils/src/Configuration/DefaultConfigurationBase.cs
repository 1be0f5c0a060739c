/*
 * Loads settings from the shared provider and, on construction, runs the stored referenceNumber
 * through Upgrade, saving only when the number changes.
 */
namespace MineTro.Utils.Configuration
{

    public class DefaultConfigurationBase : ConfigurationBase
    {

        public DefaultConfigurationBase()
            : base(ConfigurationProvider.Shared)
        {
            int refVersion = GetValue<int>("referenceNumber");
            int newVersion = Upgrade(refVersion);
            if (newVersion != refVersion)
            {
                SetValue("referenceNumber", newVersion);
                Save();
            }
        }

        /// <summary>
        /// Returns the version reached; the base returns it unchanged, so by default nothing is
        /// saved.
        /// </summary>
        protected virtual int Upgrade(int currentVersion)
        {
            return currentVersion;
        }

    }
}
