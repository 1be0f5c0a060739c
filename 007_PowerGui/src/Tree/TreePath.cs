using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace PowerGui.Tree
{
	/// <summary>
	/// Each index picks a child at that depth, and the empty path is the root. Every operation
	/// returns a new path or this one unchanged, never altering this path.
	/// </summary>
	public class TreePath : IEnumerable<int>, IComparable, IComparable<TreePath>
	{
		private int[] indices;

		// Constructor to build the path from an array of coordinates.
		public TreePath(params int[] nodes)
		{
			// A null array gives the root path. Any other array is stored, not copied, so a caller
			// that changes it afterwards changes this path.
			if (nodes == null)
				nodes = new int[0];

			this.indices = nodes;
		}

		// Constructor for a TreePath from a parent path and a child index.
		public TreePath(TreePath path, int childIndex)
		{
			// A null parent yields a one-element path holding just childIndex.
			int len = (path == null ? 0 : path.indices.Length);
			indices = new int[len + 1];
			for (int i = 0; i < len; i++)
				indices[i] = path.indices[i];
			indices[indices.Length - 1] = childIndex;
		}

		// Is this tree path found at the start of the given path?
		public bool Contains(TreePath path)
		{
			// True when this path is a prefix of the argument or equal to it. A null argument
			// counts as contained, and the empty path contains every path.
			if (path == null)
				return true;
			if (path.indices.Length < this.indices.Length)
				return false;
			for (int i = 0; i < this.indices.Length; i++)
				if (this.indices[i] != path.indices[i])
					return false;
			return true;
		}

		// How long is this tree path?
		public int Length { get { return indices.Length; } }

		// Adjusts this path for a node removed at the given path.
		public TreePath RemovedAt(TreePath path)
		{
			TreePath parentPath = path.ParentPath;
			// Only paths strictly below the removed node's parent are affected. parentPath == this
			// compares by value, not by reference.
			if (parentPath == null || !parentPath.Contains(this) || parentPath == this)
				return this;
			int len = parentPath.indices.Length;
			// A later sibling moves left by one. For example, removing {2,3} turns {2,5,1} into
			// {2,4,1}. The removed node and its descendants keep their path.
			if (this.indices[len] > path.indices[len])
			{
				int[] newPath = (int[])this.indices.Clone();
				newPath[len]--;
				return new TreePath(newPath);
			}
			return this;
		}

		// Adjusts this path for a node added at the given path.
		public TreePath AddedAt(TreePath path)
		{
			TreePath parentPath = path.ParentPath;
			if (parentPath == null || !parentPath.Contains(this) || parentPath == this)
				return this;
			int len = parentPath.indices.Length;
			// This is >= where RemovedAt uses >, because the node already at the insertion index
			// also shifts. For example, adding at {1,2} turns {1,2,0} into {1,3,0}.
			if (this.indices[len] >= path.indices[len])
			{
				int[] newPath = (int[])this.indices.Clone();
				newPath[len]++;
				return new TreePath(newPath);
			}
			return this;
		}

		// Get the parent of this tree path at a given depth.
		public TreePath GetParentPath(int depth)
		{
			// depth must lie between 0 and Length. Equal to Length returns this same instance.
			if (depth == indices.Length)
				return this;

			int[] nodes = new int[depth];
			Array.Copy(this.indices, nodes, depth);

			return new TreePath(nodes);
		}

		/// <summary>
		/// This is null for the root, and a one-element path gives the empty root path.
		/// </summary>
		public TreePath ParentPath { get { return indices.Length == 0 ? null : GetParentPath(indices.Length - 1); } }

		// Renames the indicated path to the given new path
		public TreePath Repath(TreePath oldpath, TreePath newpath)
		{
			// oldpath must be a prefix of this path. For example, with this {1,2,5,7}, oldpath
			// {1,2} and newpath {4}, the result is {4,5,7}.
			if (!oldpath.Contains(this))
				throw new ArgumentException("oldpath is not a parent path.");

			// If we are the same path, dodge the hard work and bow out.
			if (oldpath.indices.Length == this.indices.Length)
				return newpath;

			// The new length is Length - oldpath.Length + newpath.Length, which is 4 - 2 + 1 = 3
			// in that example.
			int[] indices = new int[this.indices.Length - oldpath.Length + newpath.Length];
			for (int i = 0; i < newpath.Length; i++)
				indices[i] = newpath.indices[i];
			for (int i = newpath.Length; i < indices.Length; i++)
				indices[i] = this.indices[i - newpath.Length + oldpath.Length];

			return new TreePath(indices);
		}

		// Indexes into this tree path by depth, from 0 (root) to this.Length - 1 (terminus)
		public int this[int depth]
		{
			get { return indices[depth]; }
		}

		// Gets the common path between this tree path and another of equal or lesser dimension.
		public TreePath CommonPath(TreePath other)
		{
			return CommonPath(other, 0);
		}

		// Gets the common path between this tree path and another of equal or lesser dimension,
		// with an additional dimension to 'descend' if possible.
		public TreePath CommonPath(TreePath other, int descent)
		{
			if (other == null)
				return null;

			int shorter = this.indices.Length < other.indices.Length ? this.indices.Length : other.indices.Length;
			int i;
			for (i = 0; i < shorter; i++)
				if (this.indices[i] != other.indices[i])
					break;
			// descent extends the shared prefix by up to that many of this path's indices, but
			// never beyond the shorter path. For example, {1,2,3} with {1,2,9,4} and descent 1
			// gives {1,2,3}. A negative descent can give a negative array size, which throws.
			i += descent;
			if (i > shorter)
				i = shorter;
			int[] newPath = new int[i];
			for (i = 0; i < newPath.Length; i++)
				newPath[i] = this.indices[i];
			return new TreePath(newPath);
		}

		// Increment rightmost dimension i.e. sibling
		public TreePath Inc()
		{
			int[] newIndices = new int[indices.Length];
			for (int i = 0; i < indices.Length; i++)
				newIndices[i] = indices[i];
			// The root path stays empty.
			if (indices.Length > 0)
				newIndices[indices.Length - 1]++;
			return new TreePath(newIndices);
		}

		// Enumeration method for foreach.
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		// Enumeration method for foreach.
		public IEnumerator<int> GetEnumerator()
		{
			for (int i = 0; i < indices.Length; i++)
				yield return indices[i];
		}

		// Equal if tested against another path or if the indices arrays match exactly
		public override bool Equals(object o)
		{
			if (!(o is TreePath)) return false;
			return Equals((TreePath)o);
		}

		public bool Equals(TreePath tp)
		{
			// check types
			if (tp == null) return false;

			// check arrangements
			if (tp.indices.Length != this.indices.Length) return false;

			// check indices
			for (int i = 0; i < indices.Length; i++)
				if (this.indices[i] != tp.indices[i])
					return false;

			return true;
		}

		// IComparable method for IComparable and IComparable<TreePath>
		public int CompareTo(object o)
		{
			// A null argument sorts before this path, so the result is 1.
			if (o == null || o is TreePath) return CompareTo((TreePath)o);
			throw new ArgumentException();
		}

		public int CompareTo(TreePath tp)
		{
			if (this < tp)
				return -1;
			if (this == tp)
				return 0;
			return 1;
		}

		public override int GetHashCode()
		{
			int hash = 0;
			int rot = 6;
			int shift = 32 - rot;
			for (int i = 0; i < indices.Length; i++)
			{
				// Each step shifts the hash six bits left, brings the top bits back in and XORs
				// the next index, so order matters: {1,2} hashes to 66 and {2,1} to 129.
				hash = (hash << rot) | (hash >> shift);
				hash ^= indices[i];
			}
			return hash;
		}

		// Output as a string, useful for... diagnostics.
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("TreePath {");
			for (int i = 0; i < indices.Length; i++)
			{
				if (i > 0)
					sb.Append(", ");
				sb.Append(indices[i]);
			}
			sb.Append("}");
			return sb.ToString();
		}

		// Equality operator
		public static bool operator ==(TreePath tp1, TreePath tp2)
		{
			// The casts to object keep these null checks from calling this operator again.
			if ((object)tp1 == null)
				return (object)tp2 == null;
			return tp1.Equals(tp2);
		}

		// Inequality operator
		public static bool operator !=(TreePath tp1, TreePath tp2)
		{
			if ((object)tp1 == null)
				return ((object)tp2) != null;
			return !tp1.Equals(tp2);
		}

		// Addition - combine two paths.
		public static TreePath operator +(TreePath tp1, TreePath tp2)
		{
			// With a null operand the other operand is returned as is, not copied.
			if (tp1 == null)
				return tp2;
			if (tp2 == null)
				return tp1;

			int[] indices = new int[tp1.indices.Length + tp2.indices.Length];
			Array.Copy(tp1.indices, indices, tp1.Length);
			Array.Copy(tp2.indices, 0, indices, tp1.indices.Length, tp2.Length);

			return new TreePath(indices);
		}

		// Addition - add a node as new terminus to this path.
		public static TreePath operator +(TreePath tp, int childIndex)
		{
			if (tp == null)
				return new TreePath(childIndex);
			return new TreePath(tp, childIndex);
		}

		// Addition - add a node as new root to this path.
		public static TreePath operator +(int parentIndex, TreePath tp)
		{
			if (tp == null)
				return new TreePath(parentIndex);

			int[] indices = new int[1 + tp.indices.Length];
			indices[0] = parentIndex;
			Array.Copy(tp.indices, 0, indices, 1, tp.Length);

			return new TreePath(indices);
		}

		// Comparison - lexicographical comparison of paths.
		public static bool operator <(TreePath tp1, TreePath tp2)
		{
			// null sorts before every non-null path. When one path is a prefix of the other, the
			// shorter sorts first, so {1} < {1,0} < {2}.
			if (tp1 == null) return tp2 != null;
			if (tp2 == null) return false;

			int len1 = tp1.indices.Length, len2 = tp2.indices.Length;
			int shortest = len1 < len2 ? len1 : len2;
			for (int i = 0; i < shortest; i++)
			{
				if (tp1.indices[i] < tp2.indices[i])
					return true;
				if (tp1.indices[i] > tp2.indices[i])
					return false;
			}

			return len1 < len2;
		}

		// Comparison - lexicographical comparison of paths.
		public static bool operator <=(TreePath tp1, TreePath tp2)
		{
			// null is <= anything, including null.
			if (tp1 == null) return true;
			if (tp2 == null) return false;

			int len1 = tp1.indices.Length, len2 = tp2.indices.Length;
			int shortest = len1 < len2 ? len1 : len2;
			for (int i = 0; i < shortest; i++)
			{
				if (tp1.indices[i] < tp2.indices[i])
					return true;
				if (tp1.indices[i] > tp2.indices[i])
					return false;
			}

			return len1 <= len2;
		}

		// Comparison - lexicographical comparison of paths.
		public static bool operator >(TreePath tp1, TreePath tp2)
		{
			return tp2 < tp1;
		}

		// Comparison - lexicographical comparison of paths.
		public static bool operator >=(TreePath tp1, TreePath tp2)
		{
			return tp2 <= tp1;
		}

	}
}
