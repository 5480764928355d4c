/*
 * Builds the themed notification list page and wires its tap and delete events to the handlers
 * here. GetThemedPage creates the page, keeps it in notificationPage and subscribes two lambdas. A
 * tapped cell passes its Notification to HandleNotificationTap, which clears the last call ids,
 * rewrites a new_call type to end_call and hands the userinfo to the application's notification
 * handler. A delete request sends delete_notification to the server and then updates the badge.
 * DeleteNotificationHandler shows its error alerts on notificationPage, so GetThemedPage must have
 * run first.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme;
using Prometheus.FirstTheme.User;
using Prometheus.Navigation;
using Prometheus.UtilityPages;
using Lorvara;
using Lorvara.Core.Models.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;

namespace Prometheus
{
	namespace User 
	{
		public class NotificationPage : IThemedPage
		{
			public Page notificationPage { get; set; }
			
			public NotificationPage()
			{
				
			}

			public Page GetThemedPage(params object[] args)
			{
				var theme = Configs.CurrentTheme;

				// Every theme value falls to the default branch, so the first theme's page is the
				// one built.
				switch (theme)
				{
					default:
						notificationPage = new FirstTheme.User.NotificationPage();

						notificationPage.Title = Resources.Strings.Get("Notifications");
						

						FirstTheme.User.NotificationPage page = (FirstTheme.User.NotificationPage)notificationPage;

						page.CellSelected += (object sender, EventArgs e) =>
						{
							// The args are cast to NotificationEventArgs; args of any other type
							// throw InvalidCastException.
							var currentNotification = ((NotificationEventArgs)e).CurrentNotification;

							HandleNotificationTap(currentNotification);
						};

						page.DeleteNotification += (object sender, EventArgs e) =>
						{
							// The notification to delete arrives as the event sender, not in the
							// args.
							var notificationToDelete = (Notification)sender;

							DeleteNotificationHandler(notificationToDelete);
						};
						
						
						break;
				}

				return notificationPage;
			}

			public void HandleNotificationTap(Notification notification)
			{
				// A null notification or null userinfo shows the generic error instead of
				// dispatching.
				if (notification != null && notification.userinfo != null)
				{
					Prometheus.last_call_id = null;
					Prometheus.last_call_id_cancel = null;
					
					var type = notification.userinfo["type"];
					// The type is changed in the notification's own userinfo dictionary, so the
					// handler below receives end_call.
					if(type == "new_call") {
						notification.userinfo["type"] = "end_call";
					}

					Prometheus.CurrentApplicationStatus = AppStatus.Active;
					Prometheus.AppStatusWhenPush = AppStatus.Active;
					((Prometheus)Application.Current).HandleNotification(notification.userinfo);
				}
				else
				{
					Prometheus.DisplayUnknownError(null);
				}
			}
			
			public void DeleteNotificationHandler(Notification notificationToDelete)
			{
				var http = new HttpHelper();

				http.OnResult += (object sender, EventArgs e) =>
				{
					var response = ((HttpHelperEventArgs<NotificationHttpResponse>)e).response;

					if (response.Success == 1)
					{
						
					}
					else
					{
						notificationPage.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, "OK");
					}
					
					// The badge update runs after both a successful delete and a server error.
					NotificationManager.UpdateBadge(false, 0);
				};

				http.OnError += (object sender, Exception e) =>
				{
					Prometheus.DisplayUnknownError(e);
				};

				var req = new Dictionary<string, string>();
				req["action"] = "delete_notification";
				req["notification_id"] = notificationToDelete.id_push;
				
				http.Get<NotificationHttpResponse>("api_notification_list.php", req, null, true);
			}
		}
	}
}
