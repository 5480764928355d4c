/*
 * Models one card movement row and derives the subtitle, note, date and amount texts a list cell
 * binds to. DynamicSubTitle chooses between the friend text and the amount text by id_amico, while
 * the visibility flags control whether the subtitle and the note are shown.
 */
using System;
using Newtonsoft.Json;
using Prometheus.Resources;
using Xamarin.Forms;

namespace Prometheus.Core.Entities
{
    public class TesseraMovimento
    {
        public string data { get; set; }

        public string id_amico { get; set; }

        public string id_tessera { get; set; }

        public string punti { get; set; }

        public string spesa { get; set; }

        public string nome_amico { get; set; }

        public string note { get; set; }

        /// <summary>
        /// Any id_amico other than exactly "0", null included, shows the friend line; "0" shows the
        /// spending amount.
        /// </summary>
        public string DynamicSubTitle =>
            (id_amico != "0") ? AicoParsed : VariazioneParsed;

        public bool vis_spesa { get; set; }

        public bool DynamicSubTitleVisible
        {
            get
            {
                if (vis_spesa)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Always built, even for a blank note; NoteVisible is what hides it.
        /// </summary>
        public string NoteParsed => Strings.Get("note_") + " " + note;

        public bool NoteVisible
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(note))
                {
                    return true;
                }

                return false;
            }
        }

        public string AicoParsed => Strings.Get("amico_") + " " + nome_amico;

        public string DataWithText
        {
            get
            {
                return Strings.Get("data_")+ " " + DataParsed;
            }
        }

        public string DataParsed
        {
            get
            {
                try
                {
                    var dataParsed = DateTime.Parse(data);
                    return dataParsed.ToString("dd/MM/yy alle HH:mm");
                }
                catch
                {
                    return Strings.Get("no_data");
                }
            }
        }

        public int index { get; set; }

        public Color CellBgColor
        {
            get
            {
                // An even index gives #e6e6e6 and an odd one gives #EFEFEF.
                if (index % 2 == 0)
                    return Color.FromHex("#e6e6e6");
                else
                    return Color.FromHex("#EFEFEF");
            }
        }

        public string VariazioneLabel => Strings.Get("importo_variazione") + " ";

        public string VariazioneVal
        {
            get
            {
                // Only the current app id is checked here, whereas Movimento also accepts the
                // admin app id. A match passes false as NumberFormat's second argument.
                if (Configs.Whitelabel == "GARDARO" && Configs.CurrentAppId == "2399")
                {
                    return Prometheus.NumberFormat(spesa, false);
                }
                return Prometheus.NumberFormat(spesa, true);
            }
        }

        public string VariazioneParsed => Strings.Get("importo_spesa") + " " + Prometheus.NumberFormat(spesa, true);
        /// <summary>
        /// Points are shown as raw text, not through NumberFormat.
        /// </summary>
        public string PuntiParsed => Strings.Get("punti_") + " " + punti; 
    }
}
