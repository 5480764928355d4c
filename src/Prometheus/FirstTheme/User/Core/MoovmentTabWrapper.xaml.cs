using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Prometheus.Admin.Customers;
using Prometheus.Product;
using Valsaria.Utils;
using Prometheus.FirstTheme.Popups;
using Prometheus.FirstTheme.Resources;
using Prometheus.Services;

namespace Prometheus.FirstTheme.User.Core
{
    using Core = global::Prometheus.Core;

    public partial class MoovmentTabWrapper : ContentView

    {
        public Core.Entities.IscrittoCorso Iscritto { get; set; }
        public EventHandler MoovmentTabClicked { get; set; }
        NewAccountDetailPage _parentPage { get; set; }
        public string GiftCode { get; set; }
        public string AmmountTransferred { get; set; }
        public string TransferMessage { get; set; }


        public MoovmentTabWrapper(Core.Entities.IscrittoCorso userData, NewAccountDetailPage parentPage)
        {
			InitializeComponent();

            Iscritto = userData;
            _parentPage = parentPage;
            Lbl1.Text = Strings.Get("share_buono");
            Lbl2.Text = Strings.Get("choose_how");
            Lbl3.Text = Strings.Get("mov_buono_spesa_upper");

            if (!Core.Configs.CouponShare)
            {
                StackShare.IsVisible = false;
            }

            // cashback setup
            if (Core.Configs.CashbackRegister != "" || Core.Configs.CashbackOrder != "")
            {
                if (Iscritto != null)
                {
                    var cashbackText = new FormattedString();
                    if (Core.Configs.CashbackRegister != "")
                    {
                        cashbackText.Spans.Add(new Span
                        {
                            Text = Strings.Get("cashback_buono_1") + " " + Prometheus.NumberFormat(Core.Configs.CashbackRegister, true) + "\n",
                            FontSize = 13,
                            FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null)
                        });
                        cashbackText.Spans.Add(new Span
                        {
                            Text = Strings.Get("cashback_buono_2") + "\n\n",
                            FontSize = 13,
                            FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null)
                        });
                    }
                    if (Core.Configs.CashbackOrder != "")
                    {
                        cashbackText.Spans.Add(new Span
                        {
                            Text = Strings.Get("cashback_buono_3") + " " + Core.Configs.CashbackOrder + Strings.Get("cashback_buono_4") + "\n",
                            FontSize = 13,
                            FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null)
                        });
                        cashbackText.Spans.Add(new Span
                        {
                            Text = Strings.Get("cashback_buono_5") + " " + Core.Configs.CashbackOrder + Strings.Get("cashback_buono_6") + "\n",
                            FontSize = 13,
                            FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null)
                        });
                    }


