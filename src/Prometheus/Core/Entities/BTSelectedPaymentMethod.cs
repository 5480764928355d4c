/*
 * Plain holder for a selected payment method: a default flag, several strings including Nonce,
 * LastTwo and LastFour, and a CardNetwork value; it has no logic.
 */
using System;

namespace Prometheus.Core.Entities
{
    public class BTSelectedPaymentMethod
    {
        public bool IsDefault { get; set; }
        public string LocalizedDescription { get; set; }
        public string Nonce { get; set; }
        public string Type { get; set; }
        public string LastTwo { get; set; }
        public string LastFour { get; set; }
        public CardNetwork CardNetwork { get; set; }
    }
}
