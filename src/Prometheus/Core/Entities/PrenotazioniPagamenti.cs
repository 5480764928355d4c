/*
 * Holds one payment entry of an order as mostly raw strings, plus getters that parse the amount
 * and dates for display and fall back to a default instead of throwing. PrenotazioneNew reads
 * costo_metodo and metodo from these entries when it builds its summary.
 */
using System;
using System.Globalization;

namespace Prometheus.Core.Entities
{
    public class PrenotazioniPagamenti
    {
        public string id { get; set; }
        public string pagato { get; set; }
        public string data { get; set; }
        public string gateway { get; set; }
        public string importo { get; set; }
        public double costo_metodo { get; set; }
        public string metodo { get; set; }
        public string testo { get; set; }
        public string tipo_carta { get; set; }
        public string num_carta { get; set; }
        public string scadenza_carta { get; set; }

        public string id_metodo { get; set; }
        public string choose { get; set; }
        public string numero_rata { get; set; }
        public string scadenza { get; set; }

        public double Importo
        {
            get
            {
                try
                {
                    // Commas become dots before parsing with the invariant culture, so "12,50"
                    // gives 12.5. A null importo or text that still fails, such as "1.234,56"
                    // turned into "1.234.56", lands in the catch and gives 0.
                    return double.Parse(importo.Replace(",", ".").Trim(), CultureInfo.InvariantCulture);
                }
                catch
                {
                    return 0;
                }
            }
        }

        public bool IsEcommerce
        {
            get
            {
                // True only when id_metodo is exactly "3"; the blank check adds nothing beyond the
                // equality.
                return !string.IsNullOrWhiteSpace(id_metodo) && id_metodo == "3";
            }
        }

        public double CostoMetodo
        {
            get
            {
                try
                {
                    // Returns the field unchanged; reading a double field cannot throw, so the
                    // catch is never reached.
                    return costo_metodo;
                }
                catch
                {
                    return 0;
                }
            }
        }
        public string ParsedScadenza
        {
            get
            {
                try
                {
                    // Parsed with the current culture. A null or unparseable scadenza gives an
                    // empty string.
                    var parsed = DateTime.Parse(scadenza);
                    return parsed.ToString("dd/MM/yyyy");
                }
                catch
                {
                    return "";
                }
            }
        }
        public string ParsedData
        {
            get
            {
                try
                {
                    // A null or unparseable data gives the fixed placeholder text instead of an
                    // exception.
                    var parsed = DateTime.Parse(data);
                    return parsed.ToString("dd/MM/yyyy HH:mm");
                }
                catch
                {
                    return "Nessuna data...";
                }
            }
        }

    }
}
