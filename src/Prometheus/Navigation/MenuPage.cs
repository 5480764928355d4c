/*
 * Builds the app's side drawer menu and handles taps on it. GetThemedPage fills MenuItems through
 * GetMenuItems, wraps them in one of three themed drawer pages chosen by Configs.CurrentMenuTheme,
 * and stores that page in the static _menuPage so later refreshes and LoadUserData reach it.
 * GetMenuItems reads Configs and the current user to build one of three lists: an Appeal list, an
 * admin list shown while ShowAdminActivities is true for a non-demo admin retailer, or the regular
 * customer list. OnMenuItemSelected expands or collapses group headers by inserting or removing
 * their sub-items in MenuItems. For other entries it runs the entry's page factory and action,
 * then passes the entry's ShowAdminActivities value to the static property. When that value
 * changes the mode, the setter rebuilds the list through MenuInstance.
 */
using HtmlAgilityPack;
using Newtonsoft.Json;
using Prometheus.Activity;
using Prometheus.Admin;
using Prometheus.Admin.Chat;
using Prometheus.Admin.Customers;
using Prometheus.Admin.Forms;
using Prometheus.Admin.Reservation;
using Prometheus.Community;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.Navigation;
using Prometheus.DemoCode;
using Prometheus.Documents;
using Prometheus.Helpers;
using Prometheus.Messages;
using Prometheus.Navigation;
using Prometheus.Product;
using Prometheus.Resources;
using Prometheus.User;
using Prometheus.UtilityPages;
using Prometheus.Videocall.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Essentials;
using Valsaria.Services;
using Valsaria.UI.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using static Valsaria.UI.Themes.Instantiator;
using Valsaria.UI.Widgets;
using Valsaria.Utils;
using Prometheus.Admin.CodaCasse;
using Prometheus.Admin.AdminUsers;
using Prometheus.Admin.Tables;

namespace Prometheus.Navigation
{
    /// <summary>
    /// IThemedPage factory for the drawer. MenuInstance, _menuPage and the ShowAdminActivities flag
    /// are static and point at the most recently created instance and themed page, so one menu is
    /// expected to be live at a time. Creating another MenuPage redirects later mode changes to the
    /// new instance.
    /// </summary>
    public class MenuPage : IThemedPage
    {
        /// <summary>
        /// Themed drawer page built by the latest GetThemedPage call. RefreshMenuItems,
        /// OnMenuItemSelected and HandleIsExpandedStateChanged use it without a null check, so
        /// GetThemedPage must run before any of them. LoadUserData only tests its type, so it does
        /// nothing while this is still null.
        /// </summary>
        private static IMenuPage _menuPage;
        /// <summary>
        /// Newest instance, set by the constructor. The ShowAdminActivities setter calls
        /// RefreshMenuItems on it, so the list that gets rebuilt belongs to whichever MenuPage was
        /// constructed last.
        /// </summary>
        public static MenuPage MenuInstance { get; set; }

        /// <summary>
        /// Facebook share service, resolved through DependencyService when the instance is created.
        /// Get yields null when the platform registers no implementation. Together with the Google
        /// service, this decides whether GetMenuItems adds the Share App entry, and ShareApp offers
        /// a choice only when this one is present.
        /// </summary>
        Valsaria.Services.Social.Facebook.IShareService _fbShareService
        {
            get;
            set;
        } = DependencyService.Get<Valsaria.Services.Social.Facebook.IShareService>();

        /// <summary>
        /// Google share service, resolved the same way. Here it only counts in the check that adds
        /// the Share App entry.
        /// </summary>
        Valsaria.Services.Social.Google.IShareService _gplusShareService
        {
            get;
            set;
        } = DependencyService.Get<Valsaria.Services.Social.Google.IShareService>();

        /// <summary>
        /// Only its Unfocus event is used: OnMenuItemSelected raises it just before pushing a page,
        /// so a listener can drop focus from a search box. The null-conditional invoke does nothing
        /// when no handler is attached.
        /// </summary>
        MenuSearchItem searchObj {
            get;
            set;
        } = new MenuSearchItem();

        /// <summary>
        /// Registers this instance as MenuInstance so that a later change of ShowAdminActivities
        /// can rebuild its items.
        /// </summary>
        public MenuPage()
        {
            MenuInstance = this;
        }
        
