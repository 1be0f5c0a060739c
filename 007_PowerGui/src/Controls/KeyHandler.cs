using System.Collections.Generic;
using System.Windows.Forms;

namespace PowerGui.Controls {
    public class KeyHandler<T> {
        private T view;
        private Dictionary<Keys, KeyAction<T>> actions;

        public KeyHandler( T view) {
            this.view= view;
            this.actions= new Dictionary<Keys, KeyAction<T>>();
        }

        /// <summary>
        /// Associates a key to a function, passing this class instance as an argument
        /// If this KeyHandler is a field of class SampleView
        /// ARea.keyHandler[ Keys.Z ]= delegate( ARea r, Keys k) { r.Something()); return true;}
        ///You have to check/manage modifier keys, default: they are ignored.
        /// Setting a null function unregistered the function associated to the key, if any.
        /// </summary>
        public virtual KeyAction<T> this[Keys k] {
            get { 
                // A missing key yields null instead of the dictionary's KeyNotFoundException.
                if( actions.ContainsKey( k))
                    return actions[k];
                else
                    return null;
            }
            set {
                // Assigning null removes the mapping instead of storing it, so a stored action is
                // never null.
                if( value == null) {
                    if( actions.ContainsKey(k))
                        actions.Remove( k);
                } else
                    actions[k]= value;
            }
        }

        /// <summary>
        /// Returns the collection of keys that have functions associated.
        /// </summary>
        public Dictionary<Keys, KeyAction<T>>.KeyCollection Keys {
            get { return this.actions.Keys; }
        }
        /// <summary>
        /// GetEnumerator of the inner dictionary
        /// </summary>
        public Dictionary<Keys, KeyAction<T>>.Enumerator GetEnumerator() { 
            return this.actions.GetEnumerator();
        }
        /// <summary>
        /// Remove the association on a specified keys.
        /// </summary>
        /// <param name="k"></param>
        public void Remove(Keys k) { this[k]= null; }
        /// <summary>
        /// Returns the number of associations
        /// </summary>
        public int Count {
            get { return actions.Count; }
        }
        /// <summary>
        /// The instance that registered the different actions.
        /// It's passed as an argument when any function is invoked.
        /// </summary>
        public T View {
            get { return this.view; }
        }

        /// <summary>
        /// Clears all the associations.
        /// </summary>
        internal void Clear() { actions.Clear(); }

        /// <summary>
        /// Called at input generation.
        /// </summary>
        /// <param name="key"></param>
        protected internal virtual bool Dispatch( Keys key ) { 
            // The lookup uses the full Keys value, modifiers included, so Ctrl+Z matches only an
            // entry stored under exactly Keys.Z | Keys.Control. Returning false means no action
            // claimed the key.
            if( actions.ContainsKey( key ))
                return actions[key]( view, key);
            return false;
        }
    }
}
