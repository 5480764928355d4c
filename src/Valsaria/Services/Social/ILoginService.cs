using System;
using Valsaria.EventsArgs;
using Valsaria.Services.Social;

namespace Valsaria.Services.Social
{
	/// <summary>
	/// Same members as Prometheus.Core.Social.ILoginService, but a separate type, so an instance of
	/// one cannot be used as the other. Handlers are settable delegate properties, so assigning one
	/// drops any earlier handler. The Attacched flags are plain booleans with no link to whether a
	/// handler is actually set.
	/// </summary>
	public interface ILoginService
	{
		/// <summary>
		/// Gets a value indicating whether this <see cref="ILoginService"/> is logged
		/// </summary>
		/// <value><c>true</c> if is logged; otherwise, <c>false</c>.</value>
		bool IsLogged { get; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="ILoginService"/>  LoggedIn event is atttached
		/// </summary>
		/// <value><c>true</c> if login attached; otherwise, <c>false</c>.</value>
		bool LoggedInAttacched { get; set; }

		/// <summary>
		/// Happens when LoggeIn operation succeed
		/// </summary>
		EventHandler<LogInEventArgs> LoggedIn { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="ILoginService"/>  LogOut event is atttached
		/// </summary>
		/// <value><c>true</c> if login attached; otherwise, <c>false</c>.</value>
		bool LoggedOutAttacched { get; set; }

		/// <summary>
		/// Happens when LogOut operation occurred
		/// </summary>
		EventHandler LoggedOut { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the <see cref="ILoginService"/> Cancelled event is atttached
		/// </summary>
		/// <value><c>true</c> if CancelledAttacched; otherwise, <c>false</c>.</value>
		bool CancelledAttacched { get; set; }

		/// <summary>
		/// Happens when SignIn operation has been cancelled
		/// </summary>
		EventHandler Cancelled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="ILoginService"/> Failed event is atttached
		/// </summary>
		/// <value><c>true</c> if FailedAttacched; otherwise, <c>false</c>.</value>
		bool FailedAttacched { get; set; }
	

		/// <summary>
		/// Happens when SignIn operation is failed
		/// </summary>
		EventHandler<ErrorEventArgs> Failed { get; set; }
		/// <summary>
		/// This method is called to initialize the authentication process
		/// </summary>
		void LogIn();

		/// <summary>
		/// Call this method to perfrom the authentication exit
		/// </summary>
		void LogOut();
	}
}
