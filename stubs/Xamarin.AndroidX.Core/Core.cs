// Stand-in of the Xamarin.AndroidX.Core binding (not served here): NotificationCompat and the namespaces the head imports, only the members it calls.
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
	public static class NotificationCompat
	{
		public class Builder : Java.Lang.Object
		{
			readonly Notification.Builder builder;
			/// <summary>
			/// The channel id here, and the icons and defaults below, are dropped, unlike AndroidX,
			/// which puts them on the notification.
			/// </summary>
			public Builder(Context context, string channelId) { builder = new Notification.Builder(context); }
			public Builder SetContentIntent(PendingIntent intent) { builder.SetContentIntent(intent); return this; }
			public Builder SetContentTitle(string title) { builder.SetContentTitle(title); return this; }
			public Builder SetContentText(string text) { builder.SetContentText(text); return this; }
			public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;
			public Builder SetSmallIcon(int icon) => this;
			public Builder SetDefaults(int defaults) => this;
			public Notification Build() => builder.Build();
		}
	}
}

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) => Android.Phone.IsGranted(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
	}
}
