/*
 * Models a card record with raw string fields, per-language names, and nested premi and spese
 * lists. PuntiParsed turns the points string into a double. Equals and GetHashCode define identity
 * from a fixed subset of scalar fields, so two cards match when those fields agree even if their
 * lists differ.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Prometheus.Resources;

namespace Prometheus.Core.Entities
{
    public class TesseraFidelity
    {
        public string attiva { get; set; }

        public string data { get; set; }

        public string data_scadenza { get; set; }

        public string data_premi { get; set; }

        public string euro_punti { get; set; }

        public string euro_punti_promo { get; set; }

        public string dal { get; set; }

        public string al { get; set; }

        public string id { get; set; }

        public string id_attivita { get; set; }

        public string id_tessera { get; set; }

        public string nome { get; set; }

        public string nome_ci { get; set; }

        public string nome_cm { get; set; }

        public string nome_de { get; set; }

        public string nome_en { get; set; }

        public string nome_es { get; set; }

        public string nome_fr { get; set; }

        public string nome_it { get; set; }

        public string nome_ro { get; set; }

        public string nome_ru { get; set; }

        public string numero { get; set; }

        public List<Premio> premi { get; set; }

        public List<Spesa> spese { get; set; }

        public string punti { get; set; }

        public string titolo { get; set; }

        public string titolo_it { get; set; }

        public string descrizione { get; set; }

        public string istruzioni { get; set; }

        public string promo { get; set; }

        public double PuntiParsed
        {
            get
            {
                try
                {
                    
                    // Commas become dots before an invariant parse, so "12,5" gives 12.5.
                    // "1.234,5" becomes "1.234.5" and fails, and a null punti throws inside
                    // Replace; both are caught and return -1.
                    return double.Parse(punti.Replace(",", ".").Trim(), System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    return -1;
                }
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is TesseraFidelity))
                return false;

            var temp = obj as TesseraFidelity;
            if (temp == null)
                return false;

            // Equality compares hash codes built from the same field list. Any field left out of
            // GetHashCode, such as premi, spese, data_scadenza or promo, never affects Equals.
            return GetHashCode() == temp.GetHashCode();
        }

        public override int GetHashCode()
        {
            // System.HashCode is randomly seeded per process, so these values must not be stored
            // or compared across runs. Add accepts null fields.
            var hashCode = new System.HashCode();

            hashCode.Add(attiva);
            hashCode.Add(data);
            hashCode.Add(euro_punti);
            hashCode.Add(id);
            hashCode.Add(id_attivita);
            hashCode.Add(id_tessera);
            hashCode.Add(nome);
            hashCode.Add(numero);
            hashCode.Add(punti);
            hashCode.Add(titolo);
            hashCode.Add(descrizione);

            return hashCode.ToHashCode();
        }
    }
}
