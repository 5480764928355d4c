/*
 * Shapes of a media grid server reply: the response carries a list of items, each an image or,
 * when is_video is true, a video with its own URL.
 */
using Valsaria.Utils;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net.Http;

using Prometheus.Core.Entities;
using Prometheus.Resources;

namespace Prometheus.Media
{
    public class MediaGridListResponse : HttpResponse
    {
        public List<MediaGridPageItem> items { get; set; }
    }

    public class MediaGridPageItem
    {
        public string id { get; set; }
        public string url { set; get; }
        public string placeholder_url { set; get; }
        public bool is_video { set; get; }
        public string video_url { set; get; }
        public int ImageWidth { set; get; }
    }
}
