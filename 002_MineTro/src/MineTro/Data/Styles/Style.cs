using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using MineTro.Data.Utils;
using MineTro.Utils;
using MineTro.Utils.Logging;

namespace MineTro.Data.Styles
{
    /// <summary>
    /// Style is the class that defines the attributes that applied to both nodes and
    /// edges.
    /// </summary>
    public class Style : IXmlSerializable, IStyleDataProvider, IApplyable
    {
        /// <summary>
        /// Loads from directory.
        /// </summary>
        /// <param name="directory">The directory.</param>
        public static List<Style> LoadFromDirectory(string directory)
        {
            // Scans the directory and all its subdirectories for *.NMStyle files. A missing
            // directory gives an empty list.
            List<Style> results = new List<Style>();
            if (Directory.Exists(directory))
            {
                foreach (string file in Directory.GetFiles(directory, "*.NMStyle", SearchOption.AllDirectories))
                {
                    try
                    {
                        var style = new Style();
                        using (XmlReader reader = XmlReader.Create(file))
                        {
                            style.ReadXml(reader);
                        }
                        results.Add(style);
                    }
                    catch (XmlException ex)
                    {
                        // Only malformed XML is logged and skipped, so one bad file does not stop
                        // the rest. Other exceptions, such as I/O errors, reach the caller.
                        Logger.Shared.Log(LogSeverity.Error, ex);
                    }
                }
            }
            return results;
        }
        #region Basic Attributes

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public Guid ID
        {
            // When no ID is stored, a new Guid is made on every read and nothing is stored, so two
            // reads differ until the setter runs.
            get { return new Guid(GetValue<string>("NMStyleID", Guid.NewGuid().ToString())); }
            set { SetValue("NMStyleID", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return GetValue<string>("NMStyleName"); }
            set { SetValue("NMStyleName", value); }
        }

        /// <summary>
        /// The theme the style ships with; null for a custom style.
        /// </summary>
        public string ThemeID
        {
            get { return GetValue<string>("NMThemeID"); }
            set { SetValue("NMThemeID", value); }
        }

        public bool IsThemeStyle
        {
            get { return !string.IsNullOrEmpty(ThemeID); }
        }

        /// <summary>
        /// A style with a map part styles a map's background; any other styles shapes.
        /// </summary>
        public MineTro.Data.Styles.StyleType Type
        {
            get
            {
                foreach (StylePart part in Parts)
                    if (part is MapStylePart)
                        return MineTro.Data.Styles.StyleType.Background;
                return MineTro.Data.Styles.StyleType.Shape;
            }
        }

        public override string ToString()
        {
            return Name;
        }


        #endregion

        #region Internal Implementation

        /// <summary>
        /// The internal key/value storage of Style data and other styling parts
        /// </summary>
        private Dictionary<string, object> _data = new Dictionary<string, object>();

        /// <summary>
        /// The list of parts that styles can be arranged in
        /// </summary>
        private List<StylePart> _parts = new List<StylePart>();

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>The data.</value>
        private Dictionary<string, object> Data
        {
            get { return _data; }
        }

        /// <summary>
        /// Gets the target from the passed in key 
        /// ( Assumes keys of the form 'key.subkey.subsubkey' ).
        /// Subdictionaries are created as needed 
        /// </summary>
        /// <param name="key">The key.</param>
        private IDictionary<string, object> GetTarget(ref string key)
        {

            // A key without a dot lives in the top-level dictionary and is returned unchanged.
            if (key.IndexOf('.') == -1)
            {
                return Data;
            }
            // For "a.b.c" this walks Data["a"] then ["b"] and rewrites key to "c". Intermediate
            // dictionaries are created even during a read. An intermediate entry that is not a
            // dictionary is replaced by one, and its value is lost.
            string[] keys = key.Split('.');
            IDictionary<string, object> target = Data;
            for (int i = 0; i < keys.Length - 1; i++)
            {
                string subkey = keys[i];
                if (target.ContainsKey(subkey) &&
                    (target[subkey] is IDictionary<string, object>))
                {
                    target = target[subkey] as IDictionary<string, object>;
                }
                else
                {
                    target[subkey] = new Dictionary<string, object>();
                    target = target[subkey] as IDictionary<string, object>;
                }
            }
            key = keys[keys.Length - 1];
            return target;
        }

        #endregion

        #region Value Access

        /// <summary>
        /// Gets the value stored under the passed in key.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="key">The key.</param>
        public T GetValue<T>(string key)
        {
            return GetValue<T>(key, null);
        }

        /// <summary>
        /// Gets the value stored under the passed in key, or the default value if none is stored.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        public T GetValue<T>(string key, object defaultValue)
        {
            // Reads reject an empty key, while SetValue ignores one.
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }
            IDictionary<string, object> target = GetTarget(ref key);
            if (target.ContainsKey(key) && target[key] != null)
            {
                object value = target[key];
                Type type = typeof(T);
                if (value is T)
                {
                    return (T)value;
                }
                // Enums convert from a boxed value of exactly the underlying type or from a stored
                // number; any other stored type falls through to the default.
                if (type.IsEnum)
                {
                    if (value.GetType() == Enum.GetUnderlyingType(type))
                    {
                        return (T)Enum.ToObject(type, value);
                    }
                    // Numbers read back as float (NSNumber) name the enum value too.
                    if (value is float || value is double)
                    {
                        return (T)Enum.ToObject(type, Convert.ToInt64(value));
                    }
                }
                else if (value is double || value is float)
                {
                    // Numbers read back as float (NSNumber) are handled like doubles. A number
                    // reads as true only when it is exactly 1.0, so 0.5 and 2.0 both read as false.
                    if (type == typeof(bool))
                    {
                        return (T)Convert.ChangeType(Convert.ToDouble(value) == 1d, type);
                    }
                    // Convert.ChangeType rounds to the nearest even integer, so 2.5 read as int
                    // gives 2. A target type it cannot reach throws InvalidCastException.
                    return (T)Convert.ChangeType(value, type);
                }
            }
            // The default is used only if it is already a T. A null or mismatched default gives
            // default(T).
            if (defaultValue is T)
            {
                return (T)defaultValue;
            }
            return default(T);
        }

