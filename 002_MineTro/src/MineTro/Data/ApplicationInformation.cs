namespace MineTro.Data
{
    using System;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Xml.XPath;
    using System.Xml;

    /// <summary>
    /// <para>Xml serializable class that backs the application element.</para>
    /// </summary>
    public class ApplicationInformation:IXmlSerializable
    {
        #region private fields
        private string _name;
        private string _edition;
        private string _version;
        #endregion

        /// <summary>
        /// <para>Gets or sets the application name.</para>
        /// </summary>
        /// <remarks>Usually this is the namespace to the MineTro.NMEditor
        /// class.</remarks>
        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        /// <summary>
        /// <para>Gets or sets the application edition.</para>
        /// </summary>
        /// <remarks>There is no custom handling of this element, it is simply
        /// serialized and deserialized.</remarks>
        public string Edition
        {
            get { return this._edition; }
            set { this._edition = value; }
        }



        /// <summary>
        /// <para>Gets or sets the application version.</para>
        /// </summary>
        /// <remarks>Usually this is pulled from the MineTro.NMEditor assembly
        /// dynamically.</remarks>
        public string Version
        {
            get { return this._version; }
            set { this._version = value; }
        }

        #region IXmlSerializable Members
        /// <summary>
        /// <para>Gets the schema (does nothing!).</para>
        /// </summary>
        /// <returns>null</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// <para>Reads data from an xml file.</para>
        /// </summary>
        /// <param name="reader">The xml reader.</param>
        public void ReadXml(XmlReader reader)
        {
            XPathDocument doc = new XPathDocument(reader);
            XPathNavigator nav = doc.CreateNavigator();
            XPathNavigator current = null;

            // Paths start at "application" because the subtree handed in has application as its
            // root element. Elements that are missing keep the current values.
            current = nav.SelectSingleNode("application/name");
            if (current != null)
            {
                this.Name = current.Value;
            }
            current = nav.SelectSingleNode("application/edition");
            if (current != null)
            {
                this.Edition = current.Value;
            }
            current = nav.SelectSingleNode("application/version");
            if (current != null)
            {
                this.Version = current.Value;
            }
        }

        /// <summary>
        /// <para>Writes data to an xml file.</para>
        /// </summary>
        /// <param name="writer">The xml writer.</param>
        public void WriteXml(XmlWriter writer)
        {
            // The wrapper element is always written, even when all three values are empty.
            writer.WriteStartElement("application");
            // A null or empty value is omitted, so reading the file back leaves that property
            // null.
            if (!string.IsNullOrEmpty(this.Name))
            {
                writer.WriteElementString("name", this.Name);
            }
            if (!string.IsNullOrEmpty(this.Edition))
            {
                writer.WriteElementString("edition", this.Edition);
            }
            if (!string.IsNullOrEmpty(this.Version))
            {
                writer.WriteElementString("version", this.Version);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// <para>Gets a string representing this object.</para>
        /// </summary>
        /// <returns>
        /// The format will be:
        /// [name] [edition] [version]
        /// </returns>
        public override string ToString()
        {
            // Null members format as empty text, which leaves doubled spaces. For example, a name
            // and version with no edition give "X  Y".
            return string.Format("{0} {1} {2}",
                this.Name, this.Edition, this.Version);
        }

        #endregion

    }
}
