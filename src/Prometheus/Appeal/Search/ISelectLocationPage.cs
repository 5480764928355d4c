/*
 * Declares a page contract that exposes the chosen location suggestion for reading and setting.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Prometheus.Core.Entities;
using Prometheus.Helpers;
using Xamarin.Forms;

namespace Prometheus.Appeal.Search
{
    public interface ISelectLocationPage
    {
        Suggest SelectedLocation { get; set; }
    }
}
