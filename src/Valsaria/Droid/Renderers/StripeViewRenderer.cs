/*
 * Bridges a StripeView element to the Stripe Android card widget. On element change the renderer
 * records the element, creates the native widget once, and stores itself in the element's renderer
 * field. Shared code reaches the IStripeViewRenderer members through that field. GenerateToken
 * sends the entered card and the element's StripeKey to StripeClient, writes the returned token id
 * back to the element, and reports failures through the element's OnError; the validation
 * properties read straight from the widget's current card.
 */
using System;
using Stripe;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Valsaria.Droid.Renderers;
using Valsaria.UI.Widgets;
using Valsaria.UI.Widgets.Core;
using Android.App;
using Java.Util.Concurrent;
using ProgressBar = Android.Widget.ProgressBar;
using Android.Views;

[assembly: ExportRenderer(typeof(Valsaria.UI.Widgets.StripeView), typeof(Valsaria.Droid.Renderers.StripeViewRenderer))]

namespace Valsaria.Droid.Renderers
{
    public class StripeViewRenderer : Xamarin.Forms.Platform.Android.ViewRenderer<Valsaria.UI.Widgets.StripeView, Stripe.StripeView>, IStripeViewRenderer
    {
        Valsaria.UI.Widgets.StripeView FormsView { get; set; }

        public StripeViewRenderer(Android.Content.Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Valsaria.UI.Widgets.StripeView> e)
        {
            base.OnElementChanged(e);
            // Set on every change, including to null, so the members below act on the latest
            // element.
            FormsView = e.NewElement;
            if (Control == null && e.NewElement != null)
            {
                e.NewElement.renderer = this;
                SetNativeControl(new Stripe.StripeView(Context));
            }
        }

        /// <summary>
        /// Being async void, this cannot be awaited; callers learn the outcome only from the
        /// element's token or an OnError call.
        /// </summary>
        public async void GenerateToken()
        {
            try
            {
                // Returns silently when nothing is attached, touching neither token nor OnError.
                if (FormsView == null || Control == null)
                    return;

                var response = await StripeClient.CreateToken(Control.Card, FormsView.StripeKey);
                FormsView.token = response.Id;

            }
            catch (StripeCardException)
            {
                // Stripe card errors are reported as CardError; any other exception, such as a
                // network failure, becomes Generic.
                FormsView.OnError?.Invoke(this, new StripeErrorEventArgs(StripeError.CardError));
            }
            catch (Exception)
            {
                FormsView.OnError?.Invoke(this, new StripeErrorEventArgs(StripeError.Generic));
            }

        }

        public string GetCardNumber
        {
            get
            {
                // Null means there is no widget or no card entered yet.
                if (Control == null || Control.Card == null)
                    return null;

                return Control.Card.Number;
            }
        }

        public bool IsCardValid
        {
            get
            {
                if (Control == null || Control.Card == null)
                    return false;

                return Control.Card.IsCardValid;
            }
        }

        public bool IsCvcValid
        {
            get
            {
                if (Control == null || Control.Card == null)
                    return false;

                return Control.Card.IsValidCvc;
            }
        }

        /// <summary>
        /// Valid only when the expiry date, month and year checks all pass; a single failing check
        /// gives false.
        /// </summary>
        public bool IsExirationDateValid
        {
            get
            {
                if (Control == null || Control.Card == null)
                    return false;

                var isValid = true;
                isValid &= Control.Card.IsValidExpiryDate;
                isValid &= Control.Card.IsValidExpiryMonth;
                isValid &= Control.Card.IsValidExpiryYear;

                return isValid;
            }
        }

        private void OnCvcFocusChanged(object sender, Android.Views.View.FocusChangeEventArgs ev)
        {
            if (ev.HasFocus)
            {
                if (FormsView != null && FormsView.CvcBeginEditing != null)
                {
                    FormsView.CvcBeginEditing.Invoke(this, new EventArgs());
                }
            }
            else if (FormsView != null && FormsView.CvcEndEditing != null)
            {
                FormsView.CvcEndEditing.Invoke(this, new EventArgs());
            }
        }
    }
}
