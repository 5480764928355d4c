/*
 * Fills the page's labels from a Comunicazione and adds one link button for each attached
 * document; a button opens the document's AbsolutePath with the system.
 */
using System;
using Prometheus.Core.Entities;
using Xamarin.Forms;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.Activity
{
    /// <summary>
    /// One communication: title, sender, date, text and its attached documents.
    /// </summary>
    public partial class CommunicationPage : LoadingPage
    {
        public CommunicationPage(Comunicazione comunicazione)
        {
            InitializeComponent();
            Title = comunicazione.titolo;
            TitleLabel.Text = comunicazione.titolo;
            SenderLabel.Text = comunicazione.mittente;
            DateLabel.Text = comunicazione.data;
            TextLabel.Text = comunicazione.testo;
            // With no document list the page stops here and shows the text only.
            if (comunicazione.doc == null)
                return;
            foreach (var doc in comunicazione.doc)
            {
                // The button shows the document's Title, or its Name when the title is blank.
                var docButton = new Xamarin.Forms.Button { Text = string.IsNullOrWhiteSpace(doc.Title) ? doc.Name : doc.Title, TextColor = Configs.MainColors[0], BackgroundColor = Color.Transparent };
                // AbsolutePath must be an absolute URI, because new Uri throws on a relative one.
                docButton.Clicked += (sender, e) => Device.OpenUri(new Uri(doc.AbsolutePath));
                DocumentsStack.Children.Add(docButton);
            }
        }
    }
}
