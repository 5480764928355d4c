/*
 * Composite view whose XAML holds a ListView and a message label, and which shows one or the
 * other. A non-null ItemsSource shows the list, and null shows the message. Item template,
 * selection and ItemSelected pass straight through to the inner ListView, so callers use it like a
 * list.
 */
using System;
using System.Collections;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valsaria.UI.Pages
{
    public partial class NullMessageListView : AbsoluteLayout
    {
        public string NullMessage
        {
            get
            {
                return this.NullMessageLabel.Text;
            }
            set
            {
                this.NullMessageLabel.Text = value;
            }
        }

        public bool IsVisibleNullMessage
        {
            get
            {
                return NullMessageLabel.IsVisible;
            }
            set
            {
                NullMessageLabel.IsVisible = value;
            }

        }

        public new IEnumerable ItemsSource
        {
            set
            {
                // An empty collection still counts as a source and shows an empty list. On null,
                // InnerListView keeps its previous ItemsSource, so the getter still returns the
                // old collection.
                if(value != null && value.GetEnumerator() != null)
                {
                    InnerListView.ItemsSource = value;
                    InnerListView.IsVisible = true;
                    NullMessageLabel.IsVisible = false;
                }
                else
                {

                    InnerListView.IsVisible = false;
                    NullMessageLabel.IsVisible = true;
                }
            }

            get
            {
                return InnerListView.ItemsSource;
            }
        }

        public new DataTemplate ItemTemplate
        {
            set { InnerListView.ItemTemplate = value; }
            get { return InnerListView.ItemTemplate; }
        }


        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected
        {
            // Subscriptions go directly to the inner ListView, so senders in handlers are that
            // ListView.
            add
            {
                InnerListView.ItemSelected += value;
            }
            remove
            {
                InnerListView.ItemSelected -= value;
            }
        }


        public NullMessageListView()
        {
            InitializeComponent();
        }



        public object SelectedItem
        {
            get
            {
                return InnerListView.SelectedItem;
            }
            set
            {
                InnerListView.SelectedItem = value;
            }
        }
    }
}
