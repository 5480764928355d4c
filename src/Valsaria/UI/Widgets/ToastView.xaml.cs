/*
 * Popup page whose message text lives in the ToastMessage element. SetMessage and GetMessage write
 * and read that element after InitializeComponent has loaded it.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valsaria.UI.Widgets
{
    public partial class ToastView : PopupPage
    {
        public ToastView()
        {
            InitializeComponent();
        }

        public void SetMessage(string message)
        {
            ToastMessage.Text = message;
        }

        public string GetMessage()
        {
            return ToastMessage.Text;
        }
    }
}
