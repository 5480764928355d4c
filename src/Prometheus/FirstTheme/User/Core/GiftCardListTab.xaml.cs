/*
 * Tab listing the gift cards of an enrolled user, or a centered placeholder message when there are
 * none. Rows are Movimento items whose cell comes from GiftCardDataTemplateSelector, and cancelled
 * ones are shown as deleted cells. Selecting a row whose id_cliente is "0" opens a popup to edit
 * its message. After a confirmed edit the user data is reloaded and the list is rebuilt from it.
 */
using System;

using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;

using Xamarin.Forms;

using Valsaria.UI.Widgets;

using Debug = System.Diagnostics.Debug;

namespace Prometheus.FirstTheme.User.Core
{
    public partial class GiftCardListTab : ContentView
    {
        public IscrittoCorso Iscritto { get; set; }
        NewAccountDetailPage _parentPage { get; set; }

        public GiftCardListTab(IscrittoCorso userData, NewAccountDetailPage parentPage)
        {
            InitializeComponent();

            Iscritto = userData;
            _parentPage = parentPage;

            listView.ItemTemplate = new GiftCardDataTemplateSelector();

            Refresh();
        }

        public void Refresh()
        {
            // With no user data, the current content is left as it is.
            if (Iscritto == null) return;

            if (Iscritto.gift_cards != null && Iscritto.gift_cards.Count > 0)
            {
                // Clearing ItemsSource before reassigning makes the list reload even when the same
                // gift_cards collection is set again. Putting listView back as Content undoes an
                // earlier placeholder.
                listView.ItemsSource = null;
                Content = listView;
                listView.ItemsSource = Iscritto.gift_cards;
            }
            else
            {
                SetCourtesyLabel();
            }
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (listView.SelectedItem != null && listView.SelectedItem is Movimento)
            {
                Movimento mov = (Movimento)listView.SelectedItem;
                if (mov.id_cliente == "0")
                {
                    EditGiftCard(mov);
                }
            }
            // Selection is reset after every tap, so the same row can be tapped again.
            listView.SelectedItem = null;
        }

        void SetCourtesyLabel()
        {
            StackLayout stack = new StackLayout()
            {
                Padding = 20,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // The font name is platform specific: a bare family name on iOS, a file path with a
            // family suffix on Android, and the default font elsewhere.
            Label lbl = new Label
            {
                Text = "Nessuna Gift Card presente...",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Silver,
                FontAttributes = FontAttributes.Italic,
                FontSize = 20,
                FontFamily = ((Device.RuntimePlatform == "iOS") ? "Poppins-Italic" : ((Device.RuntimePlatform == "Android") ? "Fonts/Poppins-Italic.ttf#Poppins-Italic" : (string)null))
            };
            stack.Children.Add(lbl);
            Content = stack;
        }

        async void EditGiftCard(Movimento mov)
        {
            if (mov == null || mov.id_cliente != "0")
            {
                return;
            }
            var popup = new Popups.ModifyGiftCardMessagePopup(mov);
            // Only a true result from the popup leads to the success alert and the reload; any
            // other result ends the method here.
            if (await Prometheus.ShowGenericPopup(popup))
            {
                await Prometheus.DisplayAlert("Messaggio Modificato", "Il messaggio di questa Gift Card è stato modificato con successo.", "Chiudi", Valsaria.Utils.AlertKind.Success);
                Action<UserDataHttpResponse> responseHandler = response =>
                {
                    // The previous Iscritto is kept if the reload left no user data, and the list
                    // is refreshed either way.
                    if (Configs.UserData != null && Configs.UserData.iscritto != null)
                    {
                        Iscritto = Configs.UserData.iscritto;
                    }
                    Refresh();
                };
                Prometheus.LoadUserData(responseHandler);
            }
        }
    }

    public class GiftCardDataTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate MovCellNormalNoActionTemplate;
        readonly DataTemplate MovCellDeletedTemplate;

        public GiftCardDataTemplateSelector()
        {
            // Retain instances!
            MovCellNormalNoActionTemplate = new DataTemplate(typeof(GiftCardCell));
            MovCellDeletedTemplate = new DataTemplate(typeof(MovDeletedCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items that are not Movimento get no template. Cancelled (Stornato) movements use the
            // deleted-cell layout, and all others use the plain gift card cell.
            var mov = item as Movimento;
            if (mov == null)
                return null;

            if (mov.Stornato) return MovCellDeletedTemplate;

            return MovCellNormalNoActionTemplate;
        }
    }
}
