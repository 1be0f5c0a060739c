using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace MineTro.Utils
{
    /// <summary>
    /// An element with routed events: an event raised on an element is handled first by the
    /// element's own handlers, then bubbles up the ParentElement chain. Handlers are called with
    /// the element they were added to as sender; the event args carry that element as Target and
    /// the raising element as Source.
    /// </summary>
    public class ElementBase
    {
        private Dictionary<NMEventKey, Delegate> _handlers;

        public static NMEventKey RegisterEvent(string name, Type ownerType, Type handlerType)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            if (handlerType == null || !typeof(Delegate).IsAssignableFrom(handlerType))
                throw new ArgumentException("handlerType must be a delegate type", "handlerType");
            return new NMEventKey(name, ownerType, handlerType);
        }

        public virtual ElementBase ParentElement { get; protected set; }

        public void AddHandler(NMEventKey key, Delegate handler)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            if (handler == null)
                return;
            if (!key.HandlerType.IsInstanceOfType(handler))
                throw new ArgumentException(string.Format("handler must be a {0}", key.HandlerType), "handler");

            if (_handlers == null)
                _handlers = new Dictionary<NMEventKey, Delegate>();
            Delegate existing;
            _handlers.TryGetValue(key, out existing);
            _handlers[key] = Delegate.Combine(existing, handler);
        }

        public void RemoveHandler(NMEventKey key, Delegate handler)
        {
            Delegate existing;
            if (key == null || handler == null || _handlers == null || !_handlers.TryGetValue(key, out existing))
                return;
            existing = Delegate.Remove(existing, handler);
            if (existing == null)
                _handlers.Remove(key);
            else
                _handlers[key] = existing;
        }

        public void RaiseEvent(NMEventKey key, NMEventArg args)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            if (args == null)
                throw new ArgumentNullException("args");

            args.Source = this;
            for (ElementBase element = this; element != null; element = element.ParentElement)
            {
                Delegate handler;
                if (element._handlers != null && element._handlers.TryGetValue(key, out handler))
                {
                    args.Target = element;
                    try
                    {
                        handler.DynamicInvoke(element, args);
                    }
                    catch (TargetInvocationException ex)
                    {
                        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    }
                }
            }
        }
    }
}
