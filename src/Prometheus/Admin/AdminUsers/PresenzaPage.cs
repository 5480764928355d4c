/*
 * Shows today's attendance for the current user and lets them register the next step. The page
 * starts from the presenza stored with the current user and rebuilds everything through LoadView.
 * After a successful registration it stores the server's new presenza with the user before drawing
 * it again. Which buttons appear depends only on the four flags the server sends.
 */
using System.Collections.Generic;
using Prometheus.Core;
using Prometheus.Core.Utils;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.Admin.AdminUsers
{
    using Presenza = global::Prometheus.Core.Entities.User.Presenza;

    public class PresenzaHttpResponse : HttpResponse
    {
        /// <summary>
        /// The updated attendance returned after a registration.
        /// </summary>
        public Presenza presenza { get; set; }
    }

    /// <summary>
    /// Attendance of the logged user for today: the times already registered and one button for
    /// each registration the server currently allows (morning or afternoon, in or out).
    /// </summary>
    public class PresenzaPage : LoadingPage
    {
        private readonly StackLayout MainStack;

        public PresenzaPage()
        {
            Title = "Presenza";
            BackgroundColor = Color.White;
            MainStack = new StackLayout { Padding = 20, Spacing = 12 };
            InnerContent = new ScrollView { Content = MainStack };
            // A missing user or presenza shows the empty message.
            LoadView(Configs.GetCurrentUser()?.presenza);
        }

        void LoadView(Presenza presenza)
        {
            // Clearing first lets LoadView redraw the whole page after each registration.
            MainStack.Children.Clear();
            if (presenza == null)
            {
                MainStack.Children.Add(new Label { Text = "Nessuna presenza da registrare.", TextColor = Color.Gray, HorizontalTextAlignment = TextAlignment.Center });
                return;
            }
            if (!string.IsNullOrWhiteSpace(presenza.alert_presenza_str))
                MainStack.Children.Add(new Label { Text = presenza.alert_presenza_str, FontSize = 15, TextColor = Color.FromHex("#303030"), HorizontalTextAlignment = TextAlignment.Center });

            AddRow("Data", presenza.data);
            AddRow("Entrata mattina", presenza.inizio_am);
            AddRow("Uscita mattina", presenza.fine_am);
            AddRow("Entrata pomeriggio", presenza.inizio_pm);
            AddRow("Uscita pomeriggio", presenza.fine_pm);
            // The "0.##" format keeps up to two decimals and drops trailing zeros: 7.5 gives
            // "7.5", 8 gives "8", 7.333 gives "7.33". The decimal separator follows the current
            // culture.
            AddRow("Ore totali", presenza.ore_tot.ToString("0.##"));
            AddRow("Ore di pausa", presenza.ore_break.ToString("0.##"));

            // Each button sends the name of its own flag as tipo, so the server is told which step
            // to register.
            if (presenza.open_presenza_am) AddButton("Registra entrata mattina", "open_presenza_am");
            if (presenza.close_presenza_am) AddButton("Registra uscita mattina", "close_presenza_am");
            if (presenza.open_presenza_pm) AddButton("Registra entrata pomeriggio", "open_presenza_pm");
            if (presenza.close_presenza_pm) AddButton("Registra uscita pomeriggio", "close_presenza_pm");
        }

        void AddRow(string title, string value)
        {
            // Blank values add no row, so times not yet registered stay hidden.
            if (string.IsNullOrWhiteSpace(value))
                return;
            MainStack.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label { Text = title, FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex("#303030"), HorizontalOptions = LayoutOptions.StartAndExpand },
                    new Label { Text = value, TextColor = Color.FromHex("#303030") }
                }
            });
        }

        void AddButton(string text, string tipo)
        {
            var button = new Button { Text = text, BackgroundColor = Configs.MainColors[0], TextColor = Configs.TextColors[0], CornerRadius = 8 };
            button.Clicked += (sender, e) => Registra(tipo);
            MainStack.Children.Add(button);
        }

        void Registra(string tipo)
        {
            IsLoading = true;
            var http = new HttpHelper();
            http.Post<PresenzaHttpResponse>("api_azienda_presenze.php", new Dictionary<string, string> { { "action", "registra_presenza" } }, new Dictionary<string, string> { { "tipo", tipo } });
            http.OnResult += async (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<PresenzaHttpResponse>)e).response;
                IsLoading = false;
                if (response.Success == 1)
                {
                    // Saving the returned presenza with the user keeps a page opened later in
                    // step, since the constructor reads it from there.
                    var user = Configs.GetCurrentUser();
                    user.presenza = response.presenza;
                    Configs.SaveCurrentUser(user);
                    // The page is redrawn before the alert, so the new times and buttons are
                    // already in place behind it.
                    LoadView(response.presenza);
                    await Prometheus.DisplayAlert("Presenza", "Presenza registrata correttamente", "Ok", AlertKind.Success);
                    return;
                }
                // On failure the view is left as it was and only the server's error is shown.
                await Prometheus.DisplayError(response.Error);
            };
            http.OnError += (sender, e) =>
            {
                IsLoading = false;
                Prometheus.DisplayUnknownError(e);
            };
        }
    }
}
