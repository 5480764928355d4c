/*
 * Holds an invite service that captures the main activity when constructed, and a Facebook
 * callback that ignores success and cancel and shows a long toast with the localized FBError text
 * on error.
 */
using Android.App;
using Android.Widget;
using Xamarin.Facebook;
using Valsaria.Resources;
using Valsaria.Services.Social.Facebook;

namespace Prometheus.Droid.Services.Social.Facebook
{
    public class InviteService : IInviteService
    {
        #region  Attributes

        Android.App.Activity _activity;

        #endregion

        #region Constructors

        public InviteService()
        {
            // The activity is read once here, so the field keeps whatever MainActivity.Instance
            // held at construction time.
            _activity = MainActivity.Instance;
        }

        #endregion

        #region Public methods

        public void SendInvite(string appLinkUrl, string previewImageUrl = null)
        {
        }

        #endregion
    }

    public class MyCallback : Java.Lang.Object, IFacebookCallback
    {
        public void OnCancel()
        {

        }

        public void OnError(FacebookException error)
        {
            Toast toast = Toast.MakeText(MainActivity.Instance, Strings.Get("FBError"), ToastLength.Long);
            toast.Show();
        }

        public void OnSuccess(Java.Lang.Object p0)
        {

        }


    }
}
