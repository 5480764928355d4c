/*
 * Number-picker grid that rebuilds itself whenever NumberList is assigned, placing one
 * GridLotteriaButton per item across six equal star-width columns. Each button spans two Auto
 * rows, so a logical row r sits at grid row 2r. Clicking an item stores its number in
 * NumberSelected and raises NumberSelectedEvent. A short final row is padded with blank, disabled
 * buttons so every row has six cells.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Prometheus.UI.Widgets
{
    public class LotteriaView : Grid
    {
        public int NumberSelected { get; set; }

        public EventHandler NumberSelectedEvent { get; set; }

        private List<NumeroDaEstrarre> _numberList { get; set; }
        /// <summary>
        /// Only assignment triggers LoadView; adding to or removing from the current list in place
        /// does not rebuild the grid.
        /// </summary>
        public List<NumeroDaEstrarre> NumberList
        {
            get
            {
                return _numberList;
            }
            set
            {
                _numberList = value;
                LoadView();
            }
        }

        int rowNumber { get; set; }
        int colNumber { get; set; }

        private void LoadView()
        {
            int colsNumber = 6;
            ColumnDefinitions.Clear();
            RowDefinitions.Clear();
            Children.Clear();
            for (int i = 0; i < colsNumber; i++)
            {

                this.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = GridLength.Star
                });
            }
            rowNumber = 0;
            colNumber = 0;
            // A null or empty list leaves the six columns with no rows or children.
            if (NumberList == null || NumberList.Count == 0) return;
            bool needCell = false;

            foreach (NumeroDaEstrarre item in NumberList)
            {
                var button = new GridLotteriaButton();
                button.Text = $"{item.numero}";
                button.SelectionEnabled = item.enabled;
                button.BackgroundColor = Color.LightGray;
                // The handler captures this item and button. It paints the clicked button green,
                // but does not reset earlier clicked buttons or touch their Selected flag.
                button.Clicked += (sender, args) =>
                {
                    NumberSelected = item.numero;
                    NumberSelectedEvent?.Invoke(this, new EventArgs());
                    button.BackgroundColor = Color.Green;

                };
                // For example, the eighth item has rowNumber 1 and colNumber 1, so it is placed at
                // column 1, grid row 2.
                int rowPos = rowNumber;
                rowPos *= 2;



                Children.Add(button, colNumber, rowPos);
                SetRowSpan(button, 2);
                colNumber++;
                // After the sixth cell, the row wraps and its two Auto row definitions are added;
                // an incomplete last row gets its definitions only when the padding loop fills it.
                if (colNumber % colsNumber == 0)
                {
                    colNumber = 0;
                    rowNumber++;

                    RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto
                    });

                    RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto
                    });
                    needCell = false;
                }
                else
                {
                    needCell = true;
                }
            }
            // For example, with 8 items colNumber ends at 2, so four blanks fill columns 2 to 5
            // before the last two rows are added; with 12 items needCell is false and nothing is
            // padded.
            while (needCell)
            {
                var label = new GridLotteriaButton
                {
                    Text = "",
                    SelectionEnabled = false
                };
                int rowPos = rowNumber;
                rowPos *= 2;
                Children.Add(label, colNumber, rowPos);
                SetRowSpan(label, 2);
                colNumber++;
                if (colNumber % colsNumber == 0)
                {
                    RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto
                    });

                    RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto
                    });
                    needCell = false;
                }
            }
        }

    }

    /// <summary>
    /// One cell's data: the number shown on the button and whether the button starts enabled.
    /// </summary>
    public class NumeroDaEstrarre
    {
        public int numero { get; set; }
        public bool enabled { get; set; }
    }
}
