/*
 * Holds demos in an ObservableCollection, which raises change notifications when items are added
 * or removed.
 */
using Valsaria.Resources;
using Valsaria.Utils;
using System.Collections.ObjectModel;

namespace Prometheus.Core.HttpResponses
{
	public class DemoListResponse : HttpResponse
	{
		public ObservableCollection<AppDemo> Demo_list { get; set; }
	}

	public class AppDemo
	{
		public string Id { get; set; }
		public string Nome { get; set; }
		public string Demo_code { get; set; }
		public string Data_scadenza { get; set; }

		/// <summary>
		/// Computed on each read from the localized "Delete" string, not from JSON.
		/// </summary>
		public string Delete { get { return Strings.Get("Delete"); } }
	}
}
