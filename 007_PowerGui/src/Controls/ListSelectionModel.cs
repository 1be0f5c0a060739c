using System;
using System.Collections.Generic;
using MineTro.Utils.Collections.Generic;
using PowerGui.Utils;

namespace PowerGui.Controls
{
	/// <summary>
	/// Delegate to handle <see cref="ListSelectionChangedEventArgs"/> based events.
	/// </summary>
	public delegate void ListSelectionChangedHandler(object sender, ListSelectionChangedEventArgs e);

	/// <summary>
	/// Provides data for the <see cref="E:ListSelectionModel.SelectionChanged"/> event.
	/// </summary>
	public class ListSelectionChangedEventArgs :
		EventArgs
	{
		int firstIndex;
		int lastIndex;
		bool isAdjusting;

		/// <summary>
		/// Creates the instance with given arguments.
		/// </summary>
		public ListSelectionChangedEventArgs(int firstIndex, int lastIndex, bool isAdjusting)
		{
			// The indices are stored as passed and may arrive in either order. When the Lead
			// setter moves lead from 7 to 4, FirstIndex is 7 and LastIndex is 4.
			this.firstIndex = firstIndex;
			this.lastIndex = lastIndex;
			this.isAdjusting = isAdjusting;
		}

		/// <summary>
		/// Returns upper bound for changed selection.
		/// </summary>
		public int FirstIndex
		{
			get { return firstIndex; }
		}

		/// <summary>
		/// Returns lower bound for changed selection.
		/// </summary>
		public int LastIndex
		{
			get { return lastIndex; }
		}

		/// <summary>
		/// Indicates whether the change is the last in a series of selection changes.
		/// </summary>
		public bool IsAdjusting
		{
			get { return isAdjusting; }
		}
	}

	/// <summary>
	/// A class allows easy and precise list selection handling.
	/// </summary>
	public class ListSelectionModel
	{
		/// <summary>
		/// Creates the instance.
		/// </summary>
		public ListSelectionModel()
		{
		}

		ListSelectionMode mode;
		private event ListSelectionChangedHandler SelectionChangedEvent;

		/// <summary>
		/// Ranges already committed; they are used only in Multiple mode. The anchor-lead span is
		/// the range still being extended and is not in this set.
		/// </summary>
		OrderedSet<Range> selections = new OrderedSet<Range>();

		/// <summary>
		/// -1 means no anchor or lead is set.
		/// </summary>
		int anchor = -1;
		int lead = -1;

		/// <summary>
		/// Returns the upper selection bound.
		/// </summary>
		public int MaxIndex
		{
			get
			{
				// Starts from lead, so in Single mode the result is just the lead. With anchor 7
				// and lead 3 in Range mode, MaxIndex is 7 and MinIndex is 3.
				int result = lead;
				switch (SelectionMode)
				{
					case ListSelectionMode.Multiple:
						{
							// For multiple mode we must also take in advance ranges yet to be added.
							if (selections.Count > 0)
							{
								Range last = selections[selections.Count - 1];
								if (last.Maximum > result) result = last.Maximum;
							}
							goto case ListSelectionMode.Range;
						}
					case ListSelectionMode.Range:
						{
							// For multiple and range mode we must also take in accound anchor-lead interval.
							Range current_range = new Range(anchor, lead);
							if (current_range.Maximum > result) result = current_range.Maximum;
							goto default;
						}
					default:
						break;
				}
				return result;
			}
		}

		/// <summary>
		/// Returns the lower selection bound.
		/// </summary>
		public int MinIndex
		{
			get
			{
				int result = lead;
				switch (SelectionMode)
				{
					case ListSelectionMode.Multiple:
						{
							// For multiple mode we must also take in advance ranges (or only one range) 
							// yet to be added.
							if (selections.Count > 0)
							{
								Range first = selections[0];
								if (first.Minimum < result) result = first.Minimum;
							}
							goto case ListSelectionMode.Range;
						}
					case ListSelectionMode.Range:
						{
							// For multiple and range mode we must also take in accound anchor-lead interval.
							Range current_range = new Range(anchor, lead);
							if (current_range.Minimum < result) result = current_range.Minimum;
							goto default;
						}
					default:
						break;
				}
				return result;
			}
		}

		/// <summary>
		/// Returns true if the specified index is selected. 
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public bool IsSelected(int index)
		{
			switch (SelectionMode)
			{
				case ListSelectionMode.Multiple:
					{
						// FloorIndex locates the committed range at or before index. When it
						// misses, the anchor-lead span is still checked.
						int i = selections.FloorIndex(new Range(index));
						if (i > -1)
						{
							Range r = selections[i];
							if (r.Contains(index)) return true;
						}
						goto case ListSelectionMode.Range;
					}
				case ListSelectionMode.Range:
					{
						Range r = new Range(anchor, lead);
						return r.Contains(index);
					}
				default:
				case ListSelectionMode.Single:
					return index == Lead;
			}
		}

		/// <summary>
		/// Returns true if the specified index interval is selected.
		/// </summary>
		/// <param name="min_index"></param>
		/// <param name="max_index"></param>
		/// <returns></returns>
		public bool IsSelected(int min_index, int max_index)
		{
			switch (SelectionMode)
			{
				case ListSelectionMode.Multiple:
					{
						// Each committed range is tested for overlap with the interval.
						for (int i = 0; i < selections.Count; i++)
						{
							Range item = selections[i];

							if (!(min_index > item.Maximum || max_index < item.Minimum)) return true;
						}
						goto case ListSelectionMode.Range;
					}
				case ListSelectionMode.Range:
					{
						Range r = new Range(anchor, lead);
						return !(min_index > r.Maximum || max_index < r.Minimum);
					}
				default:
				case ListSelectionMode.Single:
					// True when Lead lies in the interval: with Lead 5, the interval 3..8 gives
					// true.
					return min_index <= Lead && !(max_index < Lead);
			}
		}

