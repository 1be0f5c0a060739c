/*
 * Stores float weights per integer index sparsely: only explicitly set indexes are kept, in a set
 * ordered by index, and every other index reads as DefaultValue. All weights and the default are
 * clamped to the range MinimumValue to MaximumValue, and moving that range clamps or drops stored
 * entries through UpdateSet. SumTo and GetIndexAt convert between indexes and cumulative offsets,
 * and GetValuesFrom yields an endless run of weights. The indexer, DefaultValue and the reset
 * methods raise ValueChanged.
 */
using System;
using System.Collections.Generic;
using MineTro.Utils.Collections.Generic;

namespace PowerGui.Grid
{
    /// <summary>
    /// Event data naming the index whose weight changed; the parameterless form leaves ChangedIndex
    /// at -1, which DefaultValue and Reset use.
    /// </summary>
    public class UIntWeightChangedEventArgs : EventArgs
    {
        int changedIndex = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="UIntWeightChangedEventArgs"/> class.
        /// </summary>
        public UIntWeightChangedEventArgs()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UIntWeightChangedEventArgs"/> class.
        /// </summary>
        /// <param name="index">The index.</param>
        public UIntWeightChangedEventArgs(int index)
        {
            // Indexes below -1 are rejected, so -1 is the lowest value ChangedIndex can hold.
            if (index < -1) throw new ArgumentOutOfRangeException("index");
            this.changedIndex = index;
        }

        /// <summary>
        /// Gets the index of the changed.
        /// </summary>
        /// <value>The index of the changed.</value>
        public int ChangedIndex { get { return changedIndex; } }
        
    }

    public class UIntWeights
    {
        /// <summary>
        /// Entries are ordered and compared by Index alone; SumTo, GetIndexAt and ResetAfter rely
        /// on iterating them in ascending index order.
        /// </summary>
        readonly OrderedSet<CellValue> values;
        float minimum;
        float maximum;
        float defaultVal;

        public UIntWeights(float min, float max, float def)
        {
            // The range must be non-negative and must contain the default; for example, (0, 10,
            // 20) fails on def.
            if (min < 0) throw new ArgumentOutOfRangeException("min");
            if (max < min) throw new ArgumentOutOfRangeException("max");
            if (def < min || max < def)
                throw new ArgumentOutOfRangeException("def");
            values = new OrderedSet<CellValue>(SetComparer);
            minimum = min;
            maximum = max;
            defaultVal = def;
        }
        int SetComparer(CellValue v1, CellValue v2)
        {
            return v1.Index - v2.Index;
        }
        int IndexComparer(int i1, CellValue v2)
        {
            return i1 - v2.Index;
        }

        public virtual float this[int index]
        {
            get
            {
                // A negative result, or an entry for a lower index, means nothing is stored at
                // index, so the default applies.
                int enumIndex = values.FloorIndex(IndexComparer, index);
                if (enumIndex < 0) return DefaultValue;
                CellValue value = values[enumIndex];
                if (value.Index == index) return value.Value;
                return DefaultValue;
            }
            set
            {
                // The value is clamped before it is compared, so 15 with a maximum of 10 stores
                // 10. A value equal to the current weight raises no event.
                if (value < MinimumValue) value = MinimumValue;
                if (value > MaximumValue) value = MaximumValue;
                if (value == this[index]) return;
                // The set may already hold an entry for this index; entries are matched by Index
                // alone.
                values.Add(new CellValue(index, value));
                OnValueChanged(new UIntWeightChangedEventArgs(index));
            }
        }

        public virtual float MinimumValue
        {
            get { return minimum; }
            set
            {
                // If the new minimum is above the default, the default is moved up first, which
                // runs UpdateSet and raises ValueChanged. For example, with min 0, default 1 and
                // new min 2, the default becomes 2, then entries below 2 are clamped to 2 and
                // dropped because they match the default.
                if (value < 0) throw new ArgumentOutOfRangeException("value");
                if (value > MaximumValue) value = MaximumValue;
                if (value == MinimumValue) return;
                if (defaultVal < value) DefaultValue = value;
                minimum = value;
                UpdateSet();
            }
        }
        public virtual float MaximumValue
        {
            get { return maximum; }
            set
            {
                // A maximum below the minimum is raised to it; a default above the new maximum is
                // lowered first, as in MinimumValue.
                if (value < MinimumValue) value = MinimumValue;
                if (value == MaximumValue) return;
                if (defaultVal > value) DefaultValue = value;
                maximum = value;
                UpdateSet();
            }
        }
        public virtual float DefaultValue
        {
            get { return defaultVal; }
            set
            {
                if (value < MinimumValue) value = MinimumValue;
                if (value > MaximumValue) value = MaximumValue;
                if (DefaultValue == value) return;
                defaultVal = value;
                UpdateSet();
                OnValueChanged(new UIntWeightChangedEventArgs());
            }
        }

        /// <summary>
        /// Walks from the end, so RemoveAt does not shift entries not yet visited. Entries in range
        /// and unequal to the default stay; the rest are clamped and then dropped if they equal the
        /// default, or stored again otherwise. For example, with range 1 to 5 and default 1, 7
        /// becomes 5, while 0 becomes 1 and is removed.
        /// </summary>
        void UpdateSet()
        {
            int index = values.Count;
            while (index-- > 0)
            {
                CellValue cv = values[index];
                if (cv.Value >= MinimumValue
                    && cv.Value <= MaximumValue
                    && cv.Value != DefaultValue)
                    continue;
                float val = cv.Value;
                if (val < MinimumValue) val = MinimumValue;
                if (val > MaximumValue) val = MaximumValue;
                if (val == DefaultValue)
                    values.RemoveAt(index);
                else
                    values.Add(new CellValue(cv.Index, val));
            }
        }

