/*
 * Holds one document category with its list of Documento entries, suffixed testo_ and titolo_
 * variants, a photo flag and a ProjectDetailPage link. Two categories are equal when their hash
 * codes match. Those hash codes are built from a subset of the category's own fields plus the hash
 * of every contained document, so editing a hashed field of a nested Documento changes this
 * category's hash too.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Prometheus.Documents;


namespace Prometheus.Core.Entities
{
    public class DocumentoCategoria
    {
        public string cancellato { get; set; }
        public List<Documento> documenti { get; set; }
        public string id { get; set; }
        public string id_attivita { get; set; }
        public string id_progetto { get; set; }
        public string testo { get; set; }
        public string testo_al { get; set; }
        public string testo_ci { get; set; }
        public string testo_cm { get; set; }
        public string testo_de { get; set; }
        public string testo_en { get; set; }
        public string testo_es { get; set; }
        public string testo_fr { get; set; }
        public string testo_it { get; set; }
        public string testo_ro { get; set; }
        public string testo_ru { get; set; }
        public string titolo { get; set; }
        public string titolo_al { get; set; }
        public string titolo_ci { get; set; }
        public string titolo_cm { get; set; }
        public string titolo_de { get; set; }
        public string titolo_en { get; set; }
        public string titolo_es { get; set; }
        public string titolo_fr { get; set; }
        public string titolo_it { get; set; }
        public string titolo_ro { get; set; }
        public string titolo_ru { get; set; }
        public string visibilita { get; set; }

        /// <summary>
        /// Unlike ProgettiCartelle.AbilitaCaricaFoto, which is derived from a string, this is a
        /// plain settable bool. It is not part of the hash.
        /// </summary>
        public bool AbilitaCaricaFoto { get; set; }

        /// <summary>
        /// project_page is not hashed, so it never affects Equals.
        /// </summary>
        public ProjectDetailPage project_page { get; set; }
        
        public override bool Equals(object obj)
        {
            return obj is DocumentoCategoria documenti && GetHashCode() == documenti.GetHashCode();
        }

        /// <summary>
        /// The hash covers cancellato, the combined document hashes, id, id_attivita, testo, titolo
        /// and visibilita. It ignores id_progetto, the suffixed testo_ and titolo_ variants,
        /// AbilitaCaricaFoto and project_page.
        /// </summary>
        public override int GetHashCode()
        {
            // documenti adds the hash of each of its documents, so identical contents held in
            // different list instances hash the same.
            HashCode hashDocumenti = new HashCode();
            // A null list and an empty list both leave hashDocumenti empty, so they produce the
            // same hash. A null entry in the list adds 0. Order matters, so the same documents in
            // a different order can give a different hash.
            if (documenti != null)
                foreach (Documento documento in documenti)
                    hashDocumenti.Add(documento);
            return HashCode.Combine(cancellato, hashDocumenti.ToHashCode(), id, id_attivita, testo, titolo, visibilita);
        }
    }
}
