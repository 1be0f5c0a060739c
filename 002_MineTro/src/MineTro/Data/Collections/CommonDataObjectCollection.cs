/*
 * Undoable list of common data objects that names each entry for undo by the item's FriendlyName,
 * with a null item giving a null name; the constructors pass the undo source, and optional initial
 * items or capacity, to the base list.
 */
namespace MineTro.Data.Collections {
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using MineTro.Utils;
	using MineTro.Utils.Collections.Generic;

	#endregion

	[Serializable]
	public class CommonDataObjectCollection<T> : UndoAbleList<T> where T : ICommonDataObject {
		public CommonDataObjectCollection(IUndoSource undoManager)
			: base(undoManager) {
		}

		public CommonDataObjectCollection(IUndoSource undoManager, IEnumerable<T> collection)
			: base(undoManager, collection) {
		}

		public CommonDataObjectCollection(IUndoSource undoManager, int capacity)
			: base(undoManager, capacity) {
		}

		protected override String GetFriendlyName(T item) {
			if (item == null) {
				return null;
			}
			return item.FriendlyName;
		}
	}
}
