/*
 * Holds one version string, which starts empty rather than null.
 */
using System;

namespace Prometheus.Core.Navigation {
    public class FooterListItem {
        public string Version { get; set; } = "";
    }
}
