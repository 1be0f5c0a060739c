/*
 * A mutable view of a run of characters in a char array, described by Offset and Length.
 * Constructors that take an array or another fragment share that array instead of copying it.
 * Writes through the indexer are therefore seen by every fragment over the same array. Copy,
 * ToCharArray and Concat of several fragments allocate new storage. The public fields can be set
 * freely, and CkeckIntegrity verifies that they still describe a range inside Array.
 */
using System;
using System.Collections.Generic;

namespace PowerGui.Text {
	/// <summary>
	/// 表示字符串片段
	/// </summary>
	[Serializable]
	public class Fragment {
		public char[] Array;
		public int Offset;
		public int Length;

		public Fragment() {
		}

		/// <summary>
		/// Allocates storage but leaves Length at 0; callers set Length after filling.
		/// </summary>
		public Fragment(int capacity) : this() {
			Array = new char[capacity];
		}

		public Fragment(string text) : this() {
			// A null string becomes an empty fragment, not an exception.
			if (text == null) {
				Array = new char[0];
				return;
			}
			Array = text.ToCharArray();
			Length = text.Length;
		}

		public Fragment(char[] chars) : this() {
			if (chars == null) {
				Array = new char[0];
				return;
			}
			Array = chars;
			Length = chars.Length;
		}

		public Fragment(char[] chars, int pos, int len) : this() {
			if (chars == null) {
				// A null array is accepted only for the empty range pos 0, len 0.
				if (pos != 0 || len != 0) {
					throw new ArgumentNullException();
				}
				Array = new char[0];
				return;
			}
			if (pos < 0 || len < 0 || pos + len > chars.Length) {
				throw new ArgumentOutOfRangeException();
			}
			Array = chars;
			Offset = pos;
			Length = len;
		}

		public Fragment(Fragment src, int pos, int len) : this() {
			if (src == null) {
				if (pos != 0 || len != 0) {
					throw new ArgumentNullException();
				}
				Array = new char[0];
				return;
			}
			// pos + len is checked against the source's Length, not its array size.
			if (pos < 0 || len < 0 || pos + len > src.Length) {
				throw new ArgumentOutOfRangeException();
			}
			Array = src.Array;
			// Offsets add up: a source at offset 3 sliced at pos 2 starts at array index 5.
			Offset = src.Offset + pos;
			Length = len;
		}

		public char this[int index] {
			get {
				// Index is not checked against Length, only against the array bounds.
				return Array[Offset + index];
			}
			set {
				Array[Offset + index] = value;
			}
		}

		public Fragment Copy() {
			Fragment frag = new Fragment(Length);
			// The copy starts at offset 0 in its own array.
			System.Array.Copy(Array, Offset, frag.Array, 0, Length);
			frag.Length = Length;
			return frag;
		}

		public void CkeckIntegrity() {
			if (Array == null) {
				throw new ArgumentNullException();
			}
			if (Offset < 0 || Length < 0 || Offset + Length > Array.Length) {
				throw new ArgumentOutOfRangeException();
			}
		}

		#region 转换
		public override string ToString() {
			return new string(Array, Offset, Length);
		}

		public string ToString(int pos, int len) {
			if (pos < 0 || len < 0 || pos + len > Length) {
				throw new ArgumentOutOfRangeException();
			}
			return new string(Array, Offset + pos, len);
		}

		public char[] ToCharArray() {
			char[] chars = new char[Length];
			System.Array.Copy(Array, Offset, chars, 0, Length);
			return chars;
		}

		public static Fragment Concat(params Fragment[] frags) {
			return Concat((ICollection<Fragment>)frags);
		}

		public static Fragment Concat(ICollection<Fragment> frags) {
			if (frags == null) {
				// A null collection yields an empty fragment.
				return new Fragment(0);
			}
			int fragCount = 0;
			int total = 0;
			// The first pass sums lengths so the result is allocated once; a null element throws
			// here.
			foreach (Fragment frag in frags) {
				total += frag.Length;
				fragCount++;
			}
			if (fragCount == 0) {
				return new Fragment(0);
			} else if (fragCount == 1) {
				// A single fragment is returned as the same instance, still sharing its array.
				foreach (Fragment frag in frags) {
					return frag;	//直接返回唯一的 frag 
				}
			}

			// fragCount 大于1
			Fragment result = new Fragment(total);
			int offset = 0;
			foreach (Fragment frag in frags) {
				System.Array.Copy(frag.Array, frag.Offset, result.Array, offset, frag.Length);
				offset += frag.Length;
			}
			result.Length = offset;
			return result;
		}
		#endregion
	}
}
