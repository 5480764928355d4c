/*
 * Cart confirmation payload holding a PrenotazioneNew, table customer data (a bool plus a Tavoli
 * object) and a list of BannerGeneric.
 */
using System.Collections.Generic;
using Prometheus.Admin.Tables;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class ConfirmCartHttpResponse : HttpResponse
    {
        public PrenotazioneNew prenotazioni { get; set; }
        public string id_prenotazioni_pagamenti { get; set; }
        public string table_closing_date { get; set; }
        public bool IsCustomerOfTable { get; set; }
        public Tavoli CustomerOfTable { get; set; }
        public List<BannerGeneric> banner { get; set; }
    }

    /// <summary>
    /// Minimal banner record of three strings, used as the element type of
    /// ConfirmCartHttpResponse.banner.
    /// </summary>
    public class BannerGeneric
    {
        public string id { get; set; }
        public string url { get; set; }
        public string path { get; set; }
    }
}