        /// <summary>
        /// Sets the value stored under the passed in key.
        /// Enum values are stored as their underlying type.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetValue<T>(string key, T value)
        {
            // An empty key is ignored without throwing.
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            string fullKey = key;
            IDictionary<string, object> target = GetTarget(ref key);
            // The comparison goes through GetValue's conversion. Setting int 1 over a stored
            // double 1.0 is therefore skipped, and the double stays.
            if (target.ContainsKey(key) && object.Equals(GetValue<T>(fullKey), value))
            {
                return;
            }
            // Enums are stored as their underlying type so that GetValue's enum branch can convert
            // them back.
            if (typeof(T).IsEnum)
            {
                Type underlyingType = Enum.GetUnderlyingType(typeof(T));
                target[key] = Convert.ChangeType(value, System.Type.GetTypeCode(underlyingType));
                return;
            }
            target[key] = value;
        }

        #endregion

        #region Style Application

        /// <summary>
        /// Applies the transformation defined by the style to all passed in objects
        /// The parts are also applied in the order they appear in the parts array 
        /// </summary>
        /// <param name="objects">The objects.</param>
        public void ApplyStyle(IEnumerable<object> objects)
        {
            // Each part receives the whole sequence, so it may be enumerated once per part, in the
            // order of Parts.
            foreach (StylePart part in Parts)
            {
                part.Apply(objects);
            }
        }

