using System;
using System.Drawing;

namespace PowerGui.Text
{
	/// <summary>
	/// Represents and wraps the UI backing the <see cref="Document"/> which is externally rendered and 
	/// hit tested by a Control such as <see cref="RichTextBox"/>.
	/// </summary>
	public interface IDocumentUI : IDisposable
	{
		/// <summary>
		/// Backing Document for the UI.
		/// </summary>
		Document Document { get; set; }

		/// <summary>
		/// Raised with DocumentUIEventArgs when the backing document changes, so the rendering
		/// control can re-measure and repaint.
		/// </summary>
		event EventHandler<DocumentUIEventArgs> DocumentChanged;
		/// <summary>
		/// Determines the preferred size for a <see cref="DocumentUI"/> object.
		/// </summary>
		SizeF DocumentPreferredSize { get; }
		/// <summary>
		/// The current document size.
		/// </summary>
		SizeF DocumentSize { get; }
		/// <summary>
		/// Gets the height of the document.
		/// </summary>
		float DocumentHeight { get; }
		/// <summary>
		/// Determines whether the document has WordWrap.
		/// </summary>
		bool WordWrap { get; set; }
		/// <summary>
		/// The line wrap width.
		/// </summary>
		float LineWidth { get; set; }
		/// <summary>
		/// Gets a selection region to use with diplaying the document and for hit-testing in the visible area defined in <paramref name="e"/>.
		/// </summary>
		/// <param name="e">
		/// Visibility region.
		/// </param>
		/// <returns></returns>
		TextSelectionArea GetSelectionRegion(PaintUIEventArg e);

		/// <summary>
		/// Displays the backing document to the parent at <paramref name="X"/> and <paramref name="Y"/>.
		/// </summary>
		/// <param name="e">
		/// Paint arguments
		/// </param>
		/// <returns>
		/// Displayed area width (pixels).
		/// </returns>
		float Paint(PaintUIEventArg e);

		/// <summary>
		/// Gets the cell number at the coordinate on the backing objects rendering control.
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
		int HitTest(PointF p);

		/// <summary>
		/// Gets the next char in the backing <see cref="Document"/> from the current offset.
		/// </summary>
		/// <param name="offset">
		/// Current selection position.
		/// </param>
		/// <param name="tightBounds">
		/// Tight Bounds of the character found.
		/// </param>
		/// <param name="lineBounds">
		/// Heightbounds of the line the character was found on.
		/// </param>
		void GetNextChar(int offset, out RectangleF tightBounds, out RectangleF lineBounds);

		/// <summary>
		/// Gets the line info for an offset.
		/// </summary>
		/// <param name="offset">
		/// Current location to look up.
		/// </param>
		/// <param name="startOffset">
		/// Offset of the first character in the line.</param>
		/// <param name="len">
		/// Length of the line
		/// </param>
		void GetLineInfo(int offset, out int startOffset, out int len);

		/// <summary>
		/// The next move based on a navigable <see cref="ScriptMove"/> step.
		/// </summary>
		/// <param name="offset"></param>
		/// <param name="forward"></param>
		/// <param name="move"></param>
		/// <returns>
		/// Returns the next offset.
		/// </returns>
		int NextOffset(int offset, bool forward, ScriptMove move);
	}
}
