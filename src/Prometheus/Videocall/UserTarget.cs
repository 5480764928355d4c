namespace Prometheus.Videocall
{
    /// <summary>
    /// The viewer the host is calling on air; accepted is false when the host refused the request.
    /// </summary>
    public class UserTarget
    {
        public string device { get; set; }
        public string user { get; set; }
        public bool accepted { get; set; }
    }
}
