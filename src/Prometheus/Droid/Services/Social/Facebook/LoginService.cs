/*
 * Drives Facebook login through the SDK and turns its callbacks into .NET events. LogIn first logs
 * out, then asks for public_profile and email; the main activity's ActivityResult event feeds the
 * result to the callback manager, which calls OnSuccess, OnCancel or OnError. OnSuccess starts an
 * asynchronous Graph request for the user's profile, and OnCompleted builds a UserFB from the JSON
 * and raises LoggedIn, or raises Failed. The login manager and the activity hook are static and
 * set up once, by the first instance constructed.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Prometheus.Core;
using Prometheus.Core.EventsArgs;
using Prometheus.Core.Social;
using Prometheus.Core.Social.Facebook;
using Org.Json;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Valsaria.Entities;
using Valsaria.UI;
using System;
using Valsaria.Utils;
using Valsaria.Droid.Events;
using Prometheus.Core.Entities;

namespace Prometheus.Droid.Services.Social.Facebook
{
    public class LoginService : Java.Lang.Object, IFacebookCallback, GraphRequest.ICallback, Core.Social.ILoginService, Core.Social.Facebook.ILoginService
    {
        #region  Attributes

        /// <summary>
        /// Becomes true only after a profile response is parsed, and false again on LogOut.
        /// </summary>
        bool _isLogged;

        static MainActivity _baseActivity;
        static LoginManager _loginManager;
        ICallbackManager _callbackManager;
        
        public bool IsLogged { get { return _isLogged; } }

        public bool LoggedInAttacched { get; set; }
        public bool LoggedOutAttacched { get; set; }
        public bool CancelledAttacched { get; set; }
        public bool FailedAttacched { get; set; }
        #endregion

        #region Events

        /// <summary>
        /// These are delegate properties, not events: assigning one replaces any earlier handler,
        /// and each is null-checked before it is invoked.
        /// </summary>
        public EventHandler<LogInEventArgs> LoggedIn { get; set; }
        public EventHandler LoggedOut { get; set; }
        public EventHandler Cancelled { get; set; }
        public EventHandler<Core.EventsArgs.ErrorEventArgs> Failed { get; set; }
        #endregion

        #region Constructors

        public LoginService()
        {
            _isLogged = false;

            // Only the first instance creates a callback manager and registers itself with the
            // shared login manager; later instances keep a null _callbackManager, and SDK results
            // go to the first instance's handlers.
            if (_loginManager == null)
            {
                _loginManager = LoginManager.Instance;

                _callbackManager = CallbackManagerFactory.Create();
                _loginManager.RegisterCallback(_callbackManager, this);
            }

            if (_baseActivity == null)
            {
                _baseActivity = MainActivity.Instance;

                // This forwarding is how the login activity's result reaches the callback manager
                // and then OnSuccess, OnCancel or OnError.
                _baseActivity.ActivityResult += (requestCode, resultCode, data) =>
                {
                    _callbackManager.OnActivityResult(requestCode, (int)resultCode, data);
                };
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// LogIn Facebook
        /// </summary>
        public void LogIn()
        {
            try
            {
                // Logging out first clears any earlier session and raises LoggedOut before every
                // login attempt.
                LogOut();

                _loginManager.LogInWithReadPermissions(MainActivity.Instance, new[] { "public_profile", "email"});
            }
            catch
            {
                // Only an exception thrown while starting the login lands here; the login outcome
                // itself arrives later through the callbacks.
                if(Failed != null)
                {
                    Failed(this, new Core.EventsArgs.ErrorEventArgs { Error = new InvalidOperationException("Failed") });
                }
            }
        }

        /// <summary>
        /// LogOut Facebook
        /// </summary>
        public void LogOut()
        {
            _loginManager.LogOut();
            _isLogged = false;

            if (LoggedOut != null)
            {
                LoggedOut(this, new EventArgs());
            }
        }

        public void OnSuccess(Java.Lang.Object args)
        {
            if (args is LoginResult)
            {
                Bundle parameters = new Bundle();
                AccessToken accessToken = ((LoginResult)args).AccessToken;

                // The fields string selects the profile data OnCompleted reads, asking for the
                // picture 512 pixels wide.
                parameters.PutString("fields", "id,token_for_business,email,first_name,gender,last_name,link,picture.width(512)");
                // The request runs asynchronously with this object as its callback, so the flow
                // continues in OnCompleted.
                new GraphRequest(accessToken, String.Format("/{0}", accessToken.UserId), parameters, Xamarin.Facebook.HttpMethod.Get, this).ExecuteAsync();
            }
            else
            {
                if(Failed != null)
                {
                    Failed(this, new Core.EventsArgs.ErrorEventArgs { Error = new InvalidCastException() });
                }
            }
        }

        public void OnCompleted(GraphResponse graphResponse)
        {
            // A Graph error raises Failed with the SDK's error message, and LoggedIn is not
            // raised.
            if (graphResponse.Error == null)
			{
                JSONObject graphResponseJson = graphResponse.JSONObject;

				try
                {
                    UserFB user = new UserFB();

					// Each field is copied only when present, so a missing key leaves that UserFB
					// property at its default.
					if (graphResponseJson.Has("id"))
					{
						user.Id = graphResponseJson.GetString("id");
					}
					if (graphResponseJson.Has("token_for_business"))
					{
						user.token_for_business = graphResponseJson.GetString("token_for_business");
					}
					if (graphResponseJson.Has("email"))
					{
						user.Email = graphResponseJson.GetString("email");
					}
					if (graphResponseJson.Has("first_name"))
					{
						user.FirstName = graphResponseJson.GetString("first_name");
					}

                    string genderString = "";
					if (graphResponseJson.Has("gender"))
					{
						genderString = graphResponseJson.GetString("gender");
					}

					// Only exact "male" and "female" map to those values; anything else, including
					// an absent field (empty string), becomes Other.
					if(genderString == "male")
					{
						user.Gender = Gender.Male;
					}
					else if(genderString == "female")
					{
						user.Gender = Gender.Female;
					}
					else
					{
						user.Gender = Gender.Other;
					}

                    // Failures here are swallowed so login still succeeds with what was read; a
                    // malformed link, for example, throws before the picture is read, leaving
                    // ProfileUri and ImageUri unset.
                    try
                    {
						if (graphResponseJson.Has("last_name"))
						{
							user.LastName = graphResponseJson.GetString("last_name");
						}
                        if (graphResponseJson.Has("link"))
                        {
                            user.ProfileUri = new Uri(graphResponseJson.GetString("link"));
                        }
						if (graphResponseJson.Has("picture") && graphResponseJson.GetJSONObject("picture").Has("data")
											 && graphResponseJson.GetJSONObject("picture").GetJSONObject("data").Has("url"))
						{
							var imageUrl = graphResponseJson.GetJSONObject("picture").GetJSONObject("data")
												   .GetString("url");
							user.ImageUri = new Uri(imageUrl);
						}
                    }
                    catch
                    {
                    }

                    // A JSONException in the fields above skips this and raises Failed instead.
                    _isLogged = true;

					if (LoggedIn != null)
					{
						LoggedIn(this, new LogInEventArgs { User = user });
					}

				}
				catch (JSONException ex)
				{
					if(Failed != null)
					{
                        Failed(this, new Core.EventsArgs.ErrorEventArgs { Error = ex });
					}
				}
			}
			else
			{
				if(Failed != null)
				{
                    Failed(this, new Core.EventsArgs.ErrorEventArgs { Error = new InvalidOperationException(graphResponse.Error.ErrorMessage) });
				}
			}
        }

		public void OnCancel()
		{
			if(Cancelled != null)
			{
                Cancelled(this, new EventArgs());
			}
		}

		/// <summary>
		/// The SDK's message is wrapped in an InvalidOperationException so Failed always carries a
		/// .NET exception.
		/// </summary>
		public void OnError(FacebookException ex)
		{
			if(Failed != null)
			{
                Failed(this, new Core.EventsArgs.ErrorEventArgs { Error = new InvalidOperationException(ex.Message) });
			}
		}

        #endregion
    }
}
