using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace Valsaria.UI.Pages.ViewModels
{
	// The base view model class just implements the INotifyPropertyChanged interface
	// so that derived classes can notify the UI of property changes.
	public class BaseViewModel : INotifyPropertyChanged, IDisposable
	{
		// These two lines are the implementation of the INotifyPropertyChanged interface
		// The event is raised anytime we want to update a member and with this method (setBackingStore)
		public event PropertyChangedEventHandler PropertyChanged;
		private bool isLoading;
		public bool IsLoading
		{
			get { return isLoading; }
			set { SetProperty(ref isLoading, value); }
		}
		protected void SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName ="", Action onChanged = null)
		{
			if (EqualityComparer<T>.Default.Equals(backingStore, value))
				return;

			backingStore = value;

			if (onChanged != null)
				onChanged();

			OnPropertyChanged(propertyName);
		}

		#region INotifyPropertyChanged Implementation
		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public async Task SafeExecuteWhileRunning (Func<Task> function, bool cancelLoaderIndicator = false, bool hideExceptionMessage = false)
		{
			try
			{
				this.IsLoading = true;

				await function ();

			}
			catch (Exception ex)
			{
#if ENVIRON_DEVELOP
				if (!hideExceptionMessage)
				{
					await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Develop: exception on view model", ex.StackTrace, "Ok");
				}
#endif

#if ENVIRON_DEVELOP && ENVIRON_WEBSERVICES_STAGING
				ValsariaAPI.Helpers.Log(ex.ToString());
#endif
			}
			finally
			{
				//if we want to disable the loading indicator then doesn't set it to False
				if (!cancelLoaderIndicator)
				{
					this.IsLoading = false;
				}
			}
		}

		public void Dispose()
		{
			PropertyChanged = null;
		}
		#endregion
	}
}
