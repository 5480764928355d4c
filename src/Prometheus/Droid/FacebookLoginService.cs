using Prometheus.Core.Social.Facebook;
using Xamarin.Facebook.Login;

namespace Prometheus.Droid
{
    public class FacebookLoginService : IFacebookLoginService
    {
        /// <summary>
        /// Clears the session held by the shared LoginManager.
        /// </summary>
        public void Logout()
        {
            LoginManager.Instance.LogOut();
        }
    }
}
