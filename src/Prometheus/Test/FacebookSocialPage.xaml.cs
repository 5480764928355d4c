/*
 * Test page that resolves Facebook login, share and invite services through Xamarin.Forms
 * DependencyService and connects three buttons to them. The constructor subscribes to the login
 * events so the login button label follows the session state. Each click handler does nothing when
 * its service could not be resolved.
 */
using System;
using Valsaria.EventsArgs;
using Valsaria.Services.Social;
using Valsaria.Services.Social.Facebook;
using Xamarin.Forms;

namespace Prometheus.Test
{
    public partial class FacebookSocialPage : ContentPage
    {
        private ILoginService _facebookLoginService;
        private IShareService _facebookShareService;
        private IInviteService _facebookInviteService;

        public FacebookSocialPage()
        {
            InitializeComponent();

            // DependencyService.Get returns null when no implementation is registered for the
            // interface, so any of these fields may be null and every use below checks for that
            // first.
            _facebookLoginService = DependencyService.Get<ILoginService>();
            _facebookShareService = DependencyService.Get<IShareService>();
            _facebookInviteService = DependencyService.Get<IInviteService>();

            if (_facebookLoginService != null)
            {
                // The label changes only when the service raises these events, not on the click
                // itself, so the text updates once the service reports the result.
                _facebookLoginService.LoggedIn += (object sender, LogInEventArgs args) =>
                {
                    LoginButton.Text = "Disconnetti da Facebook";
                };
                _facebookLoginService.LoggedOut += (object sender, EventArgs args) =>
                {
                    LoginButton.Text = "Accedi con Facebook";
                };
            }
        }

        private void SignInButtonClicked(object sender, EventArgs e)
        {
            if (_facebookLoginService != null)
            {
                // IsLogged drives the toggle: an active session is ended, otherwise a login is
                // started, and the matching event then updates the label.
                if(_facebookLoginService.IsLogged)
                    _facebookLoginService.LogOut();
                else 
                    _facebookLoginService.LogIn(); 
            }
        }

        private void ShareButtonClicked(object sender, EventArgs e)
        {
            if (_facebookShareService != null)
            {
                // Shares a fixed link and passes empty strings for the two remaining arguments.
                _facebookShareService.ShareContent("http://www.company.example/", "", "");
            }
        }

        private void InviteButtonClicked(object sender, EventArgs e)
        {
            if (_facebookInviteService != null)
            {
                // Sends an invite with a fixed invite link as the first argument and an image
                // address as the second.
                _facebookInviteService.SendInvite("https://generic-app-dev.company.example/qr_redir.php?id=jam&invite=1234567890",
                                            "https://lh3.googleusercontent.com/CSGpgRck93o7zD_uPLersf9gINjxWmSrNCnwY_mbLFh0EE8Ho7snJCv7XBkvtUFpCw=w300-rw");
            }
        }
    }
}
