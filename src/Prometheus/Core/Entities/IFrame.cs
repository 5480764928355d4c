namespace Prometheus.Core.Entities
{
    public class IFrame
    {
        /// <summary>
        /// The URL.
        /// </summary>
        public string url { get; set; }
        /// <summary>
        /// Address kept alongside url.
        /// </summary>
        public string external_url { get; set; }
        /// <summary>
        /// The nome.
        /// </summary>
        public string nome { get; set; }
    }
}
