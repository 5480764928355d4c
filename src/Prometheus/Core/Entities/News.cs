/*
 * Holds one news item and keeps two display forms of its title in step with it, because setting
 * titolo recomputes ShortTitle and MediumTitle on the spot. Equals compares the scalar fields, the
 * author and the image list by position, so two instances built from the same data compare equal.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Prometheus.Core.Entities
{
    public class News
    {
        public String anteprima { get; set; }
        public String data_inserimento { get; set; }
        public String data_modifica { get; set; }
        public String id { get; set; }
        public String id_attivita { get; set; }
        public String id_insert { get; set; }
        public String id_modify { get; set; }
        public List<Image> immagini { get; set; }
        public Boolean in_evidenza { get; set; }
        public String lingua_pubblicazione_google { get; set; }
        public String stato_pubblicazione_google { get; set; }
        public Admin utente { get; set; }
        public String testo { get; set; }

        /// <summary>
        /// Private backing store for titolo, so outside code can change the title only through the
        /// setter that refreshes the derived titles.
        /// </summary>
        String _titolo { get; set; }

        public String titolo
        {
            get => _titolo;
            set
            {
                _titolo = value;
                // A title of 30 characters or more keeps its first 30 plus "...", so a
                // 35-character title becomes 33 characters and a 30-character one still gains the
                // ellipsis; null stays null.
                if (value != null && value.Length >= 30)
                    ShortTitle = value.Substring(0, 30) + "...";
                else
                    ShortTitle = value;

                // Same rule at 50 characters with the result upper-cased, so a 60-character title
                // becomes its first 50 characters in capitals plus "..."; the null-conditional
                // keeps a null title null.
                if (value != null && value.Length >= 50)
                    MediumTitle = (value.Substring(0, 50) + "...").ToUpper();
                else
                    MediumTitle = value?.ToUpper();
            }
        }

        public String ShortTitle { get; private set; }
        /// <summary>
        /// Has a public setter, so it can be overwritten apart from titolo and then no longer
        /// matches it.
        /// </summary>
        public String MediumTitle { get; set; }

        public override bool Equals(object obj)
        {
            if (!(obj is News news))
                return false;
            var equal = true;
            News others = news;
            if (anteprima != others.anteprima)
                equal = false;
            if (data_inserimento != others.data_inserimento)
                equal = false;
            if (data_modifica != others.data_modifica)
                equal = false;
            if (id != others.id)
                equal = false;
            if (id_attivita != others.id_attivita)
                equal = false;
            if (id_insert != others.id_insert)
                equal = false;
            if (id_modify != others.id_modify)
                equal = false;
            if (in_evidenza != others.in_evidenza)
                equal = false;
            if (lingua_pubblicazione_google != others.lingua_pubblicazione_google)
                equal = false;
            if (stato_pubblicazione_google != others.stato_pubblicazione_google)
                equal = false;
            if (titolo != others.titolo)
                equal = false;
            if (testo != others.testo)
                equal = false;
            // The static object.Equals treats two null authors as equal and one null as different
            // before calling the author's own Equals.
            if (!Equals(utente, others.utente))
                equal = false;
            // The lists match when both are null, or when both have the same length and the images
            // are pairwise equal in the same order; one null list and one empty list count as
            // different.
            if (immagini != null && others.immagini != null)
            {
                if (immagini.Count != others.immagini.Count)
                    equal = false;
                else
                {
                    for (var i = 0; i < immagini.Count; i++)
                    {
                        if (!immagini[i].Equals(others.immagini[i]))
                            equal = false;
                    }
                }
            }
            else if (immagini != null || others.immagini != null)
                equal = false;
            return equal;
        }
    }
}
