namespace Valsaria.Utils
{
    public interface IRefreshContentManager
    {
        /// <summary>
        /// Reloads the application's data after a configuration change.
        /// </summary>
        void RefreshData();
    }
}
