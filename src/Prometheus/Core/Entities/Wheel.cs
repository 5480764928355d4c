/*
 * Plain holder of a BannerImage list and a float wheel_speed; it has no logic.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.Core.Entities
{
    public class Wheel
    {
        public List<BannerImage> images { get; set; }
        public float wheel_speed { get; set; }
    }
}
