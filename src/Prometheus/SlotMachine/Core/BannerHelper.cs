/*
 * Gathers the image bytes for a three-wheel slot machine response and reports them as a WheelData
 * through BannerLoaded, or signals BannerLoadedError. The public RequestBytesFromBannerList counts
 * the expected images, then on a background task fetches each wheel's images and then the winners'
 * images through the private overload. That overload reads a copy from disk through
 * IPictureManager or downloads and saves it. Each image obtained advances a counter that drives
 * the global loading progress. Events are raised on the main thread, except the early error raised
 * when no picture manager is available.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Xamarin.Forms;
using Valsaria.UI.Widgets;
namespace Prometheus.SlotMachine.Core
{
    public class BannerHelper
    {
        /// <summary>
        /// Share of the progress bar credited to the API response itself; image loading fills the
        /// remaining 0.9.
        /// </summary>
        public static double ApiResponseProgress { get; private set; } = 0.1;
        /// <summary>
        /// Resolved once from the dependency service; when it is null every request fails at once.
        /// </summary>
        private static IPictureManager manager { get; set; } = DependencyService.Get<IPictureManager>();
        public EventHandler<BannersEventArgs> BannerLoaded { get; set; }
        public EventHandler BannerLoadedError { get; set; }

        /// <summary>
        /// Shared by the public request and the per-list downloads, and reset by
        /// SetTotalBannerToLoad at the start of each request.
        /// </summary>
        int _totalBannerToLoad { get; set; }
        int _totalBannerLoaded { get; set; }

        public void RequestBytesFromBannerList(BannerHttpResponse apiRespose)
        {
            if(manager == null)
            {
                // Raised synchronously on the caller's thread, unlike the errors raised later from
                // the background task.
                BannerLoadedError?.Invoke(this, new EventArgs());
                return;
            }
            // Counted before the task starts so progress has a denominator as soon as the first
            // image arrives.
            SetTotalBannerToLoad(apiRespose);
            Task.Run(async () =>
            {
                // Exactly three wheels are required; a null list or any other count ends the
                // request with an error.
                if (apiRespose.wheels == null || apiRespose.wheels.Count != 3)
                {
                    Device.BeginInvokeOnMainThread(() => BannerLoadedError?.Invoke(this, new EventArgs()));
                    return;
                }
                var result = new WheelData();
                for (int i = 0; i < apiRespose.wheels.Count; i++)
                {
                    var wheel = apiRespose.wheels[i];
                    // Wheels load one after another; a null result means a download came back
                    // empty or something threw, and the whole request is abandoned.
                    var webBytes = await RequestBytesFromBannerList(wheel.images);
                    if (webBytes == null)
                    {
                        Device.BeginInvokeOnMainThread(() => BannerLoadedError?.Invoke(this, new EventArgs()));
                        return;
                    }
                    // Index 0, 1 and 2 map to wheels one, two and three; the count check above
                    // keeps the loop within these cases.
                    switch(i)
                    {
                        case 0:
                            result.WheelOneSpeed = wheel.wheel_speed;
                            result.BannersWheelOne = webBytes;
                            break;
                        case 1:
                            result.WheelTwoSpeed = wheel.wheel_speed;
                            result.BannersWheelTwo = webBytes;
                            break;
                        case 2:
                            result.WheelThreeSpeed = wheel.wheel_speed;
                            result.BannersWheelThree = webBytes;
                            break;
                        default:
                            throw new NotSupportedException("More than three wheels are not supported");
                    }
                }
                result.WheelSpinDuration = apiRespose.wheel_spind_duration;
                // Copied into a fresh list so a null or empty winners list still yields an empty
                // list, which the overload turns into an empty result instead of a failure.
                List<BannerImage> bannerWinningList = new List<BannerImage>();
                if (apiRespose.winners != null && apiRespose.winners.Count > 0)
                {
                    foreach (var b in apiRespose.winners)
                    {
                        bannerWinningList.Add(b);
                    }
                }
                var winningWebBytes = await RequestBytesFromBannerList(bannerWinningList);
                // The winning banner is set only when at least one winner image was obtained and
                // the first is non-empty; otherwise the WheelData is still reported, just without
                // a winning banner.
                if (winningWebBytes != null && winningWebBytes.Count > 0 && winningWebBytes[0].Length != 0)
                {
                    result.WinningBanner = winningWebBytes;
                    result.WinningBannerObject = apiRespose.winners;
                }
                // The remaining response fields are copied over unchanged.
                result.AdvVideoLink = apiRespose.advertise;
                result.IdGiocata = apiRespose.id_giocata;
                result.PlayAgain = apiRespose.play_again;
                result.IdInstantWin = apiRespose.id_instant_win;
                result.QuanteAncora = apiRespose.giocate_restanti;
                var args = new BannersEventArgs(result);
                Device.BeginInvokeOnMainThread(() => BannerLoaded?.Invoke(this, args));
            });
        }


        /// <summary>
        /// Total is the images across all wheels plus one per winner: three wheels of 4 images and
        /// one winner gives 13. The loaded counter restarts at zero.
        /// </summary>
        private void SetTotalBannerToLoad(BannerHttpResponse apiRespose)
        {
            int totalImages = 0;
            if (apiRespose.wheels != null)
            {
                foreach (var wheel in apiRespose.wheels)
                {
                    if (wheel.images != null)
                    {
                        totalImages += wheel.images.Count;
                    }
                }
            }
            if (apiRespose.winners != null && apiRespose.winners.Count > 0)
            {
                foreach (var b in apiRespose.winners)
                {
                    totalImages++;
                }
            }
            _totalBannerToLoad = totalImages;
            _totalBannerLoaded = 0;
        }
        private double GetProgress()
        {
            // Maps loaded/total onto 0.1 to 1.0: with 13 expected and 5 loaded, 0.9 × 5 / 13 + 0.1
            // ≈ 0.446.
            return (double)((1 - ApiResponseProgress) * _totalBannerLoaded) / _totalBannerToLoad + ApiResponseProgress;
        }
        /// <summary>
        /// Returns the bytes in input order, or null when any download is empty or any step throws
        /// (a null list, a failed HTTP request, a disk error), so a partial list is never returned.
        /// </summary>
        private async Task<List<byte[]>> RequestBytesFromBannerList(List<BannerImage> banners)
        {
            try
            {
                List<byte[]> bannersResult = new List<byte[]>();
                foreach (var b in banners)
                {
                    var filename = SmoothImageView.GetFilenameFromUrl(b.file_path);
                    var bytes = manager.GetPictureFromDisk(filename);
                    // Cached bytes are used only when non-empty; otherwise the image is fetched
                    // from its file_path URL.
                    if (bytes != null && bytes.Length != 0)
                    {
                        bannersResult.Add(bytes);
                    }
                    else
                    {
                        using (var webClient = new System.Net.Http.HttpClient())
                        {
                            bytes = await webClient.GetByteArrayAsync(b.file_path);
                            if (bytes == null || bytes.Length == 0)
                            {
                                return null;
                            }
                            // Saved under the same file name so later requests read it from disk
                            // instead of downloading.
                            manager.SavePictureToDisk(filename, bytes);
                            await Task.Delay(100);
                            bannersResult.Add(bytes);
                        }
                    }
                    // Counted for cached and downloaded images alike, and the global progress is
                    // refreshed after each one.
                    _totalBannerLoaded++;
                    Prometheus.LoadingProgress = GetProgress();
                }
                return bannersResult;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Carries the assembled WheelData to BannerLoaded handlers.
    /// </summary>
    public class BannersEventArgs : EventArgs
    {
        public WheelData Banners { get; set; }
        public BannersEventArgs(WheelData banners)
        {
            Banners = banners;
        }
    }
}
