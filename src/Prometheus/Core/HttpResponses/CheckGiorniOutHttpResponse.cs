/*
 * Returns giorni_out as a list of DateTime values rather than strings.
 */
using System;
using System.Collections.Generic;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class CheckGiorniOutHttpResponse : HttpResponse
    {
        public List<DateTime> giorni_out { get; set; }
    }
}
