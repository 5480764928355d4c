/*
 * String record tying a livello and its percentuale_punti and punti_punto values to an
 * id_tessera_master.
 */
namespace Prometheus.Core.Entities
{
    public class CashbackLivello
    {
        public string id_tessera_master { get; set; }

        public string livello { get; set; }

        public string percentuale_punti { get; set; }

        public string punti_punto { get; set; }
    }
}
