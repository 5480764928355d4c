/*
 * Builds the side-menu page: a tappable header with the user's name, picture and a summary line,
 * above a list of menu items. The list and its selection and item-selected event are passed
 * straight through to the underlying ListView. The constructor reads the login flag and the stored
 * user from user preferences. It fills the header with user data or with the activity-name
 * placeholder, and any exception falls back to the placeholder. TextColor also decides the picture
 * frame's colors, and only while Configs.IsUserLogged is true.
 */
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria;
using Valsaria.UI.Pages;
using Prometheus;
using Prometheus.MenuSecondTheme.Core;
using System.Collections;
using System.Globalization;

namespace Prometheus.MenuSecondTheme
{
    public partial class MenuPage : ContentPage, IMenuPage, IGenericappMenuPage
    {
        Color _mainColor;

        public Color MainColor
        {
            get
            {
                return _mainColor;
            }
            set
            {
                _mainColor = value;

                // Header and list share one background, so setting MainColor once recolors both.
                headerView.BackgroundColor = value;

                ListView.BackgroundColor = value;
            }
        }

        Color _textColor;

        public Color TextColor
        {
            get
            {
                return _textColor;
            }
            set
            {
                _textColor = value;

                userLabel.TextColor = value;
                userPicPlaceHolder.imageColor = value;

                Indicator.Color = value;
                UserDataLabel.TextColor = value;

                // This checks Configs.IsUserLogged, not the "logged" preference the constructor
                // reads, so the frame can differ from what the constructor showed if the two
                // disagree.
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
        /// Reads and writes go straight to ListView.SelectedItem, with no copy held on the page.
        /// </summary>
        public object SelectedMenuItem
        {
            get
            {
                return ListView.SelectedItem;
            }
            set
            {
                ListView.SelectedItem = value;
            }
        }

        public IEnumerable MenuItemsSource {
            get {
                return ListView.ItemsSource;
            }
            set {
                ListView.ItemsSource = value;
            }
        }

        /// <summary>
        /// Handlers are attached to ListView.ItemSelected itself, so the sender they receive is the
        /// ListView, not this page.
        /// </summary>
        public event EventHandler<SelectedItemChangedEventArgs> MenuItemSelected {
            add {
                ListView.ItemSelected += value;
            }
            remove {
                ListView.ItemSelected -= value;
            }
        }

        public MenuPage()
        {
            InitializeComponent();

            TapGestureRecognizer TapGestureRecognizer = new TapGestureRecognizer();

            // The handler reads HeaderTapped at tap time, so it can be assigned after
            // construction. If it is unset, a tap does nothing.
            TapGestureRecognizer.Tapped += (sender, e) =>
            {

                HeaderTapped?.Invoke(headerView, e);
            };

            headerView.GestureRecognizers.Add(TapGestureRecognizer);


            // The selector chooses each row's template, so rows are built by
            // MenuDataTemplateSelector rather than by one fixed template.
            ListView.ItemTemplate = new MenuDataTemplateSelector();
        


            try {
                // If the flag was never stored it reads as false, which leads to the placeholder.
                if(Valsaria.Utils.UserPreferences.Get<bool>("logged", false)) {
					
					// If the stored user is missing, this returns null and the else branch shows
					// the placeholder.
					var user = Valsaria.Utils.UserPreferences.JsonGet<global::Prometheus.Core.Entities.User>("user", null);
					if (user != null)
					{
						SetUserData(user);
                        string infoData = "";
                       

                        // The summary line is built only when Configs.IsUserLogged is true.
                        // Otherwise UserDataLabel keeps its markup text even though the user
                        // header is set.
                        if (Configs.IsUserLogged)
                        {
                            //tessera fedelta
                            if (Configs.UserData != null && Configs.UserData.iscritto != null && Configs.UserData.iscritto.has_tessera_punti)
                            {                          

                                // The fidelity card takes priority, and the activity card is used
                                // only when it is null. If both are null, no points part is added.
                                if (Configs.UserData.iscritto.tessera_fidelity != null)
                                {
                                    if (!string.IsNullOrWhiteSpace(Configs.UserData.iscritto.tessera_fidelity.punti))
                                    {
                                        // Points are parsed with en-GB rules, so "12.5" becomes
                                        // 12.5 and is shown as "P.TI 12.50". A value that does not
                                        // parse throws, and the outer catch then replaces the
                                        // already-set user header with the placeholder.
                                        infoData += $"P.TI {string.Format("{0:0.00}", double.Parse(Configs.UserData.iscritto.tessera_fidelity.punti, System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")))}";
                                      
                                    }
                                    else {
                                        infoData += "P.TI 0";
                                    }

                                    UserDataView.IsVisible = true;
                                    UserDataLabel.IsVisible = true;
                                }
                                else if (Configs.UserData.iscritto.tessera_fidelity_activity != null) {

                                    // Same points formatting as the fidelity card, taken from the
                                    // activity card.
                                    if (!string.IsNullOrWhiteSpace(Configs.UserData.iscritto.tessera_fidelity_activity.punti))
                                    {
                                        infoData += $"P.TI {string.Format("{0:0.00}", double.Parse(Configs.UserData.iscritto.tessera_fidelity_activity.punti, System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")))}";

                                    }
                                    else {
                                        infoData += "P.TI 0";
                                    }

                                    UserDataView.IsVisible = true;
                                    UserDataLabel.IsVisible = true;
                                }

                                
                            }


