/*
 * Side menu page made of a header (user picture, name and a summary line of points, credit and
 * pending prizes), the menu list and a footer. Rows, selection and the selection event pass
 * straight through to the inner ListView, whose rows are laid out by MenuDataTemplateSelector. The
 * constructor fills the header once, from the "logged" and "user" entries in UserPreferences and
 * from the cached Configs.UserData; any exception on that path falls back to the placeholder
 * header. Setting MainColor or TextColor later repaints the related controls.
 */
using System;
using System.Globalization;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.Navigation;
using Prometheus.MenuThirdTheme.Core;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using Valsaria.Utils;


namespace Prometheus.MenuThirdTheme
{
    public partial class MenuPage : ContentPage, IMenuPage, IGenericappMenuPage
    {
        /// <summary>
        /// Backing fields; the property setters also push each colour onto the controls, so the
        /// controls are recoloured only when the properties are assigned.
        /// </summary>
        Color _mainColor, _textColor;

        public Color MainColor
        {
            get => _mainColor;
            set
            {
                _mainColor = value;
                // The header and the list share one background colour.
                headerView.BackgroundColor = value;
                ListView.BackgroundColor = value;
            }
        }

        public Color TextColor
        {
            get => _textColor;
            set
            {
                _textColor = value;
                menuLabel.TextColor = value;
                userLabel.TextColor = value;
                userPicPlaceHolder.imageColor = value;
                Indicator.Color = value;
                UserDataLabel.TextColor = value;

                // The picture frame takes the text colour only while Configs.IsUserLogged is true.
                // The constructor, by contrast, decides between placeholder and user data from the
                // stored "logged" preference.
                if (Configs.IsUserLogged)
                {
                    ImageFrame.OutlineColor = value;
                    ImageFrame.BackgroundColor = value;
                }
                else
                {
                    ImageFrame.OutlineColor = Color.Transparent;
                    ImageFrame.BackgroundColor = Color.Transparent;
                }
            }
        }


        /// <summary>
        /// No separate state is kept: reading and writing go directly to the ListView.
        /// </summary>
        public object SelectedMenuItem
        {
            get => ListView.SelectedItem;
            set => ListView.SelectedItem = value;
        }


        public System.Collections.IEnumerable MenuItemsSource
        {
            get => ListView.ItemsSource;
            set => ListView.ItemsSource = value;

        }

        /// <summary>
        /// Subscriptions are forwarded to ListView.ItemSelected, so handlers receive the ListView
        /// as sender.
        /// </summary>
        public event EventHandler<SelectedItemChangedEventArgs> MenuItemSelected
        {
            add { ListView.ItemSelected += value; }
            remove { ListView.ItemSelected -= value; }
        }

