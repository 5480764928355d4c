/*
 * Builds the gallery viewer for the current theme from loose arguments: the first must be an image
 * list or a single image, which is wrapped in a one-element list, and an optional int second
 * argument gives the starting position. Every theme value ends in the first theme's modal page,
 * whose dismissal closes the modal through the shared navigation controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Navigation;
using Xamarin.Forms;
using Valsaria.Resources;
using Valsaria.UI.Themes;
using Valsaria.Utils;
using Image = Prometheus.Core.Entities.Image;

namespace Prometheus.Media
{
    public class GalleryPage : IThemedPage
    {
        public Page GetThemedPage(params object[] args)
        {
            IList<Image> images;
            int position = 0;

            if (args.Length > 0)
            {
                var arg0 = args[0];

                // A second argument that is not an int is ignored and position stays 0, so (list,
                // "3") opens at the first image.
                if (args.Count() > 1 && args[1] is int)
                    position = (int)args[1];

                if (arg0 is IList<Image>)
                    images = (IList<Image>) arg0;
                else if (arg0 is Image)
                    images = new List<Image>() {(Image) arg0};
                else
                {
                    throw new NotSupportedException();
                }
            }
            else
            {
                throw new ArgumentNullException();
            }

            switch (Configs.CurrentTheme)
            {
                case 0:
                default:
                    var page = new global::Prometheus.FirstTheme.Media.GalleryModalPage(images, position);

                    page.OnDismiss += (sender, eventArgs) =>
                    {
                        ControllerPage.CloseModalPage();
                    };

                    return page;
            }
        }
    }
}
