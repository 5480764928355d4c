namespace Prometheus.Core
{
    /// <summary>
    /// Values of Configs.CurrentTheme.
    /// </summary>
    public enum Themes
    {
        FIRST_THEME = 1
    }
}
