/*
 * Describes a home page block of tags and compares two blocks by name, identifier, row count, type
 * and tag list.
 */
using System;
using System.Collections.Generic;

namespace Prometheus.Core.Entities
{
    public class TagHomePageElement : IHomePageElement
    {
        public string nome { get; set; }
        public List<Tag> tags { get; set; }
        public string id_elemento { get; set; }
        public string num_righe { get; set; }
        public string tipo { get; set; }

        /// <summary>
        /// Any other type gives false. Otherwise each mismatch clears toReturn without stopping, so
        /// all checks run and the result is true only when every one passes.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is TagHomePageElement))
            {
                return false;
            }
            bool toReturn = true;
            var other = (TagHomePageElement)obj;

            if (nome != other.nome)
            {
                toReturn = false;
            }
            if (id_elemento != other.id_elemento)
            {
                toReturn = false;
            }
            if (num_righe != other.num_righe)
            {
                toReturn = false;
            }
            if (tipo != other.tipo)
            {
                toReturn = false;
            }

            // Null on both sides matches, while null against any list, even an empty one, does
            // not. Two lists must have equal counts with each Tag equal to the one at the same
            // index, so reordered tags compare unequal.
            if (tags != null && other.tags != null)
            {
                if (tags.Count != other.tags.Count)
                {
                    toReturn = false;
                }
                else
                {
                    for (int i = 0; i < tags.Count; i++)
                    {
                        if (!tags[i].Equals(other.tags[i]))
                        {
                            toReturn = false;
                        }
                    }
                }
            }
            else if (tags != null || other.tags != null)
            {
                toReturn = false;
            }


            return toReturn;
        }

    }
}
