using System.Collections.Generic;
using Android.App;
using Android.Util;
using Firebase.Messaging;
using Valsaria.Services;
using Valsaria.Utils;

namespace Prometheus.Droid.Services.Fcm
{
    /// <summary>
    /// Service to receive push notifications
    /// </summary>
    [global::Android.App.Service(Exported = false), global::Android.App.IntentFilter(new[] {"com.google.firebase.MESSAGING_EVENT" })]
    [global::Android.App.IntentFilter(new[] {"com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        private const string TAG = "MyFirebaseMsgService";

        // This runs whenever the token changes, so the stored and announced token stays current.
        public override void OnNewToken(string refreshedToken)
        {
            base.OnNewToken(refreshedToken);
            Log.Debug(TAG, "Refreshed token: " + refreshedToken);

            SendRegistrationToServer(refreshedToken);
        }

        // The token is saved under "registration_id" before the helper is notified, so that key
        // already holds the new token when the helper runs.
        void SendRegistrationToServer(string token)
        {
            // We save token
            UserPreferences.Save("registration_id", token);

            // Notify that a new token has been received
            global::Prometheus.Helpers.PushRemoteHelper.onTokenRegistered(token);
        }

        /// <summary>
        /// Called when a remote notification is received by the app. The data is passed on to the application.
        /// </summary>
        /// <param name="message">Message.</param>
        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                // The application status is captured before the data is handed on.
                Prometheus.AppStatusWhenPush = Prometheus.CurrentApplicationStatus;
                var notification = new Dictionary<string, string>();

                // Only the data payload is copied; a message without data yields an empty
                // dictionary.
                if (message.Data != null)
                {
                    foreach (var key in message.Data.Keys)
                    {
                        var value = message.Data[key];

                        notification[key] = value;
                    }
                }

                // The current Forms application must be the Prometheus type. Any failure,
                // including this cast, is swallowed and the message is dropped.
                var remoteService = (Prometheus) Xamarin.Forms.Application.Current;

                remoteService.HandleNotification(notification);
            }
            catch (System.Exception)
            {
            }
        }
    }
}
