/*
 * Keeps one editable line of text as a char array plus a logical length, so the array can be
 * longer than the text and spare capacity absorbs small edits. Inserts, removals and appends all
 * go through Replace or Append, which shift the tail in place or reallocate to a size rounded up
 * to a multiple of GRANULARITY. GetLines splits text into Fragments, one per line.
 */
namespace PowerGui.Text
{
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Text;

	[Serializable]
	public class LineBuffer
	{
		private const int MIN_SIZE = 10;
		private const int GRANULARITY = 50;
		/// <summary>
		/// Only the first length entries hold text; Characters returns the whole array, spare slots
		/// included.
		/// </summary>
		private char[] characters;
		private int length;

		public LineBuffer()
		{
			characters = new char[MIN_SIZE];
			length = 0;
		}

		public LineBuffer(int capacity)
		{
			characters = new char[capacity];
			length = 0;
		}

		public LineBuffer(string text)
		{
			if (text == null)
			{
				characters = new char[MIN_SIZE];
				length = 0;
				return;
			}
			characters = text.ToCharArray();
			length = text.Length;
		}

		internal LineBuffer(Fragment frag)
			:this(frag, true)
		{
			
		}


		internal LineBuffer(Fragment frag, bool copy)
		{
			if (frag == null || frag.Length == 0)
			{
				characters = new char[MIN_SIZE];
				length = 0;
				return;
			}
			// Sharing without copying is allowed only when the fragment starts at offset 0, since
			// the buffer always reads from index 0; after sharing, edits that fit in the capacity
			// write into the fragment's array.
			if (!copy && frag.Offset != 0)
				copy = true;
			if (copy)
			{
				characters = new char[frag.Length];
				Array.Copy(frag.Array, frag.Offset, characters, 0, frag.Length);
				length = frag.Length;
			}
			else
			{
				characters = frag.Array;
				length = frag.Length;
			}
		}

		public int Length
		{
			get { return length; }
		}

		public char this[int index]
		{
			get
			{
				if (index >= length)
					throw new ArgumentOutOfRangeException();
				return characters[index];
			}
			set
			{
				if (index >= length)
					throw new ArgumentOutOfRangeException();
				characters[index] = value;
			}
		}

		public char[] Characters
		{
			get { return characters; }
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(length);
			for (int i = 0; i < length; i++)
				sb.Append(characters[i]);
			return sb.ToString();
		}

		/// <summary>
		/// Returns this buffer from the start position to the end of the buffer.
		/// </summary>
		public Fragment ToFragment()
		{
			return new Fragment(characters, 0, length);
		}

		/// <summary>
		/// Returns this buffer from the specified position to the end of the buffer.
		/// </summary>
		public Fragment ToFragment(int pos)
		{
			return new Fragment(characters, pos, length - pos);
		}

		/// <summary>
		/// Returns this buffer over from the specified position to the specified length.
		/// </summary>
		public Fragment ToFragment(int pos, int len)
		{
			return new Fragment(characters, pos, len);
		}

		/// <summary>
		/// Makes this buffer contain a set of the specified number of characters.
		/// A size of this buffer may vary as well as a size of capacity.
		/// </summary>
		public void Crop(int length)
		{
			if (length < 0 || length > this.length)
				throw new ArgumentOutOfRangeException();
			this.length = length;
		}

		public void Insert(int pos, string text)
		{
			this.Replace(pos, 0, text);
		}

		public void Remove(int pos, int len)
		{
			this.Replace(pos, len, (Fragment)null);
		}

		public void Replace(int pos, int len, string text)
		{
			this.Replace(pos, len, new Fragment(text));
		}

		public void Append(string text)
		{
			Append(new Fragment(text));
		}

		internal void Replace(int pos, int len, Fragment frag)
		{
			// Replacing at the very end is an append, and only a zero-length range is accepted
			// there.
			if (pos == Length)
			{
				if (len != 0)
					throw new ArgumentOutOfRangeException();
				if (frag != null)
				{
					frag.CkeckIntegrity();
					Append(frag);
				}
				return;
			}
			if (pos < 0 || len < 0 || pos + len > Length)
				throw new ArgumentOutOfRangeException();
			if (frag != null)
				frag.CkeckIntegrity();
			// n is the net length change: for "hello" with Replace(1, 3, "XY"), n is -1, the tail
			// "o" moves from index 4 to 3, "XY" lands at 1, and the result is "hXYo".
			int n = -len;
			if (frag != null)
				n += frag.Length;
			char[] chs = characters;
			if (length + n > chs.Length)
			{
				// Rounds the needed size up to a multiple of GRANULARITY: 48 characters plus 5
				// more need 53, giving 100. Only the prefix before pos is copied here; the tail is
				// copied next, already shifted.
				int newSize = GRANULARITY * ((length + n + GRANULARITY - 1) / GRANULARITY);
				chs = new char[newSize];
				if (pos > 0)
					Array.Copy(this.characters, 0, chs, 0, pos);
			}
			// Array.Copy handles overlapping ranges within one array, so shifting the tail in
			// place works in both directions.
			if (n != 0)
				Array.Copy(this.characters, pos + len, chs, pos + len + n, this.length - (pos + len));
			if (frag != null)
				Array.Copy(frag.Array, frag.Offset, chs, pos, frag.Length);
			this.characters = chs;
			this.length += n;
		}

		internal void Append(Fragment frag)
		{
			if (frag == null || frag.Length == 0)
				return;
			int n = frag.Length;
			char[] chs = characters;
			if (length + n > chs.Length)
			{
				int newSize = GRANULARITY * ((length + n + GRANULARITY - 1) / GRANULARITY);
				chs = new char[newSize];
				Array.Copy(this.characters, 0, chs, 0, length);
			}
			Array.Copy(frag.Array, frag.Offset, chs, length, frag.Length);
			this.characters = chs;
			this.length += n;
		}

		public static List<Fragment> GetLines(string s)
		{
			if (s == null)
				s = "";
			using (TextReader reader = new StringReader(s))
			{
				return GetLines(reader);
			}
		}

		public static List<Fragment> GetLines(TextReader reader)
		{
			List<char> chars = new List<char>();
			List<Fragment> lines = new List<Fragment>();
			if (reader == null)
				return lines;
			int i;
			Fragment f;
			// Each returned line ends with a single '\n' whatever terminator it had: "\r\n", a
			// lone '\r' and '\n' each end one line.
			while ((i = reader.Read()) > -1)
			{
				char ch = (char)i;
				switch (ch)
				{
					case '\n':
						chars.Add('\n');
						f = new Fragment(chars.ToArray());
						lines.Add(f);
						chars.Clear();
						break;
					case '\r':
						// After a '\r' the loop reads ahead: '\n' completes the same line break,
						// another '\r' ends a further empty line, end of input stops, and any
						// other character becomes the first of the next line.
						while (true)
						{
							i = reader.Read();
							if (i == (int)'\n')
							{
								chars.Add('\n');
								f = new Fragment(chars.ToArray());
								lines.Add(f);
								chars.Clear();
								break;
							}
							chars.Add('\n');
							f = new Fragment(chars.ToArray());
							lines.Add(f);
							chars.Clear();
							if (i == -1) break;
							if (i != (int)'\r')
							{
								chars.Add((char)i);
								break;
							}
						}
						break;
					default:
						chars.Add(ch);
						break;
				}
			}
			// The text after the last terminator is always added, so "a\n" gives "a\n" and an
			// empty fragment, and empty input gives one empty fragment.
			f = new Fragment(chars.ToArray());
			lines.Add(f);
			return lines;
		}
	}
}
