/*
 * Models popups in two shapes. Popup is a typed, prioritized and possibly blocking popup with
 * parameters and buttons, mapped by Newtonsoft.Json. InfoPopup is a titled list of
 * InfoPopupElement items whose hex colour strings become Xamarin.Forms colours.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Prometheus.Core.Entities
{
    public class Popup
    {
        [JsonProperty("type")]
        public String Type { get; set; }

        [JsonProperty("priority")]
        public Int32 Priority { get; set; }

        [JsonProperty("is_blocking")]
        public Boolean IsBlocking { get; set; }

        [JsonProperty("params")]
        public PopupParameters Parameters { get; set; }

        [JsonProperty("buttons")]
        public IList<Button> Buttons { get; set; }
    }

    public class InfoPopupElement {
        public String id { get; set; }
        public String id_popup { get; set; }
        public String ordine { get; set; }
        public String text { get; set; }
        public String text_color { get; set; }
        public String image { get; set; }
        public String type { get; set; }
    }

    public class InfoPopup
    {
        public String app_version { get; set; }
        public List<InfoPopupElement> elementi { get; set; }
        public String id { get; set; }
        public String ordine { get; set; }
        public String titolo { get; set; }
        public String title_color { get; set; }
        public String bg_color { get; set; }

        /// <summary>
        /// Puts "#" in front of title_color and parses the result, so the stored value is expected
        /// without the leading "#"; if Color.FromHex throws, the title falls back to #333333.
        /// </summary>
        public Color TitleColor
        {
            get
            {
                try
                {
                    return Color.FromHex("#" + title_color);
                }
                catch
                {
                    return Color.FromHex("#333333");
                }
                
            }
        }

        /// <summary>
        /// Same parsing for bg_color, falling back to white when Color.FromHex throws.
        /// </summary>
        public Color BgColor
        {
            get
            {
                try
                {
                    return Color.FromHex("#" + bg_color);
                }
                catch
                {
                    return Color.White;
                }
                
            }
        }
    }
}