        /// <summary>
        /// Backing flag for ShowAdminActivities. It starts false, so the admin list stays hidden
        /// until something assigns true.
        /// </summary>
        static bool _showAdminActivities;
        /// <summary>
        /// Selects between the admin list and the regular list in GetMenuItems. The getter never
        /// returns null. Assigning null is ignored, which is how entries built with
        /// ShowAdminActivities = null leave the mode alone when OnMenuItemSelected passes their
        /// value in. A different non-null value stores the flag and rebuilds MenuInstance's items.
        /// Assigning the same value does nothing, so repeated taps on admin entries cause no
        /// rebuild.
        /// </summary>
        public static bool? ShowAdminActivities
        {
            get
            {
                return _showAdminActivities;
            }
            set
            {
                bool prev = _showAdminActivities;
                bool? next = value;
                if (next != null)
                {
                    if ((prev != next))
                    {
                        _showAdminActivities = next.Value;
                        // Without a constructed MenuPage the flag is still stored, and the next
                        // GetMenuItems call reads it.
                        if (MenuInstance != null)
                        {
                            MenuInstance.RefreshMenuItems();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flat list bound to the drawer. Headers, separators and the footer are plain entries, and
        /// an expanded header's sub-items sit directly after it. For that reason expanding and
        /// collapsing edit this collection in place instead of rebuilding it.
        /// </summary>
        ObservableCollection<object> MenuItems { get; set; }

        /// <summary>
        /// Builds the item list and the drawer page for the configured theme. Theme 2 and theme 3
        /// use their own MenuPage types with the menu2 icon names. Any other value, an unknown
        /// number included, falls back to the first theme. All branches set the same title, the
        /// colors from CurrentMenuColors (black and white when it is null), the selection handler
        /// and the header handler, and store the page in _menuPage. args is not read.
        /// </summary>
        public Page GetThemedPage(params object[] args)
        {
            var title = "Menù";

            MenuItems = GetMenuItems();

            switch (Configs.CurrentMenuTheme) {
                case 2:
                    MenuSecondTheme.MenuPage secondThemeMenuPage = new MenuSecondTheme.MenuPage
                    {
                        Title = title,
                        MenuItemsSource = MenuItems,
                        MainColor = (Configs.CurrentMenuColors != null) ? Configs.CurrentMenuColors.AppMenuHeaderSfondo : Color.Black,
                        TextColor = (Configs.CurrentMenuColors != null) ? Configs.CurrentMenuColors.AppMenuHeaderTesto : Color.White
                    };
                    // Each GetThemedPage call creates a new page, so these handlers belong to that
                    // page alone. Tapping the header opens the login page or the account page
                    // through GoToUserPage.
                    secondThemeMenuPage.MenuItemSelected += OnMenuItemSelected;
                    secondThemeMenuPage.HeaderTapped += (object sender, EventArgs e) => { GoToUserPage(); };
                    _menuPage = secondThemeMenuPage;
                    // The icon shows the unread notification count as it is when the page is
                    // built. A count above zero picks the marked variant, e.g. 3 unread gives
                    // menu2Not.png and 0 gives menu2.png. The assignment is queued with
                    // BeginInvokeOnMainThread, so it can land after the page has been returned.
                    if (Configs.GetAllUnreadNotification > 0) {
                        Device.BeginInvokeOnMainThread(() => {
                            secondThemeMenuPage.Icon = "menu2Not.png";
                        });
                    }
                    else {
                        Device.BeginInvokeOnMainThread(() => {
                            secondThemeMenuPage.Icon = "menu2.png";
                        });
                    }
                    return secondThemeMenuPage;

                case 3:
                    MenuThirdTheme.MenuPage thirdThemeMenuPage = new MenuThirdTheme.MenuPage {
                        Title = title,
                        MenuItemsSource = MenuItems,
                        MainColor = (Configs.CurrentMenuColors != null) ? Configs.CurrentMenuColors.AppMenuHeaderSfondo : Color.Black,
                        TextColor = (Configs.CurrentMenuColors != null) ? Configs.CurrentMenuColors.AppMenuHeaderTesto : Color.White
                    };
                    thirdThemeMenuPage.MenuItemSelected += OnMenuItemSelected;
                    thirdThemeMenuPage.HeaderTapped += (object sender, EventArgs e) => { GoToUserPage(); };
                    _menuPage = thirdThemeMenuPage;
                    // Same icon rule as theme 2, with the same file names.
                    if (Configs.GetAllUnreadNotification > 0) {
                        Device.BeginInvokeOnMainThread(() => {
                            thirdThemeMenuPage.Icon = "menu2Not.png";
                        });
                    }
                    else {
                        Device.BeginInvokeOnMainThread(() => {
                            thirdThemeMenuPage.Icon = "menu2.png";
                        });
                    }
                    return thirdThemeMenuPage;

                default:
                    FirstTheme.Navigation.MenuPage firstThemeMenuPage = new FirstTheme.Navigation.MenuPage
                    {
                        Title = title,
                        MenuItemsSource = MenuItems,
                        MainColor = (Configs.CurrentMenuColors != null) ? Configs.CurrentMenuColors.AppMenuHeaderSfondo : Color.Black,
                        TextColor = (Configs.CurrentMenuColors != null) ? Configs.CurrentMenuColors.AppMenuHeaderTesto : Color.White
                    };
                    firstThemeMenuPage.MenuItemSelected += OnMenuItemSelected;
                    firstThemeMenuPage.HeaderTapped += (object sender, EventArgs e) => { GoToUserPage(); };
                    _menuPage = firstThemeMenuPage;
                    // The first theme uses menuNot.png and menu.png instead of the menu2 names
                    // shared by themes 2 and 3.
                    if (Configs.GetAllUnreadNotification > 0) {
                        Device.BeginInvokeOnMainThread(() => {
                            firstThemeMenuPage.Icon = "menuNot.png";
                        });
                    }
                    else {
                        Device.BeginInvokeOnMainThread(() => {
                            firstThemeMenuPage.Icon = "menu.png";
                        });
                    }
                    return firstThemeMenuPage;
            }
        }

        /// <summary>
        /// Rebuilds the whole list from the current Configs and rebinds it to the stored themed
        /// page. Every group comes back collapsed, because GetMenuItems creates each header that
        /// has sub-items with IsExpanded = false. GetThemedPage must have run first, or _menuPage
        /// is null.
        /// </summary>
        public void RefreshMenuItems()
        {
            MenuItems = null;
            MenuItems = GetMenuItems();
            _menuPage.MenuItemsSource = MenuItems;
        }

        /// <summary>
        /// Builds the live-stream entry. The label defaults to "Diretta" and is replaced by
        /// Configs.DicituraLive when that is not blank. IsButton is true only for the third theme,
        /// which adds this entry near the end of the customer list instead of near the top.
        /// </summary>
        MenuListItem VoceLive(bool IsButton = false) {
            string dicitura = "Diretta";
            if (!string.IsNullOrWhiteSpace(Configs.DicituraLive)) {
                dicitura = Configs.DicituraLive;
            }
            return new MenuListItem
            {
                Text = dicitura,
                BlinkSupported = true,
                Action = async (object sender, EventArgs args) =>
                {
                    // Prometheus.isVideoCallPageOpening keeps a second tap from opening another
                    // video call page while one is on its way. The flag is set before the helper
                    // is called, and nothing in this method clears it.
                    if (Prometheus.isVideoCallPageOpening)
                    {
                        return;
                    }
                    Prometheus.isVideoCallPageOpening = true;

                    // Two callbacks go to the helper: the first closes the drawer, the second is
                    // empty.
                    VideocallHelper.OpenUserVideoCallPage(()=>
                    {
                        ControllerPage.IsPresented = false;
                    }, () => {});
                },
                FAImage = "\uf03d",
                IsButton = IsButton
            };
        }
        /// <summary>
        /// Builds a new list from Configs on every call. Each entry carries a page factory
        /// (InstanceNewPage, run only when tapped), an Action, or sub-items, plus an optional
        /// ShowAdminActivities value that OnMenuItemSelected writes back after the tap. Because
        /// factories run at tap time, the checks inside them, such as the login checks, see the
        /// state at that moment and not at build time.
        /// </summary>
        ObservableCollection<object> GetMenuItems()
        {
            var menuItems = new ObservableCollection<object>();

            // The Appeal list is fixed: search, favourites, bookings, messages, settings and
            // account entries between two separators, then the version footer. It skips the admin
            // and customer sections entirely.
            if (Configs.IsAppeal) {
                SeparatorListItem sep = new SeparatorListItem();
                menuItems.Add(sep);                

                menuItems.Add(new MenuListItem {Text = "Ricerca", PageToPush = new InstanceNewPage(() => {
                        return new global::Prometheus.Appeal.Search.SimpleSearchPage();
                }), imageSource = "Icona_Lente2_1.png", order = -1 });
                menuItems.Add(new MenuListItem {Text = "Ricerca Avanzata", PageToPush = new InstanceNewPage(() => {
                            return new global::Prometheus.Appeal.Search.AdvancedSearchPage();
                    }), imageSource = "Icona_Lente1_1.png", order = -1 });

                string imgPath = "";
                // Each login-gated entry reads the stored "logged" preference, which defaults to
                // false, when it is tapped. When it is false, the login page is pushed instead of
                // the target page.
                menuItems.Add(new MenuListItem {Text = "Preferiti", PageToPush = new InstanceNewPage(() => {
                        Page p;
                        if (UserPreferences.Get("logged", false)) {
                            p = new global::Prometheus.Appeal.Activity.FavouritesPage();
                        }
                        else {
                            p = new LoginPage("").GetThemedPage();
                        }
                        return p;
                    }), imageSource = imgPath, order = -1 });
                menuItems.Add(new MenuListItem {Text = "Prenotazioni", PageToPush = new InstanceNewPage(() => {
                        Page p;
                        if (UserPreferences.Get("logged", false)) {
                            p = new NewOrderPage(false, false).GetThemedPage();
                        }
                        else {
                            p = new LoginPage("").GetThemedPage();
                        }
                        return p;
                    }), imageSource = "prenotazioni_1.png", order = -1 });
                menuItems.Add(new MenuListItem {Text = "Messaggi", PageToPush = new InstanceNewPage(() => { 
                        Page p;
                        if (UserPreferences.Get("logged", false)) {
                            p = new MessagesPage().GetThemedPage();
                        }
                        else {
                            p = new LoginPage("").GetThemedPage();
                        }
                        return p;
                    }),
                    imageSource = "Icona_Aereoplanino_Mess_1.png",
                    order = -1 });
                menuItems.Add(new MenuListItem {Text = "Impostazioni", PageToPush = new InstanceNewPage(() => {
                        Page p;
                        if (UserPreferences.Get("logged", false)) {
                            p = new global::Prometheus.Appeal.User.AppealSettingsPage();
                        }
                        else {
                            p = new LoginPage("").GetThemedPage();
                        }
                        return p;
                    }),
                    imageSource = "Icona_Ingranaggio2_01_1.png", order = -1 });
                menuItems.Add(new MenuListItem {Text = "Modifica dati account", PageToPush = new InstanceNewPage(() => {
                        Page p;
                        if (UserPreferences.Get("logged", false)) {
                            p = new User.AccountDetailPage(true, FirstTheme.User.TabSelected.ProfileDetail).GetThemedPage();
                        }
                        else {
                            p = new LoginPage("").GetThemedPage();
                        }
                        return p;
                    }),
                    imageSource = "Icona_User_1.png", order = -1 });

                SeparatorListItem sep2 = new SeparatorListItem();
                menuItems.Add(sep2);

                // Footer text is built with string.Format, e.g. AppVersion 3.2 gives "Versione
                // corrente: 3.2".
                var footer = new FooterListItem
                {
                    Version = string.Format("Versione corrente: {0}", Valsaria.Configs.AppVersion)
                };
                menuItems.Add(footer);
            }
            else {
                // Admin mode needs all four conditions: the mode flag is true, the user is an
                // admin, the app is a retailer, and the app is not a demo. Because the flag is
                // compared as a nullable with == true, a null would count as false. Most entries
                // here carry ShowAdminActivities = true so that tapping them keeps the mode. The
                // activity switcher and the closing entry carry null and change the mode in their
                // own actions.
                if (ShowAdminActivities == true && Configs.IsAdmin && Configs.IsRetailer && !Configs.IsDemo) {
                        menuItems.Add(new MenuListItem
                        {
                            Text = "Dashboard",
                            PageToPush = new InstanceNewPage(() => { return new AdminPage(); }),
                            imageSource = "demo.png",
                            ShowAdminActivities = true
                        });

                        // Chat entry. Outside the support activity it opens the support chat
                        // route, labelled with ChatTextAssistenza. Inside the support activity it
                        // opens the ordinary chat route, labelled with ChatText. In both cases the
                        // localized ChatWithUs text is used when the configured label is blank.
                        // The badge shows DaLeggereMessaggi either way.
                        var cwu = Strings.Get("ChatWithUs");
                        if (Configs.CurrentActivity.Id != Configs.IdAttivitaAssistenza)
                        {
                            if (!string.IsNullOrWhiteSpace(Configs.ChatTextAssistenza))
                            {
                                cwu = Configs.ChatTextAssistenza;
                            }
                            menuItems.Add(new MenuListItem
                            {
                                imageSource = "messaggiMenu.png",
                                Text = cwu,
                                Action = (object sender, EventArgs args) =>
                                {
                                    PerformAction("/chatassistenza/");
                                },
                                ShowAdminActivities = true,
                                non_letti = Configs.DaLeggereMessaggi
                            });
                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(Configs.ChatText))
                            {
                                cwu = Configs.ChatText;
                            }
                            menuItems.Add(new MenuListItem
                            {
                                imageSource = "messaggiMenu.png",
                                Text = cwu,
                                Action = (object sender, EventArgs args) =>
                                {
                                    PerformAction("/chat/");
                                },
                                ShowAdminActivities = true,
                                non_letti = Configs.DaLeggereMessaggi
                            });
                        }

                        // Notifications entry, with its badge taken from DaLeggereNotifiche.
                        menuItems.Add(new MenuListItem
                        {
                            Text = Strings.Get("Notifications"),
                            PageToPush = new InstanceNewPage(() => { return new NotificationPage().GetThemedPage(); }),
                            imageSource = "notifiche.png",
                            ShowAdminActivities = true,
                            non_letti = Configs.DaLeggereNotifiche
                        });

                        // The live broadcast entry appears only for users with can_live. Its
                        // factory logs the visit before opening the preferences page.
                        if (Configs.GetCurrentUser().can_live)
                        {   
                            menuItems.Add(new MenuListItem
                            {
                                Text = "Trasmetti in Diretta",
                                FAImage = "\uf1eb",
                                PageToPush = new InstanceNewPage(() => {
                                    Prometheus.TrackEvent("(ADMIN) Page: \"Live Page\" visited (LivePage)");
                                    return new Videocall.Views.LiveVideoPreferencesPage();
                                }),
                                ShowAdminActivities = true
                            });
                        }
                        // The cash-queue management entry opens ElencoCasse. The customer list has
                        // its own queue entry under the same IsGestCoda flag.
                        if (Configs.IsGestCoda) {
                            MenuListItem pagina_coda = new MenuListItem {
                                Text = "Coda Casse",
                                PageToPush = new InstanceNewPage(() => {
                                    return new ElencoCasse();
                                }),
                                ShowAdminActivities = true,
                                FAImage = "\uf090"
                            };
                            menuItems.Add(pagina_coda);
                        }

                        // HasAdminCredit adds two admin entries: this scanner and "Attiva Gift
                        // Card" further down. The scanner runs AdminPage.HandleScanCustomerCode as
                        // its action instead of pushing a page.
                        if (Configs.HasAdminCredit) {
                            var scanCode = new MenuListItem {
                                Text = "Scansiona Codice",
                                ShowAdminActivities = true,
                                FAImage = "\uf029",
                            };
                            scanCode.Action += (object sender, EventArgs e) => {
                                AdminPage.HandleScanCustomerCode();
                            };
                            menuItems.Add(scanCode);
                        }

                        // The table list appears only when at least one restaurant is configured.
                        if (Configs.HasAtLeastOneRestourant)
                        {
                            menuItems.Add(new MenuListItem
                            {
                                Text = "Lista Tavoli",
                                PageToPush = new InstanceNewPage(() => {
                                    return new TableListPage();
                                }),
                                FAImage = "\uf0f5",
                                ShowAdminActivities = true
                            });
                        }

                        // The attendance entry needs the feature flag, a current user, and
                        // gestione_presenza equal to the string "1". Any other value, null
                        // included, hides it.
                        if (Configs.GestionePresenze && Configs.GetCurrentUser() != null && Configs.GetCurrentUser().gestione_presenza == "1") {                            
                            menuItems.Add(new MenuListItem
                            {
                                Text = "Gestione Presenza",
                                PageToPush = new InstanceNewPage(() => { return new PresenzaPage(); }),
                                FAImage = "\uf2c0",
                                ShowAdminActivities = true
                            });
                        }

                        // Orders group, shown only with VisCarrelloAdmin and the user's
                        // elenco_prenotazioni permission. Its sub-items are gathered in
                        // ordersSubitems and attached to one collapsed header, so they enter
                        // MenuItems only when that header is tapped open.
                        if (Configs.VisCarrelloAdmin && Configs.GetCurrentUser().autorizzazioni.elenco_prenotazioni)
                        {
                            List<MenuSubItem> ordersSubitems = new List<MenuSubItem>();
                            ordersSubitems.Add(new MenuSubItem
                            {
                                Text = "Lista Ordini/Prenotazioni",
                                PageToPush = new InstanceNewPage(() =>
                                {
                                    // An AdminVersioning of "error" stops navigation: an error is
                                    // shown and the factory returns null, so OnMenuItemSelected
                                    // pushes nothing and the drawer stays open.
                                    if (Configs.AdminVersioning == "error") {
                                        Prometheus.DisplayError("Errore nelle configurazioni dei tuoi progetti");
                                        return null;
                                    }
                                    Prometheus.TrackEvent("(ADMIN) Page: \"Orders List Page\" visited (ReservationListPage)");
                                    if (Configs.Whitelabel == "RENTATO") {
                                        return new ReservationListPage(null, null);
                                    }
                                    else {
                                        return new ReservationListPage(null, null);
                                    }
                                }),
                                FAImage = "\uf03a",
                                non_letti = Configs.DaLeggereReservationAdmin,
                                ShowAdminActivities = true
                            });

                            ordersSubitems.Add(new MenuSubItem
                            {
                                Text = "Nuovo Ordine",
                                FAImage = "\uf067",
                                PageToPush = new InstanceNewPage(() =>
                                {
                                    // TipologiaProdottiAdmin is cleared before the checks, so it
                                    // is reset even when one of the checks below stops the new
                                    // order.
                                    Configs.TipologiaProdottiAdmin = "";
                                    if (Configs.AdminVersioning == "error") {
                                        Prometheus.DisplayError("Errore nelle cofigurazioni dei tuoi progetti");
                                        return null;
                                    }
                                    // A null AdminActivities and an empty one (case 0 below) both
                                    // show the generic error and return null.
                                    if (Configs.AdminActivities == null) {
                                        Prometheus.DisplayUnknownError();
                                        return null;
                                    }
                                    Core.Entities.Activity selectedActivity = null;
                                    var count = Configs.AdminActivities.Count;
                                    // One activity goes straight to ChooseProductPage. With more
                                    // than one, the user picks from an action sheet.
                                    switch (count) {
                                        case 0:
                                            Prometheus.DisplayUnknownError();
                                            return null;
                                        case 1:
                                            selectedActivity = Configs.AdminActivities[0];
                                            break;
                                        default:
                                            // Keys are the 1-based position plus the name, so
                                            // activities with the same name still get distinct
                                            // keys. Null entries are skipped but keep their
                                            // number: for [A, null, C] the choices are "1 - A" and
                                            // "3 - C".
                                            var act_dictionary = new Dictionary<string, Core.Entities.Activity>();
                                            for(int i = 0; i<Configs.AdminActivities.Count; i++)
                                            {
                                                var fav = Configs.AdminActivities[i];
                                                if(fav!=null)
                                                {
                                                    string key = (i+1).ToString()+" - "+fav.Name;
                                                    act_dictionary[key] = fav;
                                                }
                                            }
                                            // The sheet is awaited on the main thread after the
                                            // factory has already returned null. The chosen page
                                            // is pushed from this callback, not by
                                            // OnMenuItemSelected.
                                            Device.BeginInvokeOnMainThread(async () => {
                                                var sel = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Scegli a quale attività associare il nuovo ordine", "Chiudi", null, act_dictionary.Keys.ToArray());
                                                // Cancel returns the "Chiudi" label, which is never a
                                                // key, so dismissing the sheet opens no page.
                                                if(sel != null && act_dictionary.ContainsKey(sel)) {
                                                    ControllerPage.IsPresented = false;
                                                    ControllerPage.PushNewRootPage(new ChooseProductPage(act_dictionary[sel], "categoria", ""));
                                                    // If the mode is still true at this point, the
                                                    // setter does nothing. If the mode was switched off
                                                    // while the sheet was open, this turns it back on
                                                    // and rebuilds the list.
                                                    ShowAdminActivities = true;
                                                }
                                            });
                                            return null;
                                    }
                                    return new ChooseProductPage(selectedActivity, "categoria", "");
                                }),
                                ShowAdminActivities = true
                            });

                            // The calendar sub-item is added only when VisCalendarAdmin is set, so
                            // the group holds two or three sub-items.
                            if (Configs.VisCalendarAdmin)
                            {
                                ordersSubitems.Add(new MenuSubItem
                                {
                                    Text = "Calendario",
                                    FAImage = "\uf073",
                                    PageToPush = new InstanceNewPage(() => {
                                        var page = new Admin.Reservation.CalendarPage();
                                        return page;
                                    }),
                                    ShowAdminActivities = true
                                });
                            }

                            // Icon glyph for the orders header. One specific app id swaps it for a
                            // different glyph.
                            string ordini_img = "\uf07a";
                            if(Configs.CurrentAppId == "1905") {
                                ordini_img = "\uf0ad";
                            }

                            // The header's badge repeats the reservation counter shown on the list
                            // sub-item, so the count is visible while the group is collapsed.
                            menuItems.Add(new MenuListItem
                            {
                                Text = "Ordini e Prenotazioni",
                                SubItems = ordersSubitems,
                                non_letti = Configs.DaLeggereReservationAdmin,
                                FAImage = ordini_img,
                                IsExpanded = false,
                                ShowAdminActivities = true
                            });
                        }

                        // Each of the following blocks checks one permission flag of the current
                        // user's autorizzazioni. Where an entry has a badge, it comes from a
                        // matching Configs counter.
                        if (Configs.GetCurrentUser().autorizzazioni.contatti_ricevuti)
                        {
                            menuItems.Add(new MenuListItem
                            {
                                Text = "Contatti Ricevuti",
                                PageToPush = new InstanceNewPage(() => {
                                    Prometheus.TrackEvent("(ADMIN) Page: \"Forms List Page\" visited (FormsListPage)");
                                    return new Admin.Forms.FormsListPage("", false);
                                }),
                                FAImage = "\uf2bc",
                                non_letti = Configs.DaLeggereFormsAdmin,
                                ShowAdminActivities = true
                            });
                        }

                        if (Configs.GetCurrentUser().autorizzazioni.chat_clienti)
                        {
                            menuItems.Add(new MenuListItem
                            {
                                Text = Strings.Get("CostumerChats"),
                                PageToPush = new InstanceNewPage(() => {
                                    Prometheus.TrackEvent("(ADMIN) Page: \"Customers Chat List Page\" visited (BraviroChatList)");
                                    return new BraviroChatList();
                                }),
                                FAImage = "\uf0e6",
                                non_letti = Configs.DaLeggereMessaggiAdminIscritto,
                                ShowAdminActivities = true
                            });
                        }

                        // The customer list opens with a null argument and logs the visit when
                        // tapped.
                        if (Configs.GetCurrentUser().autorizzazioni.lista_clienti)
                        {
                            menuItems.Add(new MenuListItem
                            {
                                Text = "Lista Clienti",
                                PageToPush = new InstanceNewPage(() => {
                                    Prometheus.TrackEvent("(ADMIN) Page: \"Customers List Page\" visited (CustomerListPage)");
                                    return new Admin.Customers.CustomerListPage(null);
                                }),
                                FAImage = "\uf0c0",
                                ShowAdminActivities = true
                            });
                        }

                        // Gift card activation is the second HasAdminCredit entry. Its badge
                        // reuses DaLeggereMessaggiAdmin, the same counter as the internal chat
                        // entry.
                        if (Configs.HasAdminCredit)
                        {
                            menuItems.Add(new MenuListItem
                            {
                                Text = "Attiva Gift Card",
                                PageToPush = new InstanceNewPage(() => { return new ActivateGiftCardPage(); }),
                                imageSource = "gift.png",
                                non_letti = Configs.DaLeggereMessaggiAdmin,
                                ShowAdminActivities = true
                            });
                        }

                        if (Configs.GetCurrentUser().autorizzazioni.chat_interna)
                        {
                            menuItems.Add(new MenuListItem
                            {
                                Text = Strings.Get("UserChats"),
                                PageToPush = new InstanceNewPage(() => {
                                    Prometheus.TrackEvent("(ADMIN) Page: \"Admins Chat List Page\" visited (BraviroAdminChatList)");
                                    return new BraviroAdminChatList();
                                }),
                                FAImage = "\uf086",
                                non_letti = Configs.DaLeggereMessaggiAdmin,
                                ShowAdminActivities = true
                            });
                        }

                        // The admin user list logs the visit before opening AdminListPage.
                        if (Configs.GetCurrentUser().autorizzazioni.lista_utenti)
                        {
                            menuItems.Add(new MenuListItem
                            {
                                Text = "Lista Utenti",
                                PageToPush = new InstanceNewPage(() => {
                                    Prometheus.TrackEvent("(ADMIN) Page: \"Admins List Page\" visited (AdminListPage)");
                                    return new AdminListPage();
                                }),
                                FAImage = "\uf0b1",
                                ShowAdminActivities = true
                            });
                        }

                        // These entries read AdminActivities[0] only when the list holds at least
                        // one item.
                        if (Configs.AdminActivities != null && Configs.AdminActivities.Count > 0 && !string.IsNullOrWhiteSpace(Configs.AdminActivities[0].LiveEditApp))
                        {
                            menuItems.Add(new MenuListItem
                            {
                                Text = "Live Edit App",
                                PageToPush = new InstanceNewPage(() => { return new WebViewPage("Live Edit App", Configs.AdminActivities[0].LiveEditApp, false, false, true); }),
                                FAImage = "\uf0d0",
                                ShowAdminActivities = true
                            });
                        }
                        if (Configs.AdminActivities != null && Configs.AdminActivities.Count > 0 && !string.IsNullOrWhiteSpace(Configs.AdminActivities[0].NuovaAzienda))
                        {
                            // A ModeNuovaAzienda of "external" opens the link in the system
                            // browser. Any other value, null included, shows it in an in-app
                            // WebViewPage.
                            if(Configs.AdminActivities[0].ModeNuovaAzienda == "external") {
                                menuItems.Add(new MenuListItem
                                {
                                    Text = "Nuova Azienda",
                                    Action = (object sender, EventArgs args) => {
                                        Browser.OpenAsync(Configs.AdminActivities[0].NuovaAzienda, BrowserLaunchMode.SystemPreferred);
                                    },
                                    FAImage = "\uf290",
                                    ShowAdminActivities = true
                                });
                            }
                            else {
                                menuItems.Add(new MenuListItem
                                {
                                    Text = "Nuova Azienda",
                                    PageToPush = new InstanceNewPage(() => { return new WebViewPage("Nuova Azienda", Configs.AdminActivities[0].NuovaAzienda, false, true, true); }),
                                    FAImage = "\uf290",
                                    ShowAdminActivities = true
                                });
                            }
                        }
                        if (Configs.AdminActivities != null && Configs.AdminActivities.Count > 0 && !string.IsNullOrWhiteSpace(Configs.AdminActivities[0].NuovoIscritto))
                        {
                            // Same rule as above for the new-customer link: "external" opens the
                            // system browser, and anything else opens an in-app WebViewPage.
                            if(Configs.AdminActivities[0].ModeNuovoIscritto == "external") {
                                menuItems.Add(new MenuListItem
                                {
                                    Text = "Nuovo Cliente",
                                    Action = (object sender, EventArgs args) => {
                                        Browser.OpenAsync(Configs.AdminActivities[0].NuovoIscritto, BrowserLaunchMode.SystemPreferred);
                                    },
                                    FAImage = "\uf234",
                                    ShowAdminActivities = true
                                });
                            }
                            else {
                                menuItems.Add(new MenuListItem
                                {
                                    Text = "Nuovo Cliente",
                                    PageToPush = new InstanceNewPage(() => { return new WebViewPage("Nuovo Cliente", Configs.AdminActivities[0].NuovoIscritto, false, true, true); }),
                                    FAImage = "\uf234",
                                    ShowAdminActivities = true
                                });
                            }
                        }
                        // "Contenuti App" opens the LiveEditProdotti link of the first admin
                        // activity in a WebViewPage.
                        if (Configs.AdminActivities != null && Configs.AdminActivities.Count > 0 && !string.IsNullOrWhiteSpace(Configs.AdminActivities[0].LiveEditProdotti))
                        {
                            menuItems.Add(new MenuListItem
                            {
                                Text = "Contenuti App",
                                PageToPush = new InstanceNewPage(() => { return new WebViewPage("Contenuti App", Configs.AdminActivities[0].LiveEditProdotti, false, false, true); }),
                                FAImage = "\uf0d0",
                                ShowAdminActivities = true
                            });
                        }
                        // This separator sits between the admin tools and the activity switcher
                        // with its closing entry.
                        menuItems.Add(new SeparatorListItem());
                        // Activity switcher. It lists every admin activity except the one whose Id
                        // equals CurrentAppId, and only when the current activity has a project
                        // code and the admin list is not empty.
                        if (Configs.CurrentActivity.HasCodiceProgetto && Configs.AdminActivities != null && Configs.AdminActivities.Count > 0)
                        {
                            if (ShowAdminActivities != null) {
                                if (ShowAdminActivities == true) {
                                    // foreach gives each lambda its own act, so every entry
                                    // switches to the activity it was built for.
                                    foreach (var act in Configs.AdminActivities) {
                                        if (act.Id != Configs.CurrentAppId) {
                                            // ShowAdminActivities = null on these entries means
                                            // OnMenuItemSelected leaves the mode to the action.
                                            menuItems.Add(new MenuListItem {
                                                imageSource = "demo.png",
                                                Text = act.Name,
                                                ShowAdminActivities = null,
                                                Action = (object sender, EventArgs args) => {
                                                    // One fixed activity Id is handled like the "Torna
                                                    // a" entry below instead of through
                                                    // HandleActivitySelection.
                                                    if (act.Id != "2307")
                                                    {
                                                        Prometheus.HandleActivitySelection(act);
                                                    }
                                                    else
                                                    {
                                                        ControllerPage.IsPresented = false;
                                                        MenuPage.ShowAdminActivities = false;
                                                        ControllerPage.ReturnToRootPage(false, false);
                                                    }
                                                }
                                            });
                                        }
                                    }
                                    // A separator follows the activity list only when the switcher
                                    // was shown.
                                    menuItems.Add(new SeparatorListItem());
                                }
                            }
                        }
                        // "Torna a" closes the drawer and turns admin mode off, which rebuilds the
                        // list as the customer menu, then returns to the root page. The entry's
                        // own ShowAdminActivities is null, so the write-back after the action does
                        // not undo the false.
                        menuItems.Add(new MenuListItem
                        {
                            imageSource = "demo.png",
                            Text = "Torna a " + Configs.RetailerAppName,
                            Action = (object sender, EventArgs args) =>
                            {
                                ControllerPage.IsPresented = false;
                                MenuPage.ShowAdminActivities = false;
                                ControllerPage.ReturnToRootPage(false, false);
                            },
                            ShowAdminActivities = null
                        });
                }
                else {
                // The customer list starts with a link to the admin panel for a logged-in admin
                // retailer with ViewPanel. Its ShowAdminActivities = true means that after
                // AdminPage is pushed, the mode flips on and the drawer is rebuilt as the admin
                // list. Its badge uses the dashboard unread total.
                if (Configs.IsUserLogged && Configs.IsAdmin && Configs.IsRetailer && Configs.ViewPanel) {
                    menuItems.Add(new MenuListItem {
                        imageSource = "demo.png",
                        Text = Strings.Get("ManagementPanel"),
                        PageToPush = new InstanceNewPage(() => { return new AdminPage(); }),
                        non_letti = Configs.GetAllUnreadNotificationDashboard,
                        ShowAdminActivities = true
                    });
                }
                
                // ShowMenu controls two blocks: this one (live, queue, instant win, lottery) and a
                // later one (call, chat, cards, community, invites, private area, dynamic
                // entries).
                if (Configs.ShowMenu)
                {     
                    // Outside the third theme the live entry goes here, at the top. The third
                    // theme adds it as a button further down.
                    if(Configs.CurrentMenuTheme != 3 && Configs.HasLive) {
                        menuItems.Add(VoceLive());
                    }

                    // Customer side of the queue feature: CodaCassaPage opened with true.
                    if (Configs.IsGestCoda) {
                        menuItems.Add(new MenuListItem
                        {
                            Text = "Mettiti in Coda",
                            PageToPush = new InstanceNewPage(() => { return new CodaCasse.CodaCassaPage(true); }),
                            FAImage = "\uf090"
                        });
                    }

                    // The instant win and lottery entries each need a non-blank title and OnFlag
                    // false. The title is also the entry's label.
                    if (!string.IsNullOrWhiteSpace(Configs.TitleInstantWin) && !Configs.OnFlag) {
                        menuItems.Add(new MenuListItem
                        {
                            Text = Configs.TitleInstantWin,
                            PageToPush = new InstanceNewPage(() => { return new UI.InstantWin.InstantWinPage(Configs.IdInstantWin); }),
                            non_letti = Configs.InstantWinAlert,
                            FAImage = "\uf005"
                        });
                    }

                    if (!string.IsNullOrWhiteSpace(Configs.TitleLotteria) && !Configs.OnFlag) {
                        menuItems.Add(new MenuListItem
                        {
                            Text = Configs.TitleLotteria,
                            PageToPush = new InstanceNewPage(() => { return new UI.Lotteria.LotteriaPage(); }),
                            FAImage = "\uf091"
                        });
                    }
                }
                
                // A logged-in user gets a collapsed Account group. Its sub-items are added in this
                // order: agent extras, loyalty card, credit, smart credit, profile, beach
                // check-in, cart-related entries, delivery preferences, settings, logout.
                if (Configs.IsUserLogged)
                {
                    var list = new List<MenuSubItem>();
                    // The quotes entry appears only for agents under one specific whitelabel
                    // value. It opens the forms list filtered by the name "Preventivi".
                    if (Configs.Whitelabel == "GARDARO" && Configs.GetCurrentUser() != null && Configs.GetCurrentUser().is_agente) {
                        list.Add(new MenuSubItem {
                            Text = "Preventivi",
                            FAImage = "\uf114",
                            PageToPush = new InstanceNewPage(() => { 
                                var preventivi = new Admin.Forms.FormsListPage("Preventivi", true);  
                                return preventivi; 
                            }),
                        });
                    }
                    // The business card entry needs an agent with a non-empty cellulare. Tapping
                    // it calls Prometheus.ShareVCard.
                    if (Configs.GetCurrentUser() != null && Configs.GetCurrentUser().is_agente && !string.IsNullOrEmpty(Configs.GetCurrentUser().cellulare)) {
                        var vcardItem = new MenuSubItem
                        {
                            FAImage = "\uf2bc",
                            Text = "Biglietto da visita",
                        };
                        vcardItem.Action += (sender, e) => { Prometheus.ShareVCard(); };
                        list.Add(vcardItem);
                    }
                    // Loyalty card label. When both card objects exist, tessera_fidelity is used
                    // and tessera_fidelity_activity is ignored.
                    if (Configs.UserData != null && Configs.UserData.iscritto != null && Configs.UserData.iscritto.has_tessera_punti) {
                        if (Configs.UserData.iscritto.tessera_fidelity != null)
                        {
                            string dicitura = Strings.Get("tessera_punti_lower");
                            if(!string.IsNullOrWhiteSpace(Configs.UserData.iscritto.tessera_fidelity.punti)) {
                                // Points are parsed with en-GB rules, so "12.5" reads as twelve
                                // and a half. They are then formatted with two decimals in the
                                // current culture: " (P.TI 12.50)", or " (P.TI 12,50)" under
                                // Italian settings. A value that is not a number makes
                                // double.Parse throw a FormatException out of GetMenuItems.
                                dicitura += string.Format(" (P.TI {0:0.00})", double.Parse(Configs.UserData.iscritto.tessera_fidelity.punti, CultureInfo.CreateSpecificCulture("en-GB")));
                            }
                            else {
                                // Blank or missing points show " (P.TI 0)", with no decimals.
                                dicitura += " (P.TI 0)";                                
                            }
                            list.Add(new MenuSubItem {
                                Text = dicitura,
                                FAImage = "\uf2bb",
                                PageToPush = new InstanceNewPage(() => { return new AccountDetailPage(true, FirstTheme.User.TabSelected.PointCard).GetThemedPage(); }),
                            });
                        }
                        else if (Configs.UserData.iscritto.tessera_fidelity_activity != null)
                        {
                            string dicitura = Strings.Get("tessera_punti_lower");
                            if(!string.IsNullOrWhiteSpace(Configs.UserData.iscritto.tessera_fidelity_activity.punti)) {
                                // Same parsing and formatting as above, applied to the activity
                                // card's points.
                                dicitura += string.Format(" (P.TI {0:0.00})", double.Parse(Configs.UserData.iscritto.tessera_fidelity_activity.punti, CultureInfo.CreateSpecificCulture("en-GB")));
                            }
                            else {
                                dicitura += " (P.TI 0)";                                
                            }
                            list.Add(new MenuSubItem {
                                Text = dicitura,
                                FAImage = "\uf2bb",
                                PageToPush = new InstanceNewPage(() => { return new AccountDetailPage(true, FirstTheme.User.TabSelected.PointCard).GetThemedPage(); }),
                            });
                        }
                    }
                    if (Configs.UserData != null && Configs.UserData.iscritto != null && Configs.UserData.iscritto != null && Configs.UserData.iscritto.gestione_credito)
                    {
                        // The credit label appends NumberFormat of valore_credito in parentheses
                        // after the localized text.
                        string dicitura = Strings.Get("buono_spesa_lower") + " (" + Prometheus.NumberFormat(Configs.UserData.iscritto.valore_credito) + ")";
                        list.Add(new MenuSubItem {
                            Text = dicitura,
                            FAImage = "\uf0d6",
                            PageToPush = new InstanceNewPage(() => { return new AccountDetailPage(true, FirstTheme.User.TabSelected.Credit).GetThemedPage(); }),
                        });
                    }
                    if (Configs.UserData != null && Configs.UserData.iscritto != null && Configs.UserData.iscritto != null && Configs.UserData.iscritto.gestione_crediti)
                    {
                        // The Smart Credit label formats crediti through NumberFormat with its
                        // second argument set to false.
                        string dicitura = "Smart Credit (" + Prometheus.NumberFormat(Configs.UserData.iscritto.crediti, false) + ")";
                        list.Add(new MenuSubItem {
                            Text = dicitura,
                            FAImage = "\uf283",
                            PageToPush = new InstanceNewPage(() => { return new AccountDetailPage(true, FirstTheme.User.TabSelected.Crediti).GetThemedPage(); }),
                        });
                    }
                    // The profile sub-item is always present for a logged-in user. The
                    // ProfileDetail tab is preselected.
                    list.Add(new MenuSubItem {
                        Text = Strings.Get("profilo"),
                        FAImage = "\uf007",
                        PageToPush = new InstanceNewPage(() => { return new AccountDetailPage(true, FirstTheme.User.TabSelected.ProfileDetail).GetThemedPage(); }),
                    });
                    // Beach check-in opens CheckinPage with "ombrellone". The same entry appears
                    // for guests.
                    if (Configs.IsGestStabilimento) {
                        list.Add(new MenuSubItem {
                            Text = Strings.Get("check_in_spiaggia"),
                            FAImage = "\uf090",
                            PageToPush = new InstanceNewPage(() => { return new CheckinPage("ombrellone").GetThemedPage(); })
                        });
                    }
                    if (Configs.HasCart)
                    {
                        // The cart label and icon default to the localized Cart text and a cart
                        // glyph. DicituraCarrello and IconCarrello replace them when not blank.
                        // The badge is the CartProducts count.
                        string car_dicitura = Strings.Get("Cart");
                        string car_img = "\uf07a";
                        if (!string.IsNullOrWhiteSpace(Configs.DicituraCarrello))
                        {
                            car_dicitura = Configs.DicituraCarrello;
                        }
                        if (!string.IsNullOrWhiteSpace(Configs.IconCarrello))
                        {
                            car_img = Configs.IconCarrello;
                        }
                        list.Add(new MenuSubItem
                        {
                            Text = car_dicitura,
                            FAImage = car_img,
                            Action = (object sender, EventArgs args) =>
                            {
                                // Without a current activity the cart modal is not opened. The
                                // homepage DynamicBlockPage becomes the new root instead.
                                if (Configs.CurrentActivity != null) {
                                    ControllerPage.OpenCartModal();
                                }
                                else {
                                    var page = new UtilityPages.DynamicBlockPage(null, "homepage", "0").GetThemedPage();
                                    ControllerPage.PushNewRootPage(page);
                                }
                            },
                            non_letti = Configs.CartProducts
                        });
                        // The orders label defaults to the localized MyOrders text and is replaced
                        // by DicituraOrdini when not blank.
                        string ord_dicitura = Strings.Get("MyOrders");
                        if (!string.IsNullOrWhiteSpace(Configs.DicituraOrdini))
                        {
                            ord_dicitura = Configs.DicituraOrdini;
                        }
                        list.Add(new MenuSubItem
                        {
                            FAImage = "\uf290",
                            Text = ord_dicitura,
                            PageToPush = new InstanceNewPage(() => {
                                // A current activity with Versioning "2" opens NewOrderPage. Any
                                // other value, or no activity at all, shows the homepage block
                                // page.
                                if (Configs.CurrentActivity != null && Configs.CurrentActivity.Versioning == "2") {
                                    return new NewOrderPage(false, false).GetThemedPage();
                                }
                                else {
                                    return new DynamicBlockPage(null, "homepage", "0").GetThemedPage();
                                }
                            })
                        });
                        // The applications entry appears only when QUATAREL is "1", and only
                        // inside the HasCart block.
                        if (Configs.QUATAREL == "1")
                        {
							list.Add(new MenuSubItem
							{
								FAImage = "\uf1d8",
								Text = "Le mie Candidature",
								PageToPush = new InstanceNewPage(() => { return new NewCandidaturePage(null).GetThemedPage(); }),
							});
						}

						// The user calendar also sits inside the HasCart block. Its badge is
						// CalendarAlert.
						if (Configs.HasCalendar) {
                            list.Add(new MenuSubItem {
                                Text = Strings.Get("calendario"),
                                FAImage = "\uf073",
                                PageToPush = new InstanceNewPage(() => { var page = new CalendarUserPage(); return page; }),
                                non_letti = Configs.CalendarAlert
                            });
                        }
                    }
                    // Delivery preferences open as a modal inside a navigation page. The same
                    // entry appears for guests.
                    if (Configs.ShowPreferenceConsegna) {
                        list.Add(new MenuSubItem {
                            Text = Strings.Get("preferences_consegna"),
                            FAImage = "\uf1b9",
                            Action = (object sender, EventArgs args) =>
                            {
                                var page = new FirstTheme.Product.PreferencesConsegna();
                                // The bar colors are MainColors[0] and TextColors[0], so both
                                // lists must hold at least one color when this is tapped.
                                Valsaria.UI.Pages.NavigationPage newNavigationPage = new Valsaria.UI.Pages.NavigationPage(page) { BarBackgroundColor = Configs.MainColors[0], BarTextColor = Configs.TextColors[0] };
                                ControllerPage.OpenModalPage(newNavigationPage);
                            }
                        });
                    }
                    // The settings sub-item opens the account page on its Settings tab.
                    list.Add(new MenuSubItem {
                        Text = Strings.Get("impostazioni"),
                        FAImage = "\uf013",
                        PageToPush = new InstanceNewPage(() => { return new AccountDetailPage(true, FirstTheme.User.TabSelected.Settings).GetThemedPage(); }),
                    });

                    // Logout asks for confirmation first. AccountDetailPage.logout runs only when
                    // the user picks the "Logout" button.
                    list.Add(new MenuSubItem {
                        FAImage = "\uf08b",
                        Text = "Logout",
                        Action = async (object sender, EventArgs args) =>
                        {
                            var ok = await Prometheus.DisplayAlert("Logout", "Sei sicuro di voler eseguire il logout?", "Logout", "Annulla", AlertKind.Generic);
                            if (ok)
                            {
                                await AccountDetailPage.logout();
                            }
                        }
                    });
                    // The collapsed header carries the combined account badge, GetAccountBadge.
                    menuItems.Add(new MenuListItem {
                        Text = Strings.Get("Account"),
                        SubItems = list,
                        imageSource = "user.png",
                        IsExpanded = false,
                        non_letti = Configs.GetAccountBadge
                    });
                }
                else
                {
                    // A guest gets the same collapsed Account group with fewer sub-items: login
                    // first, then cart, beach check-in and delivery preferences when their flags
                    // allow.
                    var list = new List<MenuSubItem>();
                    list.Add(new MenuSubItem
                    {
                        Text = "Login",
                        FAImage = "\uf090",
                        PageToPush = new InstanceNewPage(() => { return new LoginPage("").GetThemedPage(); }),
                    });
                    if (Configs.HasCart)
                    {
                        string dicitura = Strings.Get("Cart");
                        string img = "\uf07a";
                        if (!string.IsNullOrWhiteSpace(Configs.DicituraCarrello))
                        {
                            dicitura = Configs.DicituraCarrello;
                        }
                        if (!string.IsNullOrWhiteSpace(Configs.IconCarrello))
                        {
                            img = Configs.IconCarrello;
                        }
                        // The cart behaves as for a logged-in user: it opens the cart modal when
                        // there is a current activity, and otherwise makes the homepage block page
                        // the new root.
                        list.Add(new MenuSubItem
                        {
                            Text = dicitura,
                            FAImage = img,
                            Action = (object sender, EventArgs args) =>
                            {
                                if (Configs.CurrentActivity != null) {
                                    ControllerPage.OpenCartModal();
                                }
                                else {
                                    var page = new UtilityPages.DynamicBlockPage(null, "homepage", "0").GetThemedPage();
                                    ControllerPage.PushNewRootPage(page);
                                }
                            },
                            non_letti = Configs.CartProducts
                        });
                    }
                    if (Configs.IsGestStabilimento) {
                        list.Add(new MenuSubItem {
                            Text = Strings.Get("check_in_spiaggia"),
                            FAImage = "\uf090",
                            PageToPush = new InstanceNewPage(() => { return new CheckinPage("ombrellone").GetThemedPage(); })
                        });
                    }
                    if (Configs.ShowPreferenceConsegna) {
                        list.Add(new MenuSubItem {
                            Text = Strings.Get("preferences_consegna"),
                            FAImage = "\uf1b9",
                            Action = (object sender, EventArgs args) =>
                            {
                                var page = new FirstTheme.Product.PreferencesConsegna();
                                Valsaria.UI.Pages.NavigationPage newNavigationPage = new Valsaria.UI.Pages.NavigationPage(page) { BarBackgroundColor = Configs.MainColors[0], BarTextColor = Configs.TextColors[0] };
                                ControllerPage.OpenModalPage(newNavigationPage);
                            }
                        });
                    }
                    menuItems.Add(new MenuListItem {
                        imageSource = "user.png",
                        Text = Strings.Get("Account"),
                        IsExpanded = false,
                        SubItems = list,
                        non_letti = Configs.GetAccountBadge
                    });
                }

                // The Scan me entry needs HasCredit, a logged-in user, and a non-blank
                // customer_code. Its factory reads the current user again at tap time to pass
                // customer_code and codice_id.
                if (Configs.HasCredit && Configs.IsUserLogged && Configs.GetCurrentUser() != null && !string.IsNullOrWhiteSpace(Configs.GetCurrentUser().customer_code))
                {
                    // The label defaults to "Scan me" and is replaced by DicituraScanMe when not
                    // blank.
                    string dicitura = "Scan me";
                    if (!string.IsNullOrWhiteSpace(Configs.DicituraScanMe)) {
                        dicitura = Configs.DicituraScanMe;
                    }
                    menuItems.Add(new MenuListItem {
                        imageSource = "cellPhone.png",
                        Text = dicitura,
                        PageToPush = new InstanceNewPage(() => { return new CustomerCodePage(Configs.GetCurrentUser().customer_code, Configs.GetCurrentUser().codice_id).GetThemedPage(); })
                    });
                }

                if (Configs.ShowMenu) {
                
                // The call entry opens CallPage inside a modal navigation page. The page's
                // "Chiudi" toolbar item calls HangupgTask. Once the modal is open, that navigation
                // page is registered through SetCustomControllerPage.
                if (Configs.HasCall)
                {
                    string img_chiama = "\uf095";
                    string dicitura = Configs.ChiamaText;
                    menuItems.Add(new MenuListItem
                    {
                        FAImage = img_chiama,
                        Text = dicitura,
                        Action = async (object sender, EventArgs args) =>
                        {
                            var page = new Videocall.Views.CallPage(false);
                            page.isModal = true;
                            Valsaria.UI.Pages.NavigationPage navPage = new Valsaria.UI.Pages.NavigationPage(page) { BarBackgroundColor = Configs.MainColors[0], BarTextColor = Configs.TextColors[0] };
                            navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", new Action(() =>
                            {
                                page.HangupgTask();
                            }), ToolbarItemOrder.Default, 0));
                            await ControllerPage.OpenModalPage(navPage);
                            ControllerPage.SetCustomControllerPage(navPage);
                        },
                        Underline = true
                    });
                }
                // The chat entry's label defaults to the localized ChatWithUs text and is replaced
                // by ChatText when not blank.
                if (Configs.IsChatEnabled)
                {
                        var cwu = Strings.Get("ChatWithUs");
                        if (!string.IsNullOrWhiteSpace(Configs.ChatText))
                        {
                            cwu = Configs.ChatText;
                        }
                        menuItems.Add(new MenuListItem
                        {
                            imageSource = "messaggiMenu.png",
                            Text = cwu,
                            Action = (object sender, EventArgs args) =>
                            {
                                // The chat route is passed to CheckLogin as a callback, so the
                                // route is opened only through CheckLogin's handling.
                                Helpers.GenericHelpers.CheckLogin(() => 
                                {        
                                    PerformAction("/chat/");
                                });
                            },
                            Underline = true,
                            non_letti = Configs.DaLeggereMessaggi
                        });

                        // With vetrine enabled and IdVetrina equal to 0, a logged-in user also
                        // gets customer chats and, with VisCarrelloAdmin, an orders group. These
                        // entries carry ShowAdminActivities = false, so tapping them forces the
                        // mode off, which causes a rebuild only if it was on.
                        if(Configs.IsUserLogged && Configs.IsVetrineEnabled && Configs.IdVetrina == 0) {

                            menuItems.Add(new MenuListItem {
                                Text = Strings.Get("CostumerChats"),
                                PageToPush = new InstanceNewPage(() => { return new BraviroChatList(); }),
                                FAImage = "\uf0e6",
                                non_letti = Configs.DaLeggereMessaggiVetrina,
                                ShowAdminActivities = false
                            });

                            if (Configs.VisCarrelloAdmin)
                            {
                                List<MenuSubItem> ordersSubitems = new List<MenuSubItem>();
                                ordersSubitems.Add(new MenuSubItem
                                {
                                    Text = Strings.Get("lista_ordini"),
                                    FAImage = "\uf03a",
                                    PageToPush = new InstanceNewPage(() =>
                                    {
                                        Prometheus.TrackEvent("(ADMIN) Page: \"Orders List Page\" visited (ReservationListPage)");
                                        if(Configs.Whitelabel == "RENTATO")
                                        {
                                            return new ReservationListPage(null, null);
                                        }
                                        else
                                        {
                                            return new ReservationListPage(null, null);
                                        }
                                    }),
                                    non_letti = Configs.DaLeggereReservationAdmin,
                                    ShowAdminActivities = false
                                });

                                // Unlike the admin "Nuovo Ordine", this one never shows the
                                // activity sheet.
                                ordersSubitems.Add(new MenuSubItem
                                {
                                    Text = "Nuovo Ordine",
                                    FAImage = "\uf067",
                                    PageToPush = new InstanceNewPage(() =>
                                    {
                                        // in this case skip the dropdown and navigate to a default activity
                                        Core.Entities.Activity act = new Core.Entities.Activity();
                                        // The activity passed on has only Id set, to CurrentAppId.
                                        // No other activity data is filled in here.
                                        act.Id = Configs.CurrentAppId;
                                        return new ChooseProductPage(act, "categoria", "");
                                    }),
                                    ShowAdminActivities = false
                                });

                                if (Configs.VisCalendarAdmin)
                                {
                                    ordersSubitems.Add(new MenuSubItem
                                    {
                                        Text = Strings.Get("calendario"),
                                        FAImage = "\uf073",
                                        PageToPush = new InstanceNewPage(() => {
                                            var page = new Admin.Reservation.CalendarPage();
                                            return page;
                                        }),
                                        ShowAdminActivities = false
                                    });
                                }

                                // The group header uses localized texts and the fixed cart glyph.
                                // Its badge is the reservation counter.
                                menuItems.Add(new MenuListItem
                                {
                                    Text = Strings.Get("ordini_prenotazioni"),
                                    SubItems = ordersSubitems,
                                    non_letti = Configs.DaLeggereReservationAdmin,
                                    FAImage = "\uf07a",
                                    IsExpanded = false,
                                    ShowAdminActivities = false
                                });
                            }
                        }
                }
                        
                // The cards entry needs the feature flag and a SchedeConfiguration marked
                // is_visible. Its label is titolo_1.
                if (Configs.IsGestSchede && Configs.SchedeConfiguration != null && Configs.SchedeConfiguration.is_visible) {
                    menuItems.Add(new MenuListItem {
                        Text = Configs.SchedeConfiguration.titolo_1,
                        PageToPush = new InstanceNewPage(() => { return new SchedeListPage(Configs.SchedeConfiguration); }),
                        FAImage = "\uf00e"
                    });
                }
                // Logged-in community members get a collapsed group with four sub-items, and its
                // badge sums the post and chat alerts, e.g. 2 posts and 3 chats show 5. Everyone
                // else gets a single entry that opens CommunityIntroPage.
                if (Configs.CurrentActivity != null && Configs.HasCommunity) {
                    if (Configs.IsUserLogged && Configs.GetCurrentUser() != null && Configs.GetCurrentUser().Community)
                    {
                        List<MenuSubItem> sub_community = new List<MenuSubItem>();
                        sub_community.Add(new MenuSubItem {
							Text = Strings.Get("bacheca"),
							PageToPush = new InstanceNewPage(() => { var page = new FirstTheme.Community.CommunityPostPage(); return page; }),
                            FAImage = "\uf03a",
                            non_letti = Configs.CommunityPostAlert
						});
                        sub_community.Add(new MenuSubItem {
							Text = Strings.Get("chat_private"),
							PageToPush = new InstanceNewPage(() => { return new CommunityPrivateChatList().GetThemedPage(); }),
                            FAImage = "\uf21b",
                            non_letti = Configs.CommunityChatAlert
						});
						sub_community.Add(new MenuSubItem {
							Text = Strings.Get("utenti"),
							PageToPush = new InstanceNewPage(() => { return new CommunityUsersListPage().GetThemedPage(); }),
                            FAImage = "\uf0c0"
						});
						sub_community.Add(new MenuSubItem {
							Text = Strings.Get("tuo_profilo"),
							PageToPush = new InstanceNewPage(() => { return new CommunityUserDetailPage(null).GetThemedPage(); }),
                            FAImage = "\uf007"
						});
                        int unread = Configs.CommunityPostAlert + Configs.CommunityChatAlert;
						menuItems.Add(new MenuListItem {
							Text = "Community",
							SubItems = sub_community,
							imageSource = "people.png",
							IsExpanded = false,
                            non_letti = unread
						});
                    }
                    else {
                        menuItems.Add(new MenuListItem {
							Text = "Community",
							PageToPush = new InstanceNewPage(() => { return new Community.CommunityIntroPage().GetThemedPage(); }),
							imageSource = "people.png"
                        });
                    }
                }

                // Agents get an invite-client entry, plus an invite-agent entry when invita_agente
                // is set. Everyone else gets invite-friend entries instead.
                if (Configs.GetCurrentUser() != null && Configs.GetCurrentUser().is_agente) {                    
                    menuItems.Add(new MenuListItem
                    {
                        imageSource = "amico.png",
                        Text = Strings.Get("InviteClient"),
                        ShowAdminActivities = null,
                        Action = (object sender, EventArgs e) => {
                            Prometheus.InvitaCliente();
                        }
                    });

                    if (Configs.GetCurrentUser().invita_agente) {  
                        menuItems.Add(new MenuListItem
                        {
                            imageSource = "amico.png",
                            Text = Strings.Get("InviteAgente"),
                            ShowAdminActivities = null,
                            Action = (object sender, EventArgs e) => {
                                Prometheus.InvitaAgente();
                            }
                        });
                    }
                    
                }
                else {
                    var invitaAmicoText = Strings.Get("InviteFriend");
                    if (Configs.GetCurrentUser() != null && Configs.GetCurrentUser().invita_primary) {
                        // With invita_primary, testo_invita_primary replaces the label as it is,
                        // even when it is blank.
                        invitaAmicoText = Configs.GetCurrentUser().testo_invita_primary;
                    }
                    menuItems.Add(new MenuListItem
                    {
                        imageSource = "amico.png",
                        Text = invitaAmicoText,
                        ShowAdminActivities = null,
                        Action = (object sender, EventArgs e) => {
                            Prometheus.InvitaAmico();
                        }
                    });
                    
                    // A second invite entry appears with invita_double. It uses
                    // testo_invita_double as its label and passes param_invita_double to
                    // InvitaAmico.
                    if (Configs.GetCurrentUser() != null && Configs.GetCurrentUser().invita_double) {
                        menuItems.Add(new MenuListItem
                        {
                            imageSource = "amico.png",
                            Text = Configs.GetCurrentUser().testo_invita_double,
                            ShowAdminActivities = null,
                            Action = (object sender, EventArgs e) => {
                                Prometheus.InvitaAmico(Configs.GetCurrentUser().param_invita_double);
                            }
                        });
                    }
                }

                // When CalbeViaUrl is set, an entry passes that link to InvitaCliente.
                if (!string.IsNullOrEmpty(Configs.CalbeViaUrl)) {                    
                    menuItems.Add(new MenuListItem
                    {
                        imageSource = "amico.png",
                        Text = "Condividi CalbeVia",
                        ShowAdminActivities = null,
                        Action = (object sender, EventArgs e) => {
                            Prometheus.InvitaCliente(Configs.CalbeViaUrl);
                        }
                    });
                }

                if(Configs.UserData != null)
                {
                    // The private area header appears when documents are visible, or when projects
                    // are visible and at least one project folder exists.
                    if(Configs.UserData.vis_documenti || (Configs.UserData.vis_progetti && Configs.UserData.progetti_cartelle != null && Configs.UserData.progetti_cartelle.Count > 0))
                    {
                        List<MenuSubItem> sub_priv_area = new List<MenuSubItem>();

                        if(Configs.UserData.vis_documenti)
                        {
                            sub_priv_area.Add(new MenuSubItem
                            {
                                Text = Strings.Get("documenti"),
                                FAImage = "\uf15c",
                                PageToPush = new InstanceNewPage(() => { return new DocumentsPage(); })
                            });
                        }

                        if(Configs.UserData.vis_progetti && Configs.UserData.progetti_cartelle != null && Configs.UserData.progetti_cartelle.Count > 0)
                        {
                            // Each folder becomes its own sub-item, opening ProjectsFolderPage
                            // with that folder's id. foreach gives each lambda its own p.
                            foreach(var p in Configs.UserData.progetti_cartelle)
                            {
                                sub_priv_area.Add(new MenuSubItem
                                {
                                    Text = p.cartella,
                                    FAImage = "\uf07c",
                                    PageToPush = new InstanceNewPage(() => { return new ProjectsFolderPage(p.id); })
                                });
                            }

                            // The project chat entry is added only in the folder case, and only
                            // with vis_chat_progetti.
                            if(Configs.UserData.vis_chat_progetti)
                            {
                                sub_priv_area.Add(new MenuSubItem
                                {
                                    Text = Strings.Get("msg_progetti"),
                                    FAImage = "\uf075",
                                    PageToPush = new InstanceNewPage(() => { return new ProjectsChatList(); }),
                                    non_letti = Configs.DaLeggereMessaggiProgetto
                                });
                            }
                        }

                        menuItems.Add(new MenuListItem
                        {
                            Text = Strings.Get("area_riservata"),
                            SubItems = sub_priv_area,
                            imageSource = "demo.png",
                            IsExpanded = false,
                        });
                    }
                }

                // The third theme places the live entry here, as a button near the end, instead of
                // at the top.
                if (Configs.CurrentMenuTheme == 3 && Configs.HasLive) {
                        menuItems.Add(VoceLive(true)); // custom button for third theme
                }

                menuItems.Add(new SeparatorListItem());

                // ADD DYNAMIC ELEMENTS MENU
                foreach(var mitem in Configs.MenuOrder)
                {
                    // Each MenuOrder entry can add up to three items: a route or link (url), a web
                    // view (external_url), and an expandable group (expand). An entry with both
                    // url and external_url therefore yields two items with the same label.
                    if (!string.IsNullOrWhiteSpace(mitem.url))
                    {
                        menuItems.Add(new MenuListItem
                        {
                            Text = mitem.dicitura,
                            Action = (object sender, EventArgs e) => { PerformAction(mitem.url); },
                            imageSource = mitem.img,
                            MenuDinamico = true,
                        });
                    }
                    if (!string.IsNullOrWhiteSpace(mitem.external_url))
                    {
                        menuItems.Add(new MenuListItem
                        {
                            Text = mitem.dicitura,
                            PageToPush = new InstanceNewPage(() => { return new WebViewPage(mitem.dicitura, mitem.external_url, false, true, true); }),
                            imageSource = mitem.img,
                            MenuDinamico = true,
                        });
                    }
                    if (mitem.expand)
                    {
                        var sub = new List<MenuSubItem>();
                        // A sub-item uses external_url when present and url otherwise. One with
                        // neither is skipped. The web view title joins the group and sub-item
                        // names, e.g. "Servizi" and "Orari" give "Servizi Orari".
                        foreach(var msubitem in mitem.items)
                        {
                            if (!string.IsNullOrWhiteSpace(msubitem.external_url))
                            {
                                sub.Add(new MenuSubItem { FAImage = "", Text = msubitem.nome, PageToPush = new InstanceNewPage(() => { return new WebViewPage(mitem.dicitura + " " + msubitem.nome, msubitem.external_url, false, true, false); }), MenuDinamico = true });
                            }
                            else if (!string.IsNullOrWhiteSpace(msubitem.url))
                            {
                                sub.Add(new MenuSubItem { FAImage = "", Text = msubitem.nome, Action = (object sender, EventArgs e) => { PerformAction(msubitem.url); }, MenuDinamico = true });
                            }
                        }

                        menuItems.Add( new MenuListItem
                        {
                            Text = mitem.dicitura, SubItems = sub,
                            imageSource = mitem.img, IsExpanded = false, MenuDinamico = true,
                        });
                    }
                }

                // A separator with linea = true closes the second ShowMenu block.
                menuItems.Add(new SeparatorListItem {
                    linea = true
                });
                }

                // The project code entry needs Flag off, a retailer app that is not a demo,
                // CanManageDemos, and a current activity that has a project code.
                if (!Configs.Flag && Configs.IsRetailer && !Configs.IsDemo && Configs.CanManageDemos && Configs.CurrentActivity != null && Configs.CurrentActivity.HasCodiceProgetto)
                {
                    menuItems.Add(new MenuListItem
                    {
                        imageSource = "demo.png",
                        Text = Strings.Get("InserProjectCode"),
                        PageToPush = new InstanceNewPage(() => { return new DemoCodePage().GetThemedPage(); })
                    });
                }

                // The Share App entry is built first and added only when at least one share
                // service resolved. Its action calls Prometheus.InvitaCliente.
                var shareAppItem = new MenuListItem
                {
                    imageSource = "share.png",
                    Text = Strings.Get("ShareApp"),
                    ShowAdminActivities = null,
                    ViewFaImage = true,
                    MenuDinamico = true
                };
                shareAppItem.Action = (object sender, EventArgs e) => { Prometheus.InvitaCliente(); };
                if (_fbShareService != null || _gplusShareService != null)
                {
                    menuItems.Add(shareAppItem);
                }

                // In a demo, "Torna a" calls Prometheus.ResetDemo.
                if (Configs.IsDemo) {
                    menuItems.Add(new SeparatorListItem());
                    menuItems.Add(new MenuListItem
                    {
                        imageSource = "demo.png",
                        Text = "Torna a " + Configs.RetailerAppName,
                        ShowAdminActivities = null,
                        Action = (object sender, EventArgs args) => { Prometheus.ResetDemo(); }
                    });
                }

                // The third theme gets no separator before the footer.
                if(Configs.CurrentMenuTheme != 3) {
                    menuItems.Add(new SeparatorListItem());
                }

                // The footer label is the localized "versione_" text, a space, and the app
                // version.
                var footer = new FooterListItem
                {
                    Version = string.Format(Strings.Get("versione_")+" {0}", Valsaria.Configs.AppVersion)
                };
                menuItems.Add(footer);
                }
            }
            // Final pass that makes the list match each header's IsExpanded. Expanded headers get
            // their sub-items inserted after them, and collapsed ones have them removed. Removing
            // an item that is not in the list leaves the collection unchanged, so collapsed
            // headers whose sub-items were never inserted need no special case.
            if (menuItems != null && menuItems.Count > 0) {
                // Iterating over a copy lets the loop insert into and remove from menuItems;
                // changing an ObservableCollection while enumerating it throws
                // InvalidOperationException.
                var items_clone = new ObservableCollection<object>(menuItems);
                foreach (var element in items_clone) {
                    MenuListItem tmp = element as MenuListItem;
                    if (tmp != null && tmp.SubItems != null && tmp.SubItems.Count > 0) {
                        // Walking the sub-items from last to first, and always inserting at header
                        // index + 1, keeps their order. For a header at 3 with [A, B, C]: C goes
                        // to 4, then B goes to 4, then A goes to 4, ending as A, B, C at 4, 5, 6.
                        for (int i=tmp.SubItems.Count-1; i>=0; i--) {
                            var subitem = tmp.SubItems[i];
                            if (tmp.IsExpanded) {
                                menuItems.Insert(menuItems.IndexOf(tmp) + 1, subitem);
                            }
                            else
                            {
                                menuItems.Remove(subitem);
                            }
                        }
                    }
                }
            }

            return menuItems;
        }
        void CheckOrder(List<object> listToCheck) {
            if (listToCheck == null) {
                return;
            }
            foreach(var item in listToCheck) {
                
            }
        }
        /// <summary>
        /// Flips Configs.TipoCliente between "1" and "2" and opens the link for the new type. From
        /// "1" it sets "2" and uses UrlPrivati. From anything else, null included, it sets "1" and
        /// uses UrlProfessionisti. It then re-runs Configs.AsyncInitialize with an empty header
        /// dictionary.
        /// </summary>
        void SwitchRentaTo()
        {
            ControllerPage.IsPresented = false;
            string newUrl;
            if(Configs.TipoCliente == "1") {
                Configs.TipoCliente = "2";
                newUrl = Configs.UrlPrivati;
            }
            else {
                Configs.TipoCliente = "1";
                newUrl = Configs.UrlProfessionisti;
            }
            var headers = new Dictionary<string, string>();
            Configs.AsyncInitialize(headers);

            // A blank URL for the new type falls back to the homepage route, and so does an
            // exception thrown by HandleOpenUrl below.
            if (string.IsNullOrWhiteSpace(newUrl)) {
                ((Prometheus)Xamarin.Forms.Application.Current).HandleOpenUrl("/dynamicpage/homepage");
                return;
            }

            try {
                ((Prometheus)Xamarin.Forms.Application.Current).HandleOpenUrl(newUrl);
            }
            catch(Exception e)
            {
                ((Prometheus)Xamarin.Forms.Application.Current).HandleOpenUrl("/dynamicpage/homepage");
            }
        }

        /// <summary>
        /// Handles a tap on any row. Group headers toggle open or closed and stop there. Other
        /// entries push their factory's page and run their action, then write their
        /// ShowAdminActivities value back to the static property.
        /// </summary>
        void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A selection that isn't an IMenuSelectableItem is cleared and ignored, so no page,
            // action or mode change follows.
            if (e.SelectedItem != null && !(e.SelectedItem is IMenuSelectableItem)) { 
                _menuPage.SelectedMenuItem = null;
                return;
            }
            var item = e.SelectedItem as IMenuSelectableItem;
            if (item == null)
            {
				return;
			}

            // Before any toggle, every other header with sub-items is marked collapsed and its
            // sub-items are removed, so at most one group stays open. They are gathered into
            // toModify first because HandleIsExpandedStateChanged edits MenuItems, which cannot
            // change while the foreach walks it. The tapped header is excluded by reference.
            MenuListItem headerItem = item as MenuListItem;
            if (headerItem != null) {
                List<MenuListItem> toModify = new List<MenuListItem>();
                foreach(var elem in MenuItems) {
                    MenuListItem mi = elem as MenuListItem;
                    if (mi != null && mi != item && mi.SubItems != null && mi.SubItems.Count > 0)
                    {
                        mi.IsExpanded = false;
                        toModify.Add(mi);
                    }
                }
                foreach(var mi in toModify) {
                    HandleIsExpandedStateChanged(mi);
                }

                // A header with sub-items only toggles: tapping a closed group inserts its rows,
                // and tapping it again removes them. The method returns before any page, action or
                // mode change. A header without sub-items falls through and is handled like any
                // other entry.
                if (headerItem.SubItems != null && headerItem.SubItems.Count > 0) {
				headerItem.IsExpanded = !headerItem.IsExpanded;
                    HandleIsExpandedStateChanged(headerItem);
				_menuPage.SelectedMenuItem = null;
				return;
			}
            }

            if (item != null) {

                // The factory can return null, as the order entries do when the configuration is
                // in error, the activity list is empty or the action sheet opens the page itself.
                // Then nothing is pushed here and the drawer stays open.
                if (item.GetPageToPush() != null) {
                    // GetPageToPush is read twice: once to see whether a factory exists, and once
                    // to run it. The factory itself runs a single time per tap.
                    Page nPage = item.GetPageToPush()();
                    if (nPage != null) {
                        // Before the push, search focus is dropped and the drawer is closed. The
                        // new page replaces the navigation root.
                        searchObj.Unfocus?.Invoke(null, null);
                        ControllerPage.IsPresented = false;
                        ControllerPage.PushNewRootPage(nPage);
                    }
                }
                // An entry can have both a factory and an action. The action runs after any push,
                // even when the factory returned null.
                if (item.GetAction() != null) {
                    item.GetAction()(this, new EventArgs());
                }

                // Runs after the action: true or false rebuilds the list when it differs from the
                // current mode, and null changes nothing. Actions that set the mode themselves,
                // like "Torna a", are therefore not overridden.
                MenuPage.ShowAdminActivities = item.GetShowAdminActivities();
            }
            // Clearing the selection leaves no row highlighted once the tap is handled.
            _menuPage.SelectedMenuItem = null;
        }

