namespace Prometheus
{
    /// <summary>
    /// Asks the platform for the runtime permissions the app needs.
    /// </summary>
    public interface IPermissionRequester
    {
        void RequestPermission();
    }
}
