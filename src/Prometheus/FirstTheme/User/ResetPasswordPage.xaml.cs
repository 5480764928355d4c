/*
 * Shows a reset-password form, filling its label, button and title from resources and colouring
 * the button with the first main color. Callers read the typed email from EmailText and subscribe
 * to ResetBtnPressed, which forwards to the button's Clicked event.
 */
using System;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using Prometheus.FirstTheme.Product;
using Prometheus.Core;
using Valsaria.UI.Widgets;

namespace Prometheus.FirstTheme.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPasswordPage : BaseContentPage
    {
        public string EmailText => emailEntry.Text;
        public ResetPasswordPage()
        {
            InitializeComponent();
            passwordLabel.Text = FirstTheme.Resources.Strings.Get("ResetPswLabel");
            // The button text is fully uppercased, while the title only has its first letter
            // capitalised.
            ResetButton.Text = FirstTheme.Resources.Strings.Get("ResetPassword").ToUpper();
            ResetButton.MainColor = Configs.MainColors[0];
            Title = FirstTheme.Resources.Strings.Get("ResetPassword").CapitalizeFirst();
        }

        public event EventHandler ResetBtnPressed
        {
            add { ResetButton.Clicked += value; }
            remove { ResetButton.Clicked -= value; }
        }
    }
}
