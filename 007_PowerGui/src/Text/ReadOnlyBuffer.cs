/*
 * Gives a read-only view of a TextBuffer by forwarding each query to the wrapped instance and
 * exposing no editing members. The view keeps a reference to the buffer, so its reads show
 * whatever that buffer holds at the time of the call. The IndexOf and LastIndexOf overloads only
 * fill in default start, count and comparison values before calling the four-argument forms. Those
 * forms, along with Find, GetFragments and the position lookups, all do their work in TextBuffer.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PowerGui.Text
{
	public class ReadOnlyBuffer : IEnumerable<Fragment>
	{
        /// <summary>
        /// Internal so that TextBuffer.Replace(int, int, ReadOnlyBuffer) can read the wrapped
        /// buffer directly.
        /// </summary>
        internal TextBuffer buffer;

        /// <summary>
        /// A null buffer throws here, whereas the explicit conversion below maps null to null.
        /// </summary>
        public ReadOnlyBuffer(TextBuffer buf)
        {
            if (buf == null)
                throw new ArgumentNullException();
            this.buffer = buf;
        }

        public override string ToString()
        {
            return buffer.ToString();
        }

        public string ToPlainText()
        {
            return buffer.ToPlainText();
        }

        public int Length { get { return buffer.Length; } }

        public char this[int offset] { get { return buffer[offset]; } }

        public int LineCount { get { return buffer.LineCount; } }

        public Fragment GetLine(int index)
        {
            return buffer.GetLine(index);
        }

        public List<Fragment> GetFragments()
        {
            return buffer.GetFragments();
        }

        public virtual List<Fragment> GetFragments(int offset, int length)
        {
            return buffer.GetFragments(offset, length);
        }

        public virtual List<Fragment> GetLineFragments(int lineStart, int lineCount)
        {
            return buffer.GetLineFragments(lineStart, lineCount);
        }

        public IEnumerator<Fragment> GetEnumerator()
        {
            return buffer.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void GetPosition(int offset, out int lineIndex, out int charIndex)
        {
            buffer.GetPosition(offset, out lineIndex, out charIndex);
        }

        public int GetLineOffset(int index)
        {
            return buffer.GetLineOffset(index);
        }

        public int GetLineIndex(int offset)
        {
            return buffer.GetLineIndex(offset);
        }

        public string GetText(int offset, int length)
        {
            return buffer.GetText(offset, length);
        }

        /// <summary>
        /// Wraps the buffer without copying it, so later edits to buf appear through the returned
        /// view.
        /// </summary>
        public static explicit operator ReadOnlyBuffer(TextBuffer buf)
        {
            if (buf == null)
                return null;
            return new ReadOnlyBuffer(buf);
        }

        public int IndexOf(string str)
        {
            return IndexOf(str, 0, Length, StringComparison.CurrentCulture);
        }

        public int IndexOf(string str, StringComparison rule)
        {
            return IndexOf(str, 0, Length, rule);
        }

        /// <summary>
        /// The count is Length - start, so the search runs from start to the end of the text; a
        /// start past Length gives a negative count, which TextBuffer rejects.
        /// </summary>
        public int IndexOf(string str, int start)
        {
            return IndexOf(str, start, Length - start, StringComparison.CurrentCulture);
        }

        public int IndexOf(string str, int start, StringComparison rule)
        {
            return IndexOf(str, start, Length - start, rule);
        }

        /// <summary>
        /// For LastIndexOf, start is the exclusive end of the range and count reaches backward from
        /// it; passing Length for both searches the whole text from the end.
        /// </summary>
        public int LastIndexOf(string str)
        {
            return LastIndexOf(str, Length, Length, StringComparison.CurrentCulture);
        }

        public int LastIndexOf(string str, StringComparison rule)
        {
            return LastIndexOf(str, Length, Length, rule);
        }

        /// <summary>
        /// Searches only the range [0, start), for example the first 10 characters when start is
        /// 10.
        /// </summary>
        public int LastIndexOf(string str, int start)
        {
            return LastIndexOf(str, start, start, StringComparison.CurrentCulture);
        }

        public int LastIndexOf(string str, int start, StringComparison rule)
        {
            return LastIndexOf(str, start, start, rule);
        }

        public int IndexOf(string str, int start, int count, StringComparison rule)
        {
            return buffer.IndexOf(str, start, count, rule);
        }

        public int LastIndexOf(string str, int start, int count, StringComparison rule)
        {
            return buffer.LastIndexOf(str, start, count, rule);
        }

        public int Find(string text, FindOption option)
        {
            return buffer.Find(text, option);
        }
    }
}
