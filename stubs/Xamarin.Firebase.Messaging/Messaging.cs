// Stand-in of the Xamarin.Firebase.Messaging binding (not served here): the service base the head's push receiver derives from, and the message it is handed. The host delivers a push by calling OnMessageReceived, as Firebase does.
using System.Collections.Generic;

namespace Firebase.Messaging
{
	public class FirebaseMessagingService : Android.App.Service
	{
		public virtual void OnNewToken(string token) { }
		public virtual void OnMessageReceived(RemoteMessage message) { }
	}

	public class RemoteMessage : Java.Lang.Object
	{
		public RemoteMessage(IDictionary<string, string> data) { Data = data; }
		public IDictionary<string, string> Data { get; }
	}
}
