/*
 * Offers a quality picker and a start button; the picked index selects matching entries from two
 * parallel arrays and passes both to the helper that opens the host's live.
 */
using Prometheus.Videocall.Utils;
using Xamarin.Forms;
using Valsaria.UI.Pages;

namespace Prometheus.Videocall.Views
{
    /// <summary>
    /// Starts the host's live: the chosen quality picks the portrait video profile and is sent to
    /// the server with set_stream.
    /// </summary>
    public class LiveVideoPreferencesPage : LoadingPage
    {
        static readonly string[] Qualita = { "360p", "480p", "720p", "1080p" };
        /// <summary>
        /// Must keep the same order and length as Qualita, since one index reads both arrays.
        /// </summary>
        static readonly VideoAgoraProfile[] Profili = { VideoAgoraProfile.Portrait360P, VideoAgoraProfile.Portrait480P, VideoAgoraProfile.Portrait720P, VideoAgoraProfile.Portrait1080P };

        public LiveVideoPreferencesPage()
        {
            Title = "Trasmetti in Diretta";
            BackgroundColor = Color.White;

            var picker = new Picker { Title = "Qualità video", ItemsSource = Qualita, SelectedIndex = 1 };
            var start = new Button { Text = "Avvia la diretta" };
            start.Clicked += (sender, e) =>
            {
                start.IsEnabled = false;
                // With no selection the index falls back to 1, which is 480p. The button stays
                // disabled until one of the two callbacks re-enables it.
                int i = picker.SelectedIndex < 0 ? 1 : picker.SelectedIndex;
                VideocallHelper.OpenAdminVideoCallPage(Profili[i], Qualita[i], () => start.IsEnabled = true, () => start.IsEnabled = true);
            };

            InnerContent = new StackLayout { Padding = 20, Spacing = 15, Children = { new Label { Text = "Qualità video" }, picker, start } };
        }
    }
}
