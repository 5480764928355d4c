using CocosSharp;
using System.Collections.Generic;

namespace Prometheus.Core.Entities
{
    /// <summary>
    /// Holds one instant-win play: ids, replay flag, spin timing and the banner images for the
    /// winning slot and three wheels, each kept both as raw bytes and as textures.
    /// </summary>
    public class WheelData
    {
        /// <summary>
        /// ID Istant Win
        /// </summary>
        public string IdInstantWin { get; set; }

        /// <summary>
        /// ID Giocata
        /// </summary>
        public string IdGiocata { get; set; }

        /// <summary>
        /// Check if the user can play again
        /// </summary>
        public bool PlayAgain { get; set; }

        public string QuanteAncora { get; set; }
        public string AdvVideoLink { get; set; }

        public float WheelSpinDuration { get; set; }

        /// <summary>
        /// Banners List
        /// </summary>
        public List<byte[]> WinningBanner { get; set; }
        /// <summary>
        /// Texture form of WinningBanner; the two lists are separate, so keeping their order and
        /// count aligned falls to whoever fills them.
        /// </summary>
        public List<CCTexture2D> WinningBannerView { get; set; }
        public List<BannerImage> WinningBannerObject { get; set; }

        /// <summary>
        /// Rotational banners
        /// </summary>
        public Stack<CCTexture2D> LoosingBanners { get; set; }

        /// <summary>
        /// WHEEL ONE 
        /// </summary>
        public float WheelOneSpeed { get; set; }

        /// <summary>
        /// Raw images for wheel one, paired with BannersViewOne by index; the same pairing holds
        /// for wheels two and three.
        /// </summary>
        public List<byte[]> BannersWheelOne { get; set; }
        public List<CCTexture2D> BannersViewOne { get; set; }

        /// <summary>
        /// WHEEL TWO
        /// </summary>
        public float WheelTwoSpeed { get; set; }

        public List<byte[]> BannersWheelTwo { get; set; }
        public List<CCTexture2D> BannersViewTwo { get; set; }

        /// <summary>
        /// WHEEL THREE 
        /// </summary>
        public float WheelThreeSpeed { get; set; }

        public List<byte[]> BannersWheelThree { get; set; }
        public List<CCTexture2D> BannersViewThree { get; set; }
    }
}
