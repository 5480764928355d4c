/*
 * Turns a list of button descriptions into a themed product popup whose buttons can open a product
 * page or close the popup. GetThemedPopup copies each description's text and product id onto a
 * bordered button and binds its action. It then builds the FirstTheme PopupProd and stores it in
 * PopUpReturned, where the handlers find it when clicked.
 */
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme;
using Prometheus.FirstTheme.Popups;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Valsaria.Errors;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;

namespace Prometheus.Popups
{
    public class PopupProd : IThemedPopup
    {
        public int Priority { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string ImageUrl { get; set; }

        public IList<Core.Entities.Button> Buttons { get; set; }
        public IPopup PopUpReturned { get; set; }

        public PopupProd( int Priority, string Title, string Text, string ImageUrl, IList<Core.Entities.Button> Buttons)
        {
            this.Priority = Priority;
            this.Title = Title;
            this.Text = Text;
            this.ImageUrl = ImageUrl;
            this.Buttons = Buttons;
        }

        public IPopup GetThemedPopup(params object[] args)
        {
            var theme = Configs.CurrentTheme;
            var list = new List<FirstTheme.Popups.MyBorderedButton>();

            for (int i = 0; i < Buttons.Count; i++)
            {
                var btn = new FirstTheme.Popups.MyBorderedButton();
                btn.Text = Buttons[i].Text;
                btn.IdProd = Buttons[i].ProdId;
                switch (Buttons[i].Action)
                {
                    case "open_prod":
                        btn.Clicked += delegate (object sender, EventArgs e)
                        {
                            // The product id is read from the clicked button rather than from
                            // Buttons[i]. Every closure shares the loop variable i, which equals
                            // Buttons.Count once the loop ends, so indexing with it at click time
                            // would throw.
                            OpenProd(((FirstTheme.Popups.MyBorderedButton)sender).IdProd);
                        };
                        break;
                    case "dismiss":
                        btn.Clicked += delegate (object sender, EventArgs e)
                        {
                            if (PopUpReturned.OnDismiss != null)
                            {
                                this.PopUpReturned.OnDismiss.Invoke(this, new EventArgs());
                            }
                        };
                        break;
                    default:
                        // An unknown action throws out of GetThemedPopup, so no popup is built for
                        // the whole list.
                        throw new NotSupportedException("Action bottone popup non supportata");
                }
                list.Add(btn);
            }

            

            PopUpReturned = new FirstTheme.Popups.PopupProd(Priority, Title, Text, ImageUrl, list);


            return PopUpReturned;
        }

        /// <summary>
        /// Closes the popup first, then navigates; for IdProd "42" the path is
        /// /dynamicpage/prodotto/42.
        /// </summary>
        public  void OpenProd(string IdProd)
        {
            if (this.PopUpReturned.OnDismiss != null)
            {
                this.PopUpReturned.OnDismiss.Invoke(this, new EventArgs());
            }
            var repl = "/dynamicpage/prodotto/" + IdProd;
            Prometheus.OpenUrl(repl,false, false);
        }

    }
}
