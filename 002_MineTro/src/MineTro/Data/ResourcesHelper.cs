/*
 * Moves resource data between an IResourceProvider and XML. WriteXml loads each named resource
 * from a provider and writes it base64-encoded under a Resources element, together with the
 * provider's ID. FillFromXml reads such XML back, adds each resource to a target provider, and
 * reports the names the target changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace MineTro.Data
{
    static class ResourcesHelper
    {
        public static void WriteXml(XmlWriter writer, string resource, IResourceProvider provider)
        {
            // Wraps the single name in an array, so the output matches the list overload.
            WriteXml(writer, new string[] { resource }, provider);
        }
        public static void WriteXml(XmlWriter writer, IEnumerable<string> resources, IResourceProvider provider)
        {
            writer.WriteStartElement("Resources");
            writer.WriteElementString("ResourceProvider", provider.ID.ToString());

            // setup a list to keep track of what resources have already been
            // saved to the XML output
            List<string> savedResources = new List<string>();

            foreach (string resource in resources)
            {
                // Names already written are skipped, so a name repeated in the input produces one
                // Resource element. The check is a linear search per name.
                if (!savedResources.Contains(resource))
                {
                    // write resource element with data
                    writer.WriteStartElement("Resource");
                    byte[] resourceData = provider.LoadData(resource);
                    writer.WriteElementString("ResourceName", resource);

                    // The whole resource is encoded into one string, so large data makes an
                    // equally large element.
                    string base64Data = Convert.ToBase64String(resourceData);
                    writer.WriteElementString("base64Data", base64Data);

                    writer.WriteEndElement();

                    savedResources.Add(resource);
                }
            }

            writer.WriteEndElement();
        }
        /// <summary>
        /// Returns only the renamed entries, keyed by the original name. An empty dictionary means
        /// the target kept every name.
        /// </summary>
        public static Dictionary<string, string> FillFromXml(string xml, IResourceProvider target)
        {
            // variable to store changed names
            Dictionary<string, string> translation = new Dictionary<string, string>();

            using (TextReader textReader = new StringReader(xml))
            {
                XmlReader reader = XmlReader.Create(textReader);
                reader.MoveToContent();

                // remember temporary values
                String resourceName = "";
                String base64Data = "";
                Guid providerID = Guid.Empty;

                while (reader.Read())
                {
                    if (reader.Name == "ResourceProvider")
                    {
                        // new Guid throws FormatException if the element text is not a valid GUID.
                        String guidStr = reader.ReadElementContentAsString();
                        Guid guid = new Guid(guidStr);
                        providerID = guid;
                    }
                    if (reader.Name == "ResourceName")
                    {
                        resourceName = reader.ReadElementContentAsString();
                    }
                    // The data is stored under the most recently read ResourceName, so each
                    // ResourceName must come before its base64Data, as WriteXml writes them.
                    if (reader.Name == "base64Data")
                    {
                        base64Data = reader.ReadElementContentAsString();
                        byte[] data = Convert.FromBase64String(base64Data);

                        // try to save back under the same resource name
                        string actualResourceName = target.AddData(resourceName, data);

                        // translate the name if it was changed
                        if (actualResourceName != resourceName)
                            translation[resourceName] = actualResourceName;
                    }
                }
                return translation;
            }
        }
    }
}
