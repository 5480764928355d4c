/*
 * Builds a generic themed text popup whose buttons each run one configured action: opening a URL,
 * product, category, chat or cart, dismissing, closing the app, banning the popup, or invoking a
 * delegate. Every button copies all of its target fields from its Button entity, and the click
 * handlers read them back from the sender, so each button acts on its own values. Most navigation
 * actions first raise OnDismiss on PopUpReturned and then navigate, so they rely on GetThemedPopup
 * having run. The built FirstTheme popup receives the UUID given to the constructor.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Prometheus.FirstTheme.Popups;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.Helpers;
using Prometheus.Messages;
using Prometheus.Navigation;
using Prometheus.Product;
using Prometheus.Resources;
using Valsaria.Errors;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Button = Prometheus.Core.Entities.Button;

namespace Prometheus.Popups
{
    public class TextPopup : IThemedPopup
    {
        #region Properties
        public int Priority { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string ImageUrl { get; set; }
        public IList<Button> Buttons { get; set; }
        /// <summary>
        /// Passed on to the built popup's UUID. It defaults to an empty string when not supplied.
        /// </summary>
        private string UnivoqueUUID { get; set; }
        public IPopup PopUpReturned { get; set; }

        #endregion

        #region Constructors
        public TextPopup(int Priority, string Title, string Text, string ImageUrl, IList<Button> Buttons,string UnivoqueUUID = "")
        {
            this.Priority = Priority;
            this.Title = Title;
            this.Text = Text;
            this.ImageUrl = ImageUrl;
            this.Buttons = Buttons;
            this.UnivoqueUUID = UnivoqueUUID;
        }
        #endregion

        #region Methods
        public IPopup GetThemedPopup(params object[] args)
        {
            int theme = Configs.CurrentTheme;
            List<MyBorderedButton> mybuttonlist = new List<MyBorderedButton>();

            // Buttons must be non-null. Each entry becomes one MyBorderedButton, in order.
            for (int i = 0; i < Buttons.Count; i++)
            {
                MyBorderedButton btn = new MyBorderedButton();

                // All target fields are copied whatever the action, so each handler reads only the
                // field it needs from the clicked button.
                btn.Text = Buttons[i].Text;
                btn.IdProd = Buttons[i].ProdId;
                btn.IdCategory = Buttons[i].CategoryId;
                btn.Url = Buttons[i].Url;
                btn.BeaconUnivoqueUUID = Buttons[i].UniqueUUID;
                btn.VenueName = Buttons[i].VenueName;
                btn.VenueIndex = Buttons[i].VenueIndex;
                btn.IdCart = Buttons[i].CartId;
                btn.SpecialAction = Buttons[i].SpecialAction;

                switch (Buttons[i].Action)
                {
                    case "open_url":
                        btn.Clicked += (sender, e) =>
                        {
                            // A null or malformed Url makes the Uri constructor throw, and the
                            // empty catch swallows it. The click then does nothing and the popup
                            // is not dismissed.
                            try { Device.OpenUri(new Uri(((MyBorderedButton)sender).Url)); }
                            catch { }
                        };
                        break;
                    case "dismiss":
                        btn.Clicked += (sender, e) =>
                        {
                            if (PopUpReturned.OnDismiss != null)
                                PopUpReturned.OnDismiss(this, new EventArgs());
                        };

                        break;
                    case "close_app":
                        btn.Clicked += (sender, e) =>
                        {
                            throw new Exception();
                        };
                        
                        break;
                    case "open_prod":
                        btn.Clicked += (sender, e) =>
                        {
                            OpenProd(((MyBorderedButton)sender).IdProd);
                        };
                        break;
                    case "open_category":
                        btn.Clicked += (sender, e) =>
                        {
                            OpenCategory(((MyBorderedButton)sender).IdCategory);
                        };
                        break;
                    case "open_chat":
                        btn.Clicked += (sender, e) =>
                        {
                            OpenChat(((MyBorderedButton)sender).VenueIndex, ((MyBorderedButton)sender).VenueName);
                        };
                        break;
                    case "open_cart":
                        btn.Clicked += (sender, e) =>
                        {
                            // The popup is dismissed before the cart page is pushed, so the cart
                            // opens without the popup over it.
                            PopUpReturned.OnDismiss?.Invoke(this, new EventArgs());
                            ControllerPage.PushNewPage(new NewCartPage(false).GetThemedPage());
                        };
                        break;
                    case "dont_show_again":
                        btn.Clicked += (sender, e) =>
                        {
                            // The ban is keyed by the button's own UniqueUUID, not by this popup's
                            // UUID.
                            SetNotShowAgain(((MyBorderedButton)sender).BeaconUnivoqueUUID);
                        };
                        break;
                    case "perform_action":
                        {
                            // If SpecialAction is null the click does nothing. This action never
                            // dismisses the popup itself.
                            btn.Clicked += (sender, e) =>
                            {
                                ((MyBorderedButton)sender).SpecialAction?.Invoke();
                            };
                            break;
                        }
                    default:
                        // An action string not listed above makes the whole build throw.
                        throw new NotSupportedException("Action bottone popup non supportata");
                }

                mybuttonlist.Add(btn);
            }

            PopUpReturned = new FirstTheme.Popups.TextPopup(Priority, Title, Text, ImageUrl, mybuttonlist);
            // Set after construction because the FirstTheme constructor takes no UUID.
            PopUpReturned.UUID = UnivoqueUUID;
            return PopUpReturned;
        }


        /// <summary>
        /// Dismisses first, then opens the in-app path. For example, IdProd "42" opens
        /// "/product/42".
        /// </summary>
        public void OpenProd(string IdProd)
        {
            PopUpReturned.OnDismiss?.Invoke(this, new EventArgs());
            Prometheus.OpenUrl("/product/" + IdProd);
        }

        /// <summary>
        /// Same order as OpenProd. For example, idCategory "7" opens "/category/7".
        /// </summary>
        public void OpenCategory(string idCategory)
        {
            PopUpReturned.OnDismiss?.Invoke(this, new EventArgs());
            Prometheus.OpenUrl("/category/" + idCategory);
        }

        /// <summary>
        /// Bans the popup by the beacon UUID and this popup's Title, then closes it if a dismiss
        /// handler is set.
        /// </summary>
        public void SetNotShowAgain(string BeaconUUID)
        {
            Prometheus.BanPopup(BeaconUUID, this.Title);
            if (PopUpReturned.OnDismiss != null)
                PopUpReturned.OnDismiss(this, new EventArgs());
        }


        /// <summary>
        /// async void with no awaits, so it runs to the end synchronously. It dismisses, swaps any
        /// chat on screen for a new one, and hands the new chat page to
        /// GenericHelpers.CheckLoginRequired.
        /// </summary>
        public async void OpenChat(string indiceSede, string nomeSede)
        {
            if (PopUpReturned.OnDismiss != null)
                PopUpReturned.OnDismiss(this, new EventArgs());

            // A chat page already on screen is popped first, so the new chat is not stacked on top
            // of another one.
            if (Prometheus.GetPageOnScreen() is IChatPage)
                ControllerPage.PopBack();

            // The loading flag is raised and cleared around the ChatPage constructor only, not
            // around the login check that follows.
            Prometheus.FirstResponderIsLoading = true;
            ChatPage Chat = new ChatPage(indiceSede, nomeSede, "");
            Prometheus.FirstResponderIsLoading = false;

            GenericHelpers.CheckLoginRequired(Chat);
        }
        #endregion
    }
}
