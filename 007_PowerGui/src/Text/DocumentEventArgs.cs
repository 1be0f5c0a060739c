using System;
using System.ComponentModel;

namespace PowerGui.Text
{
	/// <summary>
	/// Describes one change of a <see cref="Document"/>. It is made before the change happens,
	/// so the line numbers it holds are those of the document before the change, and it can undo
	/// the change once it is done.
	/// </summary>
	public class DocumentEventArgs : EventArgs
	{
		readonly Document document;
		readonly DocumentChangeType changeType;
		readonly ReadOnlyDocument textBefore;
		readonly int lengthAfter;
		readonly ReadOnlyAttributedRange stylesBefore;

		public readonly int Offset;
		/// <summary>
		/// Number of characters the change covers in the document before the change.
		/// </summary>
		public readonly int LengthBefore;
		/// <summary>
		/// First line the change touches.
		/// </summary>
		public readonly int LineStart;
		/// <summary>
		/// Last line the change touches, before the change.
		/// </summary>
		public readonly int LineEndBefore;
		/// <summary>
		/// Last line the change touches, after the change.
		/// </summary>
		public readonly int LineEndAfter;

		/// <summary>
		/// A text change: before (null when nothing is removed) is replaced at offset by after
		/// (null when nothing is inserted).
		/// </summary>
		public DocumentEventArgs(Document doc, DocumentChangeType type, int offset, ReadOnlyDocument before, ReadOnlyDocument after)
		{
			document = doc;
			changeType = type;
			Offset = offset;
			textBefore = before;
			LengthBefore = before == null ? 0 : before.Length;
			lengthAfter = after == null ? 0 : after.Length;
			LineStart = doc.Text.GetLineIndex(offset);
			LineEndBefore = doc.Text.GetLineIndex(offset + LengthBefore);
			LineEndAfter = LineStart + (after == null ? 0 : after.LineCount - 1);
		}

		/// <summary>
		/// A style change: the styles before are replaced at offset by the styles after. For a
		/// <see cref="DocumentChangeType.LineStyleChange"/> offset is the offset of the first line
		/// and the ranges count lines; otherwise they count characters.
		/// </summary>
		public DocumentEventArgs(Document doc, DocumentChangeType type, int offset, ReadOnlyAttributedRange before, ReadOnlyAttributedRange after)
		{
			document = doc;
			changeType = type;
			Offset = offset;
			stylesBefore = before;
			LineStart = doc.Text.GetLineIndex(offset);
			if (type == DocumentChangeType.LineStyleChange)
			{
				LineEndBefore = LineStart + before.Length - 1;
				LengthBefore = doc.Text.GetLineOffset(LineEndBefore + 1) - offset;
			}
			else
			{
				LengthBefore = before.Length;
				LineEndBefore = doc.Text.GetLineIndex(offset + LengthBefore);
			}
			LineEndAfter = LineEndBefore;
		}

		/// <summary>
		/// Reverts the change on the document, which reports it as a new change.
		/// </summary>
		public void Undo()
		{
			switch (changeType)
			{
				case DocumentChangeType.StyleChange:
					document.SetTextStyles(Offset, stylesBefore);
					break;
				case DocumentChangeType.LineStyleChange:
					document.SetLineStyles(LineStart, stylesBefore);
					break;
				default:
					document.Replace(Offset, lengthAfter, textBefore == null ? null : textBefore.document);
					break;
			}
		}
	}

	/// <summary>
	/// Raised before a document change; setting Cancel stops the change.
	/// </summary>
	public class CancelDocumentEventArgs : CancelEventArgs
	{
		public readonly DocumentEventArgs DocumentEvent;

		public CancelDocumentEventArgs(DocumentEventArgs dea)
		{
			DocumentEvent = dea;
		}
	}
}
