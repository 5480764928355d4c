/*
 * Gives view models change notification. SetProperty stores a new value and raises PropertyChanged
 * only when the value differs. BaseViewModel builds its busy, loading, title and binding-object
 * properties on it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Valsaria.UI.Pages.ViewModels
{
	public class ObservableObject : INotifyPropertyChanged
	{
		/// <summary>
		/// Fires when a property is changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Sets a specific property.
		/// </summary>
		protected bool SetProperty<T>(
			ref T backingStore, T value,
			[CallerMemberName]string propertyName = "",
			Action onChanged = null)
		{
			// Equal values return false with no callback and no notification. onChanged runs
			// before PropertyChanged, and CallerMemberName fills in the name of the calling
			// property.
			if (EqualityComparer<T>.Default.Equals(backingStore, value))
				return false;

			backingStore = value;
			onChanged?.Invoke();
			OnPropertyChanged(propertyName);
			return true;
		}

		/// <summary>
		/// Raised when a property is changed.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
		{
			// The local copy stops a handler that is removed on another thread from turning the
			// invocation into a null call.
			var changed = PropertyChanged;
			if(changed == null)
				return;

			changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}

    public class BaseViewModel : ObservableObject
    {
		string title = string.Empty;

		bool isBusy;
		bool isLoading;
		object bindingObject;

		public bool IsBusy { get { return isBusy; } set { SetProperty(ref isBusy, value); } }
		public bool IsLoading { get { return isLoading; } set { SetProperty(ref isLoading, value); } }

		public string Title { get { return title; } set { SetProperty(ref title, value); } }

		/// <summary>
		/// These are plain auto-properties, so replacing them raises no PropertyChanged.
		/// </summary>
		public ICommand OnAppearingCommand { get; set; }
		public ICommand RefreshCommand { get; set; }

		public object BindingObject { get { return bindingObject; } set { SetProperty(ref bindingObject, value); } }

		public EventHandler InstantiationComplete { get; set; }
    }
}