        /// <summary>
        /// Determines whether this instance can apply style to the passed in objects
        /// </summary>
        /// <param name="objects">The objects.</param>
        /// <returns>
        /// 	<c>true</c> if this instance can apply the specified styler; otherwise, <c>false</c>.
        /// </returns>
        public bool CanApply(IEnumerable<object> objects)
        {
            // True if any single part can apply. A style with no parts never applies.
            foreach (StylePart part in Parts)
            {
                if (part.CanApply(objects))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Applies the style as one undo step of the first object's undo manager.
        /// </summary>
        void IApplyable.ApplyStyle(IEnumerable objects)
        {
            List<object> list = new List<object>();
            foreach (object o in objects)
                list.Add(o);
            IUndoSource source = list.Find(o => o is IUndoSource) as IUndoSource;
            using (UndoManager.BeginGroup(source, Name))
            {
                ApplyStyle(list);
            }
        }

        /// <summary>
        /// The part of that kind, made and added when the style has none yet.
        /// </summary>
        public T GetPart<T>() where T : StylePart
        {
            foreach (StylePart part in Parts)
                if (part is T)
                    return (T)part;
            foreach (string name in new[] { "map", "graphic", "branch" })
            {
                StylePart part = StylePart.CreatePart(name, this);
                if (part is T)
                {
                    Parts.Add(part);
                    return (T)part;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the parts.
        /// </summary>
        /// <value>The parts.</value>
        protected virtual List<StylePart> Parts
        {
            get { return _parts; }
        }

        #endregion
         
        #region IXmlSerializable Members

        /// <summary>
        /// This method is reserved and should not be used. When implementing the IXmlSerializable interface, 
        /// you should return null (Nothing in Visual Basic) from this method, and 
        /// instead, if specifying a custom schema is required, apply the XmlSchemaProviderAttribute 
        /// to the class.
        /// When overriding the IXmlSerializable.GetSchema method and returning an explicit schema, 
        /// return null (Nothing in Visual Basic) in the IXmlSerializable.GetSchema method and 
        /// apply the  XmlSchemaProviderAttribute to the class instead. This attribute is used 
        /// to specify the method name to be used as the schema provider, as shown in the Examples section.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Xml.Schema.XmlSchema"></see> that describes the XML representation of the object that is produced by the 
        /// <see cref="M:System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter)"></see> method and consumed by the 
        /// <see cref="M:System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader)"></see> method.
        /// </returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The <see cref="T:System.Xml.XmlReader"></see> stream from which the object is deserialized.</param>
        public void ReadXml(XmlReader reader)
        {
            // Parts are rebuilt from the loaded data. Each top-level dictionary value is offered
            // to StylePart.CreatePart under its key.
            NMXmlHelper.FillDictionaryFromNSDictionaryNode(Data, reader);

            Parts.Clear();
            foreach (var kvp in Data)
            {
                if (kvp.Value is Dictionary<string, object>)
                {
                    var part = StylePart.CreatePart(kvp.Key, this);
                    // Keys with no matching part give null and are skipped. Their data stays in
                    // Data until CleanUpData runs.
                    if (part != null)
                    {
                        this.Parts.Add(part);
                    }
                }
            }
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Xml.XmlWriter"></see> stream to which the object is serialized.</param>
        public void WriteXml(XmlWriter writer)
        {
            CleanUpData();
            WriteDictionary(writer, Data);
        }

        /// <summary>
        /// Writes a dictionary in the form ReadXml reads: nested dictionaries, arrays, colours,
        /// fonts and data in their NS elements, numbers, booleans and enums as NSNumber, anything
        /// else as text.
        /// </summary>
        private static void WriteDictionary(XmlWriter writer, IDictionary<string, object> data)
        {
            writer.WriteStartElement("NSDictionary");
            foreach (var kvp in data)
            {
                if (kvp.Value == null) continue;
                writer.WriteStartElement("dictionaryItem");
                writer.WriteElementString("key", kvp.Key);
                writer.WriteStartElement("value");
                WriteValue(writer, kvp.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private static void WriteValue(XmlWriter writer, object value)
        {
            if (value is IDictionary<string, object>)
                WriteDictionary(writer, (IDictionary<string, object>)value);
            else if (value is System.Drawing.Color)
                NMXmlHelper.WriteNSColor(writer, (System.Drawing.Color)value);
            else if (value is System.Drawing.Font)
                NMXmlHelper.WriteNSFontData(writer, (System.Drawing.Font)value);
            else if (value is byte[])
                writer.WriteElementString("NSData", Convert.ToBase64String((byte[])value));
            else if (value is bool)
                writer.WriteElementString("NSNumber", (bool)value ? "1" : "0");
            else if (value is string)
                writer.WriteString((string)value);
            else if (value is System.Collections.IEnumerable)
            {
                writer.WriteStartElement("NSArray");
                foreach (object item in (System.Collections.IEnumerable)value)
                {
                    writer.WriteStartElement("arrayItem");
                    WriteValue(writer, item);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            else if (value is IConvertible)
                writer.WriteElementString("NSNumber", Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            else
                writer.WriteString(value.ToString());
        }

        /// <summary>
        /// Cleans up our internal data of pieces that are no longer needed
        /// </summary>
        private void CleanUpData()
        {
            // Removes top-level dictionary entries whose key matches no part's ClassIdentifier;
            // plain values are kept. Keys are collected first because removing while enumerating
            // Data would throw.
            List<string> removeKeys = new List<string>();
            foreach (var kvp in Data)
            {
                if (!(kvp.Value is Dictionary<string, object>)) continue;
                var t = Array.Find(Parts.ToArray(), p => p.ClassIdentifier == kvp.Key);
                if (t == null)
                {
                    removeKeys.Add(kvp.Key);
                }
            }

            foreach (string key in removeKeys)
            {
                Data.Remove(key);
            }
        }

        /// <summary>
        /// Gets the type of the style.
        /// </summary>
        /// <value>The type of the style.</value>
        public string StyleType
        {
            get
            {
                // With parts identified "A" and "B" this gives "style.A.B". With no parts it gives
                // just "style".
                StringBuilder builder = new StringBuilder();
                builder.Append("style");
                foreach (StylePart part in this.Parts)
                {
                    builder.AppendFormat(".{0}", part.ClassIdentifier);
                }
                return builder.ToString();
            }
        }
        #endregion
    }
}
