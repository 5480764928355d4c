/*
 * Prepares Facebook link sharing on Android. The constructor captures MainActivity.Instance, and
 * ShareContent parses contentUrl into an Android Uri, builds a ShareLinkContent around it and
 * creates a callback manager.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Facebook;
using Xamarin.Facebook.Share;
using Xamarin.Facebook.Share.Model;

namespace Prometheus.Droid.Services.Social.Facebook
{
    public class ShareService : Valsaria.Services.Social.Facebook.IShareService
    {
        private Android.App.Activity _activity;

        public ShareService ()
        {
            // The activity is read once here, so it is whichever instance MainActivity.Instance
            // held when the service was constructed.
            _activity = MainActivity.Instance;
        }

        public void ShareContent (string contentUrl, string Title = "", string Description = "")
        {
            Xamarin.Facebook.Share.Model.ShareLinkContent.Builder builder;

            builder = new Xamarin.Facebook.Share.Model.ShareLinkContent.Builder();

            builder.SetContentUrl (Android.Net.Uri.Parse (contentUrl));

            Xamarin.Facebook.Share.Model.ShareLinkContent content = builder.Build ();

            Xamarin.Facebook.ICallbackManager callmanager = Xamarin.Facebook.CallbackManagerFactory.Create ();

        }
    }
}
