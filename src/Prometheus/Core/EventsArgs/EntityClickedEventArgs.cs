/*
 * Generic event data carrying one Element whose type must implement IEntity.
 */
using System;
using Prometheus.Core.Entities;

namespace Prometheus.Core.EventsArgs
{
    public class EntityClickedEventArgs<TElement>: System.EventArgs where TElement : IEntity
    {
        public TElement Element { get; set; }
    }
}
