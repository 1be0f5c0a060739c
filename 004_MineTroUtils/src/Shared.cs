namespace MineTro.Utils
{
    /// <summary>
    /// One shared instance of a type with a public parameterless constructor, made when Instance is
    /// first reached. (Singleton&lt;T&gt; does the same for non-public constructors.)
    /// </summary>
    public static class Shared<T> where T : class, new()
    {
        public static readonly T Instance = new T();
    }
}
