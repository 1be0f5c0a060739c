/*
 * Builds the single T instance once, in the static constructor, by reflection calling T's
 * non-public parameterless constructor.
 */
namespace MineTro.Utils
{
	public static class Singleton<T> where T : class
	{
		public static readonly T Instance;

		static Singleton()
		{
			Instance = typeof(T).InvokeMember(
				typeof(T).Name,
				System.Reflection.BindingFlags.Instance
				| System.Reflection.BindingFlags.NonPublic
				| System.Reflection.BindingFlags.CreateInstance,
				null, null, null) as T;
		}
	}
}
