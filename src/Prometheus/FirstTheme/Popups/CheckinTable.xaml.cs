/*
 * Popup for checking in at a table, asking for a guest name only when nobody is logged in and for
 * a password only when needPwd is set. Caller-supplied buttons are placed under the fields, and
 * Nome and Password read and write the entries directly.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.Popups
{
    /// <summary>
    /// Table check-in: a name for guests and, when the table needs it, its password.
    /// </summary>
    public partial class CheckinTable : ContentPage, IPopup
    {
        public int Priority { get; set; }
        public bool isBlocking { get; set; }
        View IPopup.Content => Content;
        public EventHandler OnDismiss { get; set; }
        public string UUID { get; set; } = "";
        public bool SkipPopUpShowingRestrictions { get; set; }
        public IList<Xamarin.Forms.Button> Buttons { get; set; }

        public string Password
        {
            get { return PasswordEntry.Text; }
            set { PasswordEntry.Text = value; }
        }

        public string Nome
        {
            get { return NomeEntry.Text; }
            set { NomeEntry.Text = value; }
        }

        public CheckinTable(IList<Xamarin.Forms.Button> buttons, string immagine, bool needPwd)
        {
            InitializeComponent();
            Content.BackgroundColor = Color.Transparent;
            // Null buttons become an empty list, so the loop below runs zero times.
            Buttons = buttons ?? new List<Xamarin.Forms.Button>();
            // The image is shown only for a non-blank source.
            image.IsVisible = !string.IsNullOrWhiteSpace(immagine);
            if (image.IsVisible)
                image.Source = immagine;
            // A logged-in user is already known by name.
            NomeLabel.IsVisible = NomeEntry.IsVisible = !Configs.IsUserLogged;
            // Hidden entries keep their text, so Nome and Password still return the entry's
            // current value when the field was not asked for.
            PasswordLabel.IsVisible = PasswordEntry.IsVisible = needPwd;
            foreach (var button in Buttons)
            {
                button.HeightRequest = 40;
                buttonView.Children.Add(button);
            }
        }
    }
}
