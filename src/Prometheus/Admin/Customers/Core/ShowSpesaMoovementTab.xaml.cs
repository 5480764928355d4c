/*
 * Shows the current customer's spese as a list inside a tab of CustomerModCheckCreditPage, picking
 * each row's template through SpesaDataTemplateSelector. The owner passes the customer to the
 * constructor and then calls LoadView. When the list is null or empty, the whole content is
 * replaced by a courtesy label. RequestLoadView lets the tab ask the parent page to rebuild
 * everything.
 */
using System.Collections.Generic;
using Prometheus.Admin;
using Prometheus.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.Admin.Customers.Core
{
    public partial class ShowSpesaMoovmentTab : ContentView
    {
        public ShowSpesaMoovmentTab(Clienti currentCliente, CustomerModCheckCreditPage parentPage)
        {
            InitializeComponent();

            CurrentCliente = currentCliente;
            _parentPage = parentPage;

            listView.ItemTemplate = new SpesaDataTemplateSelector();
        }


        CustomerModCheckCreditPage _parentPage { get; set; }

        public Clienti CurrentCliente { get; set; }

        //call this by the page or event you like
        public void LoadView()
        {
            // CurrentCliente must be set; a null or empty spese list falls through to the courtesy
            // label.
            if (CurrentCliente.spese != null && CurrentCliente.spese.Count > 0)
            {
                listView.ItemsSource = CurrentCliente.spese;
            }else{
               SetCourtesyLabel();
            }
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clears the selection at once so a tapped row does not stay highlighted.
            listView.SelectedItem = null;
        }

        public void RequestLoadView() {
            // The parent's LoadView rebuilds all tabs, including a new instance of this one.
            _parentPage.LoadView();
        }

        private void SetCourtesyLabel() {
            var Stack = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(20, 20, 20, 20),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand

            };
            var label = new Label{ 
                Text = "Nessuna spesa presente...",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Silver,
                FontAttributes = FontAttributes.Bold,
                FontSize = 20              
            };
            Stack.Children.Add(label);
            // Replacing Content removes the list view, so the label takes the place of the whole
            // list.
            Content = Stack;
        }
    }
}