                            //wallet
                            if (Configs.UserData != null  && Configs.UserData.iscritto != null  && Configs.UserData.iscritto != null  && Configs.UserData.iscritto.gestione_credito)
                            {
                                // The " - " separator goes in only when an earlier part exists, so
                                // the line never starts with a separator.
                                if(!string.IsNullOrWhiteSpace(infoData))
                                {
                                    infoData += " - ";
                                }
                                    infoData += Prometheus.NumberFormat(Configs.UserData.iscritto.valore_credito);

                                UserDataView.IsVisible = true;
                                UserDataLabel.IsVisible = true;
                            }

                            //crediti
                            if (Configs.UserData != null  && Configs.UserData.iscritto != null  && Configs.UserData.iscritto != null  && Configs.UserData.iscritto.gestione_crediti)
                            {
                                    if(!string.IsNullOrWhiteSpace(infoData))
                                    {
                                        infoData += " - ";
                                }
                                    // The false argument is passed to NumberFormat here but not
                                    // for the wallet value, so the two amounts can be formatted
                                    // differently.
                                    infoData += $"Smart Credit: {Prometheus.NumberFormat(Configs.UserData.iscritto.crediti, false)}";
                                    UserDataView.IsVisible = true;
                                    UserDataLabel.IsVisible = true;
                            }


                            //premi
                        if (Configs.UserData != null && Configs.UserData.iscritto != null && Configs.UserData.iscritto.premio_pending != "")
                            {
                            // The prefix "\nHAI " is added only after earlier parts. With no
                            // earlier part, the prize text starts the line without it.
                            if (!string.IsNullOrWhiteSpace(infoData))
                            {
                                    infoData += "\nHAI ";
                                }

                            // A count of exactly "1" gets the singular text. Any other value is
                            // shown as-is before " PREMI", for example "3 PREMI DA RITIRARE".
                            if (Configs.UserData.iscritto.premio_pending == "1")
                            {
                                infoData += "UN PREMIO";
                            }
                            else {
                                    infoData += $"{Configs.UserData.iscritto.premio_pending} PREMI";
                            }

                        infoData += " DA RITIRARE";
                                UserDataView.IsVisible = true;
                                UserDataLabel.IsVisible = true;
                            }

                            // Example with points "12.5", the wallet enabled and two pending
                            // prizes: "P.TI 12.50 - <wallet amount>\nHAI 2 PREMI DA RITIRARE".
                            UserDataLabel.Text = infoData;
                        }

					}
					else 
					{
                        SetUserPlaceholder();
                    }
                }
                else 
				{
                    SetUserPlaceholder();
                }
            } catch {
                // Any failure while reading preferences or building the summary ends here, so the
                // header always shows something.
                SetUserPlaceholder();
            }

            
        }

        /// <summary>
        /// Clears the frame and shows the activity name with the placeholder image instead of a
        /// profile picture.
        /// </summary>
        void SetUserPlaceholder()
        {
            ImageFrame.OutlineColor = Color.Transparent;

            ImageFrame.BackgroundColor = Color.Transparent;

            // This throws if Configs.CurrentActivityName is null, and when called from the catch
            // that exception leaves the constructor.
            userLabel.Text = Configs.CurrentActivityName.ToUpper();

            userPicPlaceHolder.IsVisible = true;
            profilePic.IsVisible = false;
        }

        /// <summary>
        /// Uses the TextColor value current at call time. A later TextColor set re-applies the
        /// colors according to Configs.IsUserLogged.
        /// </summary>
        void SetUserData(global::Prometheus.Core.Entities.User user) 
		{
            ImageFrame.OutlineColor =TextColor;

            ImageFrame.BackgroundColor = TextColor;

            // A non-empty company name replaces the person's first and last name in the header.
            if (string.IsNullOrEmpty(user.azienda))
            {
                userLabel.Text = $"{user.nome_utente} {user.cognome_utente}".ToUpper();
            }
            else {
                userLabel.Text = $"{user.azienda}".ToUpper();
            }

            profilePic.Source = user.DynamicProfilePicture.Preview;
            userPicPlaceHolder.IsVisible = false;
            profilePic.IsVisible = true;
        }

		/// <summary>
		/// A settable delegate property rather than an event, so assigning it replaces any earlier
		/// handler.
		/// </summary>
		public EventHandler HeaderTapped { get; set; }

		/// <summary>
		/// The success callback is empty, so a successful load changes nothing on this page. Only a
		/// failure acts here, by hiding the summary view.
		/// </summary>
		public void LoadUserData() {
            Prometheus.LoadUserData((UserDataHttpResponse response) => {
            }, (ex) => {
                UserDataView.IsVisible = false;
            });

        }
    }
}
