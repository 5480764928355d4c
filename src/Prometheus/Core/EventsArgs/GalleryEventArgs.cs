using System;
using Prometheus.Core.Entities;

namespace Prometheus.Core.EventsArgs
{
    /// <summary>
    /// Gallery event args.
    /// </summary>
    public class GalleryEventArgs : System.EventArgs
    {
        /// <summary>
        /// The gallery the event refers to.
        /// </summary>
        public AppGallery ReferenceAppGallery { get; set; }

        /// <summary>
        /// Initializes a new instance of the GalleryEventArgs class.
        /// </summary>
        /// <param name="referenceAppGallery">Reference gallery.</param>
        public GalleryEventArgs(AppGallery referenceAppGallery)
        {
            ReferenceAppGallery = referenceAppGallery;
        }
    }
}
