/*
 * Exercises the Android head's services through DependencyService: local notifications, opening
 * files and map pins, launching apps, media playback and the picture cache. Shown swaps
 * Android.Phone.Show for a collector, so everything the phone would display outside the app is
 * captured. It runs the action on the main thread, then sleeps and drains the host loop, so timed
 * work has fired before the list is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Valsaria.Services;
using Valsaria.Services.Media;
using Xamarin.Forms;
using Xunit;

namespace Prometheus.Tests
{
	/// <summary>The Android head's services, as the app's callers reach them through DependencyService.</summary>
	public class HeadServicesTests
	{
		/// <summary>What the phone shows outside the app while <paramref name="act"/> runs and for <paramref name="waitMs"/> after.</summary>
		static List<string> Shown(Action act, int waitMs = 500)
		{
			Boot.Host();
			var shown = new List<string>();
			// The previous Show is kept and restored in finally, so later tests get the phone's
			// usual output again.
			var show = Android.Phone.Show;
			Android.Phone.Show = s => { lock (shown) shown.Add(s); };
			// The sleep lets scheduled work come due, and Drain then runs whatever that work
			// queued on the host loop.
			try { Boot.OnMain(act); Thread.Sleep(waitMs); global::Host.HostApp.Loop.Drain(); }
			finally { Android.Phone.Show = show; }
			// The copy is taken under the lock because callbacks may still be adding to the list.
			lock (shown) return shown.ToList();
		}

		[Fact]
		public void LocalNotificationsShowAtOnceOrWhenScheduledUnlessDeletedFirst()
		{
			string kept = null, deleted = null;
			var shown = Shown(() =>
			{
				LocalNotificationHelper.Show("Chiamata", "Giulia ti sta chiamando");
				// Schedule returns an id. With a one-second delay and an 1800 ms wait, the kept
				// notification fires in time, and the one deleted at once never shows.
				kept = LocalNotificationHelper.Schedule("Promemoria", "La diretta inizia", 1);
				deleted = LocalNotificationHelper.Schedule("Annullato", "Non arriva", 1);
				Assert.True(DependencyService.Get<ILocalNotificationHelper>().DeleteScheduled(deleted));
			}, 1800);
			Assert.Contains("notification: Chiamata | Giulia ti sta chiamando", shown);
			Assert.Contains("notification: Promemoria | La diretta inizia", shown);
			Assert.DoesNotContain(shown, s => s.Contains("Annullato"));
			Assert.False(DependencyService.Get<ILocalNotificationHelper>().DeleteScheduled(kept)); // already shown
		}

		[Fact]
		public void DocumentsAndAddressesOpenInTheAppThatTakesThemAndUnknownAppsAreNotLaunched()
		{
			bool launched = true;
			var shown = Shown(() =>
			{
				DependencyService.Get<IFileService>().OpenFile("https://example.com/menu.pdf");
				DependencyService.Get<IFileService>().OpenMapPin(41.9, 12.5, "Bar Aurora");
				// A package the phone does not know is not launched, so LaunchApp yields false.
				launched = DependencyService.Get<Valsaria.Utils.IAppHandler>().LaunchApp("com.other.app").Result;
			});
			Assert.Contains("open https://example.com/menu.pdf (browser)", shown);
			Assert.Contains("open geo:41.9,12.5?q=41.9,12.5(Bar Aurora) (maps)", shown);
			Assert.False(launched);
		}

		[Fact]
		public void MediaPlaysInTheAppToItsEndOrOpensInTheViewer()
		{
			var ended = false;
			var shown = Shown(() =>
			{
				var player = DependencyService.Get<IMediaPlayer>();
				player.PlayInBackground = true;
				player.DataSource = "/tmp/jingle.mp3";
				player.OnCompletion += (s, e) => ended = true;
				player.Prepare();
				player.Start();
				Assert.True(player.IsPlaying);
			}, Android.Phone.PlaySeconds * 1000 + 500);
			Assert.True(ended);
			Assert.Equal(new[] { "playing: /tmp/jingle.mp3", "played: /tmp/jingle.mp3" }, shown);

			shown = Shown(() =>
			{
				var player = DependencyService.Get<IMediaPlayer>();
				// Without background play, the address is handed to the browser instead of playing
				// in the app.
				player.PlayInBackground = false;
				player.DataSource = "https://example.com/video.mp4";
				player.Start();
			});
			Assert.Contains("open https://example.com/video.mp4 (browser)", shown);
		}

		[Fact]
		public void PicturesAreCachedInThePhonesFiles()
		{
			Boot.Host();
			var pictures = DependencyService.Get<Valsaria.UI.Widgets.IPictureManager>();
			// Saved bytes read back unchanged, and after deletion the read returns null rather
			// than throwing.
			pictures.SavePictureToDisk("banner.png", new byte[] { 1, 2, 3 });
			Assert.Equal(new byte[] { 1, 2, 3 }, pictures.GetPictureFromDisk("banner.png"));
			pictures.DeletePictureFromDisk("banner.png");
			Assert.Null(pictures.GetPictureFromDisk("banner.png"));
		}
	}
}
