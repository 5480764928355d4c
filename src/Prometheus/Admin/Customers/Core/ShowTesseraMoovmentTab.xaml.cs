/*
 * Shows a customer's fidelity card movements in a list whose rows are chosen by
 * TesseraDataTemplateSelector. The constructor only stores the customer and parent page; nothing
 * appears until LoadView is called, which binds the movements or, when there are none, replaces
 * the content with a courtesy message.
 */
using Prometheus.FirstTheme;
using Prometheus.FirstTheme.User;
using Prometheus.FirstTheme.User.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prometheus.Admin.Customers.Core.Widgets;
using Valsaria.UI.Pages;
using Prometheus.Core.Entities;
using Prometheus.Utils;
using Valsaria.UI;
using Prometheus.Core;
using Valsaria.UI.Widgets;
using Prometheus.Navigation;

namespace Prometheus.Admin.Customers.Core
{
    public partial class ShowTesseraMoovmentTab : ContentView
    {
        public Clienti CurrentCliente { get; set; }

        CustomerModCheckCreditPage _parentPage { get; set; }
        public ShowTesseraMoovmentTab(Clienti currentCliente, CustomerModCheckCreditPage parentPage)
        {
            InitializeComponent();

            CurrentCliente = currentCliente;
            _parentPage = parentPage;

            // Rows take their templates from the selector, set here rather than in the bound data.
            listView.ItemTemplate = new TesseraDataTemplateSelector();
        }

        public void LoadView()
        {
            // A null or empty movement list leads to the courtesy message.
            if (CurrentCliente.tessera_fidelity_movimenti != null && CurrentCliente.tessera_fidelity_movimenti.Count > 0)
            {
                listView.ItemsSource = CurrentCliente.tessera_fidelity_movimenti;
            } else
            {
                SetCourtesyLabel();
            }
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection right away keeps rows from staying highlighted and lets the
            // same row be selected again.
            listView.SelectedItem = null;
        }

        /// <summary>
        /// Reloading is delegated to the parent page rather than done here.
        /// </summary>
        public void RequestLoadView()
        {
            _parentPage.LoadView();
        }

        private void SetCourtesyLabel()
        {
            StackLayout stackLayout = new StackLayout
            {
                Padding = new Thickness(20),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };


            Label courtesyMessageLabel = new Label
            {
                Text = "Nessun movimento presente...",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Silver,
                FontAttributes = FontAttributes.Italic,
                FontSize = 20
            };

            stackLayout.Children.Add(courtesyMessageLabel);

            // Replaces the whole Content, so the list view is no longer displayed.
            Content = stackLayout;
        }

    }
}
