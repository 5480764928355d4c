/*
 * Holds one booked product line as received: amounts as nullable doubles, identifiers and dates
 * mostly as strings, and nested lists of fields, options, payments, people and sub-products. A few
 * getters turn stored strings into display values. DataServizio parses data_servizio into a
 * DateTime, and StatoColor, StatoFA and StatoText map the stato string to a colour, a trailing
 * character and a caption. The three stato getters read stato on every access, so changing stato
 * changes all of them together. ProductOther derives from this class and hides some of its
 * properties.
 */
using System;
using System.Collections.Generic;

using Prometheus.Admin.Reservation;
using Prometheus.Core.HttpResponses;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.Core.Entities
{
    /// <summary>
    /// Apart from the getters below, every member is a plain auto-property, so the class keeps no
    /// hidden state.
    /// </summary>
    public class ProdottoPrenotazione
    {
        /// <summary>
        /// These nullable doubles start null, so an absent amount stays distinct from zero. Reading
        /// .Value on a null one throws, so use HasValue or ?? before doing arithmetic.
        /// </summary>
        public Nullable<double> anticipo { get; set; }
        public Nullable<double> anticipo_iva { get; set; }
        public Nullable<double> anticipo_totale { get; set; }
        public List<MissingFieldFetched> campi_personalizzati { get; set; }
        public List<Opzioni> opzioni { get; set; }
        public List<MissingField> campi { get; set; }
        public List<MissingField> campi_visualizza { get; set; }
        public string codice { get; set; }
        public string coupon { get; set; }
        public string data_scadenza { get; set; }
        public string data_servizio { get; set; }
        public string data_servizio_fine { get; set; }
        public string gateway { get; set; }
        public string id { get; set; }
        public string id_fascia { get; set; }
        public string id_gruppo { get; set; }
        public string id_operatore { get; set; }
        public string id_prenotazione { get; set; }
        public string id_prodotto { get; set; }
        public string id_room { get; set; }
        public string id_tipo { get; set; }
        public string id_sede { get; set; }
        public string id_variante { get; set; }
        public string indice { get; set; }
        public bool is_editable { get; set; }
        public bool is_eraseable { get; set; }
        public bool is_pending { get; set; }
        public Nullable<double> iva { get; set; }
        public Nullable<double> iva_sconto { get; set; }
        public IvaTesto iva_testo { get; set; }
        public string metodi_pagamento { get; set; }
        public string nome { get; set; }
        public List<Pagamento> pagamento { get; set; }
        public List<PrenotazioniPagamenti> pagamenti { get; set; }
        public List<global::Prometheus.Admin.Reservation.ReservationUser> operatori { get; set; }
        public Nullable<double> prezzo { get; set; }
        public Nullable<double> prezzo_sconto { get; set; }
        public string qta { get; set; }
        public string reminder { get; set; }
        public Nullable<double> sconto { get; set; }
        public string stato { get; set; }
        public string stato_testo { get; set; }
        public Nullable<double> totale { get; set; }
        public Nullable<double> totale_sconto { get; set; }
        public ProdottoVariante variante { get; set; }
        public List<Image> images { get; set; }
        public Negozio sede { get; set; }
        public string id_galleria { get; set; }
        public string id_iva { get; set; }
        /// <summary>
        /// id_raccolta, tavolo and testo are typed object. They can hold any value and need a type
        /// check before they are used as something specific.
        /// </summary>
        public object id_raccolta { get; set; }
        public string id_table { get; set; }
        public string id_tavolo { get; set; }
        public string iva_pagato { get; set; }
        public string nome_it { get; set; }
        public string orario { get; set; }
        public string orario_fine { get; set; }
        public string ordine_pietanza { get; set; }
        public string sessione_tavolo { get; set; }
        public bool prezzo_changed { get; set; }
        public string prezzo_differito { get; set; }
        public string prezzo_pagato { get; set; }
        /// <summary>
        /// Unlike the nullable amounts above, saldo and saldo_totale are plain doubles that default
        /// to 0.
        /// </summary>
        public double saldo { get; set; }
        public double saldo_totale { get; set; }
        public string titolo { get; set; }
        public string titolo_it { get; set; }
        public string totale_pagato { get; set; }
        public string voto { get; set; }
        public string voto_commento { get; set; }
        public string voto_data { get; set; }
        public string vis_anticipo { get; set; }
        public string ombrellone { get; set; }
        public int is_ombrellone { get; set; }
        public string invite { get; set; }
        public string id_prenotazione_prodotto { get; set; }
        public string id_prenotazioni_prodotti { get; set; }
        public bool omaggio { get; set; }
        public List<global::Prometheus.Admin.Reservation.ReservationUser> invitati { get; set; }
        public string dicitura_quantita { get; set; }
        public string codice_prenotazione { get; set; }
        public string qta_prenotazione { get; set; }
        /// <summary>
        /// prodotti_box holds further ProdottoPrenotazione instances, so a line can nest sub-lines
        /// of its own type. Nothing in this class ties the is_prodotto_box flag to this list.
        /// </summary>
        public List<ProdottoPrenotazione> prodotti_box { get; set; }
        public bool is_prodotto_box { get; set; }
        public List<Periodi> periodi { get; set; }
        public Immobile immobile { get; set; }
        public string n_notti { get; set; }
        public string n_eventi { get; set; }
        public string backup { get; set; }
        public string nome_al_tavolo { get; set; }

		/// <summary>
		/// Falls back to DateTime.Today, which is midnight of the current day, when data_servizio
		/// is null, empty or not parseable in the current culture. A missing date therefore reads
		/// as today instead of failing.
		/// </summary>
		public DateTime DataServizio
		{
			get
			{
				try
				{
					DateTime dt = DateTime.Parse(data_servizio);
					return dt;
				}
				catch (Exception)
				{
					return DateTime.Today;
				}
			}
		}

		/// <summary>
		/// Matches stato exactly and case-sensitively. Null or any unlisted value, such as
		/// 'CHIUSA', gives Color.Gray.
		/// </summary>
		public Color StatoColor
		{
			get
			{
				switch (stato)
                {
                    case "pending":
						return Color.FromHex("#efd200");
                    case "chiusa":
                        return Color.FromHex("#F99C14"); //Orange
                    case "inviata":
                        return Color.FromHex("#5d9e00"); //Greenish
                    case "cancellata":
                        return Color.FromHex("#9f9f9f"); //Grayish
                    case "accettata":
                        return Color.FromHex("#d4ba00");
                    case "rifiutata":
                        return Color.FromHex("#d6001a"); //Rossiccio
                    case "evasa":
                        return Color.FromHex("#487a00"); // Greenish Grayish
                    case "fatturata":
                        return Color.FromHex("#303aff"); //Blue
                    case "in consegna":
                        return Color.FromHex("#00a674");
                    case "presa in carico":
                        return Color.FromHex("#00804f");
                    default:
						return Color.Gray;
                }
			}
		}

		/// <summary>
		/// Unlike StatoColor and StatoFA, this getter needs a non-null stato, because it calls
		/// ToUpper directly. That call is culture-sensitive. Example: 'chiusa' gives 'CHIUSA'
		/// followed by a space and the character from StatoFA. An unlisted state gives only the
		/// uppercased text.
		/// </summary>
		public string StatoText
		{
			get
			{
                return stato.ToUpper() + StatoFA;
			}
		}

        /// <summary>
        /// Returns a leading space plus one Private Use Area character, or an empty string for any
        /// other state. 'presa in carico' and 'in consegna' share the same character. 'fatturata',
        /// which has a colour in StatoColor, has no case here and gives an empty string.
        /// </summary>
        public string StatoFA
        {
            get
            {
                switch (stato)
                {
                    case "pending":
                        return " \uf253";
                    case "chiusa":
                        return " \uf023";
                    case "inviata":
                        return " \uf1d9";
                    case "cancellata":
                        return " \uf014";
                    case "accettata":
                        return " \uf274";
                    case "rifiutata":
                        return " \uf00d";
                    case "evasa":
                        return " \uf00C";
                    case "presa in carico":
                        return " \uf0d1";
                    case "in consegna":
                        return " \uf0d1";
                    default:
                        return "";
                }
            }
        }
        public object tavolo { get; set; }
        public object testo { get; set; }
        public string vis_prezzo_differito { get; set; }
        public Popup rating_popup { get; set; }

        /// <summary>
        /// The constructor is empty, so every property keeps its type default (null, false or 0)
        /// until set.
        /// </summary>
        public ProdottoPrenotazione()
        {
        }
    }

}
