/*
 * Contract for reading and writing typed style values by string key.
 */
namespace MineTro.Data.Styles
{
    public interface IStyleDataProvider
    {
        T GetValue<T>(string key, object defaultValue);
        T GetValue<T>(string key);

        void SetValue<T>(string key, T value);
    }
}
