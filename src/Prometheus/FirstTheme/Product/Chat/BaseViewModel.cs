/*
 * Gives view models change notification: setting Title or IsBusy stores the value and raises
 * PropertyChanged with that property's name, supplied by CallerMemberName. Every assignment raises
 * the event, even when the value is unchanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Prometheus.FirstTheme.Product.Chat
{   
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        string title;
        bool isBusy;

        public string Title
        {
            get { return title; }
            set { title = value; RaisePropertyChanged(); }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set { isBusy = value; RaisePropertyChanged(); }
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