        /// <summary>
        /// Applies the header's current IsExpanded to MenuItems: expanded inserts the sub-items
        /// right after the header, and collapsed removes them. Insertion goes from the last
        /// sub-item to the first at header index + 1, so [A, B, C] under a header at 4 ends at 5,
        /// 6, 7. A second call while still expanded inserts them again, so callers change
        /// IsExpanded before each call.
        /// </summary>
        void HandleIsExpandedStateChanged(MenuListItem item)
        {
            if (item.SubItems != null && item.SubItems.Count > 0)
            {
                for (int i = item.SubItems.Count - 1; i >= 0; i--)
                {
                    var subitem = item.SubItems[i];
                    if (item.IsExpanded)
                    {
                        MenuItems.Insert(MenuItems.IndexOf(item) + 1, subitem);
                    }
                    else
                    {
                        MenuItems.Remove(subitem);
                    }
                }
                _menuPage.SelectedMenuItem = null;
                return;
            }
        }

        /// <summary>
        /// Builds the invite link from BaseUrl plus "/app/" and, when the user has one,
        /// codice_amico: a base X and code "ABC" give "X/app/ABC". The link is shared only through
        /// the Facebook service, titled with the current activity's name.
        /// </summary>
        async void ShareApp()
        {
            var url = Configs.BaseUrl + "/app/";
            if (Configs.GetCurrentUser() != null && !string.IsNullOrWhiteSpace(Configs.GetCurrentUser().codice_amico)) {
                url += Configs.GetCurrentUser().codice_amico;
            }

            if (_fbShareService != null) {
                // The sheet offers only "Facebook". Cancelling, or any other answer, reaches the
                // default branch and shares nothing.
                var action = await Prometheus.CurrentPage.DisplayActionSheet(Strings.Get("ShareAppQuestion"), Valsaria.Resources.Strings.Get("Cancel"), null, new string[] { "Facebook" });
                switch (action) {
                    case "Facebook":
                        _fbShareService.ShareContent(url, Configs.CurrentActivity.Name, Strings.Get("TryApp"));
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Closes the drawer first, so even a blank url, which then does nothing, still closes it.
        /// </summary>
        static void PerformAction(string url)
        {
            ControllerPage.IsPresented = false;
            
            if (string.IsNullOrWhiteSpace(url)) {
                return;
            }

            // The ordinal "http" prefix sends both http and https links to the system through
            // Device.OpenUri. Relative routes such as "/chat/" go to the app's HandleOpenUrl.
            // Exceptions from either path are caught and dropped, leaving the drawer closed and
            // nothing opened.
            if (url.StartsWith("http", StringComparison.Ordinal))
            {
                try
                {
                    Device.OpenUri(new Uri(url));
                    return;
                }
                catch (Exception e)
                {
                }
            }
            else
            {
                try
                {
                    ((Prometheus)Xamarin.Forms.Application.Current).HandleOpenUrl(url);
                    return;
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Target of the drawer header tap. A guest gets the login page, and a logged-in user gets
        /// the account page. Either way the drawer closes and the page becomes the new root.
        /// </summary>
        void GoToUserPage()
        {
            Page page;
            if (!Configs.IsUserLogged) {
                page = new LoginPage("").GetThemedPage();
            }
            else {
                // Any premio_pending other than the empty string, null included, opens the Prize
                // tab. Without user data the profile tab is used.
                if (Configs.UserData != null && Configs.UserData.iscritto != null && Configs.UserData.iscritto.premio_pending != "") {
                    page = new AccountDetailPage(true, FirstTheme.User.TabSelected.Prize).GetThemedPage();
                }
                else {
                    page = new AccountDetailPage(true, FirstTheme.User.TabSelected.ProfileDetail).GetThemedPage();
                }
            }
            ControllerPage.IsPresented = false;
            ControllerPage.PushNewRootPage(page);
        }

        /// <summary>
        /// Forwards a user-data reload to the themed drawer page when it implements
        /// IGenericappMenuPage. It does nothing for other page types, or before GetThemedPage has
        /// stored a page.
        /// </summary>
        public static void LoadUserData()
        {
            if (_menuPage is IGenericappMenuPage) {
                ((IGenericappMenuPage)_menuPage).LoadUserData();
            }
        }

        /// <summary>
        /// Opens the slot machine page through SlotHelper with the argument "1".
        /// </summary>
        public void TestSlot() {
            global::Prometheus.SlotMachine.Core.SlotHelper.OpenSlotPage("1");
        }
    }
}
