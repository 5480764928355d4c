/*
 * Holds a chat payload of messages, a group name and three user lists, and picks the cell layout a
 * list shows for each message. The selector builds one DataTemplate per cell kind up front. For
 * every item it checks the loader flag, then the disclaimer recipient, then direction and media
 * kind, and returns the first match.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prometheus.Admin.Chat.BraviroChatWD.CustomCells;
using Xamarin.Forms;
using Valsaria.Utils;
using Prometheus.Core.Entities;

namespace Prometheus.Admin.Chat.BraviroChatWD
{
    /// <summary>
    /// The underscore lists are public properties too, so either name reads and writes the same
    /// list.
    /// </summary>
    public class MessaggiWD :  HttpResponse
    {
        public ObservableCollection<Messaggio> messages { get; set; }

        public List<Utente> _utenti_assegnati { get; set; }
        /// <summary>
        /// Maps the snake_case JSON key to this property, whose getter and setter only pass through
        /// to the underscore property.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("utenti_assegnati")]
        public List<Utente> UtentiAssegnati
        {
            get { return _utenti_assegnati; }
            set { _utenti_assegnati = value; }
        }

        public List<Utente> _partecipanti { get; set; }
        [Newtonsoft.Json.JsonProperty("partecipanti")]
        public List<Utente> Partecipanti
        {
            get { return _partecipanti; }
            set { _partecipanti = value; }
        }
        public List<Utente> _utenti_invitabili { get; set; }
        [Newtonsoft.Json.JsonProperty("utenti_invitabili")]
        public List<Utente> UtentiInvitabili
        {
            get { return _utenti_invitabili; }
            set { _utenti_invitabili = value; }
        }
        public string nome_gruppo { get; set; }
    }

    internal class MyDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate incomingDataTemplate;
        private readonly DataTemplate outgoingDataTemplate;
        private readonly DataTemplate outgoingImageDataTemplate;
        private readonly DataTemplate incomingImageDataTemplate;
        private readonly DataTemplate incomingAudioDataTemplate;
        private readonly DataTemplate outgoingAudioDataTemplate;
        private readonly DataTemplate outgoingMediaDataTemplate;
        private readonly DataTemplate incomingMediaDataTemplate;
        private readonly DataTemplate disclaimerDataTemplate;
        private readonly DataTemplate loaderDataTemplate;

        /// <summary>
        /// Each template is created once here and reused for every item, not rebuilt per selection.
        /// </summary>
        public MyDataTemplateSelector()
        {
            incomingDataTemplate = new DataTemplate(typeof(IncomingViewCell));
            outgoingDataTemplate = new DataTemplate(typeof(OutgoingViewCell));
            outgoingImageDataTemplate = new DataTemplate(typeof(OutgoingImageCell));
            incomingImageDataTemplate = new DataTemplate(typeof(IncomingImageCell));
            incomingAudioDataTemplate = new DataTemplate(typeof(IncomingAudioCell));
            outgoingAudioDataTemplate = new DataTemplate(typeof(OutgoingAudioCell));
            outgoingMediaDataTemplate = new DataTemplate(typeof(OutgoingMediaCell));
            incomingMediaDataTemplate = new DataTemplate(typeof(IncomingMediaCell));
            disclaimerDataTemplate = new DataTemplate(typeof(DisclaimerViewCell));
            loaderDataTemplate = new DataTemplate(typeof(LoaderCell));
        }


        /// <summary>
        /// Items that are not a Messaggio get null. The loader check comes before the recipient
        /// checks, so a loader item gets LoaderCell whatever its Recipient is.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var messageVm = item as Messaggio;
            if (messageVm == null)
                return null;

            if(messageVm.isLoader)
                return loaderDataTemplate;

            if(messageVm.Recipient == "disclaimer")
                return disclaimerDataTemplate;

            // Any recipient other than "iscritto", including null, takes the incoming branch. For
            // example, Recipient "iscritto" with Tipo "image/png" gets OutgoingImageCell.
            if (messageVm.Recipient != "iscritto")
            {
                // Contains matches substrings, tested in the order image, audio, testo. A Tipo
                // containing both "audio" and "testo" therefore gets the audio cell, and one
                // matching none falls through to the media cell.
                if(messageVm.Tipo.Contains("image"))
                    return incomingImageDataTemplate;

                if(messageVm.Tipo.Contains("audio"))
                    return incomingAudioDataTemplate;

                if (messageVm.Tipo.Contains("testo"))
                    return incomingDataTemplate;

                return incomingMediaDataTemplate;
            } else {
                if (messageVm.Tipo.Contains("image"))
                    return outgoingImageDataTemplate;

                if(messageVm.Tipo.Contains("audio"))
                    return outgoingAudioDataTemplate;

                if (messageVm.Tipo.Contains("testo"))
                    return outgoingDataTemplate;

                // Outgoing messages whose Tipo matches none of the three kinds use the generic
                // media cell.
                return outgoingMediaDataTemplate;
            }
        }
    }
}
