/*
 * Asks the user for a coupon code and validates it against the cart API for one order.
 * GetThemedPopup builds a save and a cancel button, creates the FirstTheme coupon popup and stores
 * it in PopUpReturned. The save handler reads the typed code from that popup at click time and
 * passes it to CheckCoupon. CheckCoupon sends the order id, code, total and Mode as a GET request.
 * On success it stores the returned discount in PopUpReturned.UUID before closing the popup
 * through OnDismiss, so the caller reads the discount from UUID after dismissal.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.Errors;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;

namespace Prometheus.Popups
{
    public class CouponPopUp : IThemedPopup
    {
        public IList<Core.Entities.Button> Buttons { get; set; }

        public IPopup PopUpReturned { get; set; }

        public int Priority { get; set; }

        public string Immagine { get; set; }

        public string IdOrder { get; set; }

        public string Totale { get; set; }
        public string Mode { get; set; }
        public int Sconto { get; set; }

        /// <summary>
        /// mode defaults to check_coupon and is sent unchanged as the request's action parameter.
        /// </summary>
        public CouponPopUp(string id_order,string totale, string image, string mode = "check_coupon")
        {
            this.IdOrder = id_order;
            this.Totale = totale;
            this.Immagine = image;
            this.Mode = mode;
        }

        public IPopup GetThemedPopup(params object[] args)
        {
            var theme = Configs.CurrentTheme;
            var list = new List<Xamarin.Forms.Button>();

            var btnok = new Xamarin.Forms.Button();
            btnok.Text = "Salva";
            btnok.BackgroundColor = Xamarin.Forms.Color.FromHex("#32a852");
            btnok.TextColor = Xamarin.Forms.Color.FromHex("#ffffff");
            btnok.Clicked += delegate (object sender, EventArgs e)
            {
                // The cast holds because GetThemedPopup assigns a FirstTheme CouponPopUp to
                // PopUpReturned before returning it.
                var coupon = ((FirstTheme.Popups.CouponPopUp)this.PopUpReturned).Coupon;
                CheckCoupon(IdOrder, Totale, coupon);
                    
            };
            list.Add(btnok);

            var btncancel = new Xamarin.Forms.Button();
            btncancel.Text = "Annulla";
            btncancel.BackgroundColor = Xamarin.Forms.Color.FromHex("#c4241b");
            btncancel.TextColor = Xamarin.Forms.Color.FromHex("#ffffff");
            btncancel.Clicked += delegate (object sender, EventArgs e)
            {
                if (PopUpReturned.OnDismiss != null)
                {
                    PopUpReturned.OnDismiss.Invoke(this, new EventArgs());
                }
            };
            list.Add(btncancel);

            PopUpReturned = new FirstTheme.Popups.CouponPopUp(list, this.Immagine);
                    
            
            return PopUpReturned;
        }

        /// <summary>
        /// Callers cannot await this async void method; the outcome arrives later through the
        /// helper's OnResult or OnError events, not as a return value.
        /// </summary>
        public async void CheckCoupon(string IdOrder, string Totale, string coupon)
        {
            // No await runs inside this try, so the catch blocks see only failures raised while
            // the request is built and started; the event handlers run later, outside it.
            try
            {
                var param = new Dictionary<string, string>();
                param["id_order"] = IdOrder;
                param["coupon"] = coupon;
                param["totale_coupon"] = Totale;
                param["action"] = Mode;
                var helper = new HttpHelper();
                helper.Get<ScontoHttpResponse>("api_carrello_v3.php", param, null, true);
                helper.OnResult += (sender, e) =>
                {
                    var a = (HttpHelperEventArgs<ScontoHttpResponse>)e;
                    var resp = a.response;
                    // Success equal to 1 means the coupon was accepted; any other value shows the
                    // server's Error text and leaves the popup open.
                    if (resp.Success == 1)
                    {
                        this.PopUpReturned.UUID = resp.sconto;
                        Prometheus.DisplayToastMessage($"Coupon Valido", 3000);
                        if (this.PopUpReturned.OnDismiss != null)
                        {
                            this.PopUpReturned.OnDismiss.Invoke(this, new EventArgs());
                        }
                        else
                        {
                            Prometheus.DisplayUnknownError();
                        }
                    }
                    else
                    {
                        Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), resp.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic);
                    }
                };

                helper.OnError += async (sender, e) =>
                {
                    await Prometheus.DisplayUnknownError(e);
                };
            }
            catch (HttpResponseException x)
            {
                Prometheus.AppIsLoading = false;
                await Prometheus.DisplayError(x.Message, x);
            }
            catch (Exception x)
            {
                Prometheus.AppIsLoading = false;
                await Prometheus.DisplayUnknownError(x);
            }
        }

      
    }
    /// <summary>
    /// Cart API reply carrying the discount as a string in sconto, alongside the base response's
    /// Success and Error.
    /// </summary>
    public class ScontoHttpResponse : HttpResponse
    {
        public string sconto { get; set; }
    }
}
