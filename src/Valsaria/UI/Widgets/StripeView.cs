/*
 * A view for card entry whose queries and token generation go to the IStripeViewRenderer held in
 * renderer. While none is assigned, they answer false or null. A token arrives by assignment to
 * token, which raises TokenChanged. The handler members are delegate properties rather than
 * events, so assigning one replaces any earlier handler. Besides TokenChanged, nothing in this
 * class invokes them, and StripeKey is only stored.
 */
using Valsaria.UI.Widgets.Core;
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class StripeView : View
    {

        public IStripeViewRenderer renderer { get; set; }

        public string StripeKey { get; set; }

        public void GenerateToken() {

            // With no renderer, nothing happens and no token arrives.
            if(renderer == null)
                return;

            renderer.GenerateToken();
        
        }

        public bool IsCardValid { 
            
            get 
            {
                if (renderer == null)
                    return false;

               return renderer.IsCardValid;

            }
        }

        public bool IsExirationDateValid { 
            
            get
            {
                if (renderer == null)
                    return false;

                return renderer.IsExirationDateValid;
            }
        }

        public bool IsCvcValid { 

            get
            {
                if (renderer == null)
                    return false;

                return renderer.IsCvcValid;
            }
        }

        public string GetCardNumber {

            get
            {
                if (renderer == null)
                    return null;

                return renderer.GetCardNumber;
            }
        }

         string _token{ get; set; }
        public string token
        {
            get {
                return _token;
            }
            set
            {
                _token = value;
                // Raised on every assignment, even with the same value; nothing happens when no
                // handler is set.
                TokenChanged?.Invoke(this,new System.EventArgs());
            }
        }

        public System.EventHandler TokenChanged { get; set; }

        public System.EventHandler<StripeErrorEventArgs> OnError { get; set; }

        public System.EventHandler CvcBeginEditing { get; set; }

        public System.EventHandler CvcEndEditing { get; set; }
    
    }
}
