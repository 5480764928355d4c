/*
 * Wraps a single Question in domanda.
 */
using Newtonsoft.Json;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class SurveyQuestionHttpResponse:HttpResponse
    {
        public Question domanda { get; set; }
    }
}
