/*
 * Two demo responses. DemoCodeResponse holds app_id, app_name and name, and NewDemoCodeResponse
 * holds demo_code, www, id_demo, htaccess and nome_demo, all as strings.
 */
using Valsaria.Utils;
using Newtonsoft.Json;
using Valsaria.Resources;

namespace Prometheus.Core.HttpResponses
{
    public class DemoCodeResponse : HttpResponse
    {
        public string app_id { get; set; }
        public string app_name { get; set; }
        public string name { get; set; }
    }

    public class NewDemoCodeResponse : HttpResponse
    {
        public string demo_code { get; set; }
        public string www { get; set; }
        public string id_demo { get; set; }
        public string htaccess { get; set; }
        public string nome_demo { get; set; }
    }
}
