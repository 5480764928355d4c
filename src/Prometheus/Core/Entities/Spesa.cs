/*
 * Models one purchase entry and derives localized display strings and colors for list cells from
 * its string fields. Each optional piece (punti, numero, name_modified, note) has a text property.
 * For punti and numero that text is paired with a Visible flag using the same whitespace test, so
 * the label and its visibility stay in step. Dates fall back to the no_data text when parsing
 * fails.
 */
using System;
using Newtonsoft.Json;
using Prometheus.Resources;
using Xamarin.Forms;

namespace Prometheus.Core.Entities
{
    public class Spesa
    {
        public int index { get; set; }

        public string data { get; set; }

        public string id { get; set; }

        public string id_attivita { get; set; }

        public string id_cliente { get; set; }

        public string id_utente { get; set; }

        public string spesa { get; set; }

        public string note { get; set; }

        public string name_modified { get; set; }

        public string numero { get; set; }

        public string punti { get; set; }

        /// <summary>
        /// Returns "" when punti is blank. Otherwise it returns the points prefix and punti
        /// formatted with false as NumberFormat's second argument, whereas VariazioneParsed passes
        /// true for spesa.
        /// </summary>
        public string PuntiParsed
        {
            get
            {
                if(!string.IsNullOrWhiteSpace(punti))
                return Strings.Get("punti_") + " " + Prometheus.NumberFormat(punti, false); ;

                return "";
            }
        }

        public bool PuntiVisible
        {
            get
            {
                // Must keep the same blank test as PuntiParsed, so the label is hidden exactly
                // when its text is empty.
                if (!string.IsNullOrWhiteSpace(punti))
                    return true; ;

                return false;
            }
        }

        public string TesseraParsed
        {
            get
            {
                // Returns an empty string for a blank numero; TesseraVisible applies the same
                // test.
                if (!string.IsNullOrWhiteSpace(numero))
                    return Strings.Get("n_tessera_") + " " + numero;

                return "";
            }
        }

        public bool TesseraVisible
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(numero))
                    return true;

                return false;
            }
        }

        public string InsertByString
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(name_modified))
                {
                    return Strings.Get("inserito_da_") + " " + name_modified + "";
                }
                else
                {
                    return "";
                }
            }
        }

        public Color CellBgColor
        {
            get
            {
                // Alternates by index parity only: even gives #e6e6e6 and odd gives #EFEFEF, with
                // no special case like Movimento's pending pickup.
                if (index % 2 == 0)
                    return Color.FromHex("#e6e6e6");
                else
                    return Color.FromHex("#EFEFEF");
            }
        }

        public string DataWithText
        {
            get
            {
                return Strings.Get("data_") +  " " + DataParsed;
            }
        }

        public string DataParsed
        {
            get
            {
                try
                {
                    // Parses with the current culture; null or unparseable data throws and returns
                    // no_data. The letters "alle" print literally in the output pattern.
                    var dataParsed = DateTime.Parse(data);
                    return dataParsed.ToString("dd/MM/yy alle HH:mm");
                }
                catch
                {
                    return Strings.Get("no_data");
                }
            }
        }

        public string VariazioneParsed
        {
            get
            {
                return Strings.Get("spesa_") + " " +Prometheus.NumberFormat(spesa, true);
            }
        }

        public string NoteParsed
        {
            get
            {
                // A blank note shows the no_note text instead of an empty label.
                if (!string.IsNullOrWhiteSpace(note))
                {
                    return Strings.Get("note_") + " " + note;
                }
                else
                {
                    return Strings.Get("no_note");
                }
            }
        }

        public Color LabelColor
        {
            get
            {
                // Always the same green, unlike Movimento, where the SCARICO codes switch to red.
                return Color.FromHex("#1BB058");
            }
        }
    }
}
