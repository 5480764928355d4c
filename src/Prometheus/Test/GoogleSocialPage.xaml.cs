/*
 * Google version of the social test page: it resolves login and share services from
 * DependencyService and keeps the login button label in step with the LoggedIn and LoggedOut
 * events. Button clicks are routed to the services, and a service that resolved to null is
 * skipped.
 */
using System;
using Valsaria.EventsArgs;
using Valsaria.Services.Social;
using Valsaria.Services.Social.Google;
using Xamarin.Forms;

namespace Prometheus.Test
{
    public partial class GoogleSocialPage : ContentPage
    {
        private ILoginService _googleLoginService;
        private IShareService _googleShareService;

        public GoogleSocialPage()
        {
            InitializeComponent();

            _googleLoginService = DependencyService.Get<ILoginService>();
            _googleShareService = DependencyService.Get<IShareService>();

            if (_googleLoginService != null)
            {
                // The handler ignores the event arguments and only sets the label text.
                _googleLoginService.LoggedIn += (object sender, LogInEventArgs args) =>
                {
                    LoginButton.Text = "Disconnetti da Google";
                };
                _googleLoginService.LoggedOut += (object sender, EventArgs args) =>
                {
                    LoginButton.Text = "Accedi con Google";
                };
            }
        }

        private void SignInButtonClicked(object sender, EventArgs e)
        {
            if (_googleLoginService != null)
            {
                // Logs out when IsLogged is true and logs in otherwise, so the same button both
                // connects and disconnects.
                if(_googleLoginService.IsLogged)
                    _googleLoginService.LogOut();
                else 
                    _googleLoginService.LogIn(); 
            }
        }

        private void ShareButtonClicked(object sender, EventArgs e)
        {
            if (_googleShareService != null)
            {
                // This share call takes only the link, unlike the three-argument Facebook call.
                _googleShareService.ShareContent("http://www.company.example/");
            }
        }
    }
}
