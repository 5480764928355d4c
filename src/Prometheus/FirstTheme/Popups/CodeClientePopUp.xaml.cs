/*
 * Popup asking for a customer code, with a fixed title and placeholder and caller-supplied buttons
 * below; CodiceCliente reads and writes the entry.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.Popups
{
    /// <summary>
    /// Asks a customer code.
    /// </summary>
    public partial class CodeClientePopUp : ContentPage, IPopup
    {
        public int Priority { get; set; }
        public bool isBlocking { get; set; }
        View IPopup.Content => Content;
        public EventHandler OnDismiss { get; set; }
        public string UUID { get; set; } = "";
        public bool SkipPopUpShowingRestrictions { get; set; }
        public IList<Xamarin.Forms.Button> Buttons { get; set; }

        public string CodiceCliente
        {
            get { return CodiceEntry.Text; }
            set { CodiceEntry.Text = value; }
        }

        public CodeClientePopUp(IList<Xamarin.Forms.Button> buttons)
        {
            InitializeComponent();
            Content.BackgroundColor = Color.Transparent;
            // Null buttons become an empty list; each given button is sized to 40 and added in
            // order.
            Buttons = buttons ?? new List<Xamarin.Forms.Button>();
            titolo.Text = "Codice Cliente";
            CodiceEntry.Placeholder = "Codice Cliente";
            foreach (var button in Buttons)
            {
                button.HeightRequest = 40;
                buttonView.Children.Add(button);
            }
        }
    }
}
