namespace MineTro.Utils.Collections.Generic
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// A list that raises events when its content changes.</summary>
    [Serializable]
    public class NMList<T> : IList<T>, INotifyCollectionChanged, IList
    {
        #region Fields

        private List<T> _innerList;
        private bool _allowDuplicates = true;

        #endregion // Fields

        #region Overridables

        /// <summary>
        /// Initializes a new instance of the NMList<T> class</summary>
        public NMList()
        {
            _innerList = new List<T>();
        }

        /// <summary>
        /// Initializes a new instance of the NMList<T> class.
        /// </summary>
        public NMList(IEnumerable<T> collection)
        {
            _innerList = new List<T>(collection);
        }

        /// <summary>
        /// Initializes a new instance of the NMList<T> class.
        /// </summary>
        public NMList(int capacity)
        {
            _innerList = new List<T>(capacity);
        }

        /// <summary>
        /// Gets the underlying list implementation.
        /// </summary>
        protected List<T> InnerList
        {
            get { return _innerList; }
        }

        /// <summary>
        /// Returns the index of the specified item; or -1 if the item doesn't exist in the list.
        /// </summary>
        public virtual int IndexOf(T item)
        {
            return this.InnerList.IndexOf(item);
        }

        /// <summary>
        /// Inserts the item to the list at the specified index.
        /// </summary>
        public virtual void Insert(int index, T item)
        {
            // With duplicates turned off, a duplicate insert is skipped without raising any event.
            if (!this.AllowDuplicates && this.Contains(item))
                return;
            this.OnItemAdding(item, index);
            this.InnerList.Insert(index, item);
            this.OnItemAdded(item, index);
            this.OnListChanged();
        }

        /// <summary>
        /// Removes the item at the specified index .
        /// </summary>
        public virtual void RemoveAt(int index)
        {
            T item = this[index];
            this.OnItemRemoving(item);
            this.InnerList.RemoveAt(index);
            this.OnItemRemoved(item, index);
            this.OnListChanged();
        }

        /// <summary>
        /// Gets or sets the item at the specified index.
        /// </summary>
        public virtual T this[int index]
        {
            get
            {
                return InnerList[index];
            }
            set
            {
                if (index < 0 || index >= this.InnerList.Count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                T oldValue = this.InnerList[index];
                // Setting an equal value raises no events. Otherwise a replace is reported as a
                // remove followed by an add, with no Replace action.
                if (Object.Equals(oldValue, value))
                {
                    return;
                }
                this.OnItemRemoving(oldValue);
                this.OnItemAdding(value, index);
                this.InnerList[index] = value;
                this.OnItemRemoved(oldValue, index);
                this.OnItemAdded(value, index);
                this.OnListChanged();
            }
        }

        /// <summary>
        /// Reverses the order of the list.
        /// </summary>
        public void Reverse()
        {
            this.Reverse(0, this.Count);
        }

        /// <summary>
        /// Reverses the order of the list.
        /// </summary>
        public virtual void Reverse(int index, int count)
        {
            if (count <= 0)
                return;
            this.InnerList.Reverse(index, count);
            OnListChanged();
            OnCollectionReset();
        }

        /// <summary>
        /// Sorts the items in the list.
        /// </summary>
        public void Sort()
        {
            this.Sort(0, this.Count, Comparer<T>.Default);
        }

        /// <summary>
        /// Sorts the items in the list.
        /// </summary>
        public void Sort(Comparison<T> comparison)
        {
            this.Sort(0, this.Count, comparison);
        }

        /// <summary>
        /// Sorts the items in the list.
        /// </summary>
        public void Sort(IComparer<T> comparer)
        {
            this.Sort(0, this.Count, comparer);
        }

        /// <summary>
        /// Sorts the items in the list.
        /// </summary>
        public void Sort(int index, int count, IComparer<T> comparer)
        {
            this.Sort(index, count, (x, y) => comparer.Compare(x, y));
        }

        /// <summary>
        /// Sorts the items in the list.
        /// </summary>
        public virtual void Sort(int index, int count, Comparison<T> comparison)
        {
            // Each swap during the sort would raise ListChanged. Suppression collapses them into
            // at most one ListChanged and one CollectionChanged Reset when the sort ends.
            this.BeginSuppressListChangedEvent();
            try
            {
                // The sorter swaps through SwapList, so each change goes through SwapElement and
                // its ListChanged call.
                Sorter.QuickSort<T>(this, index, count, comparison, SwapList);
            }
            finally
            {
                this.EndSuppressListChangedEvent();
            }
        }

        /// <summary>
        /// Sorts the items in the list using Cocktail sort algorithm.
        /// </summary>
        public void CocktailSort()
        {
            this.CocktailSort(0, this.Count, Comparer<T>.Default);
        }

        /// <summary>
        /// Sorts the items in the list using Cocktail sort algorithm.
        /// </summary>
        public void CocktailSort(Comparison<T> comparison)
        {
            this.CocktailSort(0, this.Count, comparison);
        }

        /// <summary>
        /// Sorts the items in the list using Cocktail sort algorithm.
        /// </summary>
        public void CocktailSort(IComparer<T> comparer)
        {
            this.CocktailSort(0, this.Count, comparer);
        }

        /// <summary>
        /// Sorts the items in the list using Cocktail sort algorithm.
        /// </summary>
        public void CocktailSort(int index, int count, IComparer<T> comparer)
        {
            this.CocktailSort(index, count, (x, y) => comparer.Compare(x, y));
        }

        /// <summary>
        /// Sorts the items in the list using Cocktail sort algorithm.
        /// </summary>
        public virtual void CocktailSort(int index, int count, Comparison<T> comparison)
        {
            this.BeginSuppressListChangedEvent();
            try
            {
                Sorter.CocktailSort<T>(this, index, count, comparison, SwapList);
            }
            finally
            {
                this.EndSuppressListChangedEvent();
            }
        }

        private static void SwapList(IList<T> list, int index0, int index1)
        {
            if (index0 == index1)
                return;
            // An NMList is swapped through SwapElement so that the change is counted. Any other
            // IList goes through its indexer.
            NMList<T> collection = list as NMList<T>;
            if (collection != null)
            {
                collection.SwapElement(index0, index1);
            }
            else
            {
                T item = list[index0];
                list[index0] = list[index1];
                list[index1] = item;
            }
        }

        /// <summary>
        /// Swaps the elements located at the specified indices in the collection
        /// </summary>
        /// <param name="index0">The index of the item to be swapped</param>
        /// <param name="index1">The index of the item to swap with</param>
        public virtual void SwapElement(int index0, int index1)
        {
            if (index0 == index1)
                return;
            T item = InnerList[index0];
            InnerList[index0] = InnerList[index1];
            InnerList[index1] = item;
            OnListChanged();
            OnCollectionReset();
        }

        /// <summary>Adds the specified items to the list.</summary>
        public void AddRange(params T[] items)
        {
            if (items == null)
                return;
            this.AddRange((IEnumerable<T>)items);
        }

        /// <summary>Adds the specified items to the list.</summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
                this.Add(item);
        }

        /// <summary>
        /// Adds the specified items to the list.
        /// </summary>
        public void Add(T item)
        {
            // for raising events when the item is added, use Insert
            this.Insert(this.InnerList.Count, item);
        }

        /// <summary>
        /// Clears the items of the list.
        /// </summary>
        public virtual void Clear()
        {
            // Each RemoveAt still raises its own ItemRemoved and CollectionChanged Remove event;
            // only ListChanged is batched.
            this.BeginSuppressListChangedEvent();
            try
            {
                // Items are removed from the end so that indexes reported in the events stay valid
                // and no elements have to shift.
                while (this.InnerList.Count > 0)
                {
                    int last = this.InnerList.Count - 1;
                    if (this.InnerList[last] == null)
                        this.InnerList.RemoveAt(last);
                    else
                        this.RemoveAt(last);
                }
                // While suppression is active, this Reset is only counted; it adds to the count
                // that triggers a ListChanged and a CollectionChanged Reset when suppression ends.
                this.OnCollectionReset();
            }
            finally
            {
                this.EndSuppressListChangedEvent();
            }
        }

        /// <summary>
        /// Determines whether an item is contained within the list.
        /// </summary>
        public virtual bool Contains(T item)
        {
            return this.InnerList.Contains(item);
        }

        /// <summary>
        /// Copies items from list to the target array.
        /// </summary>
        public virtual void CopyTo(T[] array, int arrayIndex)
        {
            this.InnerList.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Retuns the number of items within the list.
        /// </summary>
        public virtual int Count
        {
            get
            {
                return this.InnerList.Count;
            }
        }

        /// <summary>
        /// Returns a value indicating whether the list is read-only.
        /// </summary>
        public virtual bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the specified item from the list.
        /// </summary>
        public bool Remove(T item)
        {
            int index = this.IndexOf(item);
            if (index != -1)
            {
                this.RemoveAt(index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns an enumerator that enumerates the items in the list.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return this.InnerList.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.InnerList.GetEnumerator();
        }

        /// <summary>
        /// Copies the elements of the items-list to an System.Array, starting at a particular System.Array index.
        /// </summary>
        /// <param name="target">The T[] array to copy the items of the list to.</param>
        public void CopyTo(T[] target)
        {
            this.InnerList.CopyTo(target);
        }

        /// <summary>
        /// Moves the element of the list at the specified old index to a new position in the list
        /// </summary>
        /// <param name="oldIndex">The current index of the element to move</param>
        /// <param name="newIndex">The new destination index to move the element to</param>
        public virtual void MoveElement(int oldIndex, int newIndex)
        {
            if (oldIndex == newIndex)
                return;

            // Remove the element at the old index
            T item = this[oldIndex];
            // Goes through the inner list, so no add or remove events are raised; the only
            // notifications are ItemMoved and the Move action.
            this.InnerList.RemoveAt(oldIndex);

            // Insert it at the new index
            this.InnerList.Insert(newIndex, item);

            this.OnItemMoved(this.InnerList[newIndex], oldIndex, newIndex);

            this.OnListChanged();
        }

        /// <summary>Occurs when an item is moved in the list.</summary>
        public event EventHandler<ItemMovedEventArgs> ItemMoved;

        /// <summary>
        /// Class ItemMovedEventArgs
        /// </summary>
        public class ItemMovedEventArgs : EventArgs
        {
            private int _oldIndex;
            private int _newIndex;

            public ItemMovedEventArgs(int oldIndex, int newIndex)
            {
                _oldIndex = oldIndex;
                _newIndex = newIndex;
            }

            /// <summary>
            /// Returns the old index
            /// </summary>
            public int OldIndex
            {
                get { return _oldIndex; }
            }
            /// <summary>
            /// Returns the new index
            /// </summary>
            public int NewIndex
            {
                get { return _newIndex; }
            }
        }

        /// <summary>
        /// Raises the <see cref="ItemMoved" /> event
        /// </summary>
        protected virtual void OnItemMoved(T changedItem, int oldIndex, int newIndex)
        {
            if (this.ItemMoved != null)
            {
                ItemMovedEventArgs e = new ItemMovedEventArgs(oldIndex, newIndex);
                this.ItemMoved(this, e);
            }

            if (this.CollectionChanged != null)
            {
                // The arguments are passed in the order item, newIndex, oldIndex, which matches
                // the order the Move constructor expects.
                this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Move,
                    changedItem,
                    newIndex,
                    oldIndex));
            }
        }

        #region " Méthodes de SuppressListChangedEventLevel "
        int _supressListChangedEventLevel;
        int _suppressedEventCount;

        /// <summary>
        /// Calls can be nested. Only the outermost Begin resets the count of held-back events.
        /// </summary>
        protected void BeginSuppressListChangedEvent()
        {
            if (this._supressListChangedEventLevel == 0)
            {
                this._suppressedEventCount = 0;
            }
            this._supressListChangedEventLevel++;
        }

        /// <summary>
        /// A single ListChanged and a CollectionChanged Reset are raised when the outermost End is
        /// reached, and only if at least one event was held back. An End without a matching Begin
        /// throws an exception.
        /// </summary>
        protected void EndSuppressListChangedEvent()
        {
            if (this._supressListChangedEventLevel == 0)
            {
                throw new InvalidOperationException();
            }

            this._supressListChangedEventLevel--;
            if (this._supressListChangedEventLevel == 0 && this._suppressedEventCount > 0)
            {
                this.OnListChanged();
                this.OnCollectionReset();
            }
        }
        #endregion

        /// <summary>
        /// Occurs when the list content has changed.
        /// </summary>
        public event EventHandler ListChanged;

        /// <summary>
        /// Raises the ListChanges event.
        /// </summary>
        protected virtual void OnListChanged()
        {
            // While suppression is active, the event is only counted here, not raised.
            if (this._supressListChangedEventLevel > 0)
            {
                this._suppressedEventCount++;
                return;
            }

            if (this.ListChanged != null)
            {
                this.ListChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Class ItemAddEventArgs
        /// </summary>
        public class ItemAddEventArgs : EventArgs
        {
            private T _value;
            private int _index;

            /// <summary>
            /// Returns the value
            /// </summary>
            public T Value
            {
                get { return _value; }
            }
            /// <summary>
            /// Returns the index
            /// </summary>
            public int Index
            {
                get { return _index; }
            }

            public ItemAddEventArgs(T value, int index)
            {
                _value = value;
                _index = index;
            }
        }

        /// <summary>
        /// Occurs after an item was added.
        /// </summary>
        public event EventHandler<GenericEventArgs<T>> ItemAdded;

        /// <summary>
        /// Raises the ItemAdded event.
        /// </summary>
        protected virtual void OnItemAdded(T item, int index)
        {
            if (this.ItemAdded != null)
            {
                this.ItemAdded(this, new GenericEventArgs<T>(item));
            }

            if (this.CollectionChanged != null)
            {
                this.CollectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                    System.Collections.Specialized.NotifyCollectionChangedAction.Add, item, index));
            }
        }

        /// <summary>
        /// Occurs after an item was removed.
        /// </summary>
        public event EventHandler<GenericEventArgs<T>> ItemRemoved;

        /// <summary>
        /// Raises the ItemRemoved event.
        /// </summary>
        protected virtual void OnItemRemoved(T item, int index)
        {
            if (this.ItemRemoved != null)
            {
                this.ItemRemoved(this, new GenericEventArgs<T>(item));
            }

            if (this.CollectionChanged != null)
            {
                this.CollectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                    System.Collections.Specialized.NotifyCollectionChangedAction.Remove, item, index));
            }
        }

        /// <summary>
        /// Occurs before item is added.
        /// </summary>
        public event EventHandler<ItemAddEventArgs> ItemAdding;

        /// <summary>
        /// Raises the ItemAdding event.
        /// </summary>
        protected virtual void OnItemAdding(T item, int index)
        {
            if (this.ItemAdding != null)
            {
                this.ItemAdding(this, new ItemAddEventArgs(item, index));
            }
        }

        /// <summary>
        /// Occurs before an item is removed.
        /// </summary>
        public event EventHandler<GenericEventArgs<T>> ItemRemoving;

        /// <summary>
        /// Raises the ItemRemoving event.
        /// </summary>
        protected virtual void OnItemRemoving(T item)
        {
            if (this.ItemRemoving != null)
            {
                this.ItemRemoving(this, new GenericEventArgs<T>(item));
            }
        }

        /// <summary>
        /// Returns an array with the items of the list.
        /// </summary>
        public virtual T[] ToArray()
        {
            return this.InnerList.ToArray();
        }

        /// <summary>
        /// Gets or sets whether to allow duplicate items in the list or not. The default value is true;
        /// </summary>
        public bool AllowDuplicates
        {
            get
            {
                return _allowDuplicates;
            }
            set
            {
                _allowDuplicates = value;
            }
        }

        /// <summary>
        /// Occurs when the collection changes, either by adding or removing an item.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Raises the CollectionChanged event with NotifyCollectionChangedAction.Reset.
        /// </summary>
        protected virtual void OnCollectionReset()
        {
            if (this._supressListChangedEventLevel > 0)
            {
                this._suppressedEventCount++;
                return;
            }

            if (this.CollectionChanged != null)
            {
                this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        #endregion // Overridables

        int IList.Add(object value)
        {
            if (value is T)
            {
                int index = this.InnerList.Count;
                this.Add((T)value);
                // -1 when the item was skipped as a duplicate or is not a T.
                return this.InnerList.Count > index ? index : -1;
            }
            return -1;
        }

        void IList.Clear()
        {
            this.Clear();
        }

        bool IList.Contains(object value)
        {
            return value is T ? this.Contains((T)value) : false;
        }

        int IList.IndexOf(object value)
        {
            if (value is T)
                return this.IndexOf((T)value);
            return -1;
        }

        void IList.Insert(int index, object value)
        {
            if (value is T)
            {
                this.Insert(index, (T)value);
            }
        }

        bool IList.IsFixedSize
        {
            get { return ((IList)this.InnerList).IsFixedSize; }
        }

        bool IList.IsReadOnly
        {
            get { return ((IList)this.InnerList).IsReadOnly; }
        }

        void IList.Remove(object value)
        {
            if (value is T)
            {
                this.Remove((T)value);
            }
        }

        void IList.RemoveAt(int index)
        {
            this.RemoveAt(index);
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                // A value that is not a T is ignored without raising an error.
                if (value is T)
                {
                    this[index] = (T)value;
                }
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)this.InnerList).CopyTo(array, index);
        }

        int ICollection.Count
        {
            get { return this.InnerList.Count; }
        }

        bool ICollection.IsSynchronized
        {
            get { return ((ICollection)this.InnerList).IsSynchronized; }
        }

        object ICollection.SyncRoot
        {
            get { return ((ICollection)this.InnerList).SyncRoot; }
        }
    }
}
