/*
 * Describes a home page block that lists products, with equality defined over its five string
 * fields and its product list so that two blocks can be compared field by field.
 */
using System;
using System.Collections.Generic;

namespace Prometheus.Core.Entities
{
    public class ProductListHomePageElement : IHomePageElement
    {
        public string nome { get; set; }
        public string descrizione { get; set; }
        public List<Product> prodotti { get; set; }
        public string id_elemento { get; set; }
        public string num_righe { get; set; }
        public string tipo { get; set; }

        /// <summary>
        /// A non-matching type gives false at once. Otherwise each check can only clear toReturn,
        /// so the result is true only when all string fields match and the product lists match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(!(obj is ProductListHomePageElement))
            {
                return false;
            }
            bool toReturn = true;
            var other = (ProductListHomePageElement)obj;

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
            if (nome != other.nome)
            {
                toReturn = false;
            }
            if (descrizione != other.descrizione)
            {
                toReturn = false;
            }


            // Two null lists match, but one null and one set list, even an empty one, do not.
            // Otherwise the counts must agree and the products must be equal pairwise, in order,
            // under Product.Equals, which compares only Id, Name, subcategory name, coordinates
            // and images.
            if (prodotti != null && other.prodotti != null)
            {
                if (prodotti.Count != other.prodotti.Count)
                {
                    toReturn = false;
                }
                else
                {
                    for (int i = 0; i < prodotti.Count; i++)
                    {
                        if (!prodotti[i].Equals(other.prodotti[i]))
                        {
                            toReturn = false;
                        }
                    }
                }
            }
            else if (prodotti != null || other.prodotti != null)
            {
                toReturn = false;
            }


            return toReturn;
        }


    }
}
