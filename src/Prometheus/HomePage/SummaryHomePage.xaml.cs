/*
 * A popup page that lists summary elements over the community background image. The constructor
 * installs the template selector, fills DataSource with a single TesseraPunti element and binds it
 * as the list's items source. Priority, isBlocking, UUID and SkipPopUpShowingRestrictions are
 * plain settable properties for Valsaria.UI.Pages.IPopup and hold whatever callers assign. The
 * dismiss handler only forwards the click to OnDismiss.
 */
using System;
using System.Collections.ObjectModel;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.HomePage.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;

namespace Prometheus.HomePage
{
    public partial class SummaryHomePage : LoadingPage, Valsaria.UI.Pages.IPopup
    {
        public ObservableCollection<SummaryElement> DataSource { get; set; }

        public int Priority { get; set;}
		public bool isBlocking 
        {
            get;
            set;
        }
        public EventHandler OnDismiss { get; set; }
        public string UUID { get; set; }
        public bool SkipPopUpShowingRestrictions { get; set; }
        public SummaryHomePage()
        {
            InitializeComponent();
            BGImg.Source = Configs.CommunityBgImage;
            SummaryListView.ItemTemplate = new SummaryHomePageDataTemplateSelector();
            // LoadDataSource must run before the ItemsSource assignment because it creates the
            // collection; replacing DataSource afterwards would not rebind the list.
            LoadDataSource();
            SummaryListView.ItemsSource = DataSource;
        }

        private void LoadDataSource()
        {
            DataSource = new ObservableCollection<SummaryElement>
            {
                new SummaryElement()
                {
                    ElementType = SummaryElementType.TesseraPunti
                }
            };
        }

        private void DismissClicked(object sender, EventArgs args)
        {
            // Forwards the original sender and args; nothing happens when no handler is set.
            OnDismiss?.Invoke(sender, args);
        }
    }
}
