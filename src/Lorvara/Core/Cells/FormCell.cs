using System.ComponentModel;
using Xamarin.Forms;
using Lorvara.Core.Models.Interfaces;

namespace Lorvara.Core.Cells
{
    /// <summary>
    /// White form row: the title, the field's own view and, on Android, the necessary label under
    /// them. The cell follows the PropertyChanged of the item it is bound to; a reused cell drops
    /// the handler of its previous item.
    /// </summary>
    public abstract class FormCell : ViewCellWithSelectionStyle
    {
        protected Label TitleLabel { get; private set; }
        protected Label NecessaryLabel { get; private set; }
        protected Grid RowGrid { get; private set; }

        ILorvaraListViewItem _item;

        protected ILorvaraListViewItem Item => _item;

        protected FormCell() : base()
        {
            TitleLabel = new Label
            {
                TextColor = Color.Gray,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center
            };

            NecessaryLabel = new Label
            {
                TextColor = Color.Maroon,
                FontSize = 10,
                IsVisible = false
            };

            RowGrid = new Grid
            {
                ColumnSpacing = 10,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            RowGrid.Children.Add(TitleLabel, 0, 0);

            View = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(15, 10),
                Spacing = 5,
                Children = { RowGrid, NecessaryLabel }
            };

            BindingContextChanged += (sender, e) =>
            {
                if (_item != null)
                {
                    _item.PropertyChanged -= Item_PropertyChanged;
                }

                _item = BindingContext as ILorvaraListViewItem;

                if (_item != null)
                {
                    _item.PropertyChanged += Item_PropertyChanged;
                    TitleLabel.Text = _item.Text;
                    NecessaryLabel.Text = _item.NecessaryLabel;
                    NecessaryLabel.IsVisible = _item.ShowNecessaryLabelAndroid;
                    View.IsEnabled = _item.IsEnabled;
                    Bind(_item);
                }
            };
        }

        /// <summary>
        /// Puts the field's view in the row, beside the title.
        /// </summary>
        protected void SetField(View field)
        {
            RowGrid.Children.Add(field, 1, 0);
        }

        /// <summary>
        /// Shows the values of a newly bound item.
        /// </summary>
        protected abstract void Bind(ILorvaraListViewItem item);

        /// <summary>
        /// Called for each property change of the bound item after the shared ones are handled.
        /// </summary>
        protected virtual void Changed(ILorvaraListViewItem item, string propertyName)
        {
        }

        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = (ILorvaraListViewItem)sender;
            switch (e.PropertyName)
            {
                case nameof(ILorvaraListViewItem.ShowNecessaryLabel):
                    NecessaryLabel.Text = item.NecessaryLabel;
                    if (NecessaryLabel.IsVisible != item.ShowNecessaryLabelAndroid)
                    {
                        NecessaryLabel.IsVisible = item.ShowNecessaryLabelAndroid;
                        ForceUpdateSize();
                    }
                    break;
                case nameof(ILorvaraListViewItem.Text):
                    TitleLabel.Text = item.Text;
                    break;
                case nameof(ILorvaraListViewItem.IsEnabled):
                    View.IsEnabled = item.IsEnabled;
                    break;
            }
            Changed(item, e.PropertyName);
        }
    }
}
