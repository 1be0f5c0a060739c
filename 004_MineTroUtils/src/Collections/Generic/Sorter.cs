/*
 * Sorts an IList<T> in place with a quicksort variant or a cocktail (bidirectional bubble) sort.
 * Each public overload fills in what it was not given: the whole list as the range,
 * Comparer<T>.Default.Compare as the comparison and the private Swap as the exchange. It then
 * calls the five-argument form of the same algorithm. Every exchange goes through the swap
 * delegate, so a caller-supplied one sees each move.
 */
#region Using directives

using System;
using System.Collections.Generic;

#endregion

namespace MineTro.Utils.Collections.Generic {

	/// <summary>
	/// Provides methods for sorting lists.
	/// </summary>
	public static class Sorter {
		#region QuickSort

		public static void QuickSort<T>(IList<T> array) {
			QuickSort<T>(array, 0, array.Count, Comparer<T>.Default.Compare, Swap<T>);
		}

		public static void QuickSort<T>(IList<T> array, Comparison<T> comparison) {
			QuickSort<T>(array, 0, array.Count, comparison, Swap<T>);
		}

		public static void QuickSort<T>(IList<T> array, int index, int count) {
			QuickSort<T>(array, index, count, Comparer<T>.Default.Compare, Swap<T>);
		}

		public static void QuickSort<T>(IList<T> array, int index, int count, Comparison<T> comparison) {
			QuickSort<T>(array, index, count, comparison, Swap<T>);
		}

		public static void QuickSort<T>(IList<T> array, Swap<T> swap) {
			QuickSort<T>(array, 0, array.Count, Comparer<T>.Default.Compare, swap);
		}

		public static void QuickSort<T>(IList<T> array, Comparison<T> comparison, Swap<T> swap) {
			QuickSort<T>(array, 0, array.Count, comparison, swap);
		}

		public static void QuickSort<T>(IList<T> array, int index, int count, Swap<T> swap) {
			QuickSort<T>(array, index, count, Comparer<T>.Default.Compare, swap);
		}

		/// <summary>
		/// The range is inclusive from index to index + count - 1; for example, index 2 and count 5
		/// sorts elements 2..6. A count of zero or less does nothing.
		/// </summary>
		public static void QuickSort<T>(IList<T> array, int index, int count, Comparison<T> comparison, Swap<T> swap) {
			if(count > 0) {
				QuickSortImpl<T>(array, index, index + count - 1, comparison, swap);
			}
		}

		static void QuickSortImpl<T>(IList<T> nums, int first, int last, Comparison<T> comparison, Swap<T> swap) {
			int range = last - first;

			if(range <= 0) {
				// base case
				return;
			}

			// Orders the two ends first. With two elements (range 1), this one comparison is the
			// whole sort.
			if(comparison(nums[first], nums[last]) > 0) {
				swap(nums, first, last);
			}

			if(range <= 1) {
				// base case
				return;
			}

			// Each inner element smaller than the first is swapped into the first slot, and each
			// one larger than the last is swapped into the last slot. Afterwards the ends hold the
			// range's minimum and maximum. Example: {3,1,2} becomes {2,1,3} at the end check, then
			// {1,2,3} here.
			for(int i = first + 1; i < last; i++) {
				if(comparison(nums[i], nums[first]) < 0) {
					swap(nums, i, first);
				} else {
					if(comparison(nums[i], nums[last]) > 0) {
						swap(nums, i, last);
					}
				}
			}

			// Three elements are sorted once both ends hold the extremes.
			if(range == 2) {
				// base case
				return;
			}

			// Only the inner part first+1..last-1 is partitioned, around the middle element's
			// value, because the ends are already in place.
			T midVal = nums[(first + last) / 2];
			int left = first + 1;
			int right = last - 1;

			while(left < right) {
				while(comparison(nums[left], midVal) < 0) {
					left++;
				}
				while(comparison(nums[right], midVal) > 0) {
					right--;
				}

				if((left < right) && (comparison(nums[right], nums[left]) != 0)) {
					swap(nums, left, right);
				}
				if((comparison(nums[left], midVal) == 0) &&
					(comparison(nums[right], midVal) == 0)) {
					left++;
				}
			}

			// The element at right is treated as placed, and the two sides are sorted recursively,
			// still excluding the outer ends.
			QuickSortImpl<T>(nums, first + 1, right - 1, comparison, swap);
			QuickSortImpl<T>(nums, right + 1, last - 1, comparison, swap);
		}
		#endregion

		#region CocktailSort
		public static void CocktailSort<T>(IList<T> array) {
			CocktailSort<T>(array, 0, array.Count, Comparer<T>.Default.Compare, Swap<T>);
		}

		public static void CocktailSort<T>(IList<T> array, Comparison<T> comparison) {
			CocktailSort<T>(array, 0, array.Count, comparison, Swap<T>);
		}

		public static void CocktailSort<T>(IList<T> array, int index, int count) {
			CocktailSort<T>(array, index, count, Comparer<T>.Default.Compare, Swap<T>);
		}

		public static void CocktailSort<T>(IList<T> array, int index, int count, Comparison<T> comparison) {
			CocktailSort<T>(array, index, count, comparison, Swap<T>);
		}

		public static void CocktailSort<T>(IList<T> array, Swap<T> swap) {
			CocktailSort<T>(array, 0, array.Count, Comparer<T>.Default.Compare, swap);
		}

		public static void CocktailSort<T>(IList<T> array, Comparison<T> comparison, Swap<T> swap) {
			CocktailSort<T>(array, 0, array.Count, comparison, swap);
		}

		public static void CocktailSort<T>(IList<T> array, int index, int count, Swap<T> swap) {
			CocktailSort<T>(array, index, count, Comparer<T>.Default.Compare, swap);
		}

		public static void CocktailSort<T>(IList<T> list, int index, int count, Comparison<T> comparison, Swap<T> swap) {
			int min = index;
			int max = index + count - 1;
			bool finished = true;

			// Repeats while the previous pass swapped anything, despite the flag's name.
			while(finished) {
				finished = false;
				for(int i = min; i < max; i++) {
					if(comparison(list[i], list[i + 1]) > 0) {
						swap(list, i, i + 1);
						finished = true;
					}
				}
				// The forward pass has carried the largest value to max, so the upper bound
				// shrinks. The backward pass carries the smallest to min, which then advances.
				max--;
				for(int i = max; i > min; i--) {
					if(comparison(list[i], list[i - 1]) < 0) {
						swap(list, i, i - 1);
						finished = true;
					}
				}
				min++;
			}
		}
		#endregion

		/// <summary>
		/// This is the default exchange used when no swap delegate is supplied.
		/// </summary>
		static void Swap<T>(IList<T> array, int left, int right) {
			T tmp = array[left];
			array[left] = array[right];
			array[right] = tmp;
		}
	}
}
