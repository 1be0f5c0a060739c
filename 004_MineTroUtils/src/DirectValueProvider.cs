/*
 * Implements IValueProvider by returning the value passed to the constructor; no member replaces
 * it.
 */
namespace MineTro.Utils
{
    public class DirectValueProvider<T> : IValueProvider<T>
    {

        private T _value;

        public DirectValueProvider(T value) {
            _value = value;
        }

        #region IValueProvider<T> Members

        public T Value
        {
            get { return _value; }
        }

        #endregion
    }
}
