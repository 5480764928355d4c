/*
 * Displays the current user's saved check-in for the page's type and collects a new code. Refresh
 * clears the code entry and reads the place and date from the user held by Configs. Any type other
 * than "ombrellone" is treated as a room. Sending only raises SendCheckin: the subscriber reads
 * CheckInCode, performs the check-in and can call Refresh afterwards to update the label.
 */
using System;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Strings = Prometheus.FirstTheme.Resources.Strings;

namespace Prometheus.FirstTheme.Activity
{
    /// <summary>
    /// Shows the current check-in of the given type ("room" or "ombrellone") and sends a new code.
    /// </summary>
    public partial class CheckinPage : LoadingPage
    {
        public event EventHandler SendCheckin;

        public string Type { get; set; }

        public string CheckInCode
        {
            get { return CodeEntry.Text; }
            set { CodeEntry.Text = value; }
        }

        public CheckinPage(string type)
        {
            InitializeComponent();
            Type = type;
            Title = "Check-in";
            TitleLabel.Text = Strings.Get("PleaseCheckin");
            CodeEntry.Placeholder = Strings.Get("InsertCkCode");
            SendButton.Text = Valsaria.Resources.Strings.Get("Send");
            SendButton.MainColor = Configs.MainColors[0];
            Refresh();
        }

        /// <summary>
        /// Reads the check-in saved on the current user.
        /// </summary>
        public void Refresh()
        {
            CheckInCode = "";
            var user = Configs.GetCurrentUser();
            string place = null, date = null;
            // Type "ombrellone" reads the umbrella check-in; any other value, including null,
            // reads the room check-in.
            if (user != null && Type == "ombrellone" && user.checkin_ombrellone != null)
            {
                place = user.checkin_ombrellone.ombrellone;
                date = user.checkin_ombrellone.data_in;
            }
            else if (user != null && Type != "ombrellone" && user.checkin_room != null)
            {
                place = user.checkin_room.room;
                date = user.checkin_room.data_in;
            }
            // The label is hidden when no place is found, but its text is still set, with the
            // place and date empty.
            CheckinLabel.IsVisible = !string.IsNullOrWhiteSpace(place);
            CheckinLabel.Text = $"{Strings.Get("CheckingDone")}{place} {Strings.Get("AtDate")}{date}";
        }

        void Handle_SendClicked(object sender, EventArgs e)
        {
            SendCheckin?.Invoke(this, e);
        }
    }
}
