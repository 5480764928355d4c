// Stand-in of Xamarin.Facebook.Android (the Facebook SDK binding, not served here): only the members the head calls. Facebook cannot be reached from here: a sign-in answers "not signed in" (the callback's OnCancel), a Graph request answers with an error, app events go nowhere.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Org.Json;
using AButton = Android.Widget.Button;

namespace Xamarin.Facebook
{
	public interface ICallbackManager
	{
		bool OnActivityResult(int requestCode, int resultCode, Intent data);
	}

	public static class CallbackManagerFactory
	{
		public static ICallbackManager Create() => new CallbackManager();

		sealed class CallbackManager : Java.Lang.Object, ICallbackManager
		{
			// No Facebook screen is ever started, so no activity result is Facebook's.
			public bool OnActivityResult(int requestCode, int resultCode, Intent data) => false;
		}
	}

	public interface IFacebookCallback
	{
		void OnCancel();
		void OnError(FacebookException error);
		void OnSuccess(Java.Lang.Object result);
	}

	public class FacebookException : Java.Lang.RuntimeException
	{
		public FacebookException(string message) : base(message) { }
	}

	public sealed class AccessToken : Java.Lang.Object
	{
		AccessToken() { }
		/// <summary>
		/// No token is ever made here: the only constructor is private, so Token and UserId are
		/// never set.
		/// </summary>
		public string Token { get; }
		public string UserId { get; }
	}

	public sealed class HttpMethod : Java.Lang.Object
	{
		HttpMethod() { }
		public static HttpMethod Get { get; } = new HttpMethod();
	}

	public sealed class FacebookRequestError : Java.Lang.Object
	{
		internal FacebookRequestError(string errorMessage) { ErrorMessage = errorMessage; }
		public string ErrorMessage { get; }
	}

	public class GraphResponse : Java.Lang.Object
	{
		internal GraphResponse(FacebookRequestError error) { Error = error; }
		public FacebookRequestError Error { get; }
		/// <summary>
		/// Always null here, since no response carries data; the SDK fills it on a successful
		/// request.
		/// </summary>
		public JSONObject JSONObject { get; }
	}

	public class GraphRequest : Java.Lang.Object
	{
		public interface ICallback
		{
			void OnCompleted(GraphResponse response);
		}

		readonly ICallback callback;

		/// <summary>
		/// The token, path, parameters and method are ignored; only the callback is kept.
		/// </summary>
		public GraphRequest(AccessToken accessToken, string graphPath, Bundle parameters, HttpMethod httpMethod, ICallback callback)
		{
			this.callback = callback;
		}

		public void ExecuteAsync() =>
			new Handler(Looper.MainLooper).Post(() => callback?.OnCompleted(new GraphResponse(new FacebookRequestError("The Facebook Graph API is not available"))));
	}
}

namespace Xamarin.Facebook.Login
{
	public sealed class LoginBehavior : Java.Lang.Object
	{
		LoginBehavior() { }
		public static LoginBehavior NativeWithFallback { get; } = new LoginBehavior();
	}

	public sealed class LoginResult : Java.Lang.Object
	{
		LoginResult() { }
		public AccessToken AccessToken { get; }
	}

	public class LoginManager : Java.Lang.Object
	{
		readonly Dictionary<ICallbackManager, IFacebookCallback> callbacks = new Dictionary<ICallbackManager, IFacebookCallback>();

		LoginManager() { }

		public static LoginManager Instance { get; } = new LoginManager();

		public virtual void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback) => callbacks[callbackManager] = callback;

		public virtual void UnregisterCallback(ICallbackManager callbackManager) => callbacks.Remove(callbackManager);

		/// <summary>
		/// Does nothing here; the SDK clears the current access token on sign-out.
		/// </summary>
		public virtual void LogOut() { }

		// Nobody can sign in: every registered callback hears OnCancel, later, on the main thread, as from the SDK.
		public virtual void LogInWithReadPermissions(Activity activity, ICollection<string> permissions)
		{
			var pending = new List<IFacebookCallback>(callbacks.Values);
			new Handler(Looper.MainLooper).Post(() => pending.ForEach(callback => callback.OnCancel()));
		}
	}
}

namespace Xamarin.Facebook.Login.Widget
{
	// Its sign-in is the LoginManager's, so it answers OnCancel too.
	public class LoginButton : AButton
	{
		public LoginButton(Context context) : base(context) { }

		public LoginBehavior LoginBehavior { get; set; }

		/// <summary>
		/// The permissions are dropped here; the SDK's button asks for them at sign-in.
		/// </summary>
		public void SetPermissions(params string[] permissions) { }

		public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback) => LoginManager.Instance.RegisterCallback(callbackManager, callback);

		public void UnregisterCallback(ICallbackManager callbackManager) => LoginManager.Instance.UnregisterCallback(callbackManager);
	}
}

namespace Xamarin.Facebook.AppEvents
{
	public class AppEventsLogger : Java.Lang.Object
	{
		AppEventsLogger() { }

		public static AppEventsLogger NewLogger(Context context) => new AppEventsLogger();

		public void LogEvent(string eventName, Bundle parameters) { }
	}

	public static class AppEventsConstants
	{
		public const string EventNameAchievedLevel = "fb_mobile_level_achieved";
		public const string EventNameAddedPaymentInfo = "fb_mobile_add_payment_info";
		public const string EventNameAddedToCart = "fb_mobile_add_to_cart";
		public const string EventNameAddedToWishlist = "fb_mobile_add_to_wishlist";
		public const string EventNameCompletedRegistration = "fb_mobile_complete_registration";
		public const string EventNameCompletedTutorial = "fb_mobile_tutorial_completion";
		public const string EventNameInitiatedCheckout = "fb_mobile_initiated_checkout";
		public const string EventNamePurchased = "fb_mobile_purchase";
		public const string EventNameRated = "fb_mobile_rate";
		public const string EventNameSearched = "fb_mobile_search";
		public const string EventNameSpentCredits = "fb_mobile_spent_credits";
		public const string EventNameUnlockedAchievement = "fb_mobile_achievement_unlocked";
		public const string EventNameViewedContent = "fb_mobile_content_view";
	}
}

namespace Xamarin.Facebook.Share
{
	// The head only imports this namespace.
	public interface ISharer { }
}

namespace Xamarin.Facebook.Share.Model
{
	public sealed class ShareLinkContent : Java.Lang.Object
	{
		public sealed class Builder : Java.Lang.Object
		{
			Android.Net.Uri contentUrl;

			public Builder SetContentUrl(Android.Net.Uri contentUrl)
			{
				this.contentUrl = contentUrl;
				return this;
			}

			public ShareLinkContent Build() => new ShareLinkContent { ContentUrl = contentUrl };
		}

		ShareLinkContent() { }

		public Android.Net.Uri ContentUrl { get; private set; }
	}
}
