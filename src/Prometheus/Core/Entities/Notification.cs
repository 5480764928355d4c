/*
 * Represents a push notification as a Xamarin.Forms bindable object, holding raw string fields
 * plus computed display values: a read flag, a localized delete label, an icon file name and a
 * background colour. Flags such as letto and is_beacon arrive as strings and are compared with "1"
 * or "0".
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Valsaria.Utils;

namespace Prometheus.Core.Entities
{
    public class Notification : BindableObject
    {
        public String id_push { get; set; }
        public String data { get; set; }
        /// <summary>
        /// True only for the exact string "1"; null or any other value reads as unread.
        /// </summary>
        public Boolean isLetto => letto == "1";
        public String letto { get; set; }
        public String id_attivita { get; set; }
        public String codice_invio { get; set; }
        public String data_invio { get; set; }
        public String id_prodotto { get; set; }
        public String id_prenotazione { get; set; }
        public String id_categoria { get; set; }
        public String id_news { get; set; }
        public String chat { get; set; }
        public String indice_sede { get; set; }
        public String sede { get; set; } = "";
        public String Delete => Valsaria.Resources.Strings.Get("Delete");
        public String id_beacon { get; set; }
        public String entrata_uscita { get; set; }
        public String is_beacon { get; set; }
        public String titolo { get; set; }
        public String messaggio { get; set; }
        public String offset { get; set; }
        public String tipo { get; set; }
        public String id_elemento { get; set; }
        public Dictionary<String, String> userinfo { get; set; }

        /// <summary>
        /// Any is_beacon other than "0", null included, gives beacon.png; otherwise the first match
        /// wins among non-blank ids other than "0" (id_prodotto, id_prenotazione, chat, id_news in
        /// that order), then exact tipo values, then "video" or "gallery" substrings, with
        /// catalogo.png as the fallback. For example, id_prodotto "5" together with id_news "7"
        /// yields ordina.png.
        /// </summary>
        public String image
        {
            get
            {
                if (is_beacon == "0")
                {
                    if (!String.IsNullOrWhiteSpace(id_prodotto) && id_prodotto != "0")
                        return "ordina.png";
                    if (!String.IsNullOrWhiteSpace(id_prenotazione) && id_prenotazione != "0")
                        return "prenota.png";
                    if (!String.IsNullOrWhiteSpace(chat) && chat != "0")
                        return "paperplaneBig.png";
                    if (!String.IsNullOrWhiteSpace(id_news) && id_news != "0")
                        return "news.png";
                    if (!String.IsNullOrWhiteSpace(tipo) && tipo == "sondaggio")
                        return "chart.png";
                    if (!String.IsNullOrWhiteSpace(tipo) && tipo == "blog")
                        return "blog.png";
                    if (!String.IsNullOrWhiteSpace(tipo) && tipo == "comunicazioni")
                        return "megaphone.png";
                    if (!String.IsNullOrWhiteSpace(tipo) && tipo.Contains("video"))
                        return "video_gallery.png";
                    if (!String.IsNullOrWhiteSpace(tipo) && tipo.Contains("gallery"))
                        return "gallery.png";
                    return "catalogo.png";
                }
                else
                    return "beacon.png";
            }
        }

        /// <summary>
        /// A read notification is white; an unread one uses the first main colour with its alpha
        /// multiplied by 0.2.
        /// </summary>
        public Color bgColor => isLetto ? Color.White : Configs.MainColors[0].MultiplyAlpha(0.2);
    }
}
