/*
 * Side menu whose header shows either the logged user (picture, name or company, points and
 * credit) or the activity name, above a ListView whose source, selection and ItemSelected event
 * are exposed directly. The constructor reads the stored user and chooses between SetUserData and
 * SetUserPlaceholder. The MainColor and TextColor setters push their colour to the matching
 * controls.
 */
using System;
using System.Collections;
using System.Globalization;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Xamarin.Forms;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.Navigation
{
    public partial class MenuPage : ContentPage, IMenuPage, IGenericappMenuPage
    {
        Color _mainColor;

        public Color MainColor
        {
            get { return _mainColor; }
            set
            {
                _mainColor = value;
                BackgroundColor = value;
                headerView.BackgroundColor = value;
                ListView.BackgroundColor = value;
            }
        }

        Color _textColor;

        public Color TextColor
        {
            get { return _textColor; }
            set
            {
                _textColor = value;
                userLabel.TextColor = value;
                userPicPlaceHolder.imageColor = value;
                Indicator.Color = value;
                UserDataLabel.TextColor = value;
                // The frame behind the picture takes the text colour only while
                // Configs.IsUserLogged; otherwise it stays transparent.
                ImageFrame.BackgroundColor = Configs.IsUserLogged ? value : Color.Transparent;
            }
        }

        public object SelectedMenuItem
        {
            get { return ListView.SelectedItem; }
            set { ListView.SelectedItem = value; }
        }

        public IEnumerable MenuItemsSource
        {
            get { return ListView.ItemsSource; }
            set { ListView.ItemsSource = value; }
        }

        /// <summary>
        /// Subscriptions go straight to the ListView, so handlers receive the ListView as sender
        /// and also see the null selection events.
        /// </summary>
        public event EventHandler<SelectedItemChangedEventArgs> MenuItemSelected
        {
            add { ListView.ItemSelected += value; }
            remove { ListView.ItemSelected -= value; }
        }

        public EventHandler HeaderTapped { get; set; }

        public MenuPage()
        {
            InitializeComponent();

            var tap = new TapGestureRecognizer();
            // Raised with headerView as sender; nothing happens while HeaderTapped is unset.
            tap.Tapped += (sender, e) => HeaderTapped?.Invoke(headerView, e);
            headerView.GestureRecognizers.Add(tap);

            ListView.ItemTemplate = new MenuSecondTheme.Core.MenuDataTemplateSelector();

            try
            {
                // The stored user is read only when the logged flag is true; any exception here,
                // including one thrown by SetUserData, falls back to the placeholder.
                var user = Valsaria.Utils.UserPreferences.Get<bool>("logged", false) ? Valsaria.Utils.UserPreferences.JsonGet<global::Prometheus.Core.Entities.User>("user", null) : null;
                if (user != null)
                    SetUserData(user);
                else
                    SetUserPlaceholder();
            }
            catch
            {
                SetUserPlaceholder();
            }
        }

        void SetUserPlaceholder()
        {
            ImageFrame.BackgroundColor = Color.Transparent;
            // Shows the activity name in upper case; a null name leaves the label empty.
            userLabel.Text = Configs.CurrentActivityName?.ToUpper();
            userPicPlaceHolder.IsVisible = true;
            profilePic.IsVisible = false;
            UserDataView.IsVisible = false;
        }

        void SetUserData(global::Prometheus.Core.Entities.User user)
        {
            // Uses the current TextColor, which is still the default colour if TextColor has not
            // been set yet.
            ImageFrame.BackgroundColor = TextColor;
            // The company name wins when present; otherwise first and last name are joined, e.g.
            // azienda empty, nome_utente "A", cognome_utente "B" gives "A B".
            userLabel.Text = (string.IsNullOrEmpty(user.azienda) ? $"{user.nome_utente} {user.cognome_utente}" : user.azienda).ToUpper();
            profilePic.Source = user.DynamicProfilePicture.Preview;
            userPicPlaceHolder.IsVisible = false;
            profilePic.IsVisible = true;

            var iscritto = Configs.UserData?.iscritto;
            // Without a logged session or member data, the info strip is left as it was.
            if (!Configs.IsUserLogged || iscritto == null)
                return;

            string infoData = "";
            if (iscritto.has_tessera_punti)
            {
                // The general fidelity card takes precedence over the activity one.
                var tessera = iscritto.tessera_fidelity ?? iscritto.tessera_fidelity_activity;
                // Points are parsed with en-GB rules, so a dot is the decimal separator, and shown
                // with two decimals in the current culture: "12.5" gives P.TI 12.50 (or 12,50). A
                // blank value shows P.TI 0, and a malformed one throws, which the constructor's
                // catch turns into the placeholder.
                if (tessera != null)
                    infoData += string.IsNullOrWhiteSpace(tessera.punti) ? "P.TI 0" : $"P.TI {double.Parse(tessera.punti, CultureInfo.CreateSpecificCulture("en-GB")):0.00}";
            }
            // The " - " separator is added only when points text already exists, so credit alone
            // shows without it.
            if (iscritto.gestione_credito)
                infoData += (infoData != "" ? " - " : "") + global::Prometheus.Prometheus.NumberFormat(iscritto.valore_credito);
            UserDataLabel.Text = infoData;
            // The strip appears only when points or credit produced some text.
            UserDataView.IsVisible = infoData != "";
        }

        /// <summary>
        /// Reloads the user data; a failure hides the info strip.
        /// </summary>
        public void LoadUserData()
        {
            // The indicator is shown for the request and hidden in both callbacks; the success
            // callback changes nothing else on the page.
            Indicator.IsVisible = Indicator.IsRunning = true;
            global::Prometheus.Prometheus.LoadUserData((UserDataHttpResponse response) =>
            {
                Indicator.IsVisible = Indicator.IsRunning = false;
            }, (ex) =>
            {
                Indicator.IsVisible = Indicator.IsRunning = false;
                UserDataView.IsVisible = false;
            });
        }
    }
}
