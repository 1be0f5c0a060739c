using System;

namespace PowerGui.Text
{
	/// <summary>
	/// A location in a <see cref="Document"/> that the document moves when text is inserted or
	/// removed before it (see <see cref="Document.CreatePosition"/>).
	/// </summary>
	public class Position
	{
		int offset;

		public Position(int offset)
		{
			this.offset = offset;
		}

		public virtual int Offset
		{
			get { return offset; }
			set { offset = value; }
		}

		public override bool Equals(object obj)
		{
			Position p = obj as Position;
			return p != null && p.Offset == Offset;
		}

		public override int GetHashCode()
		{
			return Offset;
		}

		public override string ToString()
		{
			return "Position(" + Offset + ")";
		}
	}
}
