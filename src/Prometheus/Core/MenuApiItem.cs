/*
 * Models one menu entry whose fields are all text apart from a flag and a list: it turns the text
 * order into a number, looks up the order of the first entry of a given type, and compares entries
 * by their text fields.
 */
using System;
using System.Collections.Generic;

namespace Prometheus.Core
{
	public class MenuApiItem
	{
		public string id { get; set; }

		public string id_attivita { get; set; }

		public string id_elemento { get; set; }

		public string ordine { get; set; }

		public string tipo { get; set; }

		public string dicitura { get; set; }

		public string img { get; set; }

		public string url { get; set; }

		public string external_url { get; set; }

		public bool expand { get; set; }

		public List<Entities.IFrame> items { get; set; }

        /// <summary>
        /// Parses ordine as an int; null, empty, non-numeric or overflowing text makes Parse throw
        /// and yields 100, so "7" gives 7 and "" gives 100.
        /// </summary>
        public int Order
        {
            get
            {
                try { return Int32.Parse(this.ordine); }
                catch { return 100; }
            }
        }

        /// <summary>
        /// Scans in list order, skipping null items and items with a blank tipo; the first item
        /// whose tipo matches, and whose id_elemento also matches when idCompare is not null,
        /// returns its Order, otherwise the result is 100.
        /// </summary>
        public static int GetOrderByType(IList<MenuApiItem> elementList, string tipo, string idCompare = null)
        {
            if (elementList == null) { return 100; }
            else
            {
                foreach (var item in elementList)
                {
                    if (item == null) { continue; }

                    if (!String.IsNullOrWhiteSpace(item.tipo) && item.tipo.Equals(tipo))
                    {
                        if (idCompare != null)
                        {
                            if (item.id_elemento == idCompare) { return item.Order; }
                        }
                        else
                        {
                            return item.Order;
                        }
                    }

                }
            }
            return 100;
        }

	    /// <summary>
	    /// Null or an object of another type gives false; external_url, expand and items are not
	    /// compared.
	    /// </summary>
	    public override bool Equals(object obj)
	    {
	        if (!(obj is MenuApiItem)) return false;

            bool result = true;
            var element = (MenuApiItem)obj;

	        if (this.id != element.id) { result = false; }

            result = result & (this.id_attivita == element.id_attivita);
            result = result & (this.id_elemento == element.id_elemento);
            result = result & (this.ordine == element.ordine);
            result = result & (this.tipo == element.tipo);
            result = result & (this.dicitura == element.dicitura);
            result = result & (this.img == element.img);
            result = result & (this.url == element.url);

	        return result;
	    }
		
	}
}
