using System;
using System.Collections.Generic;
using System.Drawing;
using MineTro.Utils;

namespace MineTro.Data
{
    /// <summary>
    /// Base of documents, maps, branches and graphics: an element with routed events, an undo
    /// manager and a resource provider (both normally taken from the owner), a dirty flag that
    /// spreads to the owner, invalidation and batched updates.
    /// </summary>
    public class NMBase : ElementBase, IUndoSource, IDisposable
    {
        public static readonly NMEventKey InvalidateAreaEvent = RegisterEvent("InvalidateAreaEvent", typeof(NMBase), typeof(EventHandler<GenericRoutedEventArgs<RectangleF>>));
        public static readonly NMEventKey OutlineNeedsReloadEvent = RegisterEvent("OutlineNeedsReloadEvent", typeof(NMBase), typeof(EventHandler<NMEventArg>));

        private UndoManager _undoManager;
        private bool _isDirty;
        private int _updateCount;
        private InMemoryResourceProvider _localResources;
        private readonly object _syncRoot = new object();

        public virtual UndoManager UndoManager
        {
            get { return _undoManager; }
            set { _undoManager = value; }
        }

        public bool IsUndoingOrRedoing
        {
            get { return UndoManager != null && UndoManager.IsUndoingOrRedoing; }
        }

        /// <summary>
        /// The owner (document, map, parent branch) is the parent element. Taking a new owner moves
        /// resources kept locally while detached into the owner's provider.
        /// </summary>
        public override ElementBase ParentElement
        {
            get { return base.ParentElement; }
            protected set
            {
                base.ParentElement = value;
                AdoptLocalResources();
            }
        }

        #region Dirty flag

        /// <summary>
        /// Setting true also marks the owner dirty; the flag change itself is undoable.
        /// </summary>
        public virtual bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                NMBase owner = ParentElement as NMBase;
                if (value && owner != null) owner.IsDirty = true;
                if (_isDirty == value) return;
                bool oldValue = _isDirty;
                UndoManager.Add(this, delegate { IsDirty = oldValue; });
                _isDirty = value;
                OnIsDirtyChanged(new GenericEventArgs<bool>(value));
            }
        }

        protected virtual void OnIsDirtyChanged(GenericEventArgs<bool> e)
        {
            if (IsDirtyChanged != null) IsDirtyChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> IsDirtyChanged;

        #endregion

        #region Resources

        public virtual IEnumerable<string> ResourcesInUse
        {
            get { yield break; }
        }

        public virtual void RenameResource(string oldName, string newName)
        {
        }

        /// <summary>
        /// The owner's provider; an element without owner keeps its resources in memory until it
        /// gets one.
        /// </summary>
        internal virtual IResourceProvider ResourceProvider
        {
            get
            {
                NMBase owner = ParentElement as NMBase;
                IResourceProvider provider = owner != null ? owner.ResourceProvider : null;
                if (provider != null)
                {
                    AdoptLocalResources();
                    return provider;
                }
                if (_localResources == null) _localResources = new InMemoryResourceProvider();
                return _localResources;
            }
        }

        /// <summary>
        /// Moves locally kept resources into the owner's provider, renaming references when the
        /// provider stores them under another name.
        /// </summary>
        internal void AdoptLocalResources()
        {
            if (_localResources == null) return;
            NMBase owner = ParentElement as NMBase;
            IResourceProvider target = owner != null ? owner.ResourceProvider : null;
            if (target == null) return;
            InMemoryResourceProvider local = _localResources;
            _localResources = null;
            foreach (KeyValuePair<string, byte[]> item in new List<KeyValuePair<string, byte[]>>(local.Data))
            {
                string newName = target.AddData(item.Key, item.Value);
                if (newName != item.Key) RenameResource(item.Key, newName);
            }
        }

        #endregion

        #region Invalidation and updates

        protected internal void OnInvalidateArea(RectangleF area)
        {
            if (area.IsEmpty) return;
            RaiseEvent(InvalidateAreaEvent, new GenericRoutedEventArgs<RectangleF>(area));
        }

        public event EventHandler<GenericRoutedEventArgs<RectangleF>> InvalidateArea
        {
            add { AddHandler(InvalidateAreaEvent, value); }
            remove { RemoveHandler(InvalidateAreaEvent, value); }
        }

        protected void OnOutlineNeedsReload()
        {
            RaiseEvent(OutlineNeedsReloadEvent, new NMEventArg());
        }

        public event EventHandler<NMEventArg> OutlineNeedsReload
        {
            add { AddHandler(OutlineNeedsReloadEvent, value); }
            remove { RemoveHandler(OutlineNeedsReloadEvent, value); }
        }

        public void BeginUpdate()
        {
            _updateCount++;
        }

        public void EndUpdate()
        {
            if (_updateCount > 0) _updateCount--;
        }

        public bool IsUpdating
        {
            get { return _updateCount > 0; }
        }

        public object SyncRoot
        {
            get { return _syncRoot; }
        }

        #endregion

        public virtual void Dispose()
        {
        }
    }
}
