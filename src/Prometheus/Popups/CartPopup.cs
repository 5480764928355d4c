/*
 * Turns a list of button descriptions into a themed product-style popup and wires each button's
 * click to this object's handlers. GetThemedPopup maps each description's Action to a handler,
 * builds a FirstTheme PopupProd from the resulting buttons and stores it in PopUpReturned before
 * returning it. The handlers read PopUpReturned only when a button is clicked, not when the button
 * is built. Dismissing goes through PopUpReturned.OnDismiss, with this object as the sender.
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
    public class CartPopup : IThemedPopup
    {
        public int Priority { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string ImageUrl { get; set; }

        public IList<Core.Entities.Button> Buttons { get; set; }
        public IPopup PopUpReturned { get; set; }

        public CartPopup( int Priority, string Title, string Text, string ImageUrl, IList<Core.Entities.Button> Buttons)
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

            // An empty Buttons list yields a popup with no buttons; a null list throws a
            // NullReferenceException here.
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
                            OpenCart();
                        };
                        break;
                    case "dismiss":
                        btn.Clicked += delegate (object sender, EventArgs e)
                        {
                            // With no OnDismiss subscriber the click does nothing.
                            if (PopUpReturned.OnDismiss != null)
                            {
                                this.PopUpReturned.OnDismiss.Invoke(this, new EventArgs());
                            }
                        };
                        break;
                    // Any action other than the two handled strings aborts the whole build, so no
                    // popup is returned and PopUpReturned keeps its earlier value.
                    default:
                        throw new NotSupportedException("Action bottone popup non supportata");
                }
                list.Add(btn);
            }

            

            PopUpReturned = new FirstTheme.Popups.PopupProd(Priority, Title, Text, ImageUrl, list);


            return PopUpReturned;
        }

        private  void OpenCart()
        {
        }

    }
}
