/*
 * Declares a page contract that carries a category id and an action string, both settable.
 */
using Prometheus.Core.Entities;
using System;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Prometheus.Core
{
    public interface ICategoryDetailPage
    {
        string CategoryId { get; set; }
        string Action { get; set; }
    }
}
