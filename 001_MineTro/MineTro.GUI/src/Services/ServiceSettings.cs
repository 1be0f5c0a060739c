using MineTro.Utils;
using MineTro.Utils.Configuration;

namespace MineTro.GUI
{
    /// <summary>
    /// The addresses of the vendor's servers (licence registration, update check, feedback,
    /// tutorials),
    /// kept between runs so that a run can be pointed at another server, for example the local
    /// stand-in stubs/VendorServices, and the answer to the first-run tutorial question.
    /// </summary>
    public class ServiceSettings : DefaultConfigurationBase
    {
        public const string DefaultRegistrationUrl = "http://www.vendor.example/register";
        public const string DefaultUpdateUrl = "http://www.vendor.example/update";
        public const string DefaultFeedbackUrl = "http://www.vendor.example/feedback";
        public const string DefaultTutorialsUrl = "http://www.tutorials.example/Tutorials/Product4/Windows";

        private ServiceSettings()
        {
        }

        public static ServiceSettings Shared
        {
            get { return Singleton<ServiceSettings>.Instance; }
        }

        public string RegistrationUrl
        {
            get { return GetValue<string>("RegistrationUrl", DefaultRegistrationUrl); }
            set { SetValue("RegistrationUrl", DefaultRegistrationUrl, value); }
        }

        public string UpdateUrl
        {
            get { return GetValue<string>("UpdateUrl", DefaultUpdateUrl); }
            set { SetValue("UpdateUrl", DefaultUpdateUrl, value); }
        }

        public string FeedbackUrl
        {
            get { return GetValue<string>("FeedbackUrl", DefaultFeedbackUrl); }
            set { SetValue("FeedbackUrl", DefaultFeedbackUrl, value); }
        }

        /// <summary>The folder of the tutorial lists, one subfolder an edition.</summary>
        public string TutorialsUrl
        {
            get { return GetValue<string>("TutorialsUrl", DefaultTutorialsUrl); }
            set { SetValue("TutorialsUrl", DefaultTutorialsUrl, value); }
        }

        /// <summary>The address of an edition's tutorial list (a plist).</summary>
        public string GetTutorialsUrl(string edition)
        {
            return string.Format("{0}/{1}/TutorComponents.xml", TutorialsUrl, edition);
        }

        /// <summary>
        /// Empty until the user has answered; then "Yes" or "No".
        /// </summary>
        public string ShowTutorialsAnswer
        {
            get { return GetValue<string>("ShowTutorialsAnswer", ""); }
            set { SetValue("ShowTutorialsAnswer", "", value); }
        }
    }
}
