namespace Valsaria.Resources
{
    /// <summary>
    /// Keys of the Strings tables.
    /// </summary>
    public static class LanguageKeys
    {
        public const string CloseKey = "Close";
        public const string ErrorKey = "Error";
    }
}
