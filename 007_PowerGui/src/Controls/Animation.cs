using System;
using System.Drawing;

namespace PowerGui.Controls
{
	/// <summary>
	/// Represents animation item
	/// </summary>
	public abstract class Animation :
		IDisposable
	{
		/// <summary>
		/// Captured once at construction, so CreationDate is fixed for the life of the instance.
		/// </summary>
		DateTime creationDate = DateTime.Now;

		/// <summary>
		/// Paints text
		/// </summary>
		/// <param name="g"></param>
		/// <param name="clip">Clip area (rectangle)</param>
		public abstract void Paint(Graphics g, Rectangle clip);

		/// <summary>
		/// Animation bounds (rectangle)
		/// </summary>
		public abstract RectangleF Bounds { get; }

		/// <summary>
		/// Indicates, whether animation should be redrawn (called regularly but not very often)
		/// </summary>
		public abstract bool NeedRepaint { get; }

		/// <summary>
		/// Creation date
		/// </summary>
		public DateTime CreationDate
		{
			get { return creationDate; }
		}

		/// <summary>
		/// IDisposable implementation
		/// </summary>
		public virtual void Dispose()
		{
			// Derived animations that hold GDI+ resources override this; the collection calls it
			// when an item is removed or cleared.
			;// Nothing
		}
	}
}
