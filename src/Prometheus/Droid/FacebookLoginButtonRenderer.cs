using System;
using Android.Content;
using Prometheus.Core.Social.Facebook;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Xamarin.Facebook.Login.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Prometheus.Droid
{
	/// <summary>
	/// Facebook login button renderer.
	/// </summary>
	public class FacebookLoginButtonRenderer : ViewRenderer
	{
		private Context ctx;
		private bool disposed = false;

		/// <summary>
		/// FacebookLoginButtonRenderer constructor 
		/// </summary>
		/// <param name="ctx">Context</param>
		public FacebookLoginButtonRenderer(Context ctx) : base(ctx)
		{
			this.ctx = ctx;
		}

		/// <summary>
		/// Raises the element changed event. Here is where everything is set up
		/// </summary>
		/// <param name="e">Event.</param>
		protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<View> e)
		{
			// The native button is built only once; later element changes keep the existing
			// control.
			if (Control == null)
			{
				var fbButton = e.NewElement as FacebookLoginButton;
				var loginButton = new LoginButton(ctx);
				// Logs in through the installed Facebook app when present, otherwise through the
				// web dialog.
				loginButton.LoginBehavior = Xamarin.Facebook.Login.LoginBehavior.NativeWithFallback;
				// The element must be a FacebookLoginButton, because its Permissions are read
				// here.
				loginButton.SetPermissions(fbButton.Permissions);
				// Drops any earlier registration on the shared MainActivity.CallbackManager before
				// adding this one.
				loginButton.UnregisterCallback(MainActivity.CallbackManager);
				loginButton.RegisterCallback(MainActivity.CallbackManager, new MyFacebookCallback(this.Element as FacebookLoginButton));

				SetNativeControl(loginButton);
			}
		}

		/// <summary>
		/// Private class used to handle native facebook events
		/// </summary>
		private class MyFacebookCallback : Java.Lang.Object, IFacebookCallback
		{
			private FacebookLoginButton view;

			public MyFacebookCallback(FacebookLoginButton view)
			{
				this.view = view;
			}

			public void OnCancel()
			{
                view.OnCancel?.Execute(null);
            }

			public void OnError(FacebookException fbException)
			{
				view.OnError?.Execute(fbException.Message);
			}

			public void OnSuccess(Java.Lang.Object result)
			{
				LoginResult loginResult = (LoginResult)result;

				// Only the access token string reaches the Forms side.
				view.OnSuccess?.Execute(loginResult.AccessToken.Token);
			}
		}
	}
}
