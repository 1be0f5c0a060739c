using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using MineTro.Utils.Logging;

namespace MineTro.GUI.Tutor
{
    /// <summary>
    /// One tutorial: its title, a short description and the address of its page.
    /// </summary>
    public class TutorialData
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
    }

    /// <summary>
    /// Reads the tutorial server's property list: a plist whose top &lt;array&gt; holds one
    /// &lt;dict&gt; per tutorial with the string keys "title", "description" and "url" (a url
    /// relative to the plist's own address is resolved against it). The reading is done here with
    /// XmlReader: MineTro.Resources' XmlPlist is internal to that assembly, which itself uses
    /// MineTro.GUI, so MineTro.GUI cannot use it.
    /// </summary>
    public static class TutorialDataLoader
    {
        /// <summary>
        /// A server that cannot be reached gives no tutorials (the failure is logged).
        /// </summary>
        public static TutorialData[] LoadFromPList(string url)
        {
            string text;
            try
            {
                text = ServerRequest.Get(url);
            }
            catch (WebException ex)
            {
                Logger.Shared.Log(LogSeverity.Warning, "could not load the tutorials from " + url, ex);
                return new TutorialData[0];
            }
            List<TutorialData> ret = new List<TutorialData>();
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, IgnoreWhitespace = true, IgnoreComments = true };
            using (XmlReader xr = XmlReader.Create(new StringReader(text), settings))
            {
                xr.MoveToContent();
                xr.ReadStartElement("plist");
                if (xr.IsStartElement("array") && !xr.IsEmptyElement)
                {
                    xr.ReadStartElement("array");
                    while (xr.IsStartElement("dict"))
                        ret.Add(ReadTutorial(xr, new Uri(url)));
                }
            }
            return ret.ToArray();
        }

        static TutorialData ReadTutorial(XmlReader xr, Uri baseUri)
        {
            TutorialData data = new TutorialData();
            if (xr.IsEmptyElement)
            {
                xr.Read();
                return data;
            }
            xr.ReadStartElement("dict");
            while (xr.IsStartElement("key"))
            {
                string key = xr.ReadElementContentAsString();
                if (!xr.IsStartElement("string"))
                {
                    // a value of another type is not one the tutorials use
                    xr.Skip();
                    continue;
                }
                string value = xr.ReadElementContentAsString();
                switch (key)
                {
                    case "title": data.Title = value; break;
                    case "description": data.Description = value; break;
                    case "url": data.Url = new Uri(baseUri, value).ToString(); break;
                }
            }
            xr.ReadEndElement();
            return data;
        }
    }
}
