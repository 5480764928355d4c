/*
 * Wraps a single search string, SearchText.
 */
using System;
namespace Prometheus.Core.Entities
{
    public class NoResultObject
    {
        public String SearchText { get; set; }
    }
}
