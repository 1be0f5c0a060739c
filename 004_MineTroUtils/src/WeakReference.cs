namespace MineTro.Utils
{
    /// <summary>
    /// A weak reference to an object of type T.
    /// </summary>
    public class WeakReference<T> : System.WeakReference where T : class
    {
        public WeakReference(T target)
            : base(target)
        {
        }

        /// <summary>
        /// The object, or null once it has been collected.
        /// </summary>
        public T TypedTarget
        {
            get { return (T)Target; }
        }
    }
}
