/*
 * Holds a payment method mapped from JSON by Newtonsoft.Json, with string identifiers and text,
 * integer values for ritiro_in_sede, consegna and checkin, and a computed HasEcommerce.
 */
using System;
using Newtonsoft.Json;
namespace Prometheus.Core.Entities
{
    public class PaymentMethod
    {
        [JsonProperty("ecommerce")]
        public String Ecommerce { get; set; }

        [JsonProperty("id")]
        public String Id { get; set; }

        [JsonProperty("id_attivita")]
        public String ActivityId { get; set; }

        [JsonProperty("id_pagamento")]
        public String PaymentId { get; set; }

        [JsonProperty("metodo")]
        public String Method { get; set; }

        [JsonProperty("gateway")]
        public String Gateway { get; set; }

        [JsonProperty("testo")]
        public String Text { get; set; }

        [JsonProperty("ritiro_in_sede")]
        public int ritiro_in_sede { get; set; }

        [JsonProperty("consegna")]
        public int consegna { get; set; }

        [JsonProperty("checkin")]
        public int checkin { get; set; }

        /// <summary>
        /// True only when Ecommerce is exactly "1"; null, blank or any other string gives false.
        /// </summary>
        public Boolean HasEcommerce
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(Ecommerce) && Ecommerce == "1")
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Carries no JsonProperty attribute, so Newtonsoft fills it from a key matching its name,
        /// and it stays false when that key is absent.
        /// </summary>
        public Boolean IsPaypal { get; set; }

        [JsonProperty("costo")]
        public String Effort { get; set; }
    }
}
