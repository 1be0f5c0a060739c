using System;
using MineTro.Utils;


namespace MineTro.Data
{
    /// <summary>
    /// Holds a value that follows a parent through a callback until it is set explicitly. Every
    /// change is recorded for undo.
    /// </summary>
    public class InheritedObject<T>
    {
        public delegate T GetInheritedValueCallback();
        public delegate void ValidateValueCallback(T oldValue, T newValue);

        private IUndoSource _undoManagerProvider;
        private string _friendlyObjectName;
        private T _value;
        private GetInheritedValueCallback _getInheritedValue;
        private ValidateValueCallback _validateValue;


        /// <summary>
        /// Initializes a new instance of the <see cref="InheritedObject"/> class.
        /// </summary>
        /// <param name="internalStartingValue">The internal starting value.</param>
        /// <param name="target">The undo source.</param>
        /// <param name="getValueCallback">The get value callback.</param>
        /// <param name="friendlyObjectName">The friendly name of the object.</param>
        public InheritedObject(T internalStartingValue, IUndoSource target, GetInheritedValueCallback getValueCallback, string friendlyObjectName)
            : this(internalStartingValue, target, getValueCallback, null, friendlyObjectName)
        {
        }


        /// <summary>
        /// Starts out inheriting, so a new object reports the callback's value rather than the
        /// starting value.
        /// </summary>
        private bool _inherits = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="InheritedObject"/> class.
        /// </summary>
        /// <param name="internalStartingValue">The internal starting value.</param>
        /// <param name="target">The undo source.</param>
        /// <param name="getValueCallback">The get value callback.</param>
        /// <param name="validateValueCallback">The validate value callback.</param>
        /// <param name="friendlyObjectName">The friendly name of the object.</param>
        public InheritedObject(T internalStartingValue, IUndoSource target, GetInheritedValueCallback getValueCallback, ValidateValueCallback validateValueCallback, string friendlyObjectName)
        {
            _value = internalStartingValue;
            if (getValueCallback == null)
            {
                throw new ArgumentNullException("getValueCallback");
            }

            _getInheritedValue = getValueCallback;
            _validateValue = validateValueCallback;
            _undoManagerProvider = target;
            _friendlyObjectName = friendlyObjectName;
        }


        /// <summary>
        /// Gets the internal value.
        /// </summary>
        /// <value>The internal value.</value>
        public T InternalValue
        {
            // Returns the stored value whether or not the object inherits.
            get { return _value; }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public T Value
        {
            get
            {
                // The callback is used only when it is bound to an instance. A callback with a
                // null Target, such as a static method, is never called, and the stored value is
                // returned.
                if (Inherits && _getInheritedValue.Target != null)
                {
                    try
                    {

                        return _getInheritedValue();
                    }
                    catch (NullReferenceException)
                    {

                    } //condition in case target is no longer available and event was not removed 

                }

                return _value;
            }
            set
            {
                // The validator sees the current effective value, which may be inherited. It may
                // throw to reject the change before anything is recorded.
                if (_validateValue != null)
                {
                    _validateValue(Value, value);
                }

                // One undo group covers both ending inheritance and the new value, so a single
                // undo restores both.
                using (UndoManager.BeginGroup(_undoManagerProvider, string.Format(MsgStr.ChangeX, _friendlyObjectName)))
                {

                    OnObjectChanging();

                    // Setting a value always ends inheritance and is recorded even when the value
                    // is unchanged.
                    Inherits = false;
                    T oldValue = _value;

                    // Undo runs back through this setter, so undoing records the inverse change as
                    // well.
                    UndoManager.Add(_undoManagerProvider, new SimpleAction(delegate() { Value = oldValue; }));

                    _value = value;
                    OnObjectChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="InheritedObject"/> inherits some value from a parent.
        /// </summary>
        /// <value><c>true</c> if inherits; otherwise, <c>false</c>.</value>
        public bool Inherits
        {
            get
            {
                return _inherits;
            }
            set
            {
                // Only an actual change is recorded and raises events.
                if (_inherits != value)
                {
                    using (UndoManager.BeginGroup(_undoManagerProvider, string.Format(MsgStr.ChangeInheritsX, _friendlyObjectName)))
                    {
                        OnObjectChanging();

                        bool oldValue = _inherits;

                        UndoManager.Add(_undoManagerProvider, new SimpleAction(delegate() { Inherits = oldValue; }));

                        _inherits = value;

                        // InheritsChanged fires before ObjectChanged, and both fire inside the
                        // undo group.
                        OnInheritsChanged();


                        OnObjectChanged();

                    }

                }
            }
        }



        public event EventHandler ObjectChanging;

        protected virtual void OnObjectChanging()
        {
            if (ObjectChanging != null)
            {
                ObjectChanging(this, EventArgs.Empty);
            }
        }

        public event EventHandler ObjectChanged;
        protected virtual void OnObjectChanged()
        {
            if (ObjectChanged != null)
            {
                ObjectChanged(this, EventArgs.Empty);
            }
        }


        public event EventHandler<GenericEventArgs<bool>> InheritsChanged;

        protected virtual void OnInheritsChanged()
        {
            if (InheritsChanged != null)
            {
                InheritsChanged(this, new GenericEventArgs<bool>(Inherits));
            }
        }

    }
}
