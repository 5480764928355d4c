/*
 * Holds one project folder with its categories and a ProjectDetailPage link. It turns its '1' flag
 * strings into bools and compares folders by a hash built from its own fields and every nested
 * category.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Prometheus.Documents;


namespace Prometheus.Core.Entities
{
    public class ProgettiCartelle
    {
        public string id { get; set; }
        public string cartella { get; set; }
        public string cancellato { get; set; }
        public string id_attivita { get; set; }
        public string id_cartella { get; set; }
        public string testo { get; set; }
        public string titolo { get; set; }
        public string visibilita { get; set; }

        public string chat_progetto { get; set; }
        public string carica_foto { get; set; }

        public ProjectDetailPage project_page { get; set; }

        public List<DocumentoCategoria> categorie { get; set; }

        public bool AbilitaChat
        {
            get
            {
                // True only for the exact string '1'. Null, blank, '0' and ' 1' all give false.
                // AbilitaCaricaFoto below applies the same rule to carica_foto.
                return ((!String.IsNullOrWhiteSpace(chat_progetto)) && chat_progetto == "1") ? true : false;
            }
        }
        public bool AbilitaCaricaFoto
        {
            get
            {
                return ((!String.IsNullOrWhiteSpace(carica_foto)) && carica_foto == "1") ? true : false;
            }
        }
        public string ShortTesto
        {
            get
            {
                // Same rule as Documento.ShortTesto but at 100 characters: a text of 100 or more
                // characters becomes its first 100 plus '...'.
                return (testo != null && testo.Length >= 100) ? testo.Substring(0, 100) + "..." : testo;
            }
        }

        public override bool Equals(object obj)
        {
            return obj is ProgettiCartelle folder && GetHashCode() == folder.GetHashCode();
        }

        /// <summary>
        /// chat_progetto, carica_foto and project_page are not hashed, so they never affect Equals.
        /// </summary>
        public override int GetHashCode()
        {
            HashCode hash = new HashCode();
            hash.Add(id);
            hash.Add(cartella);
            hash.Add(cancellato);
            hash.Add(id_attivita);
            hash.Add(id_cartella);
            hash.Add(testo);
            hash.Add(titolo);
            hash.Add(visibilita);
            // categorie adds the hash of each of its elements, so identical contents held in
            // different list instances hash the same.
            if (categorie != null)
                foreach (DocumentoCategoria categoria in categorie)
                    hash.Add(categoria);
            // Each category's hash already includes its documents' hashes, so editing a nested
            // Documento's titolo also changes this folder's hash and its equality with other
            // folders.
            return hash.ToHashCode();
        }
    }
}
