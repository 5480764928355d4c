/*
 * Shows the waiting viewers with picture, name and waiting time, and turns a tap into a decision
 * for the host. Whatever the answer, a UserTarget holding the viewer's device, name and accepted
 * flag is stored and OnSave is raised, so the listener handles both accept and reject.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Valsaria.UI.Pages;

namespace Prometheus.Videocall.Views
{
    /// <summary>
    /// Lists the viewers waiting to speak. Tapping one asks whether to put them on air; the answer
    /// goes into UserInCall before OnSave is raised.
    /// </summary>
    public class LiveVideoQueuePage : LoadingPage
    {
        public bool isModal { get; set; }
        public UserTarget UserInCall { get; set; }
        /// <summary>
        /// A settable delegate property rather than an event, so assigning it replaces any earlier
        /// handler.
        /// </summary>
        public EventHandler OnSave { get; set; }

        public LiveVideoQueuePage(List<EnqueueUser> inAttesa)
        {
            Title = "In attesa";
            BackgroundColor = Color.White;

            var list = new ListView
            {
                HasUnevenRows = true,
                ItemsSource = inAttesa ?? new List<EnqueueUser>(),
                ItemTemplate = new DataTemplate(() =>
                {
                    var image = new Image { WidthRequest = 40, HeightRequest = 40, Aspect = Aspect.AspectFill };
                    image.SetBinding(Image.SourceProperty, nameof(EnqueueUser.immagine));
                    var user = new Label { FontAttributes = FontAttributes.Bold };
                    user.SetBinding(Label.TextProperty, nameof(EnqueueUser.user));
                    var time = new Label { FontSize = 12, TextColor = Color.Gray };
                    time.SetBinding(Label.TextProperty, nameof(EnqueueUser.time));
                    return new ViewCell { View = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 10, Children = { image, new StackLayout { Spacing = 0, Children = { user, time } } } } };
                })
            };
            list.ItemTapped += async (sender, e) =>
            {
                // Clearing the selection lets the same viewer be tapped again later.
                list.SelectedItem = null;
                var utente = (EnqueueUser)e.Item;
                // Accetta returns true and Rifiuta returns false.
                bool accetta = await DisplayAlert(utente.user, "Vuoi far parlare in diretta " + utente.user + "?", "Accetta", "Rifiuta");
                UserInCall = new UserTarget { device = utente.device, user = utente.user, accepted = accetta };
                OnSave?.Invoke(this, EventArgs.Empty);
            };

            InnerContent = list;
        }
    }
}
