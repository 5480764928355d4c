namespace Valsaria.Utils
{
    /// <summary>
    /// Key/value store behind UserPreferences, provided by the host through DependencyService or
    /// UserPreferences.InitISettings.
    /// </summary>
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue = default(T));

        bool AddOrUpdateValue<T>(string key, T value);

        void Remove(string key);

        void Clear();
    }
}
