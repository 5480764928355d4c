/*
 * Address field inside a Lorvara custom form: typed text is copied into the parent view object's
 * Value, and validity is judged from that Value. A location toggle, usable only when location
 * services are enabled in the app configuration, fills the text with the address returned by the
 * geocoding endpoint. The text is cleared when the toggle is turned off or the lookup fails.
 */
using System;
using System.Collections.Generic;
using Lorvara.Core.Models.Interfaces;
using Lorvara.Core.Models;
using Plugin.Permissions.Abstractions;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Xamarin.Forms;
using Valsaria.Utils;

namespace Prometheus.FirstTheme.User.Core
{
    public partial class LorvaraIndirizzoView : ContentView, ILorvaraValidableView
    {
        /// <summary>
        /// Toggle state of the location button; reset to false on any lookup failure, so the next
        /// tap starts a new lookup.
        /// </summary>
        private bool _locationEnabled = false;
        public bool Instantiated { get; set; }
        LorvaraCustomViewObject ParentLorvaraView { get; set; }

        public LorvaraIndirizzoView(LorvaraCustomViewObject parentView)
        {
            InitializeComponent();
            ParentLorvaraView = parentView;
            LocationButton.Text = "\uF124";
        }

        /// <summary>
        /// Does nothing while SkipValue is set. The required marker is updated only from the second
        /// change on, because Instantiated becomes true after the first one, and it is written only
        /// when it differs from the current validity.
        /// </summary>
        void TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ParentLorvaraView.SkipValue) return;
            String newValue = e.NewTextValue;
            ParentLorvaraView.Value = newValue;
            if (Instantiated && ParentLorvaraView.IsNecessary && ParentLorvaraView.ShowNecessaryLabel != !ParentLorvaraView.IsValid)
                ParentLorvaraView.ShowNecessaryLabel = !ParentLorvaraView.IsValid;
            Instantiated = true;
        }

        /// <summary>
        /// A skipped value always counts as valid; otherwise text that is empty or only whitespace
        /// is invalid, and the title turns maroon until a valid value is checked.
        /// </summary>
        public bool IsValueValid()
        {
            if (ParentLorvaraView.SkipValue)
            {
                return true;
            }
            bool isValid = !String.IsNullOrWhiteSpace(ParentLorvaraView.Value);
            if (isValid)
                title.TextColor = Color.Gray;
            else
                title.TextColor = Color.Maroon;
            return isValid;
        }

        void LocationButtonClicked(object sender, EventArgs args)
        {
            if (!global::Prometheus.Core.Configs.LocationServicesEnabled)
            {
                Prometheus.DisplayWarning("Abilita i servizi di localizzazione per usare questa funzionalità.", null);
                return;
            }

            _locationEnabled = ! _locationEnabled;
            if (_locationEnabled)
            {
                LocationButton.TextColor = Color.BlueViolet;
                LoadLocationAddress();
            }
            else{
                LocationButton.TextColor = Color.Gray;
                textField.Text = null;
            }
        }

        /// <summary>
        /// Both the failure reply and the HTTP error undo the toggle: state false, gray button and
        /// empty text.
        /// </summary>
        void LoadLocationAddress()
        {
            Prometheus.AppIsLoading = true;
            HttpHelper helper = new HttpHelper();
            helper.OnResult += (object sender, EventArgs e) =>
            {
                Prometheus.AppIsLoading = false;
                var he = (HttpHelperEventArgs<CurrentLocationHttpResponce>)e;
                CurrentLocationHttpResponce response = he.response;
                if (response.Success == 1)
                {
                    textField.Text = response.geocoding.address_formatted;
                }
                else
                {
                    Prometheus.DisplayError(response.Error);
                    _locationEnabled = false;
                    LocationButton.TextColor = Color.Gray;
                    textField.Text = null;
                }
            };
            helper.OnError += (object sender, Exception e) =>
            {
                Prometheus.AppIsLoading = false;
                Prometheus.DisplayUnknownError(e);
                _locationEnabled = false;
                LocationButton.TextColor = Color.Gray;
                textField.Text = null;
            };
            helper.Get<CurrentLocationHttpResponce>("api_geocoding.php", new Dictionary<string, string>()
                {
                    { "action", "get_address" }
            }, null, true);
        }
    }
}
