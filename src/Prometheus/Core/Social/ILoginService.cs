using System;
using Prometheus.Core.EventsArgs;
using Valsaria.Services.Social;


namespace Prometheus.Core.Social
{
    /// <summary>
    /// This is a separate type from Valsaria.Services.Social.ILoginService, even though that
    /// namespace is imported. Inside Prometheus.Core.Social, this name resolves to the declaration
    /// here. The handlers are settable delegate properties rather than events, so assigning one
    /// replaces any earlier handler. The Attacched flags are separate booleans that callers must
    /// keep in step with the handlers themselves. LogIn returns nothing, so outcomes come back only
    /// through these handlers.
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
