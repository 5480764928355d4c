/*
 * Holds a page's elements and splits them around the first Pagina: GetPage finds it,
 * GetFirstElementList returns what comes before it and GetSecondElementList what follows it, so
 * the Pagina itself is in neither list. Equals compares the id and the elements in order.
 */
using System;
using System.Collections.Generic;

namespace Prometheus.Core.Entities
{
	public class PageContainer
	{
		public List<IPageElement> elementi { get; set; }
		public String id { get; set; }

        /// <summary>
        /// Returns null for a null or empty list, or when no element is a Pagina.
        /// </summary>
        public Pagina GetPage()
        {
            if(elementi != null && elementi.Count > 0)
            {
                foreach(var element in elementi)
                {
                    if (element is Pagina)
                        return element as Pagina;
                }
            }
            return null;
        }

        /// <summary>
        /// With no Pagina present the whole list is returned; for [A, P, B] the result is [A].
        /// </summary>
        public List<IPageElement> GetFirstElementList()
        {
            var fList = new List<IPageElement>();
            if(elementi != null && elementi.Count > 0)
            {
                foreach(var element in elementi)
                {
                    if (element is Pagina)
                        break;
                    fList.Add(element);
                }
            }

            return fList;
        }

        public List<IPageElement> GetSecondElementList()
        {
            var fList = new List<IPageElement>();

            var page = GetPage();

            if (elementi != null && elementi.Count > 0 && page != null)
            {
                // For [A, P, B] the loop starts at index 2 and returns [B]; with no Pagina the
                // result is empty.
                var firstPageIndexPosition = elementi.IndexOf(page) + 1;
                for (var c = firstPageIndexPosition; c < elementi.Count; c++)
                    fList.Add(elementi[c]);
            }
            return fList;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is PageContainer pageContainer))
                return false;
            var equal = true;
            PageContainer others = pageContainer;
            if (id != others.id)
                equal = false;
            if (elementi != null && others.elementi != null)
            {
                if (elementi.Count != others.elementi.Count)
                    equal = false;
                else
                {
                    for (var i = 0; i < elementi.Count; i++)
                        equal &= elementi[i].Equals(others.elementi[i]);
                }
            }
            else
                equal &= elementi == null && others.elementi == null;
            return equal;
        }
    }
}
