/*
 * Static helpers on the application class for picking a profile tab from a text key, asking the
 * server whether a video call is still in progress, opening the image gallery as a modal page, and
 * opening a URL. The call check turns the HTTP helper's result and error events into a single
 * awaitable true or false. OpenUrl forwards to the running application instance, so it needs an
 * active Prometheus application.
 */
using Xamarin.Forms;
using Valsaria.Utils;
using Valsaria.UI.Themes;
using Valsaria.UI.Pages;
using Prometheus.Core.Entities;
using System.Collections.Generic;
using Prometheus.Utils;
using Prometheus.Core;
using Prometheus.Videocall;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Linq.Expressions;
using Prometheus.Media;
using Xamarin.Essentials;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Prometheus.FirstTheme.User;
using Prometheus.Core.HttpResponses;

namespace Prometheus
{
    public partial class Prometheus : Application, ILogoutManager, IPopupHelper, WebExceptionHelper, IRefreshMenu, IRefreshContentManager, ILoadingPage, IDebugger
    {
        /// <summary>
        /// Maps a tab key to a TabSelected value, falling back to ProfileDetail for null, blank or
        /// unknown keys.
        /// </summary>
        public static TabSelected GetTabToSelect(string _tab){
            TabSelected return_selected = TabSelected.ProfileDetail;

            if (!string.IsNullOrWhiteSpace(_tab))
            {
                // The match is exact and case-sensitive, so "Credit" falls to the default, while
                // both "moovment" and "credit" give Credit.
                switch (_tab)
                {
                    case "profile_detail":
                        return_selected = TabSelected.ProfileDetail;
                        break;
                    case "point_card":
                        return_selected = TabSelected.PointCard;
                        break;
                    case "moovment":
                        return_selected = TabSelected.Credit;
                        break;
                    case "gift_card":
                        return_selected = TabSelected.GiftCard;
                        break;
                    case "settings":
                        return_selected = TabSelected.Settings;
                        break;
                    case "credit":
                        return_selected = TabSelected.Credit;
                        break;
                    default:
                        return_selected = TabSelected.ProfileDetail;
                        break;
                }
            }

            return return_selected;
        }

        /// <summary>
        /// Returns a task that completes once the HTTP helper reports a result or an error.
        /// </summary>
        private static Task<bool> CheckCallinProgress(string call_id)
        {

            // TaskCompletionSource turns the helper's events into a task, and TrySetResult keeps
            // the first outcome so a later event cannot throw.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            var http = new global::Prometheus.Core.Utils.HttpHelper();
            var parameters = new Dictionary<string, string>()
            {
                { "action", "check_call" },
                { "call_id", call_id },
            };

            http.Get<GenericHttpResponse>("api_videocall_utils.php", parameters, null, true);
            http.OnResult += (sender, e) =>
            {

                // A failed cast or a null response lands in the catch and yields false, the same
                // answer as a failed request.
                try
                {
                    var httpResult = (HttpHelperEventArgs<GenericHttpResponse>)e;
                    var http_response = httpResult.response;

                    // Only a Success of exactly 1 counts as a call in progress, so 0 or any other
                    // code gives false.
                    if (http_response.Success == 1)
                    {
                        tcs.TrySetResult(true);
                    }
                    else
                    {
                        tcs.TrySetResult(false);
                    }
                }
                catch
                {
                    tcs.TrySetResult(false);
                }

            };

            http.OnError += (sender, e) =>
            {

                tcs.TrySetResult(false);
            };

            return tcs.Task;
        }

        public static void OpenGalleryPage(IList<global::Prometheus.Core.Entities.Image> images, int index = 0)
        {
            Page page = Instantiator.GetThemedPage<GalleryPage>(images);

            // The index is applied only when it lies inside the list and the themed page is a
            // GalleryModalPage: with 2 images, index 3 is ignored.
            if (index > 0 && index < images.Count && page is global::Prometheus.FirstTheme.Media.GalleryModalPage)
            {
                ((global::Prometheus.FirstTheme.Media.GalleryModalPage)page).Position = index;
            }
            ControllerPage.OpenModalPage(page);
        }

        /// <summary>
        /// Casts Application.Current to Prometheus, so it fails if the running application is
        /// another type.
        /// </summary>
        public static void OpenUrl(string Url, bool hideCarousel = false, bool overrideRootPage = false)
        {
            ((Prometheus)Prometheus.Current).HandleOpenUrl(Url, hideCarousel, overrideRootPage);
        }
    }
}
