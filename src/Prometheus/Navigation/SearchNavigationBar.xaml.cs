/*
 * Custom navigation bar showing a title with menu or back, search, notification and cart icons.
 * The constructor picks icons and padding, wires each icon's tap, subscribes to the static Configs
 * events so the two count badges redraw on the main thread, and applies the first main and text
 * colors. Search either expands an inline entry or opens a separate search page, depending on
 * Configs.ModeRicerca; a completed search pushes a themed results page. OnClosed fires after a
 * back or modal close tap.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Prometheus.Core;
using Prometheus.Core.Utils;
using Prometheus.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prometheus.User;
using Valsaria.Utils;

namespace Prometheus.Navigation
{
    public partial class SearchNavigationBar : ContentView
    {
        string _title = string.Empty;
        /// <summary>
        /// Raises a property change only when the title actually changes, through SetProperty.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
        /// <summary>
        /// Glyph shown on the cart icon; set in the constructor and again by UpdateCartTxt.
        /// </summary>
        string _cartTxt {get;set;} = null;
        public bool IsTableCustomer {get;set;} = false;
        public event EventHandler OnClosed;

        /// <summary>
        /// isRootPage and isModalPage decide both the left icon and what tapping it does.
        /// </summary>
        public SearchNavigationBar(bool isRootPage, bool isModalPage=false)
        {
            InitializeComponent();
            this.BindingContext = this;
            // iOS gets 35 extra top padding; both platforms keep 20 on the right.
            if (Device.RuntimePlatform == "iOS")
            {
                MainGrid.Padding = new Thickness(0, 35, 20, 0);
            }
            else
            {
                MainGrid.Padding = new Thickness(0, 0, 20, 0);
            }
            // Non-short-circuit OR: any page that is not a root, or is modal, gets the glyph that
            // goes with popping or closing; only a root non-modal page gets the other one.
            if (!isRootPage | isModalPage)
            {
                MenuIcon.Text = "\uf060";
            }
            else
            {
                MenuIcon.Text = "\uf0c9";
            }
            SearchIcon.Text = "\uf002";
            NotificationIcon.Text = "\uf0f3";

            //CARRELLO ICON//
            IsTableCustomer = Configs.IsTableCustomer;
            if(IsTableCustomer)
                _cartTxt = "\uf0f5";
            else
                _cartTxt = "\uf07a";
            CartIcon.Text = _cartTxt;

            if(!Configs.HasCart){
                CartAbs.IsVisible = false;
                // Besides hiding the cart view, collapses the grid's last column to zero width.
                MainGrid.ColumnDefinitions[MainGrid.ColumnDefinitions.Count-1].Width = new GridLength(0, GridUnitType.Absolute);
            }else{
                CartAbs.IsVisible = true;
            }
            //END CARRELLO ICON//

            SearchEntry.Unfocused += (sender, e) =>
            {
                TitleLabel.IsVisible = true;
                SearchEntry.IsVisible = false;
                LineStack.IsVisible = false;
            };
            SearchEntry.Completed += (sender,e)=>{
                Search();
            };
            // Badge handlers hop to the main thread before touching views.
            Configs.DaLeggereUpdated += () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    UpdateNotificationBadge();
                });
            };
            // The badge is refreshed once at construction so it shows the current count before any
            // event fires.
            NotificationManager.UpdateBadge();
            UpdateNotificationBadge();
            
            Configs.CartProductsUpdated += () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    UpdateCartBadge();
                });
            };
            NotificationManager.UpdateBadge();
            UpdateCartBadge();            

            TapGestureRecognizer menuGesture = new TapGestureRecognizer();
            menuGesture.Tapped += (s, e) =>
            {
                // Non-root pages pop the stack and raise OnClosed; root non-modal pages open the
                // master-detail menu when the main page is one; root modal pages pop the modal and
                // raise OnClosed.
                if (!isRootPage)
                {
                    Navigation.PopAsync();
                    OnClosed?.Invoke(this, null);
                }else{
                    if(!isModalPage)
                    {
                        var mainPage = Application.Current.MainPage as MasterDetailPage;
                        if (mainPage != null)
                        {
                            mainPage.IsPresented = true;
                        }
                    }else{
                        Navigation.PopModalAsync();
                        OnClosed?.Invoke(this, null);
                    }
                }
            };
            MenuIcon.GestureRecognizers.Add(menuGesture);

            TapGestureRecognizer searchGesture = new TapGestureRecognizer();
            // In "default" mode the first tap expands the entry and a tap while expanded runs the
            // search; any other mode opens RicercaPage instead.
            if(Configs.ModeRicerca == "default"){
                searchGesture.Tapped += (s, e) =>
                {
                    if (TitleLabel.IsVisible)
                    {
                        TitleLabel.IsVisible = false;
                        SearchEntry.IsVisible = true;
                        LineStack.IsVisible = true;
                        SearchEntry.Focus();
                    }
                    else
                    {
                        Search();
                    }
                };
            }else{
                searchGesture.Tapped += (s, e) =>
                {
                    var page = new global::Prometheus.UtilityPages.RicercaPage();
                    ControllerPage.PushNewPage(page);
                };
            }
            SearchIcon.GestureRecognizers.Add(searchGesture);

            TapGestureRecognizer notificationGesture = new TapGestureRecognizer();
            notificationGesture.Tapped += (s, e) =>
            {
                // Notifications replace the navigation root rather than being pushed on top.
                var page = new NotificationPage().GetThemedPage();
                ControllerPage.PushNewRootPage(page);
            };
            NotificationAbs.GestureRecognizers.Add(notificationGesture);
          
            TapGestureRecognizer cartGesture = new TapGestureRecognizer();
            cartGesture.Tapped += (s, e) =>
            {
                ControllerPage.OpenCartModal();
            };
            CartAbs.GestureRecognizers.Add(cartGesture);

            #region Refresh colori
            // Every element uses index 0 of the shared color lists; the badges invert them, with
            // text-colored frames and background-colored labels.
            var backgroundColor = global::Prometheus.Core.Configs.MainColors[0];
            var textColor = global::Prometheus.Core.Configs.TextColors[0];

            MainGrid.BackgroundColor = backgroundColor;
            MenuIcon.TextColor = textColor;
            TitleLabel.TextColor = textColor;

            SearchEntry.TextColor = textColor;
            LineStack.BackgroundColor = textColor;
            SearchIcon.TextColor = textColor;

            NotificationIcon.TextColor = textColor;
            NotificationFrame.BackgroundColor = textColor;
            NotificationLabel.TextColor = backgroundColor;
            NotificationAbs.BackgroundColor = backgroundColor;

            SearchAbs.BackgroundColor = backgroundColor;

            CartIcon.TextColor = textColor;
            CartFrame.BackgroundColor = textColor;
            CartLabel.TextColor = backgroundColor;
            CartAbs.BackgroundColor = backgroundColor;

            #endregion
        }
        /// <summary>
        /// Returns false and does nothing when the value equals the stored one by the default
        /// comparer; otherwise stores it, runs onChanged, then raises PropertyChanged for the
        /// caller's member name, e.g. setting Title from within its setter reports "Title".
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// The flag updates immediately, but the icon glyph is swapped on the main thread.
        /// </summary>
        public void UpdateCartTxt(bool is_table_customer){
            IsTableCustomer = is_table_customer;
            Device.BeginInvokeOnMainThread(() =>
            {
                if(IsTableCustomer)
                    _cartTxt = "\uf0f5";
                else
                    _cartTxt = "\uf07a";
                CartIcon.Text = _cartTxt;
            });
        }
        /// <summary>
        /// Shows the unread count and hides the badge frame when it is 0; e.g. 3 shows "3", 0 hides
        /// the badge.
        /// </summary>
        private void UpdateNotificationBadge()
        {
            NotificationLabel.Text = Configs.DaLeggereNotifiche.ToString();
            NotificationFrame.IsVisible = true;
            if (Configs.DaLeggereNotifiche == 0)
            {
                NotificationFrame.IsVisible = false;
                return;
            }
            NotificationFrame.IsVisible = true;
        }

        /// <summary>
        /// Same rule for the cart product count: the label is set even when the frame ends up
        /// hidden.
        /// </summary>
        private void UpdateCartBadge()
        {
            CartLabel.Text = Configs.CartProducts.ToString();
            CartFrame.IsVisible = true;
            if (Configs.CartProducts == 0)
            {
                CartFrame.IsVisible = false;
                return;
            }
            CartFrame.IsVisible = true;
        }

        /// <summary>
        /// Empty or null text does nothing; otherwise it unfocuses the entry, which collapses it
        /// through the Unfocused handler, blanks the title and pushes the themed results page.
        /// </summary>
        private void Search()
        {
            if(!string.IsNullOrEmpty(SearchEntry.Text)){
                SearchEntry.Unfocus();
                TitleLabel.Text = "";
                var searchPage = new SearchPage(SearchEntry.Text);
                ControllerPage.PushNewPage(searchPage.GetThemedPage());
            }
        }
    }
}
