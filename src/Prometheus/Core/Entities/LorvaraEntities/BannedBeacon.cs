/*
 * Describes a list row drawn as a left button cell with a delete image. It raises PropertyChanged
 * only when ShowNecessaryLabel changes, and a click handler is attached through Clicked.
 */
using System;
using Lorvara.Core.Models.Interfaces;
using Xamarin.Forms;

namespace Prometheus.Core.Entities.LorvaraEntities
{
    public class BannedBeacon : ILorvaraButtonItem, ILorvaraListViewItem, System.ComponentModel.INotifyPropertyChanged
    {
        public string Text { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Always the left button cell type; there is no setter.
        /// </summary>
        public Lorvara.Core.Models.Interfaces.FormListViewCellType cellType { get => FormListViewCellType.LeftButtonCell; }

        public bool IsValid => true;
        public bool SkipValue { get; set; } = false;

        /// <summary>
        /// Private backing store for ShowNecessaryLabel.
        /// </summary>
        bool _showNecessaryLabel { get; set; }
        /// <summary>
        /// Setting this raises PropertyChanged for ShowNecessaryLabel when a handler is attached,
        /// even if the value is unchanged.
        /// </summary>
        public bool ShowNecessaryLabel
        {
            get => _showNecessaryLabel;
            set
            {
                _showNecessaryLabel = value;
                if(PropertyChanged != null)
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ShowNecessaryLabel)));
            }
        }
        public string NecessaryLabel { get; set; }
        /// <summary>
        /// Computed on each read, so it is true only on Android while ShowNecessaryLabel is true.
        /// </summary>
        public bool ShowNecessaryLabelAndroid => ShowNecessaryLabel && Device.RuntimePlatform == Device.Android;
        public bool IsNecessary { get; set; } = true;
        public bool ShowRightArrow => false;
        /// <summary>
        /// Always null; assignments are discarded.
        /// </summary>
        public string Tag { get => null; set => value = null; }

        public bool IsEnabled { get; set; } = true;
        public bool IsVisible { get; set; } = true;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each read builds a new ImageSource from the file.
        /// </summary>
        public object BindableValue => ImageSource.FromFile("delImage.png");
        /// <summary>
        /// Handler for the button, assigned from outside; the row never invokes it itself.
        /// </summary>
        public EventHandler Clicked { get; set; }
        public string PlaceHolder { get => null; set => value = null; }
    }
}
