/*
 * Home-page element holding a list of news plus id, row count and type strings, with an Equals
 * that compares those strings and the news items in order.
 */
using System;
using System.Collections.Generic;

namespace Prometheus.Core.Entities
{
    public class NewsHomePageElement : IHomePageElement
    {
        public List<News> news { get; set; }

        public String id_elemento { get; set; }
        public String num_righe { get; set; }
        public String tipo { get; set; }

        public override bool Equals(object obj)
        {
            if (!(obj is NewsHomePageElement newsElement))
                return false;
            var equal = true;
            NewsHomePageElement others = newsElement;
            if (id_elemento != others.id_elemento)
                equal = false;
            if (num_righe != others.num_righe)
                equal = false;
            if (tipo != others.tipo)
                equal = false;
            // Equal only when both lists are null, or when both have the same count and each News
            // equals its counterpart at the same position; one null list and one empty list
            // differ.
            if (news != null && others.news != null)
            {
                if (news.Count != others.news.Count)
                    equal = false;
                else
                {
                    for (var i = 0; i < news.Count; i++)
                    {
                        if (!news[i].Equals(others.news[i]))
                            equal = false;
                    }
                }
            }
            else if (news != null || others.news != null)
                equal = false;
            return equal;
        }
    }
}
