/*
 * Page payload with a title, a background colour and a list of DynamicPageViewModel blocks. Three
 * "1"-valued string flags are exposed as bool properties. ResetCommands walks the blocks and calls
 * SetCommands on each, so it has effect only after blocks is filled.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Prometheus.Core.ViewModels;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class DynamicPageHttpResponce : HttpResponse
    {
        /// <summary>
        /// LoadingOver is a public field, not a property, and nothing in this class sets it.
        /// </summary>
        public bool LoadingOver;
        
        public string pageTitle { get; set; }
        public string PageBackgroundColor { get; set; }
        public List<DynamicPageViewModel> blocks { get; set; }
        public string riservata { get; set; }
        public string id_questionario { get; set; }
        public string id_profilo { get; set; }
        public bool is_table_customer { get; set; }
        /// <summary>
        /// Defaults to DateTime.Now when the object is constructed, so it records creation time
        /// unless a value is assigned later.
        /// </summary>
        public DateTime ResponceDate { get; set; } = DateTime.Now;
        public string login_required { get; set; }
        public string redirect_url { get; set; }

        /// <summary>
        /// True only when login_required is exactly "1"; null, "0", "true" or " 1" all give false,
        /// and the two properties below follow the same rule.
        /// </summary>
        public bool LoginRequired
        {
            get => login_required == "1";
        }
        
        public string checkin_camera_required { get; set; }

        public bool LoginCameraRequired
        {
            get => checkin_camera_required == "1";
        }
        
        public string checkin_ombrellone_required { get; set; }

        public bool LoginOmbrelloneRequired
        {
            get => checkin_ombrellone_required == "1";
        }
        
        public void ResetCommands()
        {
            // A null or empty blocks list is skipped, so calling this before the blocks arrive
            // does nothing.
            if(blocks != null && blocks.Count > 0)
                foreach (var block in blocks)
                {
                    block.SetCommands();
                }
        }
    }
}
