/*
 * Shows a themed popup listing forms, with a single close button. GetThemedPopup hands the
 * dictionary unchanged to the FirstTheme FormsPopup and stores that popup in PopUpReturned. The
 * close handler reads PopUpReturned at click time to raise OnDismiss.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core;
using Valsaria.Errors;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;

namespace Prometheus.Popups
{
    public class FormsPopup : IThemedPopup
    {
        public IList<Core.Entities.Button> Buttons { get; set; }

        public IPopup PopUpReturned { get; set; }

        public int Priority { get; set; }
        /// <summary>
        /// Keyed by int with a string value; only the themed popup reads it.
        /// </summary>
        public Dictionary<int, string> ElencoForms { get; set; }

        public FormsPopup(Dictionary<int, string> elenco_form)
        {
            this.ElencoForms = elenco_form;
        }

        public IPopup GetThemedPopup(params object[] args)
        {
            var theme = Configs.CurrentTheme;
            var list = new List<Xamarin.Forms.Button>();

            var btncancel = new Xamarin.Forms.Button();
            btncancel.Text = Valsaria.Resources.Strings.Get("Close");
            btncancel.BackgroundColor = Xamarin.Forms.Color.FromHex("#c4241b");
            btncancel.TextColor = Xamarin.Forms.Color.FromHex("#ffffff");
            btncancel.Clicked += delegate (object sender, EventArgs e)
            {
                // If OnDismiss has no subscriber, the click has no effect.
                if (PopUpReturned.OnDismiss != null)
                {
                    PopUpReturned.OnDismiss.Invoke(this, new EventArgs());
                }
            };
            list.Add(btncancel);

            PopUpReturned = new FirstTheme.Popups.FormsPopup(list, ElencoForms);
                    
            
            return PopUpReturned;
        }
    }
}
