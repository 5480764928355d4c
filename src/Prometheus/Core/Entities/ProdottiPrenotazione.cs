/*
 * Holds one product line of a booking as flat string fields and derives display values from them.
 * The status getters map the stato string to icon file names, a label, a hex colour and button
 * visibility, while the quantity and duration getters read qta and durata. Every status getter
 * tests exact lowercase values, so any other stato, including null, falls to the default branch.
 * Product.ToProdottoPrenotazione builds instances from a catalogue product and leaves stato, qta
 * and the three trailing price fields unset.
 */
using System.Collections.Generic;

namespace Prometheus.Core.Entities
{
    public class ProdottiPrenotazione
    {

        public string aggiorna_giacenza { get; set; }
        public string cancellato { get; set; }
        public string colore { get; set; }
        public string corso { get; set; }
        public string da_assegnare { get; set; }
        public string data_fine { get; set; }
        public string data_inizio { get; set; }
        public string data_ora_fine { get; set; }
        public string data_ora_inizio { get; set; }
        public string data_richiesta { get; set; }
        public string data_servizio { get; set; }
        public string data_servizio_fine { get; set; }
        public string descrizione { get; set; }
        public string durata { get; set; }
        public string gg_settimana { get; set; }
        public string id { get; set; }
        public string id_attivita { get; set; }
        public string id_categoria { get; set; }
        public string id_operatore { get; set; }
        public string id_prenotazione { get; set; }
        public string id_pren_prod { get; set; }
        public string id_prodotto { get; set; }
        public string id_room { get; set; }
        public string id_sottocategoria { get; set; }
        public string id_tipo { get; set; }
        public string in_evidenza { get; set; }
        public string indice { get; set; }
        public string inizio { get; set; }
        public string is_room { get; set; }
        public string keywords { get; set; }
        public string lingua_pubblicazione_google { get; set; }
        public string nome { get; set; }
        public string orario { get; set; }
        public string ordine { get; set; }
        public string prenotabile { get; set; }
        public string prezzo { get; set; }
        public string promozione { get; set; }
        public string pubblica_solo_clienti { get; set; }
        /// <summary>
        /// qta and quantita are separate fields: QuantitaString and QuantitaVisible read only qta,
        /// while Product.ToProdottoPrenotazione fills only quantita.
        /// </summary>
        public string qta { get; set; }
        public string quantita { get; set; }
        public string reminder { get; set; }
        public string scadenza { get; set; }
        public string scadenza_promozione { get; set; }
        public string segui_apertura_attivita { get; set; }
        public string stato { get; set; }
        public string stato_pubblicazione_google { get; set; }
        public string verifica_apertura { get; set; }
        public string verifica_disponibilita { get; set; }
        public string verifica_festivita { get; set; }
        public string testo_ordina { get; set; }

        public IList<Image> images { get; set; }
        public IList<string> fields { get; set; }

        /// <summary>
        /// Returns the Preview of the first image. When images is null, is empty or the access
        /// throws for any other reason, the catch turns the failure into an empty string.
        /// </summary>
        public string GetPreviewMini
        {
            get
            {
                try
                {
                    return images[0].Preview;
                }
                catch
                {
                    return "";
                }
            }
        }
        public string ImageSource
        {
            get
            {
                // An unrecognized stato, including null and "pending", gets the clessBig.png icon,
                // which matches the Pending label from StatoString.
                switch (stato)
                {
                    case "rifiutata":
                        return "delBig.png";
                    case "evasa":
                        return "checkBig.png";
                    case "accettata":
                        return "calCheckBig.png";
                    case "inviata":
                        return "paperplaneBig.png";
                    case "cancellata":
                        return "trashBig.png";
                    default:
                        return "clessBig.png";
                }
            }
        }

        public string ImageSourceMini
        {
            get
            {
                // Same mapping as ImageSource, using the Small variants of the file names.
                switch (stato)
                {
                    case "rifiutata":
                        return "delSmall.png";
                    case "evasa":
                        return "checkSmall.png";
                    case "accettata":
                        return "calCheckSmall.png";
                    case "inviata":
                        return "paperplaneSmall.png";
                    case "cancellata":
                        return "trashSmall.png";
                    default:
                        return "clessSmall.png";

                }
            }
        }
        public string StatoString
        {
            get
            {
                // The default covers null and every unlisted value, so an unknown stato still
                // reads as Pending rather than failing.
                switch (stato)
                {
                    case "rifiutata":
                        return "Stato: Rifiutato";
                    case "evasa":
                        return "Stato: Evaso";
                    case "accettata":
                        return "Stato: Accettato";
                    case "inviata":
                        return "Stato: Inviato";
                    case "cancellata":
                        return "Stato: Cancellato";
                    default:
                        return "Stato: Pending";
                }
            }
        }


        public string ColorStatoString
        {
            get
            {
                // evasa and inviata share one colour, and accettata shares the default colour, so
                // the colour alone cannot tell those states apart.
                switch (stato)
                {
                    case "rifiutata":
                        return "#d60028";
                    case "evasa":
                        return "#5c9e30";
                    case "accettata":
                        return "#eed061";
                    case "inviata":
                        return "#5c9e30";
                    case "cancellata":
                        return "#808080";
                    default:
                        return "#eed061";
                }
            }
        }

        public string QuantitaString
        {
            // Concatenating a null qta yields "Quantita: " with nothing after it.
            get { return "Quantita: " + qta; }
        }

        public bool QuantitaVisible
        {
            // Only the exact string "0" hides the quantity; a null qta or "00" counts as visible.
            get { return qta != "0"; }
        }
        public bool DeleteButtonVisible
        {
            get
            {
                // Compares against the literal "pending", so a null stato, which StatoString still
                // shows as Pending, keeps this button hidden.
                return stato == "pending";
            }
        }

        /// <summary>
        /// Starts true for a new instance; Product.ToProdottoPrenotazione sets it to false
        /// explicitly.
        /// </summary>
        public bool isModifying { get; set; } = true;

        public bool IsModifiable
        {
            get
            {
                // Broader than ModifyButtonVisible: an "inviata" line counts as modifiable even
                // though its modify button stays hidden.
                return stato == "inviata" || stato == "pending";
            }
        }
        public bool ModifyButtonVisible
        {
            get
            {
                return stato == "pending";
            }
        }

        /// <summary>
        /// Exposes the instance itself as a property value.
        /// </summary>
        public ProdottiPrenotazione Self => this;

        public double DurataDouble
        {
            get
            {
                // Parses durata with the current culture and no fallback, so callers need a
                // numeric durata. A null or non-numeric value makes the parse throw out of the
                // getter.
                return double.Parse(durata);
            }
        }

        /// <summary>
        /// These three price strings are not filled by Product.ToProdottoPrenotazione, which sets
        /// only prezzo.
        /// </summary>
        public string prezzo_prenotazione { get; set; }
        public string iva { get; set; }
        public string totale { get; set; }

    }
}
