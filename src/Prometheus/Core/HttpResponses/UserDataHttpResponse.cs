/*
 * User and access payload that overrides equality so two responses compare equal when their hash
 * codes match. The hash covers user, iscritto, both invite messages, the five bool flags and
 * hash_progetti_cartelle, but not the progetti_cartelle list itself.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Prometheus.Core.Entities;
using Prometheus.UtilityPages;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class UserDataHttpResponse: HttpResponse
    {
        public IscrittoCorso iscritto { get; set; }
        public Entities.User user { get; set; }
        public string invite_message { get; set; }
        public string invite_cliente_messagge { get; set; }

        public bool gestione_documenti { get; set; }
        public bool gestione_progetti { get; set; }
        public bool vis_progetti { get; set; }
        public bool vis_documenti { get; set; }
        public bool vis_chat_progetti { get; set; }
        public string hash_progetti_cartelle { get; set; }
        public List<ProgettiCartelle> progetti_cartelle { get; set; }

        /// <summary>
        /// Null or any object that is not a UserDataHttpResponse gives false; otherwise the result
        /// depends only on GetHashCode values.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as UserDataHttpResponse;

            if (item == null) return false;

            return this.GetHashCode() == item.GetHashCode();
        }

        /// <summary>
        /// user and iscritto add their own GetHashCode, so their equality rules carry through here.
        /// Changing any hashed field after storing the object in a hash set or dictionary changes
        /// its hash.
        /// </summary>
        public override int GetHashCode()
        {
            HashCode hashCode = new HashCode();

            hashCode.Add(this.user);
            hashCode.Add(this.iscritto);
            hashCode.Add(this.invite_message);
            hashCode.Add(this.invite_cliente_messagge);
            hashCode.Add(this.gestione_documenti);
            hashCode.Add(this.gestione_progetti);
            hashCode.Add(this.vis_progetti);
            hashCode.Add(this.vis_documenti);
            hashCode.Add(this.vis_chat_progetti);
            hashCode.Add(this.hash_progetti_cartelle);

            return hashCode.ToHashCode();
        }
    }
}
