/*
 * View model for a two-column, paged media grid. It loads pages of items from the video API into
 * Items: it appends a page each time the threshold command fires, and it clears everything on load
 * or refresh. IsBusy allows only one page request at a time, and Page advances with each request
 * sent. A page that comes back empty sets ItemTreshold to -1, and a reload sets it back to 1.
 */
using Prometheus.Utils;
using MvvmHelpers;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Net.Http.Headers;
using Prometheus.Core.Utils;

namespace Prometheus.Media
{
    public class MediaGridPageViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        bool isBusy = false;

        public const string ScrollToPreviousLastItem = "Scroll_ToPrevious";
        private int _itemTreshold;
        private bool _isRefreshing;

        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        /// <summary>
        /// Returns false and raises nothing when the new value equals the old one. Otherwise it
        /// stores the value, runs onChanged, and then raises PropertyChanged with the calling
        /// property's name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [System.Runtime.CompilerServices.CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // Because the delegate is copied first, a handler removed between the null check and
            // the call cannot cause a NullReferenceException.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }


        public ObservableRangeCollection<MediaGridPageItem> Items { get; set; }

        public Command LoadItemsCommand { get; set; }

        public Command ItemTresholdReachedCommand { get; set; }

        public Command RefreshItemsCommand { get; set; }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }

        public int ItemTreshold
        {
            get { return _itemTreshold; }
            set
            {
                SetProperty(ref _itemTreshold, value);

            }
        }

        public int ImageWidth { get; set; }

        public int Columns { get; set; }

        public MediaGridPageViewModel(int ViewWidth)
        {
            Columns = 2; //num of column  
            // Integer division: a 375-unit view gives 187-unit images, and the leftover unit is
            // dropped.
            ImageWidth =  ViewWidth / Columns;
            ItemTreshold = 1;
            Items = new ObservableRangeCollection<MediaGridPageItem>();
            LoadItemsCommand = new Command(async () =>
            {
                await ExecuteLoadItemsCommand();

            });

            ItemTresholdReachedCommand = new Command(async () =>
            {
                await ItemsTresholdReached();

            });

            RefreshItemsCommand = new Command(async () =>
            {
                await ExecuteLoadItemsCommand();

            });

        }

        public int Page { get; set; }

     

        /// <summary>
        /// Returns at once if a request is already running; the result or error handler clears
        /// IsBusy and IsRefreshing. Page is post-incremented, so the first request after a reset
        /// asks for page 0 and leaves Page at 1.
        /// </summary>
        async void LoadItems()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            var data = new Dictionary<string, string>
                {
                    {"action","get_list" },
                    { "page", Page++.ToString() }
                };
            var helper = new HttpHelper();
            helper.Get<MediaGridListResponse>($"video/api_video.php", data);
            IsRefreshing = true;
            helper.OnResult += (sender, e) =>
            {
                var args = (Valsaria.Utils.HttpHelperEventArgs<MediaGridListResponse>)e;
                var response = args.response;
                if (response.Success == 1)
                {
                    foreach (var item in response.items)
                    {
                        // Each item gets the column width before it is added, so its image can be
                        // sized to one column.
                        item.ImageWidth = ImageWidth;
                    }
                    Items.AddRange(response.items);
                    // An empty page marks the end of the data by moving the threshold to -1.
                    if (response.items.Count == 0)
                        ItemTreshold = -1;
                }

                IsBusy = false;
                IsRefreshing = false;
                

            };
            helper.OnError += (sender, e) =>
            {
                IsBusy = false;
                IsRefreshing = false;
                Prometheus.DisplayUnknownError(e);
            };
        }


        private async Task ItemsTresholdReached()
        {
            LoadItems();
        }


        /// <summary>
        /// If a request is running, the refresh is ignored. Otherwise the threshold, the items and
        /// the page counter are reset before page 0 is loaded again.
        /// </summary>
        private async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;


            ItemTreshold = 1;
            Items.Clear();
            Page = 0;
            LoadItems();



        }
    }

}
