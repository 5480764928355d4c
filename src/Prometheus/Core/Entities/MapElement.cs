/*
 * Home-page element record holding an id, a tipo and a row count that defaults to "1" when it is
 * not set.
 */
namespace Prometheus.Core.Entities
{
    public class MapElement : IHomePageElement
    {
        public string id_elemento { get; set; }

        public string num_righe { get; set; } = "1";

        public string tipo { get; set; }

        public override bool Equals(object obj)
        {
            return true;
        }
    }
}