                    if (Core.Configs.CashbackOrderLimit != "")
                    {
                        cashbackText.Spans.Add(new Span
                        {
                            Text = Strings.Get("cashback_buono_7") + " " + Core.Configs.CashbackOrderLimit + " " + Strings.Get("cashback_buono_8") + "\n\n",
                            FontSize = 13,
                            FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null)
                        });
                    }
                    CashBackDescription.FormattedText = cashbackText;

                    if (Iscritto != null &&
                        Iscritto.cashback_iscritti != null &&
                        Iscritto.cashback_iscritti.Count > 0)
                    {
                        var stack = new StackLayout
                        {
                            Padding = 0,
                            Spacing = 0,
                            BackgroundColor = Color.White
                        };

                        foreach (var cashbackFriend in Iscritto.cashback_iscritti)
                        {
                            stack.Children.Add(new AmicoView(cashbackFriend));
                        }
                        FriendsContent.Content = stack;
                    }
                }
                else
                {
                    this.MultiLivContainer.IsVisible = false;
                }
            }
            else
            {
                this.MultiLivContainer.IsVisible = false;
            }


            // coupon setup
            this.Separator.BackgroundColor = Core.Configs.MainColors[0];
            TransferButton.Text = Strings.Get("share_w_qrcode");
            TransferButton.MainColor = Core.Configs.MainColors[0];
            TransferLinkButton.Text = Strings.Get("do_gift");
            TransferLinkButton.MainColor = Core.Configs.MainColors[0];

            InviteButton.Text = Strings.Get("invite_friend");
            InviteButton.MainColor = Core.Configs.MainColors[0];
            InviteButton.Clicked += (object sender, EventArgs e) => { Prometheus.InvitaAmico(null); };

            // movimenti setup
            this.Separator2.BackgroundColor = Core.Configs.MainColors[0];
            this.MovContainer.Children.Clear();

            if (userData != null && userData.movimenti != null && userData.movimenti.Count > 0)
            {
                foreach (var mov in userData.movimenti)
                {
                    if (mov.Stornato)
                    {
                        var movv = new MovDeletedView(mov);
                        this.MovContainer.Children.Add(movv);
                    }
                    else
                    {
                        var movv = new MovView(mov);
                        this.MovContainer.Children.Add(movv);
                    }
                    var Dlayout = new StackLayout()
                    {
                        BackgroundColor = Color.Gray,
                        HeightRequest = .5,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    this.MovContainer.Children.Add(Dlayout);
                }
            }
            else
            {
                this.MovContainer.IsVisible = false;
            }
        }

        async void TransferCreditLinkClicked(object sender, EventArgs e)
        {
            if (Iscritto.ActualCredit <= 0)
            {
                await Prometheus.DisplayWarning(Strings.Get("alert_buono"));
                return;
            }

            var line1 = Strings.Get("crea_coupon");
            var line2 = Strings.Get("crea_coupon_1");
            var imgUrl = Core.Configs.CleanBaseUrl + "/public/immagini/generic/tutorial2.png";
            var line3 = Strings.Get("crea_coupon_2");
            var line4 = Strings.Get("crea_coupon_3");

            var popup = new CreditTransferInfoPopup(line1, line2, imgUrl, line3, line4);
            var confirm = await Prometheus.ShowGenericPopup(popup);
            if (confirm) HandleCustomerSelected(null);
        }

        async void TransferCreditClicked(object sender, EventArgs e)
        {
            if (Iscritto.ActualCredit <= 0)
            {
                await Prometheus.DisplayWarning(
                    Strings.Get("alert_buono")
                );
                return;
            }

            var line1 = Strings.Get("crea_coupon_4");
            var line2 = Strings.Get("crea_coupon_5")+" '"+Core.Configs.CurrentActivityName+"' "+Strings.Get("crea_coupon_6");
            var imgUrl = Core.Configs.CleanBaseUrl + "/public/immagini/generic/tutorial.png";
            var line3 = Strings.Get("crea_coupon_7");
            var line4 = Strings.Get("crea_coupon_8");

            var popup = new CreditTransferInfoPopup(line1, line2, imgUrl, line3, line4);
            var confirm = await Prometheus.ShowGenericPopup(popup);
            if (!confirm) return;

            var overlay = new QrCodeOverlay(Strings.Get("crea_coupon_9"));
            var scanPage = new QRScannerPage(overlay) { BackgroundColor = Color.Black };

            scanPage.OnScanResult += result =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    global::Prometheus.Navigation.ControllerPage.PopBack(true);
                    Prometheus.CustomerLoadCustomerByCustomerCode(result.Text, async obj =>
                    {
                        if (obj.clienti != null && obj.clienti.Count > 0)
                        {
                            var cliente = obj.clienti[0];
                            var title = cliente.nome_utente + " " + cliente.cognome_utente;
                            if (String.IsNullOrWhiteSpace(title)) title = cliente.email;
                            if (String.IsNullOrWhiteSpace(title)) title = Strings.Get("cliente_no_name");
                            var a = await Prometheus.DisplayAlert(title, Strings.Get("found_cliente"), Strings.Get("continua"), Strings.Get("annulla"));
                            if (a) HandleCustomerSelected(cliente);
                        }
                        else
                        {
                            await Prometheus.DisplayError(Strings.Get("cliente_no_found"));
                        }
                    });
                });
                scanPage.IsScanning = false;
            };

            scanPage.Disappearing += (s, ev) => overlay.AbortProgression = true;

            await global::Prometheus.Navigation.ControllerPage.PushNewPage(scanPage);
        }

        async void HandleCustomerSelected(Clienti cliente)
        {
            var popup = new TransferCreditPopup(Iscritto, cliente);
            popup.ParentTab = this;
            var a = await Prometheus.ShowGenericPopup(popup);
            if (a && String.IsNullOrWhiteSpace(GiftCode))
            {
                await Prometheus.DisplayAlert(Strings.Get("transfer_ok"), Strings.Get("transfer_buono_ok"), Strings.Get("close"), AlertKind.Success);
                _parentPage.LoadIscrittiCorsi();
            }
            else if (a && !String.IsNullOrWhiteSpace(GiftCode))
            {
                await Prometheus.DisplayAlert(Strings.Get("coupon_created"), Strings.Get("coupon_txt"), Strings.Get("coupon_invia"), AlertKind.Success);
                _parentPage.RefreshData(
                    () =>
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Task.Delay(300);
                            var name = Core.Configs.CurrentActivityName;
                            var user = Core.Configs.GetCurrentUser();
                            var labela = user.nome_utente + " " + user.cognome_utente;
                            var labelb = user.nome_utente;
                            if (String.IsNullOrWhiteSpace(labela)) labela = user.email;
                            if (String.IsNullOrWhiteSpace(labelb)) labelb = user.email;
                            var text = labela + " " + Strings.Get("msg_gift_1") + " " + Prometheus.NumberFormat(AmmountTransferred, true)
                                               + " " + Strings.Get("msg_gift_2") + " '" + name + "' " + "\n\n"
                                                + labelb + " " + Strings.Get("msg_gift_3") + "\n"
                                                + TransferMessage + "\n\n"
                                                + Strings.Get("msg_gift_4")+ " '" + name + "' " + Strings.Get("msg_gift_5");
                            var link = "";
                            if (Core.Configs.IsRetailer && Core.Configs.IsDemo)
                            {
                                link = Core.Configs.OriginalBaseUrl + "/coupon/" + GiftCode;
                            }
                            else
                            {
                                link = Core.Configs.CleanBaseUrl + "/coupon/" + GiftCode;
                            }


                            if (Core.Configs.GetCurrentUser() != null &&
                                !String.IsNullOrWhiteSpace(Core.Configs.GetCurrentUser().codice_amico))
                            {
                                link = link + "/" + Core.Configs.GetCurrentUser().codice_amico;
                            }
                            await ShareService.ShareText(name, text, link);
                        });
                    }
                );

            }
        }
    }
}
