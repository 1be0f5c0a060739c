/*
 * Carries a document event and a dirty rectangle as public fields; each constructor sets one, both
 * or neither, leaving the rest at null or an empty RectangleF.
 */
using System;
using System.Drawing;

namespace PowerGui.Text
{
    public class DocumentUIEventArgs : EventArgs
    {
        public DocumentEventArgs DocumentEvent;
        public RectangleF        Dirty;

        public DocumentUIEventArgs()
        {
        }

        public DocumentUIEventArgs(DocumentEventArgs e)
        {
            DocumentEvent = e;
        }

        public DocumentUIEventArgs(RectangleF dirty)
        {
            Dirty = dirty;
        }

        public DocumentUIEventArgs(DocumentEventArgs e, RectangleF dirty)
        {
            DocumentEvent = e;
            Dirty = dirty;
        }
    }
}
