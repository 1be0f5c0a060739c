/*
 * Spreads a fixed total length over a number of cells, each with a size and a weight: whatever
 * space is left after summing the sizes is shared among weighted cells in proportion to their
 * weights. Changes to sizes, weights, Count or Length each call Resize, and the ignoreChanges
 * counter holds it off during batched updates.
 */
using System;
using System.Collections.Generic;

namespace PowerGui.Grid
{
	public class GridSizeManager
	{
		public GridSizeManager(float min, float max, float def)
		{
			sizes = new UIntWeights(min, max, def);
			sizes.ValueChanged += sizes_ValueChanged;
			// Weights default to 0, so a cell keeps its fixed size unless it is given a weight.
			weights = new UIntWeights(0, float.MaxValue, 0);
			weights.ValueChanged += weights_ValueChanged;
		}

		void weights_ValueChanged(object sender, UIntWeightChangedEventArgs e)
		{
			Resize();
		}

		void sizes_ValueChanged(object sender, UIntWeightChangedEventArgs e)
		{
			Resize();
		}

		UIntWeights sizes, weights;
		float length;
		int count;
		int ignoreChanges;

		public int Count
		{
			get
			{
				return count;
			}
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException("value");
				if (value == count)
					return;
				unchecked
				{
					count = (int)value;
				}

				// Blocks Resize calls from ValueChanged while entries past the new count are
				// reset, so only the single Resize below runs, on the final state.
				ignoreChanges++;
				try
				{
					sizes.ResetAfter(value);
					weights.ResetAfter(value);
				}
				finally
				{
					ignoreChanges--;
				}
				Resize();
			}
		}

		public float Length
		{
			get { return length; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException("value");
				if (value == length)
					return;
				length = value;
				Resize();
			}
		}
		void Resize()
		{
			if (Count == 0 || Length == 0 || ignoreChanges != 0) return;
			float wsum = weights.SumTo(Count);
			if (wsum <= 0) return;


			// Keeps the size writes in the loop from re-entering Resize through any ValueChanged
			// they raise.
			ignoreChanges++;
			try
			{
				float rem = Length - sizes.SumTo(Count);

				float lastrem = 0;
				float lastunit = rem / wsum;
				// Loops until the remainder is gone, changes sign or stops changing. For example,
				// Length 100 with sizes summing to 70 and weights 1 and 2 gives unit 10; the cells
				// grow by 10 and 20, rem becomes 0, and the loop ends.
				while ((lastrem == 0 || rem * lastrem > 3e-45f) && Math.Abs(rem - lastrem) > 3e-45f)
				{
					lastrem = rem;
					foreach (int n in GetHeavyIndexes())
						sizes[n] += lastunit * weights[n];
					rem = Length - sizes.SumTo(Count);
					lastunit = rem / wsum;
				}
			}
			finally
			{
				ignoreChanges--;
			}

		}
		IEnumerable<int> GetHeavyIndexes()
		{
			if (weights.DefaultValue != 0.0f)
			{
				// Most indexes are heavy.
				for (int i = 0; i < Count; i++)
				{
					if (weights[i] != 0.0f)
						yield return i;
				}
			}
			else
			{
				// Most indexes are not heavy.
				foreach (int key in weights.GetNonDefaultIndexes())
					if (key >= 0 && weights[key] != 0.0f)
						yield return key;
			}
		}
		public UIntWeights Weights
		{
			get { return weights; }
		}
		public UIntWeights Sizes
		{
			get { return sizes; }
		}
		public float GetPreferredSize(int nCell, float proposed)
		{
			float weightsum = Weights.SumTo(nCell);
			if (weightsum == 0)
				return Sizes.SumTo(nCell);

			float minsum = 0, maxsum = 0;
			for (int i = 0; i < nCell; i++)
			{
				float w = Weights[i];
				if (w == 0)
				{
					float s = Sizes[i];
					minsum += s; maxsum += s;
				}
				else
				{
					minsum += Sizes.MinimumValue;
					maxsum += Sizes.MaximumValue;
				}
			}
			// Weighted cells may range from the sizes' minimum to their maximum while unweighted
			// cells stay at their current size, and proposed is clamped into the resulting total
			// range.
			return proposed < minsum ? minsum : proposed > maxsum ? maxsum : proposed;
		}
		public void Resize(int nCell, float length)
		{
			ignoreChanges++;
			try
			{
				Count = nCell;
				Length = length;
			}
			finally
			{
				ignoreChanges--;
			}
			Resize();
		}

	}
}
