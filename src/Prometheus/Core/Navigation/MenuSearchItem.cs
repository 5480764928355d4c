/*
 * Holds the search text plus handlers for sending the search and for losing focus.
 */
using System;
namespace Prometheus.Core.Navigation
{
    public class MenuSearchItem
    {
        public EventHandler SendSearch { get; set; }
        public EventHandler Unfocus { get; set; }
        public string SearchText { get; set; }
    }
}
