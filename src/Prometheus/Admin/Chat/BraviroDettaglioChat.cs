/*
 * Shows the details of one staff conversation and hands both of its actions to the chat page
 * beneath it in the navigation stack. The constructor builds the layout once from the lists and
 * strings it is given. The buttons do no work here. They look up the nearest BraviroChatPageWD
 * when tapped and call its VisualizzaPartecipanti or Invita.
 */
using System.Collections.Generic;
using System.Linq;
using Prometheus.Admin.Chat.BraviroChatWD;
using Xamarin.Forms;
using Valsaria.UI.Pages;

namespace Prometheus.Admin.Chat
{
    /// <summary>
    /// "Info Chat" of a staff conversation: its image and name, the participants and the
    /// invitation of a colleague. Both actions are carried out by the chat page underneath, which
    /// pops this page once an invitation succeeds.
    /// </summary>
    public class BraviroDettaglioChat : LoadingPage
    {
        /// <summary>
        /// These hold the lists as they were passed in. The header count reads Assegnato and the
        /// invite button depends on AssegnabileA.
        /// </summary>
        public List<Utente> Assegnato { get; set; }
        public List<Utente> AssegnabileA { get; set; }
        public string IdChat { get; set; }

        public BraviroDettaglioChat(List<Utente> assegnato, List<Utente> assegnabileA, string idChat, string immagineGruppo, string title)
        {
            Assegnato = assegnato;
            AssegnabileA = assegnabileA;
            IdChat = idChat;
            Title = "Info Chat";
            BackgroundColor = Color.White;

            var stack = new StackLayout { Padding = 20, Spacing = 15 };
            // The image is added only when a non-blank source is given, so a chat without a
            // picture starts with its title.
            if (!string.IsNullOrWhiteSpace(immagineGruppo))
            {
                stack.Children.Add(new Image { Source = immagineGruppo, HeightRequest = 120, WidthRequest = 120, Aspect = Aspect.AspectFill, HorizontalOptions = LayoutOptions.Center });
            }
            stack.Children.Add(new Label { Text = title, FontSize = 20, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.FromHex("#303030") });
            // The count is taken when the page is built, so for example 3 users show "3
            // partecipanti". Assegnato must not be null here.
            stack.Children.Add(new Label { Text = Assegnato.Count + " partecipanti", FontSize = 13, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Gray });

            var partecipanti = new Button { Text = "Partecipanti", BackgroundColor = Color.FromHex("#3367d6"), TextColor = Color.White };
            partecipanti.Clicked += (sender, e) => ChatPage?.VisualizzaPartecipanti();
            stack.Children.Add(partecipanti);

            // The invite button appears only when at least one user can still be invited. A null
            // list and an empty list both hide it.
            if (AssegnabileA != null && AssegnabileA.Count > 0)
            {
                var invita = new Button { Text = "Invita nella conversazione", BackgroundColor = Color.FromHex("#079b65"), TextColor = Color.White };
                invita.Clicked += (sender, e) => ChatPage?.Invita();
                stack.Children.Add(invita);
            }

            InnerContent = new ScrollView { Content = stack };
        }

        /// <summary>
        /// Returns the last BraviroChatPageWD in the navigation stack, or null when there is none.
        /// The handlers call it with ?. so that a missing page makes the tap do nothing.
        /// </summary>
        BraviroChatPageWD ChatPage
        {
            get { return Navigation.NavigationStack.OfType<BraviroChatPageWD>().LastOrDefault(); }
        }
    }
}