		/// <summary>
		/// Returns true if the selection is empty.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				ListSelectionMode m = SelectionMode;
				// Committed ranges count only in Multiple mode; in other modes the model is empty
				// when both anchor and lead are -1.
				return !(m == ListSelectionMode.Multiple && selections.Count > 0) && anchor < 0 && lead < 0;
			}
		}

		/// <summary>
		/// Returns seletion mode of the <see cref="ListSelectionModel"/>.
		/// </summary>
		public ListSelectionMode SelectionMode
		{
			get { return mode; }
			set
			{
				if (mode == value) return;
				// Clear runs under the old mode, so the event carries the old selection bounds; it
				// must come before the assignment.
				Clear();
				mode = value;
			}
		}

		/// <summary>
		/// Fires the SelectionChanged event.
		/// </summary>
		/// <param name="e"><see cref="ListSelectionChangedEventArgs"/></param>
		protected void OnSelectionChanged(ListSelectionChangedEventArgs e)
		{
			if (SelectionChangedEvent != null)
				SelectionChangedEvent.Invoke(this, e);
		}

		/// <summary>
		/// Occurs when primary selection index is changing.
		/// </summary>
		public event ListSelectionChangedHandler SelectionChanged
		{
			add { SelectionChangedEvent += value; }
			remove { SelectionChangedEvent -= value; }
		}

		/// <summary>
		/// Clears outstanding selections.
		/// </summary>
		public virtual void Clear()
		{
			// The bounds are read before reset. The event fires only if something was selected and
			// carries the current isAdjusting.
			int min = MinIndex;
			int max = MaxIndex;

			anchor = lead = -1;
			selections.Clear();

			if (min > -1 || max > -1)
				OnSelectionChanged(new ListSelectionChangedEventArgs(min, max, isAdjusting));
		}

		// Removes a range corresponding to the interval [first, last]. Does not sets isAdjusting.
		private void RemoveRangeSilent(int first, int last)
		{
			// Splits every committed range overlapping [first, last] into the parts outside it,
			// with no event. Removing 4..6 from 2..9 leaves 2..3 and 7..9.
			if (selections.Count == 0) return;

			int index;
			Range range = new Range(first, last);
			Range tmp = new Range(range.Maximum, range.Maximum);
			while ((index = selections.FloorIndex(tmp)) > -1)
			{
				Range item = selections[index];
				if (item.Maximum < range.Minimum) break;
				selections.Remove(item);
				if (item.Minimum < range.Minimum)
					selections.Add(new Range(item.Minimum, range.Minimum - 1));
				if (item.Maximum > range.Maximum)
					selections.Add(new Range(range.Maximum + 1, item.Maximum));
			}
		}

		/// <summary>
		/// Gets or sets anchor.
		/// </summary>
		/// <value>Index of an item, where selection started at.</value>
		public virtual int Anchor
		{
			get { return anchor; }
			set
			{
				// Negative values all normalize to -1.
				if (value < 0) value = -1;
				ListSelectionMode mode = SelectionMode;
				if (mode == ListSelectionMode.Multiple)
				{
					// In Multiple mode the current anchor-lead span is committed before a new one
					// starts, so earlier selections survive.
					if (anchor > -1) selections.Add(new Range(anchor, lead));
				}
				else
				{
					// stash old selection bounds for event firing below
					int oldMini = MinIndex;
					int oldMaxi = MaxIndex;

					// clear old selection state
					selections.Clear();

					// Outside Multiple mode the old bounds are reported with isAdjusting true, as
					// part of a series, before the new anchor is announced.
					if (oldMini > -1 || oldMaxi > -1)
						OnSelectionChanged(new ListSelectionChangedEventArgs(oldMini, oldMaxi, true));
				}
				// Anchor and lead collapse onto the new index, and any committed range covering it
				// is carved out.
				lead = anchor = value;
				RemoveRangeSilent(anchor, lead);
				OnSelectionChanged(new ListSelectionChangedEventArgs(anchor, anchor, isAdjusting));
			}
		}

		/// <summary>
		/// Gets or sets lead - most recently added index.
		/// </summary>
		public virtual int Lead
		{
			get { return lead; }
			set
			{
				if (value < 0) value = -1;
				// A negative lead is ignored while an anchor exists; clearing requires Clear or
				// setting Anchor to -1.
				if (anchor > -1 && value < 0) return;
				if (lead == value) return;
				// Without an anchor, the first lead also becomes the anchor.
				if (anchor < 0 && value > -1)
				{
					Anchor = value;
					return;
				}
				int prevAnchor = this.anchor;
				int prev = this.lead;
				RemoveRangeSilent(this.anchor, this.lead);
				this.anchor = prevAnchor;
				this.lead = value;
				// Reports the move of the lead: with anchor 2 and lead moving from 4 to 7, the
				// event holds (4, 7).
				OnSelectionChanged(new ListSelectionChangedEventArgs(prev, lead, isAdjusting));
			}
		}

		/// <summary>
		/// Indicates if the <see cref="E:ListSelectionModel.SelectionChanged"/> event batch is active.
		/// </summary>
		public bool IsAdjusting
		{
			get { return isAdjusting; }
			set
			{
				if (isAdjusting == value) return;
				// Only stored for later events; changing it raises nothing.
				isAdjusting = value;
			}
		}

		bool isAdjusting;
	}
}
