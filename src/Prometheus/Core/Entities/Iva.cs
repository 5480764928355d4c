/*
 * Plain holder of three string values: id, testo and valore.
 */
using System;

namespace Prometheus.Core.Entities
{
    public class Iva
    {
        public String id { get; set; }
        public String testo { get; set; }
        public String valore { get; set; }
    }
}
