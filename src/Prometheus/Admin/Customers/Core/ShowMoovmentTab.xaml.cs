/*
 * Shows a list of one customer's movements inside the customer page's tabs. The constructor picks
 * the list: mode "movimenti" gives credit movements when gestione_crediti is set and plain
 * movements otherwise, and any other mode gives the prizes list (premi). LoadView binds that list,
 * or replaces the content with a notice when the list is null or empty. Tapping a movement whose
 * Ritira flag is set asks whether to hand over the prize, posts the movement id to the server,
 * records the returned pickup date and asks the parent page to reload.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Prometheus.Core.Entities;
using Prometheus.Core;
using Prometheus.Core.Utils;
using Prometheus.Core.HttpResponses;
using Prometheus.Admin.Customers.Core.Widgets;
using Valsaria.Utils;

namespace Prometheus.Admin.Customers.Core
{
    public partial class ShowMoovmentTab : ContentView
    {
        public Clienti CurrentCliente { get; set; }
        List<Movimento> movimenti { get; set; }

        CustomerModCheckCreditPage _parentPage { get; set; }
        public ShowMoovmentTab(Clienti currentCliente, CustomerModCheckCreditPage parentPage, String mode = "movimenti")
        {
            InitializeComponent();
            CurrentCliente = currentCliente;
            if (mode == "movimenti")
            {
                if (CurrentCliente.gestione_crediti)
                {
                    movimenti = CurrentCliente.movimenti_crediti;
                }
                else
                {
                    movimenti = CurrentCliente.movimenti;
                }
            }
            else
            {
                movimenti = CurrentCliente.premi;
            }


            _parentPage = parentPage;



            // Lets the list refer back to this tab; the cell template comes from
            // MoovmentDataTemplateSelector.
            listView.ParentTab = this;
            listView.ItemTemplate = new MoovmentDataTemplateSelector();

        }

        public void LoadView()
        {
            // A null or empty list takes the courtesy-label path, which replaces the whole content
            // view.
            if (movimenti != null && movimenti.Count > 0)
                listView.ItemsSource = movimenti;
            else
                SetCourtesyLabel();
        }

        void Handle_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            if (listView.SelectedItem != null)
            {
                if (listView.SelectedItem is Movimento)
                {
                    Movimento item = (Movimento)listView.SelectedItem;
                    if (item.Ritira)
                    {
                        ConsegnaPremio(item);
                    }
                }
            }
            // The selection is cleared after every tap so the same row can be tapped again.
            // Clearing raises this handler again with a null item, which the null check ignores.
            listView.SelectedItem = null;
        }

        async void ConsegnaPremio(Movimento item)
        {
            bool ritira = await Prometheus.DisplayAlert("Consegna Premio", item.VariazioneVal, "Consegna", "Annulla", AlertKind.Undefined);
            if (ritira)
            {
                Dictionary<string, string> postData = new Dictionary<string, string>
                    {
                        {"id_mov",item.id },
                    };
                HttpHelper httpHelper = new HttpHelper();
                // The movement id goes in the second argument, which is the URL-data slot in
                // ModCreditTab's Post call, and null is passed for the post body.
                httpHelper.Post<GenericHttpResponse>("api_consegna_premio.php", postData, null);
                httpHelper.OnResult += (object sender, EventArgs e) =>
                {
                    HttpHelperEventArgs<GenericHttpResponse> ev = (HttpHelperEventArgs<GenericHttpResponse>)e;
                    GenericHttpResponse r = ev.response;
                    if (r.Success == 1)
                    {
                        // The server's date is stored on the movement, and the parent page
                        // rebuilds the tabs so the change shows.
                        item.data_ritiro = r.data;
                        RequestLoadView();
                    }
                    else
                    {
                        Prometheus.DisplayError(r.Error);
                    }
                };
                httpHelper.OnError += (object sender, Exception e) =>
                {
                    Prometheus.DisplayUnknownError(e);
                };
            }
        }

        public void RequestLoadView()
        {
            // Reloading goes through the parent page rather than rebinding this list directly.
            _parentPage.LoadView();
        }

        void SetCourtesyLabel()
        {
            // Swaps the list out for a centered grey notice; the listView stays hidden until this
            // tab is built again.
            StackLayout topUpList = new StackLayout()
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(20),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            Label courtesyLabel = new Label()
            {
                Text = "Nessun movimento presente...",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Silver,
                FontAttributes = FontAttributes.Bold,
                FontSize = 20
            };
            topUpList.Children.Add(courtesyLabel);
            Content = topUpList;
        }
    }
}
