/*
 * Settings page that shows a form list, either of a single section passed in or, when none is
 * given, of sections loaded from the server on first appearance. Refresh requests
 * api_user_settings.php with action=get; on success it builds a notification-categories section,
 * optional news and community sections gated by their config flags, and a final section of banned
 * beacons read from user preferences. Removing a banned beacon edits the in-memory dictionary and
 * that last section; the change reaches preferences only when SaveCurrentBannedBeacons is called.
 * Cell taps and save clicks are passed to the owner through GlobalCellSelected and
 * SendButtonClicked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lorvara;
using Lorvara.Core.Cells;
using Lorvara.Core.Models;
using Lorvara.Core.Models.Interfaces;
using Valsaria.Resources;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using Valsaria.Utils;
using Prometheus.Core;
using Prometheus.Core.Utils;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Entities;
using Prometheus.Core.Entities.LorvaraEntities;

namespace Prometheus.FirstTheme.User
{
    public partial class SettingsPage : LoadingPage, IRefreshablePage
	{
		/// <summary>
		/// Starts true and is cleared after the first load, so the server request runs only on the
		/// first appearance.
		/// </summary>
		public bool flag { set; get; } = true;
		/// <summary>
		/// Beacon key to display text, shared by GetBannedBeacons and SaveCurrentBannedBeacons; it
		/// stays null until GetBannedBeacons runs.
		/// </summary>
		Dictionary<string, string> _bannedBeacons { set; get; }

		public LorvaraFormListView ListView
		{
			get { return listview; }
		}

		public SettingsPage(ILorvaraListViewSection Section = null, Boolean ShowSaveButton = true)
		{
			InitializeComponent();

			SendButton.IsVisible = ShowSaveButton;
			SendButton.MainColor = Configs.MainColors[0];
			SendButton.Text = Strings.Get("Save");


			listview.CellSelected += (sender, e) =>
			{   
                var res = (ILorvaraListViewItem)e.SelectedItem;
				GlobalCellSelected?.Invoke(this, new FormsListViewEventArgs(res));
			};

            // A supplied section is shown at once, and DidAppear then skips the automatic load.
            if (Section != null)
            {
                var sections = new ObservableCollection<ILorvaraListViewSection>();
                ILorvaraListViewSection ive = Section;
                sections.Add(ive);
				listview.Sections = sections;
				listview.ReloadListView(false);
            }


			DidAppear += (sender, e) =>
			{
				if (flag && Section == null)
				{
					Refresh();
					flag = false;
				}

			};

		}

		public void Refresh()
		{
			try
			{
				IsLoading = true;
				HttpHelper h = new HttpHelper();
				var kvp = new Dictionary<string, String>();
				kvp["action"] = "get";
				h.Get<SettingsHttpResponse>("api_user_settings.php", kvp, null, true);
				// Clears the loading state whatever the outcome, but rebuilds the sections only
				// when the response exists and Success is 1.
				h.OnResult += (sender, e) =>
				{
					IsLoading = false;
					var t = (HttpHelperEventArgs<SettingsHttpResponse>)e;
					var res = t.response;
					if (res != null && res.Success == 1)
					{
						var secs = new ObservableCollection<ILorvaraListViewSection>();
						var myPopups = new FormListViewSection()
						{
							DataSource = res.categorie,
							SectionTitle = FirstTheme.Resources.Strings.Get("SettingsMessage")
						};
						secs.Add(myPopups);

						if (res.news != null && res.news.Count > 0 && Configs.HasNews)
						{
							// The first news item's text is replaced by the localized "NewNews"
							// string; the community section does the same with the literal
							// "Community".
							res.news[0].Text = FirstTheme.Resources.Strings.Get("NewNews");
							var myNews = new FormListViewSection()
							{
								DataSource = res.news,
								SectionTitle = FirstTheme.Resources.Strings.Get("NewsNotification")
							};
							secs.Add(myNews);
						}

						if (res.community != null && res.community.Count > 0 && Configs.CurrentActivity.HasCommunity)
						{
							res.community[0].Text = "Community";
							var myCommunity = new FormListViewSection()
							{
								DataSource = res.community,
								SectionTitle = FirstTheme.Resources.Strings.Get("notifiche_community")
							};
							secs.Add(myCommunity);
						}

						// Banned beacons are added last because the remove handler in
						// GetBannedBeacons takes the final section of the list.
						secs.Add(GetBannedBeacons());

						listview.Sections = secs;
						listview.ReloadListView(false);


					}
				};
			}
			catch
			{
				// Any exception while starting the request clears the loading indicator instead of
				// propagating.
				IsLoading = false;
			}
		}

		/// <summary>
		/// A plain delegate property rather than an event, invoked with the tapped item wrapped in
		/// FormsListViewEventArgs.
		/// </summary>
		public System.EventHandler GlobalCellSelected { set; get; }
		/// <summary>
		/// Forwards subscriptions straight to SendButton.Clicked, so handlers receive the button as
		/// sender.
		/// </summary>
		public event EventHandler SendButtonClicked
		{
			add { SendButton.Clicked += value; }
			remove { SendButton.Clicked -= value; }
		}

		public ILorvaraListViewSection GetBannedBeacons()
		{
			// Reloads from preferences on each call, dropping any unsaved removals; a missing key
			// gives an empty dictionary and an empty section.
			_bannedBeacons = UserPreferences.JsonGet<Dictionary<string, string>>("_banned_popup_dictionary", new Dictionary<string, string>());
			var myFormListView = new FormListViewSection()
			{
				SectionTitle = FirstTheme.Resources.Strings.Get("BannedBeacons"),
			};
			var beacons = new ObservableCollection<ILorvaraListViewItem>();
			foreach (var key in _bannedBeacons.Keys)
			{
				var beacon = new BannedBeacon();
				beacon.Text = _bannedBeacons[key];
				beacon.Value = key;
				// Removes this beacon's key from the dictionary and its row from the last section
				// of the current list, then redraws; preferences are untouched until
				// SaveCurrentBannedBeacons.
				beacon.Clicked += (sender, e) =>
				{
					var ct = ((LeftButtonFormCell)sender).Item;
					var myFBeacon = (BannedBeacon)ct;
					_bannedBeacons.Remove(myFBeacon.Value);
					var currentSections = (ObservableCollection<ILorvaraListViewSection>)listview.Sections;
					((ObservableCollection<ILorvaraListViewItem>)currentSections[currentSections.Count - 1].DataSource).Remove(myFBeacon);
					listview.ReloadListView(false);
				};

				beacons.Add(beacon);
			}
			myFormListView.DataSource = beacons;

			return myFormListView;
		}

		public void SaveCurrentBannedBeacons()
		{
			UserPreferences.JsonSave<Dictionary<string, string>>("_banned_popup_dictionary", _bannedBeacons);
		}
	}

	/// <summary>
	/// Carries the tapped list item to GlobalCellSelected handlers.
	/// </summary>
	public class FormsListViewEventArgs : EventArgs
	{
		public ILorvaraListViewItem Item { set; get; }
		public FormsListViewEventArgs(ILorvaraListViewItem item) => Item = item;

	}
}
