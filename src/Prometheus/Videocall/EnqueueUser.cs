using Valsaria.Utils;

namespace Prometheus.Videocall
{
    /// <summary>
    /// A viewer waiting to speak, as returned by api_videocall_utils.php enqueue; device is the
    /// viewer's RTM account.
    /// </summary>
    public class EnqueueUser : HttpResponse
    {
        public string user { get; set; }
        public string device { get; set; }
        public string immagine { get; set; }
        public string time { get; set; }
    }
}
