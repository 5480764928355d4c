/*
 * Shows a pair of buttons whose clicks are forwarded to the Confirm and Delete handlers set by the
 * owner. The constructor sets the labels, using upper-cased localized "Send" and "Delete" when no
 * text is given, and can hide the delete button.
 */
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.FirstTheme.Product.Core
{
    public partial class ConfirmDeleteButtonsView : ContentView
    {
        public EventHandler Confirm { get; set; }
        public EventHandler Delete { get; set; }
        /// <summary>
        /// When hideannulla is true the delete button is hidden and annullastr is ignored.
        /// </summary>
        public ConfirmDeleteButtonsView(string annullastr = null, string inviastr = null, bool hideannulla = false)
        {
            InitializeComponent();
            if (hideannulla)
                DeleteButton.IsVisible = false;
            else if (annullastr == null)
                DeleteButton.Text = Valsaria.Resources.Strings.Get("Delete").ToUpper();
            else
                DeleteButton.Text = annullastr;
            if (inviastr == null)
                SendButton.Text = Valsaria.Resources.Strings.Get("Send").ToUpper();
            else
                SendButton.Text = inviastr;
            // On Android both buttons get a fixed height request of 45.
            if(Device.RuntimePlatform == Device.Android)
            {
                SendButton.HeightRequest = 45;
                DeleteButton.HeightRequest = 45;
            }
        }
        private void SendButtonClicked(object sender, EventArgs e)
        {
            // Nothing happens when no handler has been assigned.
            Confirm?.Invoke(sender, e);
        }

        private void DeleteButtonClicked(object sender, EventArgs e)
        {
            Delete?.Invoke(sender, e);
        }
    }
}
