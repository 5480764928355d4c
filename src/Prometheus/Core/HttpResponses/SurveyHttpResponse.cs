/*
 * Carries Survey entries in sondaggi and Question entries in domande.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class SurveyHttpResponse:HttpResponse
    {
        public List<Survey> sondaggi { get; set; }
        public List<Question> domande { get; set; }
    }
}
