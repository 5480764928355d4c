/*
 * Chooses the list cell for each chat Messaggio: a loader, a disclaimer, or an incoming or
 * outgoing cell for image, audio, text or other media. The ten templates are built once in the
 * constructor and reused for every item.
 */
using System;
using Xamarin.Forms;
using Prometheus.Admin.Chat.BraviroChatWD.CustomCells;
using Prometheus.Core.Entities;

namespace Prometheus.Documents.Chat
{
    class MyDataTemplateSelector : DataTemplateSelector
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
        /// Checks run in order: items that are not a Messaggio get null, loader items come before
        /// anything else, then Recipient picks the side and Tipo picks the cell.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var messageVm = item as Messaggio;

            if (messageVm == null)
                return null;

            if (messageVm.isLoader)
            {
                return loaderDataTemplate;
            }

            // Any Recipient other than iscritto or disclaimer, null included, counts as outgoing;
            // only iscritto leads to the incoming cells.
            if (messageVm.Recipient != "iscritto" && messageVm.Recipient != "disclaimer")
            {
                // Tipo must not be null here; it is matched by substring in the order image,
                // audio, testo, so image/jpeg gives the image cell and anything matching none
                // falls to the media cell.
                if (messageVm.Tipo.Contains("image"))
                {
                    return outgoingImageDataTemplate;
                }
                else if (messageVm.Tipo.Contains("audio"))
                {
                    return outgoingAudioDataTemplate;
                }

                else if (messageVm.Tipo.Contains("testo"))
                {
                    return outgoingDataTemplate;
                }

                else
                {
                    // media
                    return outgoingMediaDataTemplate;
                }

            }
            else if (messageVm.Recipient == "disclaimer") 
            {
                return disclaimerDataTemplate;
            }
            else
            {
                // The same substring order applies on the incoming side: Recipient iscritto with
                // Tipo audio/mp3 gives the incoming audio cell.
                if (messageVm.Tipo.Contains("image"))
                {
                    return incomingImageDataTemplate;
                }
                else if (messageVm.Tipo.Contains("audio"))
                {
                    return incomingAudioDataTemplate;
                }
                else if (messageVm.Tipo.Contains("testo"))
                {
                    return incomingDataTemplate;
                }
                else
                {
                    return incomingMediaDataTemplate;
                }

            }
        }

    }

}
