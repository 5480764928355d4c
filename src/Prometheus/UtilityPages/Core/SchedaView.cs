/*
 * Builds a white card for one Scheda by stacking labels from top to bottom: the bold user name,
 * the grey date, then a bold label and a plain answer for each field, and a thin grey line that
 * closes the card.
 */
using Xamarin.Forms;
using Prometheus.UI.Widgets;

namespace Prometheus.UtilityPages.Core
{
    /// <summary>
    /// Card of one Scheda: user and date on top, then each field's label and answer.
    /// </summary>
    public class SchedaView : StackLayout
    {
        public SchedaView(Scheda scheda)
        {
            Padding = 10;
            Spacing = 5;
            BackgroundColor = Color.White;

            Children.Add(new PLabelBold { Text = scheda.utente, FontSize = 16, TextColor = Color.FromHex("#303030") });
            Children.Add(new PLabel { Text = scheda.data, FontSize = 13, TextColor = Color.Silver });

            // A Scheda with no fields list still shows its user, date and closing line.
            if (scheda.campi != null)
            {
                foreach (var campo in scheda.campi)
                {
                    Children.Add(new PLabelBold { Text = campo.Name, FontSize = 14, TextColor = Color.FromHex("#303030") });
                    Children.Add(new PLabel { Text = campo.Answer, FontSize = 14, TextColor = Color.FromHex("#303030") });
                }
            }

            Children.Add(new BoxView { HeightRequest = 0.5, Color = Color.Gray, HorizontalOptions = LayoutOptions.FillAndExpand });
        }
    }
}
