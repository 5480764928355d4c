using System;
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Xamarin.Forms;

namespace Prometheus.Admin.Chat
{
    /// <summary>
    /// IMessage interface
    /// </summary>
    public interface IMessage
    {

        /// <summary>
        /// Gets or sets a value indicating whether this instance can load more. In other words, a value indicating if I have to stop making pagination or not
        /// </summary>
        /// <value><c>true</c> if this instance can load more; otherwise, <c>false</c>.</value>
        bool CanLoadMore { get; set; }

        /// <summary>
        /// Gets or sets the load more eventhandler. The handler fires when I catch up the last message in the scrollview. It starts the pagination
        /// </summary>
        /// <value>The load more.</value>
        EventHandler LoadMore { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is loading more. In other words it is a value to make the loading icon running 
        /// </summary>
        /// <value><c>true</c> if this instance is loading more; otherwise, <c>false</c>.</value>
        bool IsLoadingMore { get; set; }

        /// <summary>
        /// Gets the message list. Contains the new messages to append.
        /// </summary>
        /// <param name="lista">Lista.</param>
        void GetMessageList(List<Messaggio> lista);

    }

}
