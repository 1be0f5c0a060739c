namespace MineTro.Utils
{
    public interface IValueProvider<T>
    {
        T Value { get; }
    }
}
