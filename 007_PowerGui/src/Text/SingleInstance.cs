using System;
using System.Collections.Generic;

namespace PowerGui.Text
{
	/// <summary>
	/// Keeps one shared instance per group of equal values, with a count of its users: Add
	/// returns the shared instance equal to its argument, and Remove drops one use, forgetting the
	/// instance when its last use goes.
	/// </summary>
	public class SingleInstance<T>
	{
		Dictionary<T, T> instances = new Dictionary<T, T>();
		Dictionary<T, int> uses = new Dictionary<T, int>();

		public T Add(T item)
		{
			T shared;
			if (instances.TryGetValue(item, out shared))
			{
				uses[shared]++;
				return shared;
			}
			instances[item] = item;
			uses[item] = 1;
			return item;
		}

		public void Remove(T item)
		{
			int count;
			if (!uses.TryGetValue(item, out count))
				return;
			if (count > 1)
			{
				uses[item] = count - 1;
			}
			else
			{
				uses.Remove(item);
				instances.Remove(item);
			}
		}

		public void Clear()
		{
			instances.Clear();
			uses.Clear();
		}

		public ICollection<T> Instances
		{
			get { return instances.Values; }
		}
	}
}
