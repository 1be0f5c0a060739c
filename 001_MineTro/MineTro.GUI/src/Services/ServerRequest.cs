using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace MineTro.GUI
{
    /// <summary>
    /// The plain HTTP calls the vendor's servers answer: a GET or a form POST, each giving the
    /// answer's text. Failures come back as WebException.
    /// </summary>
    public static class ServerRequest
    {
        public static string Get(string url)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                return client.DownloadString(url);
            }
        }

        public static string Post(string url, NameValueCollection form)
        {
            using (WebClient client = new WebClient())
            {
                return Encoding.UTF8.GetString(client.UploadValues(url, form));
            }
        }
    }
}
