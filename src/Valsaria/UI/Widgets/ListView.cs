/*
 * ListView subclass that carries a ScrollViewOptions object and an IsReloading flag for other code
 * to read. The parameterless constructor supplies options with both flags false.
 */
using System;
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class ListViewWithScrollingOptions : ListView
    {
        public ScrollViewOptions Options { get; set; }
        public Boolean IsReloading { get; set; }
        /// <summary>
        /// The default enum value, RetainElement, is passed to the base constructor.
        /// </summary>
        static ListViewCachingStrategy strategy = new ListViewCachingStrategy();

        public ListViewWithScrollingOptions() : this(new ScrollViewOptions())
        {

        }

        public ListViewWithScrollingOptions(ScrollViewOptions options) : base(strategy)
        {
            Options = options;
        }
    }

    public class ScrollViewOptions
    {
        public bool Scrollable { get; set; }
        public bool Bouce { get; set; }
    }
}
