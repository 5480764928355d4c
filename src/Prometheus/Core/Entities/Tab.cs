/*
 * Describes one tab by title and content layout. TabSelected and TabUnselected are settable
 * delegate properties, not events, and stay null until assigned.
 */
using System;
using Xamarin.Forms;

namespace Prometheus.Core.Entities
{
    public class Tab
    {
        public EventHandler TabSelected { get; set; }
        public EventHandler TabUnselected { get; set; }
        public string Title { get; set; }
        public Layout TabContent { get; set; }

        public Tab(string title, Layout tabContent)
        {
            this.Title = title;
            this.TabContent = tabContent;
        }

    }
}
