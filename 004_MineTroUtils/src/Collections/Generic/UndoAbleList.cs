/*
 * Wraps every edit of the base list so it records an inverse action with an undo source before
 * changing the list. Each mutating override opens a named group with UndoManager.BeginGroup,
 * raises ListChanging, registers a lambda that reverses the step, then calls the base method. The
 * lambdas call this class's own overrides, so running one records its own inverse in turn. Clear
 * and SetValues are built from single-element removals and inserts inside one outer group.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Windows;

namespace MineTro.Utils.Collections.Generic
{
	[Serializable]
	public class UndoAbleList<T> : NMList<T>
	{
		/// <summary>
		/// Undo source that every group and action is tied to; set only by the constructors.
		/// </summary>
		IUndoSource _undoProvider;
		string _friendlyElementName;

		public UndoAbleList(IUndoSource undoManager) : base()
		{
			_undoProvider = undoManager;
		}
		public UndoAbleList(IUndoSource undoManager, IEnumerable<T> collection) : base(collection)
		{
			_undoProvider = undoManager;
		}
		public UndoAbleList(IUndoSource undoManager, int capacity) : base(capacity)
		{
			_undoProvider = undoManager;
		}

		/// <summary>
		/// Get or Set Friendly name
		/// </summary>
		/// <value>name</value>
		public string FriendlyElementName
		{
			get { return _friendlyElementName; }
			set { _friendlyElementName = value; }
		}

		/// <summary>
		/// Used for Insert and RemoveAt group titles; by default every item gets the shared
		/// FriendlyElementName.
		/// </summary>
		virtual protected string GetFriendlyName(T item)
		{
			return _friendlyElementName;
		}

		bool _supressListChangingEvent;
		public event EventHandler ListChanging;
		// NOTE: This need be called only in first level public methods!
		// ie: avoid self-called from this class.
		public void OnListChanging()
		{
			if (_supressListChangingEvent) return;
			if (ListChanging != null)
				ListChanging(this, EventArgs.Empty);
		}

		public void SetValues(IEnumerable<T> list)
		{
			using (UndoManager.BeginGroup(_undoProvider, MsgStr.Sorting))
			{
				Clear();
				AddRange(list);
			}
		}

		#region sort and swap

		public override void Reverse(int index, int count)
		{
			// A count of zero or less returns before any group or undo entry is made.
			if (count <= 0) return;
			using (UndoManager.BeginGroup(_undoProvider, MsgStr.Sorting))
			{
				OnListChanging();
				// Reversing the same range again restores the order, so the undo action is the
				// same call.
				UndoManager.Add(_undoProvider, ()=>Reverse(index, count));
				base.Reverse(index, count);
			}
		}

		public override void Sort(int index, int count, Comparison<T> comparison)
		{
			using (UndoManager.BeginGroup(_undoProvider, MsgStr.Sorting))
			{
				// Unlike Reverse, no undo entry or ListChanging is added here directly.
				base.Sort(index, count, comparison);
			}
		}

		public override void CocktailSort(int index, int count, Comparison<T> comparison)
		{
			using (UndoManager.BeginGroup(_undoProvider, MsgStr.Sorting))
			{
				base.CocktailSort(index, count, comparison);
			}
		}

		public override void SwapElement(int index0, int index1)
		{
			if (index0 == index1) return;
			using (UndoManager.BeginGroup(_undoProvider, MsgStr.Sorting))
			{
				OnListChanging();
				// Swapping the same pair again is its own inverse.
				UndoManager.Add(_undoProvider, ()=>SwapElement(index0, index1));
				base.SwapElement(index0, index1);
			}
		}
		#endregion

		#region overridden methods of List
		public override T this[int index]
		{
			get
			{
				return this.InnerList[index];
			}
			set
			{
				if (index < 0 || index >= this.InnerList.Count)
					throw new ArgumentOutOfRangeException("index");

				T oldValue = this.InnerList[index];
				// Assigning an equal value records nothing.
				if (Object.Equals(oldValue, value)) return;

				using (UndoManager.BeginGroup(_undoProvider, MsgStr.Sorting))
				{
					OnListChanging();
					// oldValue is captured now, so undo writes it back through this setter.
					UndoManager.Add(_undoProvider, ()=>this[index] = oldValue);
					base[index] = value;
				}
			}
		}

		public override void Insert(int index, T item)
		{
			// With duplicates barred and the item already present, nothing is inserted or
			// recorded.
			if (!AllowDuplicates && Contains(item)) return;

			using (UndoManager.BeginGroup(_undoProvider, string.Format(MsgStr.AddingX, GetFriendlyName(item))))
			{
				OnListChanging();
				// The item is passed along so RemoveAt can find it even if it has moved since.
				UndoManager.Add(_undoProvider, ()=>RemoveAt(index, item));
				base.Insert(index, item);
			}
		}

		public override void RemoveAt(int index)
		{
			T item2Remove = this[index];
			RemoveAt(index, item2Remove);
		}

		void RemoveAt(int index, T item2Remove)
		{
			// If later inserts shifted the item, for example from 2 to 3, it is removed by value
			// instead.
			if (!Object.Equals(item2Remove, this[index]))
			{ // position changed
				Remove(item2Remove);
				return;
			}
			using (UndoManager.BeginGroup(_undoProvider, string.Format(MsgStr.RemovingX, GetFriendlyName(item2Remove))))
			{
				OnListChanging();
				UndoManager.Add(_undoProvider, ()=>Insert(index, item2Remove));
				base.RemoveAt(index);
			}
		}

		public override void MoveElement(int oldIndex, int newIndex)
		{
			if (oldIndex == newIndex) return;

			using (UndoManager.BeginGroup(_undoProvider, ""))
			{
				OnListChanging();
				// Moving back undoes the move, for example 1→4 is undone by 4→1.
				UndoManager.Add(_undoProvider, ()=>MoveElement(newIndex, oldIndex));
				base.MoveElement(oldIndex, newIndex);
			}
		}

		public override void Clear()
		{
			// An empty list opens no group.
			if (Count == 0) return;

			using (UndoManager.BeginGroup(_undoProvider, MsgStr.Clear))
			{
				OnListChanging();
				BeginSuppressListChangedEvent();
				try
				{
					// Each element goes through the undoable RemoveAt from the last index, so
					// earlier indexes stay valid and each element gets its own reinsert entry.
					while (InnerList.Count > 0)
						RemoveAt(InnerList.Count - 1);
				}
				finally
				{
					// Runs in finally so suppression ends even if a removal throws.
					EndSuppressListChangedEvent();
				}
			}
		}
		#endregion
	}
}
