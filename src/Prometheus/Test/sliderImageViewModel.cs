/*
 * View model that holds a private list of slider items and a public observable collection for
 * binding. It raises PropertyChanged through a helper that fills in the property name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Prometheus.Test
{
    public class sliderImageViewModel : INotifyPropertyChanged
    {
        private readonly IList<sliderImage> source;
        /// <summary>
        /// Only this class can replace the collection.
        /// </summary>
        public ObservableCollection<sliderImage> sliderImage { get; private set; } 

        public sliderImageViewModel()
        {
            source = new List<sliderImage>(); 
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name when the caller gives
        /// no argument. The null-conditional call skips the event when no handler is attached.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
