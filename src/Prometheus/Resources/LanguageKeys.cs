namespace Prometheus.Resources
{
    /// <summary>
    /// Keys of the Strings tables.
    /// </summary>
    public static class LanguageKeys
    {
        public const string SuccessKey = "Success";
        public const string NoresultKey = "Noresult";
    }
}
