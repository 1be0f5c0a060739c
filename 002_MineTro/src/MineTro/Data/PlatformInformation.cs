namespace MineTro.Data
{
    using System;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Xml.XPath;
    using System.Xml;

    /// <summary>
    /// <para>Xml serializable class that backs the platform element.</para>
    /// </summary>
    public class PlatformInformation:IXmlSerializable
    {
        #region private fields
        private string _name;
        private string _version;
        #endregion

        /// <summary>
        /// <para>Gets or sets the platform name.</para>
        /// </summary>
        /// <remarks>Usually this is pulled dynamically from the .NET framework.</remarks>
        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        /// <summary>
        /// <para>Gets or sets the platform version.</para>
        /// </summary>
        /// <remarks>Usually this is pulled dynamically from the .NET framework.</remarks>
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

            // Paths start at "platform" because the subtree handed in has platform as its root
            // element. Elements that are missing keep the current values.
            current = nav.SelectSingleNode("platform/name");
            if (current != null)
            {
                this.Name = current.Value;
            }
            current = nav.SelectSingleNode("platform/version");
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
            // The wrapper element is always written. Null or empty values are omitted inside it.
            writer.WriteStartElement("platform");
            if (!string.IsNullOrEmpty(this.Name))
            {
                writer.WriteElementString("name", this.Name);
            }
            if (!string.IsNullOrEmpty(this.Version))
            {
                writer.WriteElementString("version", this.Version);
            }
            writer.WriteEndElement();
        }

        #endregion

		/// <summary>
		/// <para>Gets a string representing this object.</para>
		/// </summary>
		/// <returns>
		/// The format will be:
		/// [name] [Version]
		/// </returns>
		public override string ToString() 
		{
			// A null Name leaves a leading space, and a null Version leaves a trailing one.
			return string.Format("{0} {1}",
				this.Name, this.Version);
		}

	}
}
