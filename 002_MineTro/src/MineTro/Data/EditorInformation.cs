namespace MineTro.Data
{
	using System;
	using System.Xml.Serialization;
	using System.Xml.Schema;
	using System.Xml.XPath;
	using System.Xml;
	using System.Windows.Forms;

	/// <summary>
	/// <para>Xml serializable class that backs the editor_information element.</para>
	/// </summary>
	/// <remarks>The status.version element is the schema version and is not stored
	/// with the editor information classes.</remarks>
	public class EditorInformation:IXmlSerializable
	{
		#region private fields
		private ApplicationInformation _applicationInformation;
		private PlatformInformation _platformInformation;
		#endregion

		/// <summary>
		/// <para>Creates a new instance of the EditorInformation class.</para>
		/// </summary>
		/// <remarks>This class also sets the application and platform information.</remarks>
        /// <returns>A new instance of the EditorInformation class.</returns>
		public static EditorInformation CreateInstance()
		{
			// Both parts come from the running process: the product name and version of the
			// executable, and the OS platform name and version. Edition stays null and is
			// therefore not written.
			EditorInformation ei = new EditorInformation();

			ei.ApplicationInformation = new ApplicationInformation();
			ei.ApplicationInformation.Name = Application.ProductName;
			ei.ApplicationInformation.Version = Application.ProductVersion;

			ei.PlatformInformation = new PlatformInformation();
			ei.PlatformInformation.Name = Environment.OSVersion.Platform.ToString();
			ei.PlatformInformation.Version = Environment.OSVersion.Version.ToString();
			return ei;
		}

        /// <summary>
        /// <para>Gets or sets the application information.</para>
        /// </summary>
        public ApplicationInformation ApplicationInformation
        {
            get { return _applicationInformation; }
            set { _applicationInformation = value; }
        }

        /// <summary>
        /// <para>Gets or sets the platform information.</para>
        /// </summary>
        public PlatformInformation PlatformInformation
        {
            get { return _platformInformation; }
            set { _platformInformation = value; }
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
            // The rest of the reader is loaded into a document. A part is replaced only when its
            // element is found, and otherwise the existing value is kept.
            XPathDocument doc = new XPathDocument(reader);
            XPathNavigator nav = doc.CreateNavigator();
            XPathNavigator current = null;
            
            current = nav.SelectSingleNode("*/application");
            if (current != null)
            {
                this._applicationInformation = new ApplicationInformation();
                // ReadSubtree passes only the element's own subtree.
                // ApplicationInformation.ReadXml then finds "application/name" from that subtree's
                // root.
                this._applicationInformation.ReadXml(current.ReadSubtree());
            }

            current = nav.SelectSingleNode("*/platform");
            if (current != null)
            {
                this._platformInformation = new PlatformInformation();
                this._platformInformation.ReadXml(current.ReadSubtree());
            }
        }

        /// <summary>
        /// <para>Writes data to an xml file.</para>
        /// </summary>
        /// <param name="writer">The xml writer.</param>
        public void WriteXml(XmlWriter writer)
        {
            // A null part is skipped, so a saved file may lack either element. Reading that file
            // back leaves the part unset.
            if (this._applicationInformation != null)
            {
                this._applicationInformation.WriteXml(writer);
            }
            if (this._platformInformation != null)
            {
                this._platformInformation.WriteXml(writer);
            }
        }

        #endregion
    }
}
