/*
 * Builds the login form in code and turns each user action into an event. The sign-in itself is
 * left to the subscriber, which reads Username and Password. Pressing Return in the password field
 * counts as pressing Login. The IPopup members let the same page be shown as a popup that displays
 * its Content. The Facebook button appears only when the current activity enables it; it takes an
 * ILoginService from DependencyService, keeps it for later taps, and forwards the service's
 * logged-in callback as LogInFacebook.
 */
using System;
using Prometheus.Core.EventsArgs;
using Prometheus.Core.Social;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using Strings = Prometheus.FirstTheme.Resources.Strings;

namespace Prometheus.FirstTheme.Activity
{
    /// <summary>
    /// Login form; shown as a page or, through IPopup, as a popup.
    /// </summary>
    public class LoginPage : BaseContentPage, IPopup
    {
        public event EventHandler LoginButtonPressed;
        public event EventHandler RegistrationButtonPressed;
        public event EventHandler ResetPswPressed;
        public event EventHandler<LogInEventArgs> LogInFacebook;
        public event EventHandler<LogInEventArgs> LogInGoogle;
        public event EventHandler<LogInEventArgs> LogInApple;

        readonly Entry usernameEntry;
        readonly Entry passwordEntry;
        /// <summary>
        /// Created on the first social tap and reused after that, so repeated taps go through the
        /// same service.
        /// </summary>
        ILoginService _facebookLoginService;

        public string Username
        {
            get { return usernameEntry.Text; }
            set { usernameEntry.Text = value; }
        }

        public string Password
        {
            get { return passwordEntry.Text; }
            set { passwordEntry.Text = value; }
        }

        public int Priority { get; set; }
        public bool isBlocking { get; set; }
        /// <summary>
        /// The popup shows the page's own Content.
        /// </summary>
        View IPopup.Content => Content;
        public EventHandler OnDismiss { get; set; }
        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        public string UUID { get; set; } = "";
        public bool SkipPopUpShowingRestrictions { get; set; }

        public LoginPage(string title)
        {
            Title = title;
            var mainColor = Configs.MainColors[0];

            usernameEntry = new Entry { Placeholder = Strings.Get("EmailAddressFieldLabel"), Keyboard = Keyboard.Email };
            passwordEntry = new Entry { Placeholder = Strings.Get("PasswordFieldLabel"), IsPassword = true };
            // Finishing the password entry raises the same event as the Login button.
            passwordEntry.Completed += (sender, e) => LoginButtonPressed?.Invoke(this, e);

            var loginButton = new RoundButton { Text = "Login", MainColor = mainColor };
            loginButton.Clicked += (sender, e) => LoginButtonPressed?.Invoke(this, e);

            var resetButton = new Xamarin.Forms.Button { Text = Strings.Get("PasswordForgot"), BackgroundColor = Color.Transparent, TextColor = mainColor };
            resetButton.Clicked += (sender, e) => ResetPswPressed?.Invoke(this, e);

            var signUpButton = new RoundButton { Text = Strings.Get("SignUpText"), MainColor = mainColor };
            signUpButton.Clicked += (sender, e) => RegistrationButtonPressed?.Invoke(this, e);

            var stack = new StackLayout { Padding = 20, Spacing = 15 };
            // The heading label is added only for a non-blank title; the page Title is set in
            // every case.
            if (!string.IsNullOrWhiteSpace(title))
                stack.Children.Add(new Label { Text = title, FontSize = 20, HorizontalTextAlignment = TextAlignment.Center });
            stack.Children.Add(usernameEntry);
            stack.Children.Add(passwordEntry);
            stack.Children.Add(loginButton);
            stack.Children.Add(new Label { Text = Strings.Get("PasswordForgotMessage"), HorizontalTextAlignment = TextAlignment.Center });
            stack.Children.Add(resetButton);
            stack.Children.Add(new Label { Text = Strings.Get("SignUpMessage"), HorizontalTextAlignment = TextAlignment.Center });
            stack.Children.Add(signUpButton);

            // Social sign-in goes through the platform login service; its user is handed on.
            var activity = Configs.CurrentActivity;
            // With no current activity, or one without Facebook login, no social button is added.
            if (activity != null && activity.HasFacebookLogin)
            {
                var facebookButton = new RoundButton { Text = Strings.Get("FacebookButton"), MainColor = Color.FromHex("#3b5998") };
                // The inner handler re-raises with this page as sender, so the service's own
                // sender is not passed on.
                facebookButton.Clicked += (sender, e) => SocialLogIn((s, args) => LogInFacebook?.Invoke(this, args));
                stack.Children.Add(facebookButton);
            }

            InnerContent = stack;
        }

        void SocialLogIn(EventHandler<LogInEventArgs> loggedIn)
        {
            if (_facebookLoginService == null)
                _facebookLoginService = DependencyService.Get<ILoginService>(DependencyFetchTarget.NewInstance);
            // If no implementation is registered, the tap does nothing.
            if (_facebookLoginService == null)
                return;
            // The flag and the callback are set before LogIn starts, so a result that arrives
            // during LogIn already finds them.
            _facebookLoginService.LoggedInAttacched = true;
            _facebookLoginService.LoggedIn = loggedIn;
            _facebookLoginService.LogIn();
        }
    }
}
