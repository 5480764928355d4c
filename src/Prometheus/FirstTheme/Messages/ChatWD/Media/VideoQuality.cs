namespace Prometheus.FirstTheme.Messages.ChatWD.Media
{
    /// <summary>
    /// Separate from the Valsaria.Services.Media.Core enum of the same name, so convert by name or
    /// by value.
    /// </summary>
    public enum VideoQuality
    {
        Low,
        Medium,
        High
    }
}
