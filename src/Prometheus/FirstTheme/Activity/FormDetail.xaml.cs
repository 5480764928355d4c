/*
 * Shows a form's title and introduction, and keeps the form together with the page type and
 * element id it was opened for, so the SendButtonClicked subscriber can open the fields. The event
 * is forwarded straight to the button's Clicked event, so handlers receive the button as sender,
 * not the page.
 */
using System;
using Prometheus.Core.Entities;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.Activity
{
    /// <summary>
    /// The form's introduction text; the button opens the form fields.
    /// </summary>
    public partial class FormDetail : LoadingPage
    {
        public event EventHandler SendButtonClicked
        {
            add { SendButton.Clicked += value; }
            remove { SendButton.Clicked -= value; }
        }

        public Form CurrentForm { get; set; }
        public string PageType { get; set; }
        public string PageIdElemento { get; set; }

        public FormDetail(Form form, string pageType, string pageIdElemento)
        {
            InitializeComponent();
            CurrentForm = form;
            PageType = pageType;
            PageIdElemento = pageIdElemento;
            // Only the value "0" hides the title; null or any other value shows it.
            TitleLabel.IsVisible = form.visualizza_titolo != "0";
            TitleLabel.Text = form.titolo;
            TextLabel.Text = form.testo;
            SendButton.Text = Valsaria.Resources.Strings.Get("Open");
            SendButton.MainColor = Configs.MainColors[0];
        }
    }
}
