/*
 * Prize tier record whose soglia string is exposed as an int through SogliaParsed.
 */
using Newtonsoft.Json;

namespace Prometheus.Core.Entities
{
    public class Premio
    {
        public string id_tessera_master { get; set; }

        public string premio { get; set; }

        public string premio_testo { get; set; }

        public string soglia { get; set; }

        public string id_premio { get; set; }

        public int SogliaParsed
        {
            get
            {
                try
                {
                    // int.Parse uses the current culture. Null, empty, decimal, grouped or
                    // out-of-range text throws and yields -1, which a literal "-1" also returns.
                    return int.Parse(soglia);
                }
                catch
                {
                    return -1;
                }
            }
        }
    }
}
