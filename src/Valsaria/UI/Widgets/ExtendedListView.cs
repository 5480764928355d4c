/*
 * ListView with a public AllowCellSelection flag, true unless the caching-strategy constructor is
 * given false, and a Scrolled delegate property that this class never invokes.
 */
using System;
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class ExtendedListView : ListView
    {
        public bool AllowCellSelection = true;

        public ExtendedListView(ListViewCachingStrategy strategy, bool cellSelectionEnabled = true) : base(strategy)
        {
            AllowCellSelection = cellSelectionEnabled;
        }

        public ExtendedListView() : base()
        {
        }

        public EventHandler<ScrolledEventArgs> Scrolled { get; set; }
    }
}
