/*
 * Declares Getter<T>, a parameterless delegate that returns a T.
 */
namespace MineTro.Data.Utils
{
    public delegate T Getter<T>();
}
