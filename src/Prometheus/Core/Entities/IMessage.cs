/*
 * Message list paging: receives a list through GetMessageList and holds loading flags and a
 * settable LoadMore handler.
 */
using System;
using System.Collections.Generic;

namespace Prometheus.Core.Entities
{
    public interface IMessage
    {
        void GetMessageList(List<Messaggio> lista);

        bool CanLoadMore { get; set; }

        EventHandler LoadMore { get; set; }

        bool IsLoadingMore { get; set; }

    }
}
