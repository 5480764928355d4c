/*
 * Shows an activity's profile, reloads it from the server, and passes button and image taps on to
 * subscribers as events. The constructor displays the given reference activity, or the current one
 * from Configs when none is given, so the page is filled before any request is made. The first
 * OnAppearing while ReloadOnAppearingFlag is set clears the flag and requests
 * api_activity_profile.php. A successful answer replaces the shown activity and raises
 * SuccessfullyLoadActivity. Subscribers can set the flag again to get another reload on the next
 * appearance. _activity always holds the last activity shown, and the image taps hand it out.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core.EventsArgs;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.HttpResponses.Converters;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using ActivityEntity = Prometheus.Core.Entities.Activity;
using Strings = Prometheus.FirstTheme.Resources.Strings;

namespace Prometheus.FirstTheme.Activity
{
    /// <summary>
    /// The activity profile: logo, texts, gallery and the chat, phone, check-in and favourite
    /// buttons. The profile is (re)loaded on appearing while ReloadOnAppearingFlag is set.
    /// </summary>
    public partial class ShowcasePage : LoadingPage
    {
        public event EventHandler ChatButtonClicked;
        public event EventHandler PhoneButtonClicked;
        public event EventHandler CheckinButtonClicked;
        public event EventHandler FavButtonClicked;
        public event EventHandler SuccessfullyLoadActivity;
        public event EventHandler<EntityClickedEventArgs<ActivityEntity>> LogoImageClicked;
        public event EventHandler<EntityClickedEventArgs<ActivityEntity>> GalleryImageClicked;

        /// <summary>
        /// True by default so the first appearance loads the profile.
        /// </summary>
        public bool ReloadOnAppearingFlag { get; set; } = true;

        /// <summary>
        /// The last activity passed to ShowActivity, possibly null; the image taps read it.
        /// </summary>
        ActivityEntity _activity;
        /// <summary>
        /// Fixed for the page's life; null means the current activity is shown, which also hides
        /// the favourite button.
        /// </summary>
        readonly ActivityEntity _referenceActivity;

        bool _isFavourite;

        public bool IsFavourite
        {
            get { return _isFavourite; }
            set
            {
                _isFavourite = value;
                // Shows a filled star when the activity is a favourite and an outline star
                // otherwise.
                FavButton.Text = value ? "\u2605" : "\u2606";
            }
        }

        public ShowcasePage(ActivityEntity referenceActivity)
        {
            InitializeComponent();
            _referenceActivity = referenceActivity;

            var mainColor = Configs.MainColors[0];
            ChatButton.Text = Strings.Get("ChatBtnText");
            PhoneButton.Text = "\u260E";
            CheckinButton.Text = "Check-in";
            ChatButton.MainColor = PhoneButton.MainColor = CheckinButton.MainColor = FavButton.MainColor = mainColor;
            FavButton.IsVisible = referenceActivity != null;
            // Goes through the property so the button also shows the outline star from the start.
            IsFavourite = false;

            var logoTap = new TapGestureRecognizer();
            logoTap.Tapped += (sender, e) =>
            {
                // The tap does nothing until an activity with at least one image is shown.
                if (_activity?.Images != null && _activity.Images.Count > 0)
                    LogoImageClicked?.Invoke(this, new EntityClickedEventArgs<ActivityEntity> { Element = _activity });
            };
            LogoImage.GestureRecognizers.Add(logoTap);

            var galleryTap = new TapGestureRecognizer();
            galleryTap.Tapped += (sender, e) =>
            {
                // The tap does nothing while the shown activity has no gallery items.
                if (_activity?.Gallery != null && _activity.Gallery.Count > 0)
                    GalleryImageClicked?.Invoke(this, new EntityClickedEventArgs<ActivityEntity> { Element = _activity });
            };
            GalleryImage.GestureRecognizers.Add(galleryTap);

            // For example, a null reference shows Configs.CurrentActivity until the load replaces
            // it.
            ShowActivity(referenceActivity ?? Configs.CurrentActivity);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (ReloadOnAppearingFlag)
            {
                // Cleared before loading, so one appearance triggers one request even if the page
                // appears again while the request is running.
                ReloadOnAppearingFlag = false;
                LoadActivity();
            }
        }

        void ShowActivity(ActivityEntity activity)
        {
            _activity = activity;
            // A null activity leaves the labels as they were, while _activity becomes null and
            // both image taps stop working.
            if (activity == null)
                return;
            NameLabel.Text = activity.Name;
            SloganLabel.Text = activity.Slogan;
            DescriptionLabel.Text = activity.Description;
            // Only the first image's BigPreview is shown as the logo; with no images the logo
            // source is cleared.
            LogoImage.Source = activity.Images != null && activity.Images.Count > 0 ? activity.Images[0].BigPreview : null;
            // The gallery image is hidden when the gallery is null or empty, and otherwise shows
            // the first item.
            GalleryImage.IsVisible = activity.Gallery != null && activity.Gallery.Count > 0;
            if (GalleryImage.IsVisible)
                GalleryImage.Source = activity.Gallery[0].BigPreview;
        }

        void LoadActivity()
        {
            IsLoading = true;
            var parameters = new Dictionary<string, string>();
            // Without a reference no activity_id is sent.
            if (_referenceActivity != null)
                parameters["activity_id"] = _referenceActivity.Id;

            var httpHelper = new HttpHelper();
            httpHelper.Get<ActivityHttpResponse>("api_activity_profile.php", parameters, new HomePageElementConverter());
            httpHelper.OnResult += (sender, e) =>
            {
                IsLoading = false;
                var response = ((HttpHelperEventArgs<ActivityHttpResponse>)e).response;
                // A failed or empty answer keeps the activity already shown; an error also only
                // clears the loading state, with no message.
                if (response.Success == 1 && response.Activity != null)
                {
                    ShowActivity(response.Activity);
                    // The event is declared with plain EventArgs, but it carries an
                    // ActivityEventArgs that subscribers can cast to reach the loaded activity.
                    SuccessfullyLoadActivity?.Invoke(this, new ActivityEventArgs(response.Activity));
                }
            };
            httpHelper.OnError += (sender, e) =>
            {
                IsLoading = false;
            };
        }

        /// <summary>
        /// The XAML button handlers each re-raise the click with the page as sender.
        /// </summary>
        void Handle_ChatClicked(object sender, EventArgs e) => ChatButtonClicked?.Invoke(this, e);

        void Handle_PhoneClicked(object sender, EventArgs e) => PhoneButtonClicked?.Invoke(this, e);

        void Handle_CheckinClicked(object sender, EventArgs e) => CheckinButtonClicked?.Invoke(this, e);

        void Handle_FavClicked(object sender, EventArgs e) => FavButtonClicked?.Invoke(this, e);
    }
}
