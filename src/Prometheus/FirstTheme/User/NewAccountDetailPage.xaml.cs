/*
 * An account screen that shows the logged-in user's name, friend code and profile picture above a
 * tabbed area. The constructor first builds a minimal tab set. On each DidAppear the page re-locks
 * editing, rebuilds the tabs from the subscription record in Configs.UserData through
 * LoadIscrittiCorsi, RefreshData and LoadIscrittoDetailTabs, and reloads custom fields. Choosing a
 * points, credit, prize, gift card or badge tab swaps the profile header for a large balance
 * label. Choosing the profile or settings tab switches the header back. A new profile picture
 * comes either from the camera through Plugin.Media or from the gallery through the picker
 * delegate callbacks. Both paths end in UploadImage, which posts the file and updates the stored
 * user. SelectedTab carries the chosen tab kind across rebuilds, so the same tab stays selected
 * after the tabs are replaced.
 */
using Prometheus.Admin.Customers.Core;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Product;
using Prometheus.FirstTheme.User.Core;
using Prometheus.Navigation;
using Prometheus.Resources;
using Prometheus.User;
using Prometheus.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.User
{
    public partial class NewAccountDetailPage : LoadingPage, IMultiMediaPickerServiceDelegate
    {
        /// <summary>
        /// Tracks whether the profile fields are editable. Only Lock and Unlock change it, and
        /// UnlockButtonCommitted reads it to decide which way to toggle.
        /// </summary>
        bool _unlocked;
        /// <summary>
        /// Points to the most recently constructed page; every new instance overwrites it in the
        /// constructor.
        /// </summary>
        public static NewAccountDetailPage CurrentInstance { get; set; }
        /// <summary>
        /// Obtained in the constructor, which registers this page as the service's delegate, so
        /// gallery picks arrive in OnMediaPicked and OnMediaPickedCompleted rather than as a return
        /// value.
        /// </summary>
        IMultiMediaPickerService _multiMediaPickerService;
        /// <summary>
        /// The profile-data tab view, created once in the constructor and reused by both tab sets,
        /// by Lock and Unlock, by Refresh and by GetUserFields, so rebuilding the tabs keeps the
        /// same instance and its state.
        /// </summary>
        AccountDetailTab DetailTab { get; set; }
        /// <summary>
        /// Set once from the constructor argument. It selects both the bar button image in
        /// SetMenuButtonImage and what GoBack does.
        /// </summary>
        bool CanOpenMenu { get; set; }
        /// <summary>
        /// Stays false until user data has loaded. Handlers on the constructor's tabs record
        /// SelectedTab only once it is true, so a tab shown before loading cannot overwrite the
        /// requested initial tab.
        /// </summary>
        bool _canChangeTab;
        /// <summary>
        /// Forwards subscriptions straight to the XAML Logout button's Clicked event, so handlers
        /// live on the button itself.
        /// </summary>
        public event EventHandler LogoutButtonClicked
        {
            add { Logout.Clicked += value; }
            remove { Logout.Clicked -= value; }
        }
        /// <summary>
        /// Forwards to DetailTab, which exists only after the constructor has run, so subscribe
        /// after construction.
        /// </summary>
        public event EventHandler EditCustomFieldsButtonClicked
        {
            add { DetailTab.EditCustomFieldsButtonClicked += value; }
            remove { DetailTab.EditCustomFieldsButtonClicked -= value; }
        }
        /// <summary>
        /// A plain delegate property rather than an event; UnlockButtonCommitted calls it directly.
        /// </summary>
        public EventHandler UnlockButtonClicked { get; set; }
        /// <summary>
        /// Toggles editing: while locked it only raises UnlockButtonClicked and does not unlock by
        /// itself, while unlocked it calls Lock.
        /// </summary>
        public void UnlockButtonCommitted()
        {
            if (_unlocked == false)
            {
                UnlockButtonClicked.Invoke(this, new EventArgs());
            }
            else
            {
                Lock();
            }
        }
        /// <summary>
        /// Each handler is attached to both the name/surname edit button and DetailTab, so one
        /// subscriber receives clicks from either source; removal skips the button when it is null.
        /// </summary>
        public event EventHandler<Valsaria.EventsArgs.FieldsButtonClickedEventArgs> FieldsButtonClicked
        {
            add { NameSurnameEditButton.TaggedFieldsButtonClicked += value; DetailTab.FieldsButtonClicked += value; }
            remove
            {
                if (NameSurnameEditButton != null)
                {
                    NameSurnameEditButton.TaggedFieldsButtonClicked -= value;
                }
                DetailTab.FieldsButtonClicked -= value;
            }
        }

		/// <summary>
		/// Write-only helper that applies one text colour to every header control and the picture
		/// frame; the constructor sets it from Configs.TextColors[0].
		/// </summary>
		Color _textColor
		{
			set
            {
                BarButton.MainColor = value;
                Logout.MainColor = value;
                UserName.TextColor = value;
                FriendCode.TextColor = value;
                ImageFrame.BackgroundColor = value;
                CreditoLabel.TextColor = value;
                CreditoSubTitle.TextColor = value;
            }
        }

        /// <summary>
        /// Replaced with a new empty collection before each gallery pick in SelectMultipleImages.
        /// </summary>
        public ObservableCollection<PickerMediaFile> Media { get; set; }

        /// <summary>
        /// True only until the first DidAppear, so tabToSelected is applied on the first appearance
        /// only; later appearances keep whatever tab the user last chose.
        /// </summary>
        bool loadFlag { get; set; } = true;

        /// <summary>
        /// canOpenMenu chooses between the menu toggle and back navigation. tabToSelected is the
        /// tab kind to show first, and it falls back to the profile tab when no built tab has that
        /// kind.
        /// </summary>
        public NewAccountDetailPage(bool canOpenMenu = false, TabSelected tabToSelected = TabSelected.ProfileDetail)
        {
            InitializeComponent();

            CurrentInstance = this;
            // The picker service is resolved through DependencyService, so each platform supplies
            // its own implementation.
            var multimediaPickerInstanceService = DependencyService.Get<IMultiMediaPickerInstanceService>();

            _multiMediaPickerService = multimediaPickerInstanceService.GetMultiMediaPickerService();
            _multiMediaPickerService.SetMultiMediaPickerServiceDelegate(this);

            // A tap on the profile picture opens the view/edit action sheet in ImgGesture_Tapped.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ImgGesture_Tapped;
            ProfilePic.GestureRecognizers.Add(tapGestureRecognizer);

            // DetailTab must exist before either tab list is built, because both place it in the
            // profile tab.
            DetailTab = new AccountDetailTab(this);
            // Deletion needs an explicit confirmation; declining the alert leaves the account
            // untouched.
            DetailTab.DeleteButtonClicked += async (object sender, EventArgs eventArgs) =>
            {
                bool remove = await Prometheus.DisplayAlert("Cancellazione", "Sei sicuro di voler cancellare il tuo Account?", "Cancella", "Annulla");

                if (remove)
                {
                    await deleteUser();
                }
            };

            // Provisional tab set shown until subscription data arrives; LoadIscrittoDetailTabs
            // later replaces it completely.
            var tabs = new List<global::Prometheus.Core.Entities.Tab>();

            var accountTab = new CustomAccountTab(global::Prometheus.FirstTheme.Resources.Strings.Get("ProfileData").ToUpper(), DetailTab, TabSelected.ProfileDetail);
            accountTab.TabSelected += (sender, args) =>
            {
                if (_canChangeTab == true)
                {
                    SelectedTab = accountTab.TabKind;
                }
            };
            tabs.Add(accountTab);

            // The settings screen is embedded only when its themed page is a LoadingPage, and then
            // only its Content, cast to Layout, goes into the tab. DidAppear and DidDisappear are
            // forwarded by hand so the wrapped page still reacts as if shown and hidden.
            var settingsPG = (new global::Prometheus.User.SettingsPage(null, true)).GetThemedPage();
            if (settingsPG is LoadingPage)
            {
                var SettingsContainerView = (Layout)((LoadingPage)settingsPG).Content;

                var setingsTab = new CustomAccountTab(Strings.Get("Settings"), SettingsContainerView, TabSelected.Settings);
                setingsTab.TabSelected += (sender, e) =>
                {
                    LabelsView.IsVisible = false;
                    ProfileDetView.IsVisible = true;
                    if (_canChangeTab == true)
                    {
                        SelectedTab = setingsTab.TabKind;
                    }

                    ((LoadingPage)settingsPG).DidAppear?.Invoke(this, new EventArgs());
                };
                setingsTab.TabUnselected += (sender, e) =>
                {
                    ((LoadingPage)settingsPG).DidDisappear?.Invoke(this, new EventArgs());
                };
                tabs.Add(setingsTab);
            }

            // Finds the first tab whose kind equals tabToSelected and keeps index 0 otherwise.
            // Example: Settings gives index 1 when the settings tab was added, and stays 0 when
            // the themed page was not a LoadingPage.
            int selectedIndex = 0;
            for (var i = 0; i < tabs.Count; i++)
            {
                var tab = tabs[i];
                if (tab is CustomAccountTab && (tab as CustomAccountTab).TabKind == tabToSelected)
                {
                    selectedIndex = i;
                    break;
                }
            }

            var tabbedView = new TabbedView(tabs, selectedIndex);

            // Font family names differ by platform: a plain family name on iOS, an asset path with
            // a family suffix on Android, and null elsewhere, which leaves the default font.
            tabbedView.ButtonFontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;

            tabsView.Content = tabbedView;

            CanOpenMenu = canOpenMenu;
            // The system navigation bar is hidden because the page draws its own bar button.
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            SetMenuButtonImage();
            // The image is recomputed whenever the menu refreshes, so the unread-notification
            // variant follows the current count.
            Prometheus.MenuRefreshed += (sender, e) =>
            {
                SetMenuButtonImage();
            };
            // Colour arrays from Configs: MainColors[0] is the background and gradient start,
            // TextColors[0] the header text and selected tab title, TextColors[1] the unselected
            // tab titles.
            BackgroundColor = Configs.MainColors[0];
            _textColor = Configs.TextColors[0];
            tabbedView.SelectedTabTitleColor = Configs.TextColors[0];
            tabbedView.DefaultTabTitleColor = Configs.TextColors[1];

            ViewContentView.StartColor = Configs.MainColors[0];
            ViewContentView.EndColor = Configs.TextColors[0];

            // Any exception while reading or showing the current user is reported through
            // DisplayUnknownError, and construction continues.
            try
            {
                var user = Configs.GetCurrentUser();
                Refresh(user);
            }
            catch (Exception ex)
            {
                Prometheus.DisplayUnknownError(ex);
            }

            NameField.Title = global::Prometheus.FirstTheme.Resources.Strings.Get("NameFieldLabel");
            SurnameField.Title = global::Prometheus.FirstTheme.Resources.Strings.Get("SurnameFieldLabel");

            // The edit button starts hidden; only Unlock reveals it.
            NameSurnameEditButton.IsEnabled = false;
            NameSurnameEditButton.IsVisible = false;

            // Order matters: SelectedTab is set before LoadIscrittiCorsi so the rebuilt tab set
            // preselects it. Lock resets editing on every appearance, and GetUserFields reloads
            // custom fields each time.
            DidAppear += (object sender, EventArgs e) =>
            {
                ButtonView.FadeTo(1, 700, Easing.Linear);
                LogoutButtonView.FadeTo(1, 700, Easing.Linear);

                if (loadFlag)
                {
                    SelectedTab = tabToSelected;
                }
                loadFlag = false;
                Lock();
                tabbedView.OnAppearing?.Invoke(this, new EventArgs());
                LoadIscrittiCorsi();
                GetUserFields();
            };
            //TrackEvent

            Prometheus.TrackEvent("Page: \"Account Detail Page\" visited (NewAccountDetailPage)");
        }

        /// <summary>
        /// Static account deletion. The returned task completes with true once the server answers,
        /// whether or not the deletion succeeded, and also on a request error. It completes with
        /// false at once when no user is logged in. On success it completes after the confirmation
        /// alert closes but before the local sign-out steps that follow.
        /// </summary>
        public static Task deleteUser()
        {
            var tcs = new TaskCompletionSource<bool>();
            if (Configs.IsUserLogged)
            {
                var api = new HttpHelper();
                // The POST carries empty query and body dictionaries; the server identifies the
                // user from the request itself.
                api.JsonPost<Valsaria.Utils.HttpResponse>("api_user_delete.php", new Dictionary<string, string>(), new Dictionary<string, string>());
                api.OnResult += async (object sender, EventArgs e) =>
                {
                    var _event = (Valsaria.Utils.HttpHelperEventArgs<Valsaria.Utils.HttpResponse>)e;
                    // Any Success value other than 1 counts as failure; the server's error text is
                    // shown and no local state changes.
                    if (_event.response.Success != 1)
                    {
                        tcs.TrySetResult(true);
                        await Prometheus.DisplayError(_event.response.Error);
                        return;
                    }
                    await Prometheus.DisplayAlert("Operazione Completata", "Il tuo account è stato cancellato", "Chiudi");
                    tcs.TrySetResult(true);

                    // Local sign-out: clear the logged flag, token, saved user, unread count and
                    // selected client, and hide the menu when login binding is on. Navigation runs
                    // on the main thread, and then Configs and user data are reinitialised.
                    Valsaria.Utils.UserPreferences.Save("logged", false);
                    global::Prometheus.Core.Configs.Token = null;
                    if (Configs.IsLoginBinding)
                    {
                        Configs.ShowMenu = false;
                    }
                    Valsaria.Utils.UserPreferences.JsonSave<global::Prometheus.Core.Entities.User>("user", null);
                    global::Prometheus.Core.Configs.DaLeggereNotifiche = 0;

                    NewBookPage.SelectedCliente = null;

                    Device.BeginInvokeOnMainThread(
                          () =>
                          {
                              global::Prometheus.Navigation.ControllerPage.RefreshMenu();
                              global::Prometheus.Navigation.ControllerPage.ReturnToRootPage(false, false);
                          }
                        );
                    global::Prometheus.Core.Configs.Initialize();
                    Prometheus.LoadUserData();
                };
                // A transport error completes the task with true and shows nothing.
                api.OnError += (object sender, Exception e) =>
                {
                    tcs.TrySetResult(true);
                };
            }
            else
            {
                tcs.TrySetResult(false);
            }

            return tcs.Task;
        }

        /// <summary>
        /// Four image cases when the menu can open, by platform and unread count. Example: iOS with
        /// 3 unread gives menu2Not.png, Android with 0 unread gives menuAccount.png. Without the
        /// menu the back arrow is used whatever the count.
        /// </summary>
        void SetMenuButtonImage()
        {
            if (CanOpenMenu == true)
            {
                if (Device.RuntimePlatform != "Android")
                {
                    if (global::Prometheus.Core.Configs.GetAllUnreadNotification > 0)
                    {
                        BarButton.Image =  (FileImageSource)"menu2Not.png";
                    }
                    else
                    {
                        BarButton.Image =  (FileImageSource)"menu2.png";
                    }
                }
                else
                {
                    if (global::Prometheus.Core.Configs.GetAllUnreadNotification > 0)
                    {
                        BarButton.Image =  (FileImageSource)"menuNot.png";
                    }
                    else
                    {
                        BarButton.Image =  (FileImageSource)"menuAccount.png";
                    }
                }
            }
            else
            {
                BarButton.Image =  (FileImageSource)"leftArrow.png";
            }
        }

        /// <summary>
        /// Called on every DidAppear and by UnlockButtonCommitted; DetailTab.Lock handles the
        /// fields inside the tab.
        /// </summary>
        public void Lock()
        {
            _unlocked = false;
            NameSurnameEditButton.IsEnabled = false;
            NameSurnameEditButton.IsVisible = false;
            DetailTab.Lock();
        }

        /// <summary>
        /// The only place that sets _unlocked to true and reveals the name/surname edit button.
        /// </summary>
        public void Unlock()
        {
            _unlocked = true;
            NameSurnameEditButton.IsEnabled = true;
            NameSurnameEditButton.IsVisible = true;
            DetailTab.Unlock();
        }

        /// <summary>
        /// The action sheet returns the chosen label; only the two literal labels are handled, so
        /// cancel or dismissal does nothing.
        /// </summary>
        private async void ImgGesture_Tapped(object sender, EventArgs e)
        {
            var options = await Prometheus.CurrentPage.DisplayActionSheet("Foto profilo", "Chiudi", null, new string[] {
                "Visualizza",
                "Modifica"
            });

            if (options == "Visualizza")
            {
                global::Prometheus.Core.Entities.Image img;
                // Viewing prefers the stored profile_picture. Without one it builds an Image whose
                // four size fields all hold the avatar, and opens the gallery at index 0.
                if (Configs.GetCurrentUser().profile_picture != null)
                {
                    img = Configs.GetCurrentUser().profile_picture;
                }
                else
                {
                    img = new global::Prometheus.Core.Entities.Image { AbsolutePath = Configs.GetCurrentUser().avatar, Preview = Configs.GetCurrentUser().avatar, BigPreview = Configs.GetCurrentUser().avatar, MiniPreview = Configs.GetCurrentUser().avatar }; ;
                }
                Prometheus.OpenGalleryPage(new List<global::Prometheus.Core.Entities.Image> { img }, 0);
            }
            else if (options == "Modifica")
            {
                // ChoosePic is async void and is not awaited, so this handler returns before the
                // pick finishes.
                ChoosePic();
            }
        }

        /// <summary>
        /// Fills the header from newUserInfo, then refreshes DetailTab and the side menu so both
        /// show the same data.
        /// </summary>
        public void Refresh(global::Prometheus.Core.Entities.User newUserInfo)
        {
            RefreshProfilePic(newUserInfo);
            UserName.Text = newUserInfo.nome_utente + " " + newUserInfo.cognome_utente;
            // A blank or whitespace-only friend code hides the label instead of showing just the
            // prefix.
            if (!string.IsNullOrWhiteSpace(newUserInfo.codice_amico))
            {
                FriendCode.Text = "Codice amico: " + newUserInfo.codice_amico;
                FriendCode.IsVisible = true;
            }
            else
            {
                FriendCode.IsVisible = false;
            }
            DetailTab.Refresh(newUserInfo);
            ControllerPage.RefreshMenu();
        }

        /// <summary>
        /// The subscription record taken from Configs.UserData. It decides which tabs
        /// LoadIscrittoDetailTabs builds and supplies the balances shown in the header.
        /// </summary>
        IscrittoCorso iscritto { get; set; }
		List<IscrittoCorso> atleti { get; set; }
		List<JALVOVIAContratti> contratti { get; set; }

        /// <summary>
        /// Two stages: when cached UserData exists, tabs are built from it at once, the completion
        /// runs, and tab tracking is enabled. RefreshData then always reloads, so with cached data
        /// the completion runs here and again after the reload.
        /// </summary>
        public void LoadIscrittiCorsi(Action completion = null)
        {
            if(Configs.UserData != null) {
                iscritto = Configs.UserData.iscritto;
                LoadIscrittoDetailTabs();
                if(completion != null) {
                    completion();
                }
                _canChangeTab = true;
            }
            RefreshData(completion);
        }

        /// <summary>
        /// Snapshots UserData, reloads it, and rebuilds the tabs only when the new value is
        /// non-null and not Equals to the snapshot. The completion runs after every reload whether
        /// or not anything changed.
        /// </summary>
        public void RefreshData(Action completion = null)
        {
            var confBefore = Configs.UserData;
            Prometheus.LoadUserData((obj) =>
            {
                if (Configs.UserData != null && !Configs.UserData.Equals(confBefore))
                {
                    iscritto = Configs.UserData.iscritto;

                    LoadIscrittoDetailTabs();
                    _canChangeTab = true;
                }
                completion?.Invoke();
            });
        }

        /// <summary>
        /// Kind of the tab the user last chose; rebuilds use it to reselect the same tab.
        /// </summary>
        public TabSelected SelectedTab { get; set; }

        /// <summary>
        /// Rebuilds the whole tab set in this order: profile, Immobili, points card, credit,
        /// crediti, prizes, gift card, LAVORO, settings. The new TabbedView replaces
        /// tabsView.Content. Example: gestione_credito true, gestione_crediti false, no gift cards,
        /// stato_iscrizione "INSERITO" and no points card give profile, credit, prizes, LAVORO and
        /// settings.
        /// </summary>
        void LoadIscrittoDetailTabs()
        {
            var showPrizes = false;

            MoovmentTabWrapper moovmentWrapper = null;
            MoovmentCreditiTabWrapper moovmentCreditiWrapper = null;
            PrizeTabWrapper prizeWrapper = null;
            BadgeTabWrapper badgeWrapper = null;

            var tabs = new List<global::Prometheus.Core.Entities.Tab>();

            var accountTab = new CustomAccountTab(global::Prometheus.FirstTheme.Resources.Strings.Get("ProfileData").ToUpper(), DetailTab, TabSelected.ProfileDetail);
            // Unlike the constructor's tabs, these handlers record SelectedTab unconditionally,
            // because data is loaded by now.
            accountTab.TabSelected += (sender, e) =>
            {
                SelectedTab = accountTab.TabKind;
                LabelsView.IsVisible = false;
                ProfileDetView.IsVisible = true;
            };
            tabs.Add(accountTab);

            // The Immobili tab depends only on this Configs string being exactly "1", not on the
            // subscription record.
            if (global::Prometheus.Core.Configs.QUATAREL == "1")
            {
                var ImmobiliView = new ImmobiliDetailTab(this);

                var ImmobiliTab = new CustomAccountTab("IMMOBILI", ImmobiliView, TabSelected.Immobili);
                ImmobiliTab.TabSelected += (sender, e) =>
                {
                    SelectedTab = ImmobiliTab.TabKind;
                };
                tabs.Add(ImmobiliTab);
            }

            TesseraFidelityView tabTessera = null;
            // At most one points tab. tessera_fidelity wins over tessera_fidelity_activity, and
            // the boolean argument tells TesseraFidelityView which of the two it received. The
            // handler reads the field at selection time.
            if (iscritto != null && iscritto.has_tessera_punti)
            {
                if (iscritto.tessera_fidelity != null)
                {
                    tabTessera = new TesseraFidelityView(iscritto.tessera_fidelity, this, true, iscritto.tessera_fidelity_movimenti, iscritto);
                    var tesseraTab = new CustomAccountTab(Strings.Get("tessera_punti"), tabTessera, TabSelected.PointCard);
                    tesseraTab.TabSelected += (sender, e) =>
                    {
                        SelectedTab = tesseraTab.TabKind;
                        HandleTesseraTabSelected(iscritto.tessera_fidelity);
                    };
                    tabs.Add(tesseraTab);
                    showPrizes = true;
                }
                else if (iscritto.tessera_fidelity_activity != null)
                {
                    tabTessera = new TesseraFidelityView(iscritto.tessera_fidelity_activity, this, false, iscritto.tessera_fidelity_movimenti, iscritto);
                    var tesseraTab = new CustomAccountTab(Strings.Get("tessera_punti"), tabTessera, TabSelected.PointCard);
                    tesseraTab.TabSelected += (sender, e) =>
                    {
                        SelectedTab = tesseraTab.TabKind;
                        HandleTesseraTabSelected(iscritto.tessera_fidelity_activity);
                    };
                    tabs.Add(tesseraTab);
                    showPrizes = true;
                }
            }

            // Every credit-related tab sits under gestione_credito; crediti, gift card and LAVORO
            // also need it, each with its own extra condition.
            if (iscritto != null && iscritto.gestione_credito)
            {
                moovmentWrapper = new MoovmentTabWrapper(iscritto, this);
                var creditWrapperTitle = Strings.Get("buono_spesa");
                var creditWrapper = new CustomAccountTab(creditWrapperTitle, moovmentWrapper, TabSelected.Credit);
                creditWrapper.TabSelected += (sender, e) =>
                {
                    SelectedTab = creditWrapper.TabKind;
                    HandleCreditTabSelected();
                };
                tabs.Add(creditWrapper);

                if (iscritto.gestione_crediti)
                {
                    moovmentCreditiWrapper = new MoovmentCreditiTabWrapper(iscritto, this);
                    var creditiWrapperTitle = "CREDITI";
                    var creditiWrapper = new CustomAccountTab(creditiWrapperTitle, moovmentCreditiWrapper, TabSelected.Crediti);
                    creditiWrapper.TabSelected += (sender, e) =>
                    {
                        SelectedTab = creditiWrapper.TabKind;
                        HandleCreditTabSelected("crediti");
                    };
                    tabs.Add(creditiWrapper);
                }

                prizeWrapper = new PrizeTabWrapper(iscritto, this);
                var prizetWrapper = new CustomAccountTab(Strings.Get("premi_vinti"), prizeWrapper, TabSelected.Prize);
                prizetWrapper.TabSelected += (sender, e) =>
                {
                    SelectedTab = prizetWrapper.TabKind;
                    HandleCreditTabSelected();
                };
                tabs.Add(prizetWrapper);
                showPrizes = true;

                // A null or empty gift_cards list means no gift card tab.
                if (iscritto.gift_cards != null && iscritto.gift_cards.Count > 0)
                {
                    var giftCardTabView = new GiftCardListTab(iscritto, this);
                    var giftCardTab = new CustomAccountTab("GIFT CARD", giftCardTabView, TabSelected.GiftCard);
                    giftCardTab.TabSelected += (sender, e) =>
                    {
                        SelectedTab = giftCardTab.TabKind;
                        HandleCreditTabSelected();
                    };
                    tabs.Add(giftCardTab);
                }
                // Exact, case-sensitive match on the enrolment state.
                if(iscritto.stato_iscrizione == "INSERITO") {
                    badgeWrapper = new BadgeTabWrapper(iscritto, this);
                    var badgetWrapper = new CustomAccountTab("LAVORO", badgeWrapper, TabSelected.Badge);
                    badgetWrapper.TabSelected += (sender, e) =>
                    {
                        SelectedTab = badgetWrapper.TabKind;
                        HandleBadgeTabSelected();
                    };
                    tabs.Add(badgetWrapper);
                }
            }

            // A fresh settings page is created on every rebuild, with the same LoadingPage check
            // and appear/disappear forwarding as in the constructor.
            var settingsPG = (new global::Prometheus.User.SettingsPage(null, true)).GetThemedPage();
            if (settingsPG is LoadingPage)
            {
                var SettingsContainerView = (Layout)((LoadingPage)settingsPG).Content;

                var setingsTab = new CustomAccountTab(Strings.Get("Settings"), SettingsContainerView, TabSelected.Settings);
                setingsTab.TabSelected += (sender, e) =>
                {
                    LabelsView.IsVisible = false;
                    ProfileDetView.IsVisible = true;
                    SelectedTab = setingsTab.TabKind;
                    ((LoadingPage)settingsPG).DidAppear?.Invoke(this, new EventArgs());
                };
                setingsTab.TabUnselected += (sender, e) =>
                {
                    ((LoadingPage)settingsPG).DidDisappear?.Invoke(this, new EventArgs());
                };
                tabs.Add(setingsTab);
            }

            // Reselects SelectedTab and falls back to the profile tab at index 0 when that kind no
            // longer exists. Example: SelectedTab Credit after gestione_credito turned false
            // selects the profile tab.
            int selectedIndex = 0;
            for (var i = 0; i < tabs.Count; i++)
            {
                var tab = tabs[i];
                if (tab is CustomAccountTab && (tab as CustomAccountTab).TabKind == SelectedTab)
                {
                    selectedIndex = i;
                    break;
                }

            }

            var tabbedView = new TabbedView(tabs, selectedIndex);

            tabbedView.ButtonFontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;

            tabbedView.SelectedTabTitleColor = Configs.TextColors[0];
            tabbedView.DefaultTabTitleColor = Configs.TextColors[1];
            tabsView.Content = tabbedView;

            // Raised by hand because the new TabbedView is inserted into a page that is already
            // showing.
            tabbedView.OnAppearing?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Swaps the profile header for the points balance. Blank punti shows "0", and "120" shows
        /// as a large 120 followed by a small " punti". The subtitle gives the uppercased card name
        /// and its number on two lines.
        /// </summary>
        private void HandleTesseraTabSelected(global::Prometheus.Core.Entities.TesseraFidelity tessera)
        {
            ProfileDetView.IsVisible = false;

            var firstColor = new Span { Text = !string.IsNullOrWhiteSpace(tessera.punti) ? tessera.punti : "0", FontSize = 45 };
            firstColor.FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;

            var secondColor = new Span { Text = " punti", FontSize = 15 };
            secondColor.FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;

            FormattedString formattedString = new FormattedString();
            formattedString.Spans.Add(firstColor);
            formattedString.Spans.Add(secondColor);

            CreditoLabel.FormattedText = formattedString;
            CreditoSubTitle.Text = "Tessera: " + tessera.nome.ToUpper() + "\nNumero: " + tessera.numero;
            LabelsView.IsVisible = true;
        }

        /// <summary>
        /// Default mode shows valore_credito formatted with the currency suffix; the credit, prize
        /// and gift card tabs use it. "crediti" mode shows crediti with an empty suffix and the
        /// subtitle "Crediti".
        /// </summary>
        private void HandleCreditTabSelected(string mode = "")
        {
            ProfileDetView.IsVisible = false;

            var firstColor = new Span { Text = Prometheus.NumberFormat(iscritto.valore_credito, false), FontSize = 45 };
            firstColor.FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;

            var secondColor = new Span { Text = " " + Configs.Valuta, FontSize = 20 };
            if (mode == "crediti")
            {
                firstColor = new Span { Text = Prometheus.NumberFormat(iscritto.crediti, false), FontSize = 45 };
                secondColor = new Span { Text = "", FontSize = 20 };

            }
            secondColor.FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;

            FormattedString formattedString = new FormattedString();
            formattedString.Spans.Add(firstColor);
            formattedString.Spans.Add(secondColor);

            CreditoLabel.FormattedText = formattedString;
            if (mode == "crediti")
            {
                CreditoSubTitle.Text = "Crediti";

            }
            else
            {
                CreditoSubTitle.Text = Strings.Get("valore_buono_spesa");
            }
            LabelsView.IsVisible = true;
        }
		/// <summary>
		/// Shows saldoTotaleBadge with the currency suffix and the subtitle "Saldo Badge", in the
		/// same layout as the credit header.
		/// </summary>
		private void HandleBadgeTabSelected()
        {
            ProfileDetView.IsVisible = false;

            var firstColor = new Span { Text = Prometheus.NumberFormat(iscritto.saldoTotaleBadge, false), FontSize = 45 };
            firstColor.FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;


            var secondColor = new Span { Text = " " + Configs.Valuta, FontSize = 20 };
            secondColor.FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;

            FormattedString formattedString = new FormattedString();
            formattedString.Spans.Add(firstColor);
            formattedString.Spans.Add(secondColor);

            CreditoLabel.FormattedText = formattedString;

            CreditoSubTitle.Text = "Saldo Badge";
            LabelsView.IsVisible = true;
        }

        /// <summary>
        /// With the menu enabled it toggles the side menu open or closed; otherwise it pops this
        /// page.
        /// </summary>
        void GoBack(System.Object sender, System.EventArgs e)
        {
            if (CanOpenMenu)
            {
                ControllerPage.IsPresented = !ControllerPage.IsPresented; //apre e chiude menu 
            }
            else
            {
                ControllerPage.PopBack(true);
            }
        }

		   /// <summary>
		   /// Clears _userFields and raises IsLoadingCustomFields before the request, so DetailTab
		   /// shows a loading state. Every outcome (success, server failure, transport error)
		   /// lowers the flag, and only success stores MissingFields.
		   /// </summary>
		   void GetUserFields() {
			DetailTab.IsLoadingCustomFields = true;
            DetailTab._userFields = null;
			var query = new Dictionary<string, string> {
				["action"] = "get"
			};
			var api = new HttpHelper();
			api.Get<MissingFieldsHttpResponse>("api_user_fields_v2.php", query, null, true);
			api.OnResult += (object sender, EventArgs e) => {
				var _event = (Valsaria.Utils.HttpHelperEventArgs<MissingFieldsHttpResponse>)e;
				var response = _event.response;
				if(response.Success == 1) {
                    DetailTab._userFields = response.MissingFields;
					DetailTab.IsLoadingCustomFields = false;
				}
				else
				{
                    DetailTab.IsLoadingCustomFields = false;
					Prometheus.DisplayError(response.Error);
				}
			};
			api.OnError += (object sender, Exception e) => {
				DetailTab.IsLoadingCustomFields = false;
				Prometheus.DisplayUnknownError(e);
			};
		}

        /// <summary>
        /// Runs only after permission is granted. The picked files arrive later through the
        /// delegate callbacks, not from the awaited call.
        /// </summary>
        private async void SelectMultipleImages()
        {
            if (await CheckPermissionsAsync())
            {
                Media = new ObservableCollection<PickerMediaFile>();
                await _multiMediaPickerService.PickPhotosAsync();
            }
        }

        /// <summary>
        /// Checks the photos permission, shows a rationale when the platform asks for one, then
        /// requests it. Returns true only on Granted. An Unknown status returns false silently, any
        /// other status shows a denial alert, and an exception is logged and alerted before
        /// returning false.
        /// </summary>
        private async Task<bool> CheckPermissionsAsync()
        {
            bool retVal = false;
            try
            {
                var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.PhotosPermission>();

                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Photos))
                    {
                        await Prometheus.DisplayAlert("Alert", "Need Storage permission to access to your photos.", "Ok", "Cancel", Valsaria.Utils.AlertKind.Undefined);
                    }

                    status = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionAsync<Plugin.Permissions.PhotosPermission>();
                }

                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    retVal = true;
                }
                else if (status != Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
                {
                    await Prometheus.DisplayAlert("Alert", "Permission Denied. Can not continue, try again.", "Ok", "Cancel", Valsaria.Utils.AlertKind.Undefined);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                await Prometheus.DisplayAlert("Alert", "Error. Can not continue, try again.", "Ok", "Cancel", Valsaria.Utils.AlertKind.Undefined);
            }
            return retVal;
        }

        /// <summary>
        /// Offers only the sources the device supports. With neither gallery picking nor a usable
        /// camera it warns and stops. The chosen label is matched against the same localized
        /// strings.
        /// </summary>
        public async void ChoosePic()
        {
            var ActionSheetTitle = global::Prometheus.Resources.Strings.Get("MediaActionSheetTitle");
            var options = new List<string>();
            //prende dalla memoria del telefono, se a true
            if (Plugin.Media.CrossMedia.Current.IsPickPhotoSupported)
            {
                options.Add(global::Prometheus.Resources.Strings.Get("PhotoFromCameraRoll"));
            }
            //foto con telecamera, se a true
            if (Plugin.Media.CrossMedia.Current.IsCameraAvailable && Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
            {
                options.Add(global::Prometheus.Resources.Strings.Get("PhotoFromCamera"));
            }
            //mostra popup per accesso alle foto
            if (options.Count == 0)
            {
                await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"), global::Prometheus.Resources.Strings.Get("MediaPickError"), Valsaria.Resources.Strings.Get("Close"));
                return;
            }
            var actions = options.ToArray();
            var result = await Prometheus.CurrentPage.DisplayActionSheet(ActionSheetTitle, Valsaria.Resources.Strings.Get("Close"), null, actions);
            var actionsList = new List<string>();
            actionsList.AddRange(actions);
            Plugin.Media.Abstractions.MediaFile mediaFile = null;
            try
            {
                if (result == global::Prometheus.Resources.Strings.Get("PhotoFromCameraRoll"))
                {
                    // The gallery path is fire-and-forget and continues in OnMediaPickedCompleted.
                    SelectMultipleImages();
                }
                else if (result == global::Prometheus.Resources.Strings.Get("PhotoFromCamera"))
                {
                    // The camera photo is stored under Receipts, named from the UTC time as
                    // yyyyMMdd_HHmmss.jpg, at medium size and quality 92.
                    var storeCameraMediaOptions = new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                    {
                        Directory = "Receipts",
                        Name = string.Format("{0:yyyyMMdd_HHmmss}.jpg", DateTime.UtcNow),
                        CompressionQuality = 92,
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
                        SaveMetaData = true,
                    };
                    mediaFile = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(storeCameraMediaOptions);

                }
                else if (result == global::Prometheus.Resources.Strings.Get("VideoFromCameraRoll"))
                {
                    mediaFile = await Plugin.Media.CrossMedia.Current.PickVideoAsync();
                }
                else if (result == global::Prometheus.Resources.Strings.Get("VideoFromCamera"))
                {
                    var storeVideoOptions = new Plugin.Media.Abstractions.StoreVideoOptions()
                    {
                        Directory = "Videos",
                        Name = string.Format("{0:yyyyMMdd_HHmmss}.mp4", DateTime.UtcNow),
                        Quality = Plugin.Media.Abstractions.VideoQuality.Low

                    };
                    mediaFile = await Plugin.Media.CrossMedia.Current.TakeVideoAsync(storeVideoOptions);
                }
                else
                {
                    return;
                }

                // No file means nothing was captured or picked, and the method ends quietly.
                if (mediaFile == null)
                {
                    return;
                }

                // Reads the captured file fully into memory on the main thread, then uploads it
                // under the last '/' segment of its path. Unlike the gallery path, no empty or
                // size check happens here.
                Device.BeginInvokeOnMainThread(
                    () =>
                    {
                        Stream mediaStream = mediaFile.GetStream();
                        byte[] upfilebytes;
                        using (var memoryStream = new MemoryStream())
                        {
                            mediaStream.CopyTo(memoryStream);
                            upfilebytes = memoryStream.ToArray();
                        }
                        ImageSource img = ImageSource.FromStream(() => { return mediaStream; });
                        UploadImage(upfilebytes, GetFileNameFromPath(mediaFile.Path));

                    }
                );
            }
            catch (Exception ex)
            {
                await Prometheus.DisplayUnknownError(ex);
            }
        }

        /// <summary>
        /// Per-file callback with no work; everything happens once the whole selection completes.
        /// </summary>
        public void OnMediaPicked(
            PickerMediaFile pickerMediaFile
        )
        {
        }

        /// <summary>
        /// One confirmation covers the whole selection. Each file is then opened as a FileStream
        /// and passed to HandleFileSelection, and UploadImage asks again for each file.
        /// </summary>
        public void OnMediaPickedCompleted(
            IList<PickerMediaFile> pickerMediaFiles
        )
        {
            Device.BeginInvokeOnMainThread(
                async () =>
                 {
                     var doOperation = await Prometheus.DisplayAlert(global::Prometheus.Resources.Strings.Get("SendinFileTitle"),
                         global::Prometheus.Resources.Strings.Get("SendinFileConfirm"), global::Prometheus.FirstTheme.Resources.Strings.Get("Send"), Valsaria.Resources.Strings.Get("Cancel"), Valsaria.Utils.AlertKind.Undefined).ConfigureAwait(true);
                     if (!doOperation) // if user click NO
                     {
                         return;
                     }
                     foreach (var media in pickerMediaFiles)
                     {
                         string filename = media.Path;
                         HandleFileSelection(new System.IO.FileStream(filename, FileMode.Open, FileAccess.Read), filename);
                     }
                 }
            );
        }

        /// <summary>
        /// An empty path is ignored. The bytes are copied on the main thread, empty files are
        /// rejected, and anything over 20 * 1000 * 1000 = 20,000,000 bytes is refused; 20,000,001
        /// bytes fails, exactly 20,000,000 passes.
        /// </summary>
        private void HandleFileSelection(Stream mediaFileStream, string mediaFilePath)
        {
            if (string.IsNullOrEmpty(mediaFilePath))
            {
                return;
            }

            Device.BeginInvokeOnMainThread(
                 () =>
                 {
                     Stream mediaStream = mediaFileStream;

                     byte[] upfilebytes;
                     using (var memoryStream = new MemoryStream())
                     {
                         mediaStream.CopyTo(memoryStream);
                         upfilebytes = memoryStream.ToArray();
                     }
                     if (upfilebytes == null || upfilebytes.Length == 0)
                     {
                         Prometheus.DisplayError("Si è verificato un errore con il file selezionato");
                         return;
                     }
                     if (upfilebytes.Length > 20 * 1000 * 1000)
                     {
                         Prometheus.DisplayError("Il file selezionato è troppo grande. Selezionane uno più piccolo per continuare.");
                         return;
                     }
                     UploadImage(upfilebytes, GetFileNameFromPath(mediaFilePath));
                 }
            );
        }

        /// <summary>
        /// After confirmation it posts a multipart body: the bytes as part "media" with the file
        /// name, plus a text part "testo". The action and the static parameters from Configs are
        /// URL-encoded into the query string of the same endpoint GetUserFields uses.
        /// </summary>
        public void UploadImage(byte[] upfilebytes, string filename)
        {
            Device.BeginInvokeOnMainThread(
                    async () =>
                    {
                        var doOperation = await Prometheus.DisplayAlert("Modifica Immagine Profilo", "Sei sicuro di voler modificare la tua immagine profilo con la foto selezionata?", "Si", Valsaria.Resources.Strings.Get("Cancel"), Valsaria.Utils.AlertKind.Undefined).ConfigureAwait(true);
                        if (!doOperation) // if user click NO
                        {
                            return;
                        }

                        try
                        {
                            // AppIsLoading is raised first and the method yields for 100 ms before
                            // the request starts.
                            Prometheus.AppIsLoading = true;
                            await Task.Delay(100);

                            var client = new HttpClient();
                            var multipartContent = new MultipartFormDataContent();
                            ByteArrayContent fileStreamContent = new ByteArrayContent(upfilebytes);
                            var textResult = new StringContent("prova");
                            multipartContent.Add(fileStreamContent, "media", filename);
                            multipartContent.Add(textResult, "testo");

                            var query = new Dictionary<string, string> {
                                ["action"] = "change_profile_picture"
                            };
                            query = Configs.AddStaticHttpQueryParams(query, false);
                            var content = "";
                            var values = new List<KeyValuePair<string, string>>();
                            foreach (KeyValuePair<string, string> keyValuePair in query)
                            {
                                values.Add(new KeyValuePair<string, string>(keyValuePair.Key, keyValuePair.Value));
                            }
                            content = new FormUrlEncodedContent(values).ReadAsStringAsync().Result;
                            var response = await client.PostAsync(Configs.BaseUrl + "/api_user_fields_v2.php?" + content, multipartContent);
                            var response2 = response.Content.ReadAsStringAsync().Result;
                            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<ChangeProfilePictureHttpResponse>(response2);

                            // The loading flag drops before the result is checked, so error alerts
                            // appear without the loader.
                            Prometheus.AppIsLoading = false;

                            // Success==1 writes the new picture into the stored user, saves it,
                            // and refreshes both this page and the side menu from the saved copy.
                            if (result.Success == 1)
                            {
                                var currentUser = Configs.GetCurrentUser();
                                currentUser.profile_picture = result.NewProfilePic;
                                Configs.SaveCurrentUser(currentUser);
                                RefreshProfilePic(Configs.GetCurrentUser());
                                ControllerPage.RefreshMenu(); // per aggiornare l'immagine in menu
                            }
                            else
                            {
                                await Prometheus.DisplayError(result.Error);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure, including a response that does not deserialize, also
                            // clears the loading flag before the error is shown.
                            Prometheus.AppIsLoading = false;
                            await Prometheus.DisplayUnknownError(ex);
                        }
                    }
            );
        }

        /// <summary>
        /// A null user leaves the current picture; otherwise the Preview of DynamicProfilePicture
        /// is shown.
        /// </summary>
        private void RefreshProfilePic(global::Prometheus.Core.Entities.User newUserInfo)
        {
            if (newUserInfo == null)
            {
                return;
            }
            ProfilePic.Source = newUserInfo.DynamicProfilePicture.Preview;
        }

        /// <summary>
        /// Splits on '/' only and keeps the last piece: "/storage/pics/a.jpg" gives "a.jpg", and a
        /// path with no '/' comes back whole.
        /// </summary>
        private string GetFileNameFromPath(string path){
            var splitted = path.Split('/');
            return splitted.Last();
        }
    }
}
