/*
 * Holds three lists from the LorvaraEntities namespace: SettingsCategory, SettingsNews and
 * SettingsCommunity.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities.LorvaraEntities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class SettingsHttpResponse:HttpResponse
    {
        public List<SettingsCategory> categorie { get; set; }
        public List<SettingsNews> news { get; set; }
        public List<SettingsCommunity> community { get; set; }
    }
}
