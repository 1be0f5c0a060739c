/*
 * Converts between the Document model and data objects, RTF strings, binary byte arrays and
 * bitmaps. GetData fills a data object with the document itself plus either image formats or plain
 * text, RTF and a binary stream. GetDocument reads one back by probing formats in a fixed priority
 * order, falling through to plain text. IsDocument and IsPlainText check the same formats in
 * advance without building anything. ToImage renders a character range by measuring its selection
 * region with one layout and painting into a bitmap with a second. All members are static and
 * share no state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PowerGui.Text.RtfRead;
using PowerGui.Text.RtfWrite;
using System.Windows.Forms.VisualStyles;
using PowerGui.Utils;
using System.Collections;

namespace PowerGui.Text {
    /// <summary>
    /// Provides Import/Export functionality for Document objects.
    /// </summary>
    /// <example>
    /// <code>
    /// byte[] data = DocExchange.GetDocumentStream(document);
    /// Document doc = DocExchange.GetDocumentStream(data);
    /// 
    /// string plainText = DocExchange.GetPlainText(ido);
    /// string rtfText = DocExchange.GetRtf(document);
    /// </code>
    /// </example>
    public class DocExchange {

        /// <summary>
        /// Custom format name under which GetData stores the binary serialized document and
        /// GetDocument looks for it.
        /// </summary>
        public const string DocumentStream = "PowerGui.Text.Document.Stream";

        /// <summary>
        /// Renders the range without word wrap (lineWidth -1) on a white background.
        /// </summary>
        public static Bitmap ToImage(Document doc, int start, int len) { 
            return ToImage(doc, start, len, -1, null); 
        }

        /// <summary>
        /// Renders the range without word wrap on the given background brush.
        /// </summary>
        public static Bitmap ToImage(Document doc, int start, int len, Brush back) { 
            return ToImage(doc, start, len, -1, back); 
        }

        /// <summary>
        /// Renders the range wrapped at lineWidth on a white background.
        /// </summary>
        public static Bitmap ToImage(Document doc, int start, int len, int lineWidth) { 
            return ToImage(doc, start, len, lineWidth, null); 
        }

        /// <summary>
        /// Renders the characters from start to start+len into a bitmap sized to the bounds of
        /// their selection region. A lineWidth below zero turns word wrap off, and a null brush
        /// means a white background.
        /// </summary>
        public static Bitmap ToImage(Document doc, int start, int len, int lineWidth, Brush back) {
            
            if (doc == null) {
                throw new ArgumentNullException("doc");
            }
            // With doc.Length 10, start 10 and len 0 pass both checks, while start 11 fails here.
            // Start 4 with len 7 fails the next check because 11 > 10.
            if (start < 0 || start > doc.Length) {
                throw new ArgumentOutOfRangeException("start");
            }
            if (len < 0 || start + len > doc.Length) {
                throw new ArgumentOutOfRangeException("len");
            }

            Rectangle clip;
            TextSelectionArea selectionArea;

            // The first pass only measures: a layout built over a screen Graphics gives the region
            // the selection covers, from which come both the bitmap size and the clip path.
            using (ScreenGraphics sg = new ScreenGraphics()) {
                using (DocumentUI res = new DocumentUI(DocumentUI.GetSource(sg.Graphics))) {
                    res.Document = doc;
                    
                    if (lineWidth < 0) {
                        res.WordWrap = false;
                    }
                    else {
                        res.LineWidth = lineWidth;
                        res.WordWrap = true;
                    }
                    
                    // This argument only carries the selection range, so its rectangle is empty
                    // because nothing is drawn in this pass.
                    PaintUIEventArg ea = new PaintUIEventArg(sg.Graphics, new Rectangle());
                    ea.SelectionStart = start;
                    ea.SelectionEnd = start + len;

                    selectionArea = res.GetSelectionRegion(ea);
                    
                    clip = selectionArea.GetBounds();

                    // An empty range, or one with no visible extent, yields a 1x1 bitmap, since
                    // Bitmap rejects a zero width or height.
                    if (clip.Width == 0 || clip.Height == 0) {
                        return new Bitmap(1, 1);
                    }
                }
            }

            Bitmap result = new Bitmap(clip.Width, clip.Height);
            using (Graphics g = Graphics.FromImage(result)) {
                using (BufferedGraphicsContext context = new BufferedGraphicsContext()) {
                    using (BufferedGraphics bg = context.Allocate(g, new Rectangle(0, 0, clip.Width, clip.Height))) {
                        // The second pass builds a fresh layout on the buffered graphics with the
                        // same wrap settings, so lines fall where the first pass measured them.
                        using (DocumentUI res = new DocumentUI(DocumentUI.GetSource(bg.Graphics))) {
                            res.Document = doc;
                            if (lineWidth < 0) {
                                res.WordWrap = false;
                            }
                            else {
                                res.LineWidth = lineWidth;
                                res.WordWrap = true;
                            }

                            // Shifting by the clip origin maps document coordinates onto the
                            // bitmap. A region at (120, 40) of size 200x30 is drawn at (0, 0) in a
                            // 200x30 bitmap.
                            bg.Graphics.TranslateTransform(-clip.X, -clip.Y);
                            if (back != null) {
                                // The background fills the whole bounding rectangle before the
                                // clip is set, so corners outside the selection shape still get
                                // the background colour.
                                bg.Graphics.FillRectangle(back, clip);
                            }
                            else {
                                bg.Graphics.FillRectangle(Brushes.White, clip);
                            }
                            // Clipping to the selection path stops text outside the range, such as
                            // the start of the first line or the end of the last, from being
                            // painted inside the bounding box.
                            bg.Graphics.SetClip(selectionArea.ToPath());

                            PaintUIEventArg ea = new PaintUIEventArg(bg.Graphics, clip);
                            res.Paint(ea);

                            // The buffered drawing reaches the bitmap only through Render, which
                            // copies it to g.
                            bg.Render();
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns true if the data object can be interpreted as a pure text object.
        /// </summary>
        /// <param name="ido"></param>
        /// <returns></returns>
        public static bool IsPlainText(IDataObject ido) {
            // Any richer format means false, so a Document, stream, RTF or HTML outranks any text
            // sent along with it. Only after those are ruled out do the three text formats count.
            if (ido == null) {
                return false;
            }
            if (ido.GetDataPresent(typeof(Document))) {
                return false;
            }
            if (ido.GetDataPresent(DocumentStream)) {
                return false;
            }
            if (ido.GetDataPresent(DataFormats.Rtf)) {
                return false;
            }
            if (ido.GetDataPresent(DataFormats.Html)) {
                return false;
            }
            
            if (ido.GetDataPresent(DataFormats.UnicodeText)) {
                return true;
            }
            if (ido.GetDataPresent(DataFormats.Text)) {
                return true;
            }
            if (ido.GetDataPresent(DataFormats.StringFormat)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the plain text of the document contained in the data object.
        /// </summary>
        /// <param name="ido"></param>
        /// <returns></returns>
        public static string GetPlainText(IDataObject ido) {
            // Builds the document with no style dictionaries, through the same priority order as
            // GetDocument. This means RTF is parsed and flattened in preference to any
            // accompanying plain-text format.
            Document doc = DocExchange.GetDocument(null, null, ido);
            if (doc == null) {
                return null;
            }
            return doc.Text.ToPlainText();
        }

        /// <summary>
        /// Returns true if the data object can be interpreted as a document.
        /// </summary>
        /// <param name="ido"></param>
        /// <returns></returns>
        public static bool IsDocument(IDataObject ido) {
            // Images are included by default.
            return IsDocument(ido, true);
        }

        /// <summary>
        /// Returns true if the data object can be interpreted as a document.
        /// </summary>
        /// <param name="ido"></param>
        /// <returns></returns>
        public static bool IsDocument(IDataObject ido, bool includeImages) {
            // DataFormats.Bitmap counts even when includeImages is false. Only the typed Bitmap
            // and Image checks depend on the flag.
            if (ido == null) {
                return false;
            }
            if (ido.GetDataPresent(typeof(Document))) {
                return true;
            }
            if (ido.GetDataPresent(DataFormats.Bitmap)) {
                return true;
            }
            if (includeImages && ido.GetDataPresent(typeof(Bitmap))) {
                return true;
            }
            if (includeImages && ido.GetDataPresent(typeof(System.Drawing.Image))) {
                return true;
            }
            if (ido.GetDataPresent(DocumentStream)) {
                return true;
            }
            if (ido.GetDataPresent(DataFormats.Rtf)) {
                return true;
            }
            if (ido.GetDataPresent(DataFormats.Html)) {
                return true;
            }
            if (ido.GetDataPresent(DataFormats.UnicodeText)) {
                return true;
            }
            if (ido.GetDataPresent(DataFormats.Text)) {
                return true;
            }
            if (ido.GetDataPresent(DataFormats.StringFormat)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Encodes the specified Document object.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static byte[] GetDocumentStream(Document doc) {
            // BinaryFormatter serializes the whole object graph reachable from doc into memory,
            // and every object in it must be serializable or Serialize throws. These bytes are
            // what GetData stores under DocumentStream.
            MemoryStream output = new MemoryStream();
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter
                = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Serialize(output, doc);
            return output.ToArray();
        }

        /// <summary>
        /// Decodes the specified Document.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static Document GetDocumentStream(byte[] bytes) {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = 
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // The bytes may come from another application, so only the types a document is made
            // of are bound.
            formatter.Binder = new DocumentBinder();
            // The MemoryStream constructor throws on a null array. The cast throws
            // InvalidCastException if the root object is not a Document.
            return (Document) formatter.Deserialize(new MemoryStream(bytes));
        }

        /// <summary>
        /// Binds PowerGui's types, enums, colors and lists of those; any other type stops the
        /// stream with a SerializationException.
        /// </summary>
        sealed class DocumentBinder : System.Runtime.Serialization.SerializationBinder {
            /// <summary>
            /// With throwOnError true, an unresolvable name throws instead of returning null, so
            /// IsDocumentType never receives null.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName) {
                Type type = Type.GetType(typeName + ", " + assemblyName, true);
                if (!IsDocumentType(type)) {
                    throw new System.Runtime.Serialization.SerializationException(typeName);
                }
                return type;
            }

            /// <summary>
            /// Generic arguments are checked recursively before the type itself. List&lt;Color&gt;
            /// passes, while List&lt;string&gt; fails because string is not in the document
            /// assembly, not an enum and not Color. Any generic definition other than List&lt;&gt;
            /// is rejected, whatever its arguments.
            /// </summary>
            static bool IsDocumentType(Type type) {
                foreach (Type arg in type.GetGenericArguments()) {
                    if (!IsDocumentType(arg)) {
                        return false;
                    }
                }
                return type.Assembly == typeof(Document).Assembly || type.IsEnum || type == typeof(Color)
                    || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>));
            }
        }

        /// <summary>
        /// Retrieves a new document object from the specified data object container.
        /// </summary>
        /// <param name="ido"></param>
        /// <returns>The extracted document.</returns>
        public static Document GetDocument(
            IDictionary ls, 
            IDictionary ts, 
            IDataObject ido) {

            // Formats are tried in a fixed order: live Document, the three image forms, binary
            // stream, URL, RTF, dropped files, then text. The first that yields a document is
            // returned. Note that ts and ls reach the Document constructors in the order (ts, ls),
            // the reverse of the parameter order.
            if (ido == null) {
                return null;
            }

            if (ido.GetDataPresent(typeof(Document))) {
                Document doc = ido.GetData(typeof(Document)) as Document;
                // A format that is present but holds null or another type falls through to the
                // next format instead of returning null.
                if (doc != null) {
                    return doc;
                }
            }
            if (ido.GetDataPresent(DataFormats.Bitmap)) {
                Bitmap image = (Bitmap) ido.GetData(DataFormats.Bitmap);
                if (image != null) {
                    return new Document(ts, ls, image);
                }
            }
            if (ido.GetDataPresent(typeof(Bitmap))) {
                Bitmap image = (Bitmap) ido.GetData(typeof(Bitmap));
                if (image != null) {
                    return new Document(ts, ls, image);
                }
            }
            if (ido.GetDataPresent(typeof(Image))) {
                Image image = (Image) ido.GetData(typeof(Image));
                if (image != null) {
                    return new Document(ts, ls, image);
                }
            }
            if (ido.GetDataPresent(DocumentStream)) {
                // Unlike the other branches, the result is returned directly. A payload that is
                // not a byte[] throws InvalidCastException here.
                return GetDocumentStream((byte[]) ido.GetData(DocumentStream));
            }
            // The link text comes from Unicode text, else ANSI text. If neither is present,
            // control falls through to the RTF check.
            if (ido.GetDataPresent("UniformResourceLocator")) {
                string url = null;
                if (ido.GetDataPresent(DataFormats.UnicodeText)) {
                    url = (string) ido.GetData(DataFormats.UnicodeText);
                }
                else if (ido.GetDataPresent(DataFormats.Text)) {
                    url = (string) ido.GetData(DataFormats.Text);
                }
                if (url != null) {
                    // ts is copied so the caller's dictionary is not modified. Underline, blue and
                    // the link target then override any same keys; for example, a red ForeColor in
                    // ts becomes Blue.
                    System.Collections.Hashtable stl = new Hashtable();
                    if (ts != null) {
                        foreach (object key in ts.Keys) {
                            stl[key] = ts[key];
                        }
                    }
                    stl[StyleFlag.Underline] = (byte)1;
                    stl[StyleFlag.ForeColor] = Color.Blue;
                    stl[StyleFlag.Link] = url;
                    return new Document(stl, ls, url);
                }
            }
            // RTF that parses to an empty document falls through to the file-drop and text formats
            // rather than returning empty.
            if (ido.GetDataPresent(DataFormats.Rtf)) {
                Document doc = new Document(ts, ls);
                RtfTree tree = new RtfTree();
                string text = (string) ido.GetData(DataFormats.Rtf);
                if (!string.IsNullOrEmpty(text)) {
                    tree.LoadRtf(new StringReader(text));
                    DocumentParser cp = new DocumentParser();
                    cp.Translate(doc, tree);
                    if (doc.Length > 0) {
                        return doc;
                    }
                }
            }
            if (ido.GetDataPresent(DataFormats.FileDrop)) {
                // Every readable dropped file goes into this one document, in drop order.
                Document doc = new Document(ts, ls);
                string[] paths = (string[]) ido.GetData(DataFormats.FileDrop);
                if (paths != null) {
                    foreach (string path in paths) {
                        try {
                            // The extension test ignores case. An .rtf file is translated into the
                            // shared document, and any other file is treated as an image.
                            if (path.ToLower().EndsWith(".rtf")) {
                                RtfTree tree = new RtfTree();
                                {
                                    tree.LoadRtfFile(path);
                                    DocumentParser cp = new DocumentParser();
                                    cp.Translate(doc, tree);
                                }
                            }
                            else {
                                // Image.FromFile throws OutOfMemoryException for a file GDI+
                                // cannot decode, and FileNotFoundException for a missing one. Both
                                // are caught below, so that file is skipped and the loop
                                // continues.
                                Image image = Image.FromFile(path);
                                doc.Append(new Document(ts, ls, image));
                            }
                        }
                        catch (IOException) {
                        }
                        catch (OutOfMemoryException) {
                        }
                        catch (ArgumentException) {
                        }
                        catch (InvalidOperationException) {
                        }
                        catch (NullReferenceException) {
                        }
                    }
                }
                // If no dropped file produced content, control falls through to the text formats.
                if (doc.Length > 0) {
                    return doc;
                }
            }
            // Unicode text is preferred over ANSI. The string payload is passed as-is to the
            // constructor, even when null.
            if (ido.GetDataPresent(DataFormats.UnicodeText)) {
                return new Document(ts, ls, (string)ido.GetData(DataFormats.UnicodeText));
            }
            if (ido.GetDataPresent(DataFormats.Text)) {
                return new Document(ts, ls, (string)ido.GetData(DataFormats.Text));
            }
            if (ido.GetDataPresent(DataFormats.StringFormat)) {
                return new Document(ts, ls, (string)ido.GetData(DataFormats.StringFormat));
            }

            // Null means no recognised format was present.
            return null;
        }

        /// <summary>
        /// Wraps a new DataObject filled by the overload below.
        /// </summary>
        public static IDataObject GetData(Document doc) {
            DataObject ido = new DataObject();
            GetData(ido, doc);
            return ido;
        }

        /// <summary>
        /// A null document leaves the data object untouched. A null ido throws only when doc is
        /// non-null.
        /// </summary>
        public static void GetData(IDataObject ido, Document doc) {

            if (doc == null) {
                return;
            }
            if (ido == null) {
                throw new ArgumentNullException();
            }

            // The document is always included
            ido.SetData(typeof(Document), doc);

            // Image artwork can be joined with DF_BITMAP
            if (doc.Length == 1 && doc.Graphics.Count == 1 && doc.Graphics[0].Value is ImageGraphic) {
                // A document made of exactly one image graphic is exported as image formats only:
                // no text, RTF or stream, because of the early return.
                Image image = ((ImageGraphic) doc.Graphics[0].Value).Image;
                ido.SetData(image);
                if (image is Bitmap) {
                    // autoConvert true lets the data object offer the bitmap in formats
                    // convertible from it.
                    ido.SetData(DataFormats.Bitmap, true, image);
                }
                return;
            }

            // Everything else can be exported using DF_STRING
            string str = doc.Text.ToPlainText();
            // The same plain string is offered both as Unicode and as ANSI text.
            ido.SetData(DataFormats.UnicodeText, str);
            ido.SetData(DataFormats.Text, str);

            // Additional descriptions
            ido.SetData(DataFormats.Rtf, GetRtf(doc));
            // GetDocument reads this stream only when no live Document object is available from
            // the data object.
            ido.SetData(DocumentStream, GetDocumentStream(doc));
        }

        /// <summary>
        /// Creates an RTF description of the document.
        /// </summary>
        /// <returns></returns>
        public static string GetRtf(Document doc) {
            if (doc == null) {
                return null;
            }
            // Conversion is delegated entirely to a new DocumentWriter.
            DocumentWriter writer = new DocumentWriter();
            string res = writer.GetRtf(doc);
            return res;
        }

        /// <summary>
        /// Constructs a document from an RTF formatted string.
        /// </summary>
        /// <returns></returns>
        public static PowerGui.Text.Document FromRtf(IDictionary ls, IDictionary ts, string rtf) {
            // A null or empty rtf yields an empty document carrying the given styles, not null.
            // Unlike the RTF branch of GetDocument, an empty parse result is still returned.
            Document doc = new Document(ts, ls);
            RtfTree tree = new RtfTree();
            if (!string.IsNullOrEmpty(rtf)) {
                tree.LoadRtf(new StringReader(rtf));
                DocumentParser cp = new DocumentParser();
                cp.Translate(doc, tree);
            }
            return doc;
        }
    }
}