        public MenuPage()
        {
            this.InitializeComponent();
            var gr = new TapGestureRecognizer();
            // HeaderTapped is read when the tap happens, so a handler assigned after construction
            // is still called. The sender passed on is headerView.
            gr.Tapped += (sender, e) => { HeaderTapped?.Invoke(headerView, e); };
            headerView.GestureRecognizers.Add(gr);

            ListView.ItemTemplate = new MenuDataTemplateSelector();

            try
            {
                // If the key is missing, the default false sends the page to the placeholder
                // header.
                var isLogged = UserPreferences.Get("logged", false);
                if (isLogged)
                {
                    // The user is stored as JSON under "user". A missing or empty entry gives null
                    // and the placeholder.
                    var user = UserPreferences.JsonGet<global::Prometheus.Core.Entities.User>("user");
                    if (user == null)
                        SetUserPlaceholder();
                    else
                    {
                        SetUserData(user);
                        var stringUserData = "";
                        // The summary line is built only when Configs.IsUserLogged is also true;
                        // otherwise UserDataLabel keeps its existing text.
                        if (Configs.IsUserLogged)
                        {
                            if (Configs.UserData != null && Configs.UserData.iscritto != null && Configs.UserData.iscritto.has_tessera_punti)
                            {
                                // The fidelity card takes priority over the activity card, so at
                                // most one points value is shown.
                                if (Configs.UserData.iscritto.tessera_fidelity != null)
                                    {
                                        if (!string.IsNullOrWhiteSpace(Configs.UserData.iscritto.tessera_fidelity.punti))
                                        {
                                            // Points are parsed with en-GB rules, so "12.5" is
                                            // read as twelve and a half, then formatted with two
                                            // decimals in the current culture, e.g. "P.TI 12,50"
                                            // under an Italian culture. A value that does not
                                            // parse throws into the catch below, which replaces
                                            // the user data already set with the placeholder.
                                            stringUserData = stringUserData + "P.TI " + String.Format("{0:0.00}", Double.Parse(Configs.UserData.iscritto.tessera_fidelity.punti, CultureInfo.CreateSpecificCulture("en-GB")));
                                        }
                                        else
                                        {
                                            stringUserData = stringUserData + "P.TI 0";
                                        }
                                        UserDataView.IsVisible = true;
                                        UserDataLabel.IsVisible = true;
                                }
                                else if (Configs.UserData.iscritto.tessera_fidelity_activity != null)
                                {
                                    if (!string.IsNullOrWhiteSpace(Configs.UserData.iscritto.tessera_fidelity_activity.punti))
                                    {
                                        stringUserData = stringUserData + "P.TI " + String.Format("{0:0.00}", Double.Parse(Configs.UserData.iscritto.tessera_fidelity_activity.punti, CultureInfo.CreateSpecificCulture("en-GB")));
                                    }
                                    else
                                    {
                                        stringUserData = stringUserData + "P.TI 0";
                                    }
                                        UserDataView.IsVisible = true;
                                        UserDataLabel.IsVisible = true;
                                        }
                            }

                            // Credit is appended after the points, joined by " - " when points
                            // text is already present.
                            if (Configs.UserData != null && Configs.UserData.iscritto != null && Configs.UserData.iscritto != null && Configs.UserData.iscritto.gestione_credito)
                            {
                                if (!string.IsNullOrWhiteSpace(stringUserData))
                                {
                                    stringUserData = stringUserData + " - ";
                                }
                                // For this one whitelabel and app id pair, the credit gets a
                                // "Smart Credit: " prefix and NumberFormat receives false instead
                                // of true.
                                if(Configs.Whitelabel == "GARDARO" && Configs.CurrentAppId == "2399"){
                                    stringUserData = stringUserData + "Smart Credit: " + Prometheus.NumberFormat(Configs.UserData.iscritto.valore_credito, false);
                                } else
                                {
                                    stringUserData = stringUserData + Prometheus.NumberFormat(Configs.UserData.iscritto.valore_credito, true);
                                }

                                UserDataView.IsVisible = true;
                                UserDataLabel.IsVisible = true;
                            }

                            // "HAI " is inserted only when points or credit text comes before it.
                            // For example, a pending count of "3" after points gives "...\nHAI 3
                            // PREMI DA RITIRARE", while "1" gives "UN PREMIO".
                            if (Configs.UserData != null && Configs.UserData.iscritto != null && Configs.UserData.iscritto.premio_pending != "")
                            {
                                if (!string.IsNullOrWhiteSpace(stringUserData))
                                {
                                    stringUserData = stringUserData + "\nHAI ";
                                }
                                if (Configs.UserData.iscritto.premio_pending == "1")
                                {
                                    stringUserData = stringUserData + "UN PREMIO";
                                }
                                else
                                {
                                    stringUserData = stringUserData + Configs.UserData.iscritto.premio_pending + " PREMI";
                                }
                                stringUserData = stringUserData + " DA RITIRARE";
                                UserDataView.IsVisible = true;
                                UserDataLabel.IsVisible = true;
                            }

                            // The label is assigned even when nothing was appended, leaving it
                            // empty.
                            UserDataLabel.Text = stringUserData;
                        }
                    }
                }
                else
                    SetUserPlaceholder();
            }
            catch
            {
                // Any failure while reading preferences or parsing values leaves the header in its
                // placeholder state.
                SetUserPlaceholder();
            }

            // The footer link uses the menu header background colour, or black when no menu
            // colours are configured.
            footerWwwLabel.TextColor = Configs.CurrentMenuColors != null ? Configs.CurrentMenuColors.AppMenuHeaderSfondo : Color.Black;
            footerView.BackgroundColor = Color.White;
            // An empty footer image or web text hides that control instead of showing a blank one.
            if (!string.IsNullOrWhiteSpace(Configs.FooterImage))
                footerImage.Source = Configs.FooterImage;
            else
                footerImage.IsVisible = false;
            if (!string.IsNullOrWhiteSpace(Configs.FooterWww))
                footerWwwLabel.Text = Configs.FooterWww;
            else
                footerWwwLabel.IsVisible = false;
            
        }


        /// <summary>
        /// Placeholder header: transparent frame, activity name in upper case, generic picture
        /// shown and profile picture hidden.
        /// </summary>
        void SetUserPlaceholder()
        {
                    ImageFrame.OutlineColor = Color.Transparent;
                    ImageFrame.BackgroundColor = Color.Transparent;
                    userLabel.Text = Configs.CurrentActivityName.ToUpper();
                    userPicPlaceHolder.IsVisible = true;
                    profilePic.IsVisible = false;
        }

        /// <summary>
        /// The frame uses whatever TextColor holds at the moment of the call. A later TextColor
        /// assignment repaints it through the setter.
        /// </summary>
        void SetUserData(global::Prometheus.Core.Entities.User user)
        {

                    ImageFrame.OutlineColor = TextColor;
                    ImageFrame.BackgroundColor = TextColor;

                    // First and last name are joined with a space and upper-cased as one string.
                    userLabel.Text = $"{user.nome_utente} {user.cognome_utente}".ToUpper();

                    profilePic.Source = user.DynamicProfilePicture.Preview;
                    userPicPlaceHolder.IsVisible = false;
                    profilePic.IsVisible = true;
        }





        /// <summary>
        /// Public delegate invoked by the header's tap recognizer; it may be null, in which case
        /// the tap does nothing.
        /// </summary>
        public EventHandler HeaderTapped { get; set; }




        /// <summary>
        /// Asks Prometheus.LoadUserData for fresh user data. The success callback does not touch
        /// this page; on failure the summary view is hidden.
        /// </summary>
        public void LoadUserData()
        {
            void continueWith(global::Prometheus.Core.HttpResponses.UserDataHttpResponse response)
            {
            }
            Prometheus.LoadUserData(continueWith, (ex) => { UserDataView.IsVisible = false; });
        }

    }
}
