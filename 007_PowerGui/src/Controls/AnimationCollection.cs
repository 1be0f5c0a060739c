using System;
using System.Collections.Generic;
using MineTro.Utils.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PowerGui.Controls
{
	/// <summary>
	/// Represents animation items collection
	/// </summary>
	public class AnimationCollection :
		ICollection<Animation>
	{
		/// <summary>
		/// 50 ms per tick gives about 20 repaint checks per second.
		/// </summary>
		const int AnimPeriodMs = 50;	// Ms per frame

		Set<Animation> animations = new Set<Animation>();
		ScrollView view;

		/// <summary>
		/// C-tor
		/// </summary>
		/// <param name="view"></param>
		public AnimationCollection(ScrollView view)
		{
			if (view == null)
				throw new ArgumentNullException("view");

			this.view = view;
		}

		/// <summary>
		/// Adds animation
		/// </summary>
		/// <param name="item"></param>
		public void Add(Animation item)
		{
			if (item == null)
				return;

			// The count before the change lets CountChanged detect a switch between zero and
			// non-zero.
			int i = animations.Count;
			animations.Add(item);

			Invalidate(item);

			CountChanged(i, Count);
		}

		/// <summary>
		/// Clears items
		/// </summary>
		public void Clear()
		{
			// Each item is invalidated before Dispose, so its Bounds are still read from a live
			// object and its old area is repainted without it.
			int i = animations.Count;
			foreach (Animation a in animations)
			{
				Invalidate(a);
				a.Dispose();
			}

			animations.Clear();

			CountChanged(i, Count);
		}

		/// <summary>
		/// Remove item
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public bool Remove(Animation item)
		{
			// A null item counts as removed and leaves the collection and timer untouched.
			if (item == null)
				return true;

			int i = animations.Count;
			bool b = animations.Remove(item);
			if (b)
			{
				Invalidate(item);
				item.Dispose();
			}

			CountChanged(i, Count);

			return b;
		}

		Timer animTimer;

		/// <summary>
		/// The timer exists only while the collection is non-empty. It is created on the
		/// zero-to-non-zero change and disposed on the reverse. Other count changes leave it alone.
		/// </summary>
		void CountChanged(int oldCount, int newCount)
		{
			if (oldCount == 0 && newCount > 0)
			{
				// A Windows Forms timer, so Tick runs on the UI thread and may invalidate the view
				// directly.
				animTimer = new Timer();
				animTimer.Interval = AnimPeriodMs;
				animTimer.Tick += new EventHandler(animTimer_Tick);
				animTimer.Start();
			}
			else
			{
				if (oldCount > 0 && newCount == 0)
				{
					animTimer.Stop();
					animTimer.Dispose();
					animTimer = null;
				}
			}
		}

		void animTimer_Tick(object sender, EventArgs e)
		{
			UpdateAnimations();
		}

		/// <summary>
		/// Updates animations (should be called regularly but not very often)
		/// </summary>
		public void UpdateAnimations()
		{
			// Only animations reporting NeedRepaint are invalidated. The drawing itself happens
			// later, when the view calls Paint.
			foreach (Animation a in animations)
				if (a.NeedRepaint)
					Invalidate(a);
		}

		/// <summary>
		/// Paints animation
		/// </summary>
		/// <param name="g"></param>
		/// <param name="clip"></param>
		public void Paint(Graphics g, Rectangle clip)
		{
			foreach (Animation a in animations)
				a.Paint(g, clip);
		}

		// Invalidates animation rectangle
		void Invalidate(Animation a)
		{
			// Bounds are converted to control coordinates and grown by one pixel on each side, so
			// a 10x10 area becomes 12x12 and rounded float edges are still covered.
			Rectangle r = view.ToControl(a.Bounds);
			r.Inflate(1, 1);

			view.Invalidate(r);
		}

		#region ICollection<Animation> Members

		/// <summary>
		/// Returns true, if item exists in the collection
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public bool Contains(Animation item)
		{
			return animations.Contains(item);
		}

		/// <summary>
		/// Copies collection items to array
		/// </summary>
		/// <param name="array"></param>
		/// <param name="arrayIndex"></param>
		public void CopyTo(Animation[] array, int arrayIndex)
		{
			animations.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Returns collection items count
		/// </summary>
		public int Count
		{
			get { return animations.Count; }
		}

		/// <summary>
		/// Whether the collection is read-only
		/// </summary>
		public bool IsReadOnly
		{
			get { return false; }
		}

		#endregion

		#region IEnumerable<Animation> Members

		/// <summary>
		/// Enumerator
		/// </summary>
		/// <returns></returns>
		public IEnumerator<Animation> GetEnumerator()
		{
			return animations.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}

}
