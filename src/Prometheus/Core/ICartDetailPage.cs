/*
 * Contract for a page that holds a ResId and forces a refresh, with optional title and message.
 */
using Prometheus.Core.Entities;
using Xamarin.Forms;

namespace Prometheus.Core
{
	public interface ICartDetailPage
	{
		string ResId { get; set; }
		void ForceRefresh(string title = null, string message = null);
	}

}
