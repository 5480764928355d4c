namespace Prometheus.Core.Social.Facebook
{
    /// <summary>
    /// Login service for facebook
    /// </summary>
    public interface IFacebookLoginService
    {
        /// <summary>
        /// The only operation offered, spelled Logout here, while ILoginService uses LogOut.
        /// </summary>
        void Logout();
    }
}
