/*
 * Holds event handlers without keeping their targets alive: each delegate is split into a weak
 * reference to its target, its MethodInfo and its delegate type. WeakDelegateList collects these
 * wrappers, calls every live one with the same argument array, and prunes entries whose targets
 * were collected after each Invoke or Remove. A handler with no target, such as a static method,
 * counts as always alive.
 */
namespace PowerGui.Controls
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;

	/// <summary>
	/// List of weak delegate.
	/// </summary>
	public class WeakDelegateList
	{

		List<WeakDelegate> delegates;

		public void Add(Delegate del)
		{
			if (del == null)
				return;
			if (delegates == null)
				delegates = new List<WeakDelegate>();
			delegates.Add(new WeakDelegate(del));
		}

		public void Remove(Delegate del)
		{
			if (del == null || delegates == null)
				return;
			int i = -1;
			// Scans from the end and removes only the last matching entry, so a handler added
			// twice needs two Remove calls.
			for (int n = delegates.Count; n-- > 0; )
			{
				if (delegates[n].Match(del))
				{
					i = n;
					break;
				}
			}
			if (i != -1)
				delegates.RemoveAt(i);
			ClearDeads();
		}

		/// <summary>
		/// Clears dead items from the list.
		/// </summary>
		void ClearDeads()
		{
			if (delegates == null)
				return;
			List<WeakDelegate> list = new List<WeakDelegate>(delegates.Capacity);
			foreach (WeakDelegate d in delegates)
			{
				if (d.IsAlive)
					list.Add(d);
			}
			delegates = list.Count>=0 ? list : null;
		}

		public void Invoke(params object[] args)
		{
			try
			{
				if (delegates != null)
				{
					// Dead entries are skipped by WeakDelegate.Invoke; the finally block prunes
					// them even if a handler throws, though the handlers after it are not called
					// then.
					foreach (WeakDelegate d in delegates)
						d.Invoke(args);
				}
			}
			finally
			{
				ClearDeads();
			}
		}
	}

	public class WeakDelegate
	{
		WeakReference target;
		MethodInfo method;
		Type delegateType;

		public WeakDelegate(Delegate handler)
		{
			if (handler == null)
				throw new ArgumentNullException();
			if (handler.Target != null)
				target = new WeakReference(handler.Target);
			method = handler.Method;
			delegateType = handler.GetType();
		}

		public void Invoke(params object[] args)
		{
			if (!IsAlive)
				return;
			Method.Invoke(Target, args);
		}

		public bool IsAlive { get { return target==null || target.Target != null; } }

		public object Target
		{
			get
			{
				if (target == null)
					return null;
				return target.Target;
			}
		}

		public MethodInfo Method { get { return method; } }

		public Type DelegateType { get { return delegateType; } }

		public Delegate Delegate
		{
			get
			{
				if (!IsAlive)
					return null;
				return Delegate.CreateDelegate(DelegateType, Target, Method);
			}
		}

		public bool Match(Delegate del)
		{
			if (del==null || !IsAlive)
				return false;
			return Target == del.Target && Method == del.Method;
		}
	}
}
