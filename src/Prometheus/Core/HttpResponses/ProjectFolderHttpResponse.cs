/*
 * Holds a list of ProgettiCartelle together with a title string.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class ProjectFolderHttpResponse : HttpResponse
    {
        public List<ProgettiCartelle> progetti { get; set; }
        public string title { get; set; }
    }
}
