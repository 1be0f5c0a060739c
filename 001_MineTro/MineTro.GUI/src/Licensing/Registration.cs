using System.Collections.Specialized;
using MineTro.GUI;
using MineTro.Licensing;

namespace MineTro.Common
{
    /// <summary>
    /// Registers a licence key with the licence server (ServiceSettings.RegistrationUrl).
    /// </summary>
    public static class Registration
    {
        /// <summary>
        /// Returns the server's answer: "OK" when the key is registered, otherwise the message to
        /// show. Network failures throw WebException.
        /// </summary>
        public static string Register(NM4LicenseKey key, string firstName, string lastName, string company, string eMail, bool newsletter)
        {
            NameValueCollection form = new NameValueCollection();
            form["key"] = key.Key;
            form["firstname"] = firstName ?? "";
            form["lastname"] = lastName ?? "";
            form["company"] = company ?? "";
            form["email"] = eMail ?? "";
            form["newsletter"] = newsletter ? "1" : "0";
            return ServerRequest.Post(ServiceSettings.Shared.RegistrationUrl, form).Trim();
        }
    }
}
