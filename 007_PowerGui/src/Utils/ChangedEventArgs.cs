using System;

namespace PowerGui.Utils
{
	/// <summary>
	/// Tells a value changed, with its value before and after.
	/// </summary>
	public class ChangedEventArgs<T> : EventArgs
	{
		public readonly T OldValue;
		public readonly T NewValue;

		public ChangedEventArgs(T oldValue, T newValue)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}
	}
}
