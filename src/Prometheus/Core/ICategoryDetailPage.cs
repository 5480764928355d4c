using Prometheus.Core.Entities;
using Prometheus.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Work;
using FFImageLoading.Source;
using FFImageLoading;
using Prometheus.Resx;

namespace Prometheus.Core
{
    public interface ICategoryDetailPage
    {
        string CategoryId { get; set; }
        /// <summary>
        /// Action is a free string, not an enum, so its values are not checked at compile time.
        /// </summary>
        string Action { get; set; }
    }
}
