namespace Prometheus.FirstTheme.Messages.ChatWD.Media
{
    /// <summary>
    /// Separate from Valsaria.Services.Media.Core.CameraDevice. The members match, but the two
    /// enums do not convert implicitly.
    /// </summary>
    public enum CameraDevice
    {
        Rear,
        Front
    }
}
