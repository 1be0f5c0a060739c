/*
 * Stores editable text as a list of lines, each a LineBuffer paired with its absolute starting
 * offset, and supports offset lookups, fragment extraction, searching and replacement. Every edit
 * goes through Replace, which runs DeleteImpl, then InsertImpl, then UpdateOffsets, so the cached
 * offsets that GetPosition's binary search relies on are rebuilt. The list always holds at least
 * one line, an empty one for empty text, and length tracks the sum of all line lengths. Find adds
 * wrap-around and whole-word checks on top of IndexOf and LastIndexOf, which match multi-line
 * patterns line by line. FindOption carries the search settings and can be built from
 * RichTextBoxFinds flags.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Text;

namespace PowerGui.Text
{
    /// <summary>
    /// Search settings read by TextBuffer.Find; by default a search runs forward, is case-sensitive
    /// and whole-word, starts at offset Start and wraps around the text.
    /// </summary>
    public class FindOption
    {
        public int Start;
        public bool Forward = true;
        public bool MatchCase = true;
        public bool WholeWord = true;
        public bool Loop = true;

        public FindOption() { }

        public FindOption(int start)
        {
            Start = start;
        }

        public FindOption(System.Windows.Forms.RichTextBoxFinds option)
            : this(0, option)
        {
        }

        /// <summary>
        /// Forward is true unless Reverse is set, and MatchCase and WholeWord follow their flags;
        /// Loop stays true and other flags are ignored. For example, MatchCase|Reverse gives a
        /// backward, case-sensitive search with WholeWord false.
        /// </summary>
        public FindOption(int start, System.Windows.Forms.RichTextBoxFinds option)
        {
            Start = start;
            Forward = (option & System.Windows.Forms.RichTextBoxFinds.Reverse) != System.Windows.Forms.RichTextBoxFinds.Reverse;
            MatchCase = (option & System.Windows.Forms.RichTextBoxFinds.MatchCase) == System.Windows.Forms.RichTextBoxFinds.MatchCase;
            WholeWord = (option & System.Windows.Forms.RichTextBoxFinds.WholeWord) == System.Windows.Forms.RichTextBoxFinds.WholeWord;
        }
    }

    [Serializable]
	public class TextBuffer : IEnumerable<Fragment>, ICloneable
	{
        /// <summary>
        /// LineInfo is a struct, so changing an entry's offset means copying it out of the list,
        /// changing the copy and storing it back, as UpdateOffsets does.
        /// </summary>
        [Serializable]
        struct LineInfo
        {
            public int offset; // absolute character offset (into buffer)
            LineBuffer line; // line-processed fragment buffer

            public LineInfo(LineBuffer buf)
            {
                // The offset starts at 0 and is correct only after UpdateOffsets has passed over
                // this line.
                this.offset = 0;
                this.line = buf;
            }


            public LineBuffer Line { get { return line; } }
        }

        /// <summary>
        /// Never empty: the constructor, Clear and Clone all start with one empty line.
        /// </summary>
        List<LineInfo> lines; // list of lines containing text
        /// <summary>
        /// Kept in step by DeleteImpl and InsertImpl; Replace does not change it directly.
        /// </summary>
        int length; // total length of all lines

		/// <summary>
		/// Even empty text has one empty line, so GetPosition can always resolve an offset to a
		/// last line.
		/// </summary>
		public TextBuffer()
        {
            this.lines = new List<LineInfo>(20);
            this.lines.Add(new LineInfo(new LineBuffer()));
        }

        /// <summary>
        /// The text is split into line fragments by LineBuffer.GetLines and inserted at offset 0
        /// through the normal Replace path.
        /// </summary>
        public TextBuffer(string text)
            : this()
        {
            Replace(0, 0, LineBuffer.GetLines(text));
        }

        public TextBuffer(TextReader reader)
            : this()
        {
            Replace(0, 0, LineBuffer.GetLines(reader));
        }

        internal TextBuffer(ICollection<Fragment> frags) : this()
        {
            Replace(0, 0, frags);
        }

		public override string ToString()
        {
            StringBuilder str = new StringBuilder(length);
            foreach (LineInfo lb in lines)
            {
                Fragment f = lb.Line.ToFragment();
                str.Append(f.Array, f.Offset, f.Length);
            }
            return str.ToString();
        }

        public void Write(TextWriter tw)
        {
            foreach (LineInfo lb in lines)
            {
                // Writes lines exactly as stored, without the "\r\n" conversion that ToPlainText
                // makes.
                tw.Write(lb.Line.Characters, 0, lb.Line.Length);
            }
        }
        
        public string ToPlainText()
        {
            // The extra LineCount in the capacity leaves room for the one '\r' that each line may
            // gain.
            StringBuilder str = new StringBuilder(length + LineCount);

            foreach (LineInfo lb in lines)
            {
                Fragment f = lb.Line.ToFragment();

				// Only each line's last character is examined: a final '\n' becomes "\r\n", any
				// other last character (as on an unterminated last line) is copied as is, and
				// empty lines add nothing.
				if (f.Length > 0)
				{
					str.Append(f.Array, f.Offset, f.Length - 1);
					char ch = f[f.Length - 1];
					switch (ch) {
						case '\n':
							str.Append("\r\n");
							break;
						default:
							str.Append(ch);
							break;
					}
				}
				 
            }

            return str.ToString();
        }

        public int Length { get { return length; } }

        public char this[int offset]
        {
            get
            {
                int line, pos;
                // Each character read costs one binary search in GetPosition.
                GetPosition(offset, out line, out pos);
                return lines[line].Line[pos];
            }
        }

        public int LineCount { get { return lines.Count; } }

        public Fragment GetLine(int index)
        {
            return lines[index].Line.ToFragment();
        }
        
        public IEnumerator<Fragment> GetEnumerator()
        {
            foreach (LineInfo lb in lines)
            {
                yield return lb.Line.ToFragment();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void GetPosition(int offset, out int lineIndex, out int charIndex)
        {
            // An offset equal to Length goes straight to the end of the last line without
            // searching.
            if (offset == this.Length)
            {
                lineIndex = lines.Count - 1;
                charIndex = lines[lineIndex].Line.Length; // end of last line
                return;
            }
            if (offset < 0 || offset > length)
                throw new ArgumentOutOfRangeException();
            
            // a simple guess-and-zero-in binary search algorithm
            int bot = 0, top = lines.Count - 1;
            int i = top / 2; // start in the center
            while (bot < top)
            {
                if (offset < lines[i].offset)
                {
                    // it's earlier than the start of the current line, look between bot and current.
                    top = i - 1;
                }
                else if (i < this.lines.Count - 1 && offset >= lines[i + 1].offset)
                {
                    // it's after the start of the next line... what a weirdo. Search between current and top.
                    bot = i + 1;
                }
                else
                {
                    // it's between the start of the current line and  the next line, be done.
                    bot = top = i;
                }
                i = (bot + top) / 2; // try the center of the new bracket next.
            }
            lineIndex = i;
            charIndex = offset - (lines[i].offset);
        }
        
        public int GetLineOffset(int index)
        {
            // index == Count is allowed and returns length, so callers can ask for the offset just
            // past the last line, as IndexOf does with GetLineOffset(i + 1).
            if (index < 0 || index > lines.Count)
                throw new ArgumentOutOfRangeException();
            if (index == lines.Count)
                return length;
            return lines[index].offset;
        }

        public int GetLineIndex(int offset)
        {
            if (offset < 0 || offset > length)
                throw new ArgumentOutOfRangeException();
            if (length == 0)
                return 0;
            int line, pos;
            GetPosition(offset, out line, out pos);
            return line;
        }

        /// <summary>
        /// The length parameter hides the field here, so the StringBuilder capacity is the
        /// requested span, not the whole text.
        /// </summary>
        public string GetText(int offset, int length)
        {
            List<Fragment> frags = GetFragments(offset, length);
            StringBuilder str = new StringBuilder(length);
            foreach (Fragment f in frags)
                str.Append(f.Array, f.Offset, f.Length);
            return str.ToString();
        }

        public Fragment GetFragment(int offset, int length)
        {
            return Fragment.Concat(GetFragments(offset, length));
        }

        public List<Fragment> GetFragments()
        {
            return GetFragments(0, length);
        }

        public virtual List<Fragment> GetLineFragments(int lineStart, int lineCount)
        {
            // There is no range check, so indices outside the list throw from the List indexer.
            List<Fragment> frags = new List<Fragment>(lineCount);
            for (int i = 0; i < lineCount; i++)
            {
                frags.Add(lines[i + lineStart].Line.ToFragment());
            }
            return frags;
        }

        /// <summary>
        /// Returns one fragment per line touched by [offset, offset + length). The first fragment
        /// is trimmed to start at posStart and the last is cut at posEnd. The local list named
        /// lines hides the field, so the stored lines are reached through this.lines.
        /// </summary>
        public virtual List<Fragment> GetFragments(int offset, int length)
        {
            if (offset < 0 || length < 0 || offset + length > this.length)
                throw new ArgumentOutOfRangeException();
            int lineStart, posStart, lineEnd, posEnd;
            GetPosition(offset, out lineStart, out posStart);
            // An end equal to Length resolves to the end of the last line, so a span reaching the
            // end of the text is valid.
            GetPosition(offset + length, out lineEnd, out posEnd);
            List<Fragment> lines = new List<Fragment>(lineEnd - lineStart + 1);

            for (int i = lineStart; i <= lineEnd; i++)
            {
                LineBuffer line = this.lines[i].Line;
                Fragment f = line.ToFragment();
                lines.Add(f);

                // When the span sits on one line, both trims apply to the same fragment: it starts
                // at posStart and its length becomes posEnd - posStart.
                if (i == lineStart)
                {
                    f.Offset = posStart;
                    f.Length = line.Length - posStart;
                }
                if (i == lineEnd)
                {
                    f.Length = posEnd - f.Offset;
                }
            }

            return lines;
        }

        public TextBuffer SubBuffer(int offset, int length)
        {
            // The new buffer starts with its own empty line and is returned unchanged when no
            // fragments come back.
            TextBuffer buf = new TextBuffer();
            List<Fragment> lines = GetFragments(offset, length);

            if (lines.Count == 0)
                return buf;

            LineBuffer lb = null;
            buf.lines.Clear();
            foreach (Fragment line in lines)
            {
                buf.length += line.Length;
                buf.lines.Add(new LineInfo(lb = new LineBuffer(line)));
            }
            // if last line is actually an EOF (i.e. it's len == 0 || last char is newline, then add an EOF
            if (lb == null || lb.Length > 0 && lb[lb.Length - 1] == '\n')
                buf.lines.Add(new LineInfo(new LineBuffer()));

            buf.UpdateOffsets(0);
            return buf;
        }

        public TextBuffer SubBuffer(int offset)
        {
            return SubBuffer(offset, length - offset);
        }

        /// <summary>
        /// Resets to a single empty line rather than an empty list, so GetPosition still has a line
        /// to land on.
        /// </summary>
        public void Clear()
        {
            lines.Clear();
            lines.Add(new LineInfo(new LineBuffer()));
            length = 0;
        }

        public void Replace(int offset, int len, string text)
        {
            Replace(offset, len, LineBuffer.GetLines(text));
        }

        public void Replace(int offset, int len, ReadOnlyBuffer text)
        {
             Replace (offset, len, text.buffer);
        }
        
        public void Replace(int offset, int len, TextBuffer text)
        {
            Replace(offset, len, text.GetFragments());
        }

        /// <summary>
        /// Deletes len characters at offset, then inserts the fragments there. GetPosition runs
        /// first, so an offset outside 0..Length throws before anything changes.
        /// </summary>
        public void Replace(int offset, int len, ICollection<Fragment> text)
        {
            int lineIndex, charIndex;
            GetPosition(offset, out lineIndex, out charIndex);
            if (len > 0)
                DeleteImpl(offset, len);
            if (text != null && text.Count > 0)
                InsertImpl(offset, text);
            // Lines before lineIndex are untouched by the delete and insert, so offsets are
            // recomputed only from that line onward.
            UpdateOffsets(lineIndex);
        }

        private void UpdateOffsets(int iLine0)
        {
            // Each following offset is the previous offset plus the previous line's length; for
            // example, a line at 10 with length 6 puts the next line at 16.
            for (int i = iLine0; i < lines.Count - 1; i++)
            {
                LineInfo ln = lines[i + 1];
                ln.offset = lines[i].offset + lines[i].Line.Length;
                lines[i + 1] = ln;
            }
        }

		/// <summary>
		/// Searches [start, start + count). The pattern is split into lines: a one-line pattern is
		/// matched with string.IndexOf inside each line, and a multi-line pattern must match across
		/// consecutive buffer lines.
		/// </summary>
		public virtual int IndexOf(string str, int start, int count, StringComparison rule)
		{
			if (start < 0 || start + count > Length || count < 0)
				throw new ArgumentOutOfRangeException();

			if (count == 0)
				return -1;

			List<Fragment> lines = LineBuffer.GetLines(str);

			// A trailing empty piece is dropped, so a pattern ending in a line break is not
			// treated as having an extra empty line.
			if (lines != null && lines.Count > 0 && lines[lines.Count - 1].Length == 0)
				lines.RemoveAt(lines.Count - 1);

			if (lines == null || lines.Count == 0)
				return -1;

			List<string> strlines = new List<string>(lines.Count);

			foreach (Fragment line in lines)
				strlines.Add(line.ToString());

			int linestart, posstart;
			GetPosition(start, out linestart, out posstart);

			int lineend, posend;
			GetPosition(start + count, out lineend, out posend);

			int lc = strlines.Count;
			// Candidate first lines stop at lineend - lc + 1, so every pattern line can still fall
			// within the range.
			for (int i = linestart; i <= lineend - lc + 1; i++)
			{
				string curline = GetLine(i).ToString();

				int startpos = 0;
				if (i == linestart)
					startpos = posstart;

				int endpos = curline.Length;
				if (i == lineend)
					endpos = posend;

				int length = endpos - startpos;

				if (strlines.Count > 1)
				{
					// The first pattern line must end buffer line i, the middle pattern lines must
					// equal whole lines, and the last pattern line must begin line i + lc - 1. The
					// match start is the next line's offset minus the first piece's length; for
					// example, if line i + 1 starts at 10 and the first piece is 3 long, the match
					// starts at 7.
					if (startpos + strlines[0].Length <= endpos && curline.EndsWith(strlines[0], rule))
					{
						// On the last possible candidate line, the final pattern line would run
						// past the end of the range, so no match is possible.
						if (i + lc - 1 == lineend && posend < strlines[lc - 1].Length)
							return -1;

						bool failed = false;
						for (int j = 1; j < lc - 1; j++)
						{
							if (string.Compare(strlines[j], GetLine(i + j).ToString(), rule) != 0)
							{
								failed = true;
								break;
							}
						}

						// if we didn't fail due to mismatching lines, and the last one is a match:
						if (!failed && GetLine(i + lc - 1).ToString().StartsWith(strlines[lc - 1], rule))
							return GetLineOffset(i + 1) - strlines[0].Length;
					}
				}
				else
				{
					// The search is limited to [startpos, endpos): range limits apply on the first
					// and last lines, and every other line is searched in full.
					int offset = curline.IndexOf(strlines[0], startpos, length, rule);
					if (offset > -1)
						return GetLineOffset(i) + offset;
				}
			}

			return -1;
		}

        /// <summary>
        /// Here start is the exclusive end of the range and count reaches backward, so the range is
        /// [start - count, start). Lines are visited from the end backward, so the hit returned
        /// lies on the latest line that has one.
        /// </summary>
        public virtual int LastIndexOf(string str, int start, int count, StringComparison rule)
        {
            if (start - count < 0 || start > Length || count < 0)
                throw new ArgumentOutOfRangeException();

            if (count == 0)
                return -1;

            List<Fragment> lines = LineBuffer.GetLines(str);

            if (lines != null && lines.Count > 0 && lines[lines.Count - 1].Length == 0)
                lines.RemoveAt(lines.Count - 1);

            if (lines == null || lines.Count == 0)
                return -1;

            List<string> strlines = new List<string>(lines.Count);

            foreach (Fragment line in lines)
                strlines.Add(line.ToString());

            int linestart, posstart;
            GetPosition(start - count, out linestart, out posstart);

            int lineend, posend;
            GetPosition(start, out lineend, out posend);

            int lc = strlines.Count;
            // A candidate last line must leave room for lc - 1 earlier lines at or after
            // linestart.
            for (int i = lineend; i >= linestart + lc - 1; i--)
            {
                string curline = GetLine(i).ToString();

                int startpos = 0;
                if (i == linestart)
                    startpos = posstart;

                int endpos = curline.Length;
                if (i == lineend)
                    endpos = posend;

                int length = endpos - startpos;

                if (strlines.Count > 1)
                {
                    // This mirrors IndexOf: the last pattern line must begin line i, the middle
                    // pieces must equal lines i - 1 and so on backward, and the first piece must
                    // end line i - lc + 1.
                    if (startpos + strlines[0].Length <= endpos && curline.StartsWith(strlines[lc - 1], rule))
                    {
                        // On the earliest possible candidate, the first piece would have to begin
                        // before posstart, so no match is possible.
                        if (i - lc + 1 == linestart && posstart + strlines[0].Length > GetLine(linestart).Length)
                            return -1;

                        bool failed = false;
                        for (int j = 1; j < lc - 1; j++)
                        {
                            if (string.Compare(strlines[lc - 1 - j], GetLine(i - j).ToString(), rule) != 0)
                            {
                                failed = true;
                                break;
                            }
                        }

                        // if we didn't fail due to mismatching lines, and the last one is a match:
                        if (!failed && GetLine(i - lc + 1).ToString().EndsWith(strlines[0], rule))
                            return GetLineOffset(i - lc + 2) - strlines[0].Length;
                    }
                }
                else
                {
                    // string.LastIndexOf may miss a match that fills the window right up to its
                    // start, so the fallback below accepts a match that begins exactly at startpos
                    // when it fits inside the range.
                    int offset = curline.LastIndexOf(strlines[0], startpos + length, length, rule);
                    // i dunno why the default RichTextBox::Find(..., int start, int end, ...) method is so weird,
                    // but it defiantly can't handle matching at the start *and* the end of the selected interval, so
                    // whatever... :/
                    if (offset == -1 && curline.IndexOf(strlines[0], startpos, rule) == startpos &&
                        startpos + length <= curline.Length && length >= strlines[0].Length)
                        offset = startpos;
                    if (offset > -1) return GetLineOffset(i) + offset;
                }
            }

            return -1;
        }

        /// <summary>
        /// Runs IndexOf or LastIndexOf from option.Start, wrapping to the whole text when Loop is
        /// set. With WholeWord set, each candidate's boundaries are checked and the search repeats
        /// past any that fail.
        /// </summary>
        public virtual int Find(string text, FindOption option)
        {
            int start = option.Start;
            StringComparison rule = StringComparison.CurrentCulture;
            if (!option.MatchCase)
                rule = StringComparison.CurrentCultureIgnoreCase;
            List<int> found = new List<int>();
            int result;
            do
            {
                result = -1;
                if (option.Forward)
                {
                    // A start of -1 means wrap at once: a forward search from Length covers an
                    // empty range and falls through to the whole-text search.
                    if (start == -1)
                        start = this.Length;
                    result = IndexOf(text, start, rule);
                    // The wrap searches the whole text again; it is skipped when start is 0,
                    // because the first search already covered everything.
                    if (result < 0 && start > 0 && option.Loop)
                        result = IndexOf(text, rule);
                }
                else
                {
                    // For a backward search, -1 becomes 0, giving an empty range, so the wrap
                    // below searches the whole text from the end.
                    if (start == -1)
                        start = 0;
                    result = LastIndexOf(text, start, rule);
                    if (result < 0 && start < this.Length && option.Loop)
                        result = LastIndexOf(text, rule);
                }

                // Without WholeWord, the first hit or -1 is returned unchanged.
                if (!option.WholeWord || result < 0)
                    return result;

                // Start point for next retry if this one doesn't match whole word requirement
                if (found.Contains(result))
                    return -1;
                // found records every rejected candidate; if one comes back, the search has
                // wrapped with no whole-word match and returns -1.
                found.Add(result);
                // The next try begins one past the candidate, or one before it when searching
                // backward; stepping back from 0 gives -1, which the sentinel turns into a wrapped
                // search.
                start = option.Forward ? result + 1 : result - 1;

                // The character before the match and the match's first character are compared by
                // Unicode category after lowercasing, so "A" and "b" count as the same kind. For
                // "cat catalog" searched from 4, the match at 4 passes this check, because a space
                // precedes 'c'.
                if (result > 0)
                {
                    char inside_char = this[result - 1];
                    char outside_char = this[result];
                    inside_char = Char.ToLowerInvariant(inside_char);
                    outside_char = Char.ToLowerInvariant(outside_char);
                    if (Char.GetUnicodeCategory(inside_char) == Char.GetUnicodeCategory(outside_char))
                    {
                        continue;
                    }
                }

                // A match that reaches the end of the text needs no trailing check and is
                // accepted.
                if (result + text.Length >= this.Length) break;
                else
                {
                    char inside_char = this[result + text.Length - 1];
                    char outside_char = this[result + text.Length];
                    inside_char = Char.ToLowerInvariant(inside_char);
                    outside_char = Char.ToLowerInvariant(outside_char);
                    // A category change between the last matched character and the next one
                    // accepts the match; otherwise the loop retries. In "cat catalog", the 't' at
                    // 6 is followed by 'a', so 4 is rejected, and the wrap then accepts 0, because
                    // the 't' at 2 is followed by a space.
                    if (Char.GetUnicodeCategory(inside_char) != Char.GetUnicodeCategory(outside_char))
                    {
                        break;
                    }
                }
            } while (true);

            return result;
        }

        public int IndexOf(string str)
        {
            return IndexOf (str, 0, Length, StringComparison.CurrentCulture);
        }

        public int IndexOf(string str, StringComparison rule)
        {
            return IndexOf (str, 0, Length, rule);
        }

        public int IndexOf(string str, int start)
        {
            return IndexOf (str, start, Length - start, StringComparison.CurrentCulture);
        }

        public int IndexOf(string str, int start, StringComparison rule)
        {
            return IndexOf (str, start, Length - start, rule);
        }

        public int LastIndexOf(string str)
        {
            return LastIndexOf (str, Length, Length, StringComparison.CurrentCulture);
        }

        public int LastIndexOf(string str, StringComparison rule)
        {
            return LastIndexOf (str, Length, Length, rule);
        }

        public int LastIndexOf(string str, int start)
        {
            return LastIndexOf (str, start, start, StringComparison.CurrentCulture);
        }

        public int LastIndexOf(string str, int start, StringComparison rule)
        {
            return LastIndexOf (str, start, start, rule);
        }

        /// <summary>
        /// Removes [offset, offset + len) by merging the surviving head of the first line with the
        /// surviving tail of the last line. Line offsets are left stale for Replace to rebuild.
        /// </summary>
        void DeleteImpl(int offset, int len)
        {
            if (offset < 0 || len < 0 || offset + len > this.length)
                throw new ArgumentOutOfRangeException();
            if (len == 0)
                return;
            int lineStart, posStart, lineEnd, posEnd;
            GetPosition(offset, out lineStart, out posStart);
            GetPosition(offset + len, out lineEnd, out posEnd);
            LineBuffer fstart, fend;

            LineInfo li = lines[lineStart];
            fstart = li.Line;
            
            fend = lines[lineEnd].Line;
            if (lineStart != lineEnd)
            {
                // fend was read before RemoveRange drops its line, so its tail after posEnd can
                // still be appended to the first line.
                lines.RemoveRange(lineStart + 1, lineEnd - lineStart);
                fstart.Crop(posStart);
                fstart.Append(new Fragment(fend.Characters, posEnd, fend.Length - posEnd));
            }
            else
            {
                // A deletion within one line is done in place by that line's own Replace with null
                // text.
                fstart.Replace(posStart, posEnd - posStart, (string)null);
            }
            length -= len;
        }

        /// <summary>
        /// Splices fragments in at offset: the first fragment joins the target line at pos, the
        /// rest become new lines after it, and the target line's original tail goes after the last
        /// inserted piece.
        /// </summary>
        void InsertImpl(int offset, ICollection<Fragment> frags)
        {
            if (offset < 0 || offset > length)
                throw new ArgumentOutOfRangeException();
            int line, pos;
            GetPosition(offset, out line, out pos);
            LineBuffer lineAt;
            List<LineInfo> list;

            LineInfo l = lines[line];
            lineAt = l.Line;

            list = new List<LineInfo>(frags.Count);
            foreach(Fragment f in frags)
                list.Add(new LineInfo(new LineBuffer(f, true)));

            // Copy is needed because lineAt is cropped and appended in place next, which would
            // otherwise disturb the saved tail.
            Fragment saveEnd = lineAt.ToFragment(pos).Copy(); // save the end of the first inserted line to later append

            lineAt.Crop(pos);
            lineAt.Append(list[0].Line.ToFragment());
            // Only inserted text is added to length; the saved tail was already counted.
            this.length += list[0].Line.Length;
            list.RemoveAt(0);
            lines.InsertRange(line + 1, list);

            foreach (LineInfo li in list)
                this.length += li.Line.Length;

            LineBuffer lastLine = lineAt;
            if (list.Count > 0)
                lastLine = list[list.Count - 1].Line;

            // When inserting fragments "X\n" and "Y" at pos 2 of "hello\n", lineAt becomes
            // "heX\n", and "Y" takes the tail to become "Yllo\n". If the last piece ends in '\n',
            // the tail becomes a line of its own.
            if (lastLine.Length > 0 && lastLine[lastLine.Length - 1] == '\n')
            {
                LineBuffer newLine = new LineBuffer(saveEnd, false);

                lines.Insert(line + 1 + list.Count, new LineInfo(newLine));
            }
            else
            {
                lastLine.Append(saveEnd); // add the rest of the non-inserted line we cropped
            }
        }

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone copies field references, so the clone gets a fresh line list before
        /// Replace copies the content in; without this the two buffers would share one list.
        /// </summary>
        public virtual object Clone()
        {
            // cloning a TextBuffer is as simple as copying the ctor()->Replace() data into a barebones object ;-)
            TextBuffer clone = (TextBuffer)this.MemberwiseClone();

            clone.lines = new List<LineInfo>(20);
            clone.lines.Add(new LineInfo(new LineBuffer()));
            clone.length = 0;

            clone.Replace(0, 0, this);

            return clone;
        }

        #endregion
    }

}