        /// <summary>
        /// Totals the weights of indexes 0 up to but excluding index: index times the default, plus
        /// each entry's difference from it. With default 2 and index 1 weighted 5, SumTo(3) = 6 + 3
        /// = 9. For a negative index the result is minus the total from index to -1, so with index
        /// -1 weighted 5, SumTo(-2) = -4 - 3 = -7.
        /// </summary>
        public virtual float SumTo(int index)
        {
            float result = index * DefaultValue;
            if (index < 0)
            {
                foreach (CellValue cv in values)
                {
                    if (cv.Index >= 0) break;
                    if (cv.Index >= index)
                        result -= cv.Value - DefaultValue;
                }
            }
            else
            {
                foreach (CellValue cv in values)
                {
                    if (cv.Index >= 0)
                    {
                        if (cv.Index >= index) break;
                        result += cv.Value - DefaultValue;
                    }
                }
            }
            return result;
        }

        public IEnumerable<float> GetValues()
        {
            return GetValuesFrom(0);
        }
        /// <summary>
        /// The sequence never ends, so callers must bound it.
        /// </summary>
        public IEnumerable<float> GetValuesFrom(int index)
        {
            int setIndex = values.CeilingIndex(IndexComparer, index);
            if (setIndex < values.Count)
            {
                foreach (CellValue cv in values.GetEnumerableAt(setIndex))
                {
                    // Yields the default for each skipped index. Starting at 0 with an entry at 2,
                    // it yields default, default, then the value, leaving index at 3.
                    while(cv.Index > index++)
                        yield return DefaultValue;
                    yield return cv.Value;
                }
            }
            while (true) yield return DefaultValue;
            // ReSharper disable FunctionNeverReturns
        }
        // ReSharper restore FunctionNeverReturns

        public IEnumerable<int> GetNonDefaultIndexes()
        {
            // Yields each stored entry's index in ascending order, negative ones included.
            foreach (CellValue cv in values)
                yield return cv.Index;
        }
        /// <summary>
        /// Returns the index i whose span from SumTo(i) to SumTo(i+1) contains value, or -1 for a
        /// negative value.
        /// </summary>
        public virtual int GetIndexAt(float value)
        {
            if (value < 0) return -1;
            // With a zero default, only stored non-negative entries have width, so they are summed
            // in order; a value past their total throws.
            if (DefaultValue == 0)
            {
                float sum = 0;
                foreach (CellValue cv in values)
                {
                    if (cv.Index >= 0)
                    {
                        if (sum + cv.Value > value)
                            return cv.Index;
                        sum += cv.Value;
                    }
                }
                throw new ArgumentOutOfRangeException("value");
            }
            // Otherwise it guesses value / DefaultValue, steps forward while value lies past that
            // cell, then steps back. With default 10, index 0 weighted 30 and value 35, the guess
            // is 3 with SumTo(3) = 50; stepping back gives 2 (sum 40), then 1 (sum 30), where 35
            // fits.
            int dI = (int)(value / DefaultValue);
            float dSum = SumTo(dI);
            float dValue = this[dI];
            while (value >= dSum + dValue)
            {
                ++dI;
                dSum += dValue;
                dValue = this[dI];
            }
            // Each step subtracts the weight of the new, lower dI, which keeps dSum equal to
            // SumTo(dI).
            for (; value < dSum && dI > 0; dI--, dSum -= this[dI])
            {
            }
            return dI;
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public virtual void Reset()
        {
            values.Clear();
            OnValueChanged(new UIntWeightChangedEventArgs());
        }
        /// <summary>
        /// Resets the weight of the specified index.
        /// </summary>
        /// <param name="index">The index to reset.</param>
        public virtual void ResetAt(int index)
        {
            // Only an entry stored exactly at index is removed, and only then is ValueChanged
            // raised.
            int enumIndex = values.FloorIndex(IndexComparer, index);
            if (enumIndex < 0) return;
            if (values[enumIndex].Index == index)
            {
                values.RemoveAt(enumIndex);
                OnValueChanged(new UIntWeightChangedEventArgs(index));
            }
        }
        /// <summary>
        /// Resets all after and including the specified index.
        /// </summary>
        /// <param name="index">The index after which to reset.</param>
        public virtual void ResetAfter(int index)
        {
            // Removes entries from the highest index down, raising ValueChanged for each one, and
            // stops at the first entry below index.
            int i = values.Count;
            while (i-- > 0)
            {
                CellValue cv = values[i];
                if (cv.Index < index) return;
                values.RemoveAt(i);
                OnValueChanged(new UIntWeightChangedEventArgs(cv.Index));
            }
        }

        #region Value Changed

        /// <summary>
        /// Occurs when a value of this instance has changed.
        /// </summary>
        public event EventHandler<UIntWeightChangedEventArgs> ValueChanged;
        /// <summary>
        /// Raises the <see cref="E:ValueChanged"/> event.
        /// </summary>
        /// <param name="ev">The <see cref="PowerGui.Grid.UIntWeightChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnValueChanged(UIntWeightChangedEventArgs ev)
        {
            if (ValueChanged != null)
                ValueChanged(this, ev);
        }

        #endregion

        struct CellValue
        {
            public int Index;
            public float Value;
            public CellValue(int index, float val)
            {
                Index = index;
                Value = val;
            }
            /// <summary>
            /// Equality and hash use Index only, so two entries for the same index are equal
            /// whatever their values.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is CellValue)
                {
                    CellValue cv = (CellValue)obj;
                    return Index == cv.Index;
                }
                return false;
            }
            public override int GetHashCode()
            {
                return Index;
            }
        }
    }
}
