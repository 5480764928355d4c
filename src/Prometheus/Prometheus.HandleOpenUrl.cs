/*
 * Routes an incoming link or internal navigation string to a screen, dialog, network request or
 * stored setting by testing it against a fixed series of path markers such as "/product/" or
 * "/chat/". HandleOpenUrl is part of the Prometheus application class. It checks the markers in a
 * set order, and most branches return once their marker matches, so the earlier marker wins when a
 * link contains two. Several routes only rewrite the link into a "/dynamicpage/..." form and call
 * HandleOpenUrl again, and banner results can loop back the same way. Branches that need server
 * data send a request through HttpHelper and finish their work in its OnResult or OnError
 * callbacks, after the method itself has returned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Prometheus.Activity;
using Prometheus.Core;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.Documents;
using Prometheus.FirstTheme.Messages.ChatWD;
using Prometheus.FirstTheme.Product;
using Prometheus.Helpers;
using Prometheus.Navigation;
using Prometheus.Product;
using Prometheus.Services;
using Prometheus.UI.Lotteria;
using Prometheus.User;
using Prometheus.UtilityPages;
using Prometheus.Videocall.Utils;
using Prometheus.Videocall.ViewModels;
using Prometheus.Videocall.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using Application = Xamarin.Forms.Application;
using NavigationPage = Valsaria.UI.Pages.NavigationPage;
using Page = Xamarin.Forms.Page;
using Strings = Prometheus.Resources.Strings;
using StringsN = Valsaria.Resources.Strings;
using Valsaria.Resources;
using System.Net.Http;
using Prometheus.Popups;
using System.Linq.Expressions;
using HtmlAgilityPack;

namespace Prometheus
{
    public partial class Prometheus : Application, ILogoutManager, IPopupHelper, WebExceptionHelper, IRefreshMenu, IRefreshContentManager, ILoadingPage, IDebugger
    {
        /// <summary>
        /// The method is async void, so callers cannot await it or catch its exceptions, and
        /// control returns to the caller at the first await that does not finish at once.
        /// hideCarousel is never read here; it is only passed on to recursive calls and to the
        /// admin handler. overrideRootPage chooses between pushing a page onto the stack and
        /// replacing the root page.
        /// </summary>
        public async void HandleOpenUrl(string Url, bool hideCarousel = false, bool overrideRootPage = false)
        {
            // The page is captured before any delay or request. The callbacks below can then turn
            // off the loading state of whichever page was showing when the link arrived, even if
            // navigation has moved on since.
            var PageOnScreen = GetPageOnScreen();

            // On Android every link waits 700 ms before it is matched, including routes that only
            // store a setting.
            if (Device.RuntimePlatform == "Android")
                await Task.Delay(700);

            string[] values = Url.ToLower().Split(new string[] { 
                                    "/sharecontent/" }, 
                                    StringSplitOptions.None);



            // Filled only by the "/product_addcart/" branch.
            string[] values2;


            if (values.Length > 1)
            {
                // The id is passed exactly as split, with no slash stripping, so "42/" stays
                // "42/". The title and text arguments are fixed literals, not taken from the link.
                var id = values[1];
                ShareElement(id, "titolo", "testo");

                return;
            }

            values = Url.ToLower().Split(new string[] {
                                    "/open_live/" },
                                    StringSplitOptions.None);


            if (values.Length > 1)
            {

                // isVideoCallPageOpening is set before the page opens and is never cleared in this
                // method, so while it stays true every later "/open_live/" link returns at once.
                // Both callbacks passed to OpenUserVideoCallPage are empty, so this route adds no
                // follow-up action of its own.
                if (isVideoCallPageOpening)
                    return;
                isVideoCallPageOpening = true;
                VideocallHelper.OpenUserVideoCallPage(() => { }, () => { });

                return;
            }

            values = Url.ToLower().Split(new string[] {
                                    "/call/" },
                                    StringSplitOptions.None);


            if (values.Length > 1)
            {
                // isCallPageOpening guards "/call/" links the same way the video flag guards
                // "/open_live/" links.
                if (isCallPageOpening)
                    return;
                isCallPageOpening = true;
                // The call page is marked modal and wrapped in a NavigationPage with the first
                // theme colours, which gives it a bar to hold the close button.
                var page = new CallPage(false, null, null);
                page.isModal = true;
                var backPage = new NavigationPage(page)
                {
                    BarBackgroundColor = Configs.MainColors[0],
                    BarTextColor = Configs.TextColors[0]
                };


                // The close button only asks the call page to hang up. Unlike the internal web
                // view route, this handler does not close the modal itself.
                backPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
                {
                    page.HangupgTask();
                }));

                // The wrapper is registered as ControllerPage's custom controller page only after
                // the modal has opened. The internal web view route later undoes the same
                // registration with ResetCustomControllerPage.
                await ControllerPage.OpenModalPage(backPage);

                ControllerPage.SetCustomControllerPage(backPage);
                return;
            }



            values = Url.ToLower().Split(new string[] {
                              "/admin/" },
                              StringSplitOptions.None);


            if (values.Length > 1)
            {
                // The admin handler receives the rest of the link with a leading slash restored,
                // already lower-cased. For example, ".../admin/users/5" becomes "/users/5". Both
                // flags are passed through.
                HandleOpenUrlAdmin("/" + values[1], hideCarousel, overrideRootPage);
                return;
            }


            values = Url.ToLower().Split(new string[] {
                              "/lottery/" },
                              StringSplitOptions.None);


            if (values.Length > 1)
            {
                // The page is pushed onto the stack, or made the new root when overrideRootPage is
                // set; most page routes below make the same choice.
                var login = new LotteriaPage();
                if (!overrideRootPage)
                    ControllerPage.PushNewPage(login);
                else
                    ControllerPage.PushNewRootPage(login);

                return;
            }

            values = Url.ToLower().Split(new string[] {
                                    "/open_uri/" },
                                    StringSplitOptions.None);


            if (values.Length > 1)
            {
                string url = Url.Substring(Url.Length - values[1].Length);

                // Device.OpenUri hands the address to the operating system, so it opens outside
                // the app.
                Device.OpenUri(new Uri(url));

                return;
            }


            values = Url.ToLower().Split(new string[] {
                                    "/open_uri_internal/" },
                                    StringSplitOptions.None);


            if (values.Length > 1)
            {

                // The address is extracted from the original-case tail, as in "/open_uri/", but
                // here it is shown inside the app.
                string url = Url.Substring(Url.Length - values[1].Length);

                // The web view gets an empty title and is marked modal, so it can be presented
                // through OpenModalPage inside a themed wrapper.
                var webview = new WebViewPage("", url, false, false, false)
                {
                    Title = ""
                };

                webview.isModal = true;

                var backPage = new NavigationPage(webview)
                {
                    BarBackgroundColor = Configs.MainColors[0],
                    BarTextColor = Configs.TextColors[0]
                };


                // Closing is queued on the main thread. The custom controller page is reset before
                // the modal closes, so ControllerPage no longer holds the wrapper once it is gone.
                backPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ControllerPage.ResetCustomControllerPage();
                        ControllerPage.CloseModalPage();
                    });
                }));


                await ControllerPage.OpenModalPage(backPage);

                // The wrapper is registered only after the modal is shown, in the same order as
                // the "/call/" route.
                ControllerPage.SetCustomControllerPage(backPage);

                return;
            }



            values = Url.ToLower().Split(new string[] {
                                      "/banner/" },
                                      StringSplitOptions.None);


            if (values.Length > 1)
            {
                // Every slash is removed from the remainder, so both "12/" and "1/2" yield "12".
                string page_id = values[1].Replace("/", "");


                // Records a banner impression on the server and receives the address the banner
                // leads to.
                var helper = new HttpHelper();
                var httpRequest = new Dictionary<string, string>()
                {
                    {"action","set_impression"},
                    {"id",page_id}
                };

                helper.Get<WebPageHttpResponse>("api_banner.php", httpRequest);
                helper.OnResult += (sender, e) =>
                {
                    try
                    {
                        var args = e as HttpHelperEventArgs<WebPageHttpResponse>;
                        var response = args.response;
                        // The loading state is cleared on the page captured at entry, whatever
                        // page is showing now.
                        if (PageOnScreen is LoadingPage)
                        {
                            ((LoadingPage)PageOnScreen).IsLoading = false;
                        }
                        if (response.Success == 1)
                        {

                            if (response.url.StartsWith("http", StringComparison.Ordinal) ||
                                (Configs.CurrentActivity != null && Configs.CurrentActivity.UrlScheme != null && response.url.StartsWith(Configs.CurrentActivity.UrlScheme, StringComparison.Ordinal)))
                            {
                                Device.OpenUri(new Uri(response.url));
                            }
                            else
                            {
                                HandleOpenUrl(response.url);
                            }
                        }
                        else
                        {
                            // A response whose Success is not 1 shows the server's error text. Any
                            // exception while reading the response, such as a null url, is caught
                            // by the empty catch, and nothing is shown.
                            DisplayAlert(StringsN.Get("Error"), response.Error, StringsN.Get("Close"), AlertKind.Error);
                        }
                    }
                    catch
                    {
                    }
                };

                helper.OnError += (sender, e) =>
                {
                    // Request failures go to DisplayUnknownError rather than to a server message.
                    DisplayUnknownError(e);
                };
                return;
            }



            values = Url.ToLower().Split(new string[] {
                                      "/webpage/" },
                                      StringSplitOptions.None);


            if (values.Length > 1)
            {
                // Same slash stripping as banners. The request to api_new_qrcode.php with action
                // "webpage" returns a title and an address.
                string page_id = values[1].Replace("/", "");


                var helper = new HttpHelper();
                var httpRequest = new Dictionary<string, string>()
                {
                    {"action","webpage"},
                    {"id",page_id}
                };

                helper.Get<WebPageHttpResponse>("api_new_qrcode.php", httpRequest);
                helper.OnResult += (sender, e) =>
                {
                    try
                    {
                        var args = e as HttpHelperEventArgs<WebPageHttpResponse>;
                        var response = args.response;
                        if (PageOnScreen is LoadingPage)
                        {
                            ((LoadingPage)PageOnScreen).IsLoading = false;
                        }
                        if (response.Success == 1)
                        {
                            // The server's title and url build a WebViewPage that is pushed or
                            // made root. Unlike banners, this address always opens inside the app.
                            var page = new WebViewPage(response.title, response.url, false, true, false);
                            if (!overrideRootPage)
                                ControllerPage.PushNewPage(page);
                            else
                                ControllerPage.PushNewRootPage(page);
                        }
                        else
                        {
                            DisplayAlert(StringsN.Get("Error"), response.Error, StringsN.Get("Close"), AlertKind.Error);
                        }
                    }
                    catch
                    {
                    }
                };

                helper.OnError += (sender, e) =>
                {
                    DisplayUnknownError(e);
                };


                return;
            }


            values = Url.ToLower().Split(new string[] {
                    "/dynamicpage/" },
                    StringSplitOptions.None);


            if (values.Length > 1)
            {
                // The remainder is split into up to three segments: page type, repository and
                // repository type. "prodotto/abc" gives type "prodotto", repository "abc" and
                // repository type "". "prodotto" alone makes repository fall back to "0". For
                // "prodotto/abc/" the third segment is empty, so repository type stays "".
                string[] values2_ = values[1].Split(new string[] {
                                  "/" },
                                  StringSplitOptions.None);

                string pageType = values2_[0].Replace("/", "");

                string repository;
                string repositoryType = "";

                if(values2_.Length > 1)
                {
                    repository = values2_[1].Replace("/", "");

                    if(values2_.Length > 2)
                    {
                        repositoryType = values2_[2].Replace("/", "");
                    }
                }
                else
                {
                    repository = "0";
                }


                // overrideRootPage is given to the page itself and also decides between push and
                // root. GetThemedPage supplies the page that is actually shown.
                var page3 = new DynamicBlockPage(null, pageType, repository, repositoryType,overrideRootPage).GetThemedPage();
                if (!overrideRootPage)
                    ControllerPage.PushNewPage(page3);
                else
                    ControllerPage.PushNewRootPage(page3);

                return;
            }

            values = Url.ToLower().Split(new string[] {
                                    "/product/" },
                                    StringSplitOptions.None);


            if (values.Length > 1)
            {
                // The product slug is rewritten to dynamic page type "prodotto", so "/product/abc"
                // behaves exactly like "/dynamicpage/prodotto/abc", with both flags passed
                // through.
                string productSlug = values[1].Replace("/", "");
                string id = ExtractToken(values[0]);

                string newUrl = "/dynamicpage/prodotto/"+productSlug;

                HandleOpenUrl(newUrl, hideCarousel, overrideRootPage);
                return;
            }


            values = Url.ToLower().Split(new string[] {
                                    "/quatarel_join/" },
                                    StringSplitOptions.None);


            if (values.Length > 1)
            {
                // The login check runs first, then a confirmation dialog. QuatarelJoin runs only
                // if the user confirms.
                string prodId = values[1].Replace("/", "");


                Helpers.GenericHelpers.CheckLogin(async () =>
                   {
                       var fav = await DisplayAlert(StringsN.Get("Confirm"), "Confermi l'operazione?", Strings.Get("Confirm"), StringsN.Get("Cancel"), AlertKind.Success);
                       if (fav)
                       {
                           QuatarelJoin(prodId);
                       }
                   });
            }



            values = Url.ToLower().Split(new string[] {
                                    "/product_addcart/" },
                                    StringSplitOptions.None);


            if (values.Length > 1)
            {
                // "123/qty" splits into ["123", "qty"] and takes the server path below. "123"
                // alone splits into one element and adds one unit directly through AddItemCart.
                // Any other second segment, including the empty one from "123/", sets prodId and
                // does nothing else.
                values2 = values[1].Split(new string[] {
                                    "/" },
                                    StringSplitOptions.None);
                string prodId = "";
                if (values2.Length > 1)
                {
                    prodId = values2[0].Replace("/", "");
                    string flag = values2[1].Replace("/", "");

                    if(flag == "qty")
                    {
                        
                        // IsLoading turns on the app-level loading state. The success branch, the
                        // failure branch and OnError each turn it off.
                        IsLoading = true;

                        var helper = new HttpHelper();
                        var httpRequest = new Dictionary<string, string>()
                            {
                                {"id_prodotto",prodId },
                                {"action","get_product" }
                            };

                        helper.Get<Core.HttpResponses.GetProductHttpResponse>("api_add_item.php", httpRequest);
                        helper.OnResult += async (sender, e) =>
                        {
                            var args = e as HttpHelperEventArgs<Core.HttpResponses.GetProductHttpResponse>;
                            var response = args.response;
                            if (response.Success == 1)
                            {

                                IsLoading = false;

                                // When go_to_book is set, the popup is skipped and the product
                                // goes straight to AddToCart.
                                if (response.go_to_book)
                                {
                                    AddToCart(prodId);
                                }
                                else
                                {
                                    var continua = false;

                                    // Age gate: a product with maggiore_eta "1" asks for
                                    // confirmation unless Configs.MaggioreEta is already true.
                                    // Confirming stores true, so later flagged products skip the
                                    // question. Declining leaves continua false, and nothing
                                    // opens.
                                    if (response.maggiore_eta == "1" && !Configs.MaggioreEta)
                                    {
                                        var conf = await DisplayAlert("ATTENZIONE", "Questo prodotto è riservato solo a persone maggiorenni", "Confermo di avere 18 anni o più", "Ho meno di 18 anni");
                                        if (conf)
                                        {
                                            Configs.MaggioreEta = true;
                                            continua = true;
                                        }
                                    }
                                    else
                                    {
                                        continua = true;
                                    }

                                    if (continua)
                                    {
                                        // The popup is built from the response fields and
                                        // registered through the current Application's
                                        // IPopupHelper as non-blocking. Dismissing it calls
                                        // NotificationManager.UpdateBadge(false, 0).
                                        var dialog = (new AddCartPopup(prodId, response.titolo, response.descrizione, response.dicitura_quantita, response.bottone_ordina, response.immagine, response.messagge_gift).GetThemedPopup());

                                        dialog.isBlocking = false;

                                        ((IPopupHelper)Application.Current).RegisterPopup(dialog);

                                        dialog.OnDismiss += async (s, a) =>
                                        {
                                            NotificationManager.UpdateBadge(false, 0);
                                        };
                                    }
                                }


                            }
                            else
                            {
                                IsLoading = false;
                                // set_preferences opens PreferencesConsegna modally with no
                                // follow-up action, unlike the "/pref_consegna/" route.
                                // not_available shows the server text without the error kind. Any
                                // other failure shows it as an error.
                                if (response.set_preferences)
                                {
                                    var nav = new NavigationPage(new PreferencesConsegna(true,false,null))
                                    {
                                        BarBackgroundColor = Configs.MainColors[0],
                                        BarTextColor = Configs.TextColors[0]
                                    };
                                    ControllerPage.OpenModalPage(nav);
                                    
                                }else if (response.not_available)
                                {
                                    DisplayAlert("Attenzione", response.Error, StringsN.Get("Close"));
                                }
                                else
                                {
                                    DisplayAlert(StringsN.Get("Error"), response.Error, StringsN.Get("Close"), AlertKind.Error);
                                }
                            }



                        };

                        helper.OnError += async (sender, e) =>
                        {
                            IsLoading = false;
                            await DisplayUnknownError(e);
                        };
                    }
                    
                   
                }
                else
                {
                    prodId = values[1].Replace("/", "");

                    AddItemCart(prodId, "1", false);
                }
                return;
            }


            

            values = Url.ToLower().Split(new string[] {
                                    "/category/" },
                                    StringSplitOptions.None);



            if (values.Length > 1)
            {
                // A category slug becomes dynamic page type "categoria", with both flags passed
                // through.
                string categorySlug = values[1].Replace("/", "");

                string newUrl = "/dynamicpage/categoria/" + categorySlug;

                HandleOpenUrl(newUrl, hideCarousel, overrideRootPage);

                return;
            }

            // The chat markers split the original Url, not a lower-cased copy. The marker must
            // therefore appear in lower case, and the repository id keeps its case. None of the
            // later chat markers contains "/chat/", so testing this one first does not capture
            // them.
            values = Url.Split(new string[] {
                                     "/chat/" },
                                     StringSplitOptions.None);



            if (values.Length > 1)
            {

                string repositoryId = values[1].Replace("/", "");

                // Sedi is null when there is no current activity. The last argument, false here
                // and true for "/chat_login/", is the only difference between the two routes.
                ChatHelper.LoadChatPage(Configs.CurrentActivity?.Sedi, repositoryId,false);

                return;
            }

            values = Url.Split(new string[] {
                                     "/chatassistenza/" },
                                     StringSplitOptions.None);



            if (values.Length > 1)
            {

                // Everything after the marker is ignored.
                ChatHelper.LoadChatPageAssistenza();

                return;
            }

            values = Url.Split(new string[] {
                                     "/chat_agente/" },
                                     StringSplitOptions.None);



            if (values.Length > 1)
            {

                // The agent id keeps its original case, and slashes are removed. It is sent with
                // action "chat_agente" to the same endpoint as "/webpage/".
                string idAgente = values[1].Replace("/", "");

                var helper = new HttpHelper();
                var httpRequest = new Dictionary<string, string>()
                {
                    {"action","chat_agente"},
                    {"id",idAgente}
                };

                helper.Get<ChatAgenteHttpResponse>("api_new_qrcode.php", httpRequest);
                helper.OnResult += (sender, e) =>
                {
                    try
                    {
                        var args = e as HttpHelperEventArgs<ChatAgenteHttpResponse>;
                        var response = args.response;
                        if (PageOnScreen is LoadingPage)
                        {
                            ((LoadingPage)PageOnScreen).IsLoading = false;
                        }
                        if (response.Success == 1)
                        {

                            // The chat page gets "0", the agent name and an empty string, then the
                            // activity id from the response and the agent id from the link.
                            var page = new ChatPageWD("0",response.agente_name, "",response.id_attivita,idAgente);

                            if (!overrideRootPage)
                                ControllerPage.PushNewPage(page);
                            else
                                ControllerPage.PushNewRootPage(page);
                            
                        }
                        else
                        {
                            DisplayAlert(StringsN.Get("Error"), response.Error, StringsN.Get("Close"), AlertKind.Error);
                        }
                    }
                    catch
                    {
                    }
                };

                helper.OnError += (sender, e) =>
                {
                    DisplayUnknownError(e);
                };


                return;
            }


            values = Url.Split(new string[] {
                                     "/chat_login/" },
                                     StringSplitOptions.None);



            if (values.Length > 1)
            {

                string repositoryId = values[1].Replace("/", "");

                ChatHelper.LoadChatPage(Configs.CurrentActivity?.Sedi, repositoryId, true);

                return;
            }


            values = Url.ToLower().Split(new string[] {
                                    "/news/" },
                                    StringSplitOptions.None);



            if (values.Length > 1)
            {
                // The news id becomes dynamic page type "news_articolo", with both flags passed
                // through.
                string repositoryId = values[1].Replace("/", "");
                string idActivity = ExtractToken(values[0]);

                string newUrl = "/dynamicpage/news_articolo/" + repositoryId;

                HandleOpenUrl(newUrl, hideCarousel, overrideRootPage);

                return;
            }


            values = Url.ToLower().Split(new string[] {
                                    "/sondaggio/" },
                                    StringSplitOptions.None);



            if (values.Length > 1)
            {
                // The survey id is the remainder without slashes. The activity token comes from
                // ExtractToken applied to the text before the marker, and "/gallery/" and
                // "/video/" use the same pattern.
                string id = values[1].Replace("/", "");
                string idActivity = ExtractToken(values[0]);

                LoadSurvey(id, null, idActivity, overrideRootPage);

                return;
            }

            values = Url.ToLower().Split(new string[] {
                                    "/gallery/" },
                                    StringSplitOptions.None);



            if (values.Length > 1)
            {
                // The gallery is loaded with null as the second argument, as in the survey route.
                string id = values[1].Replace("/", "");
                string idActivity = ExtractToken(values[0]);

                LoadSingleGallery(id, null, idActivity, overrideRootPage);

                return;
            }

            values = Url.ToLower().Split(new string[] {
                                    "/video/" },
                                    StringSplitOptions.None);



            if (values.Length > 1)
            {
                // Videos follow the same id and token pattern as galleries.
                string id = values[1].Replace("/", "");
                string idActivity = ExtractToken(values[0]);

                LoadSingleVideoGallery(id, null, idActivity, overrideRootPage);

                return;
            }

            values = Url.ToLower().Split(new string[] {
                                    "/form/" },
                                    StringSplitOptions.None);



            if (values.Length > 1)
            {
                // Three or more segments, as in "5/contatto/info", fill the id, the element type
                // and the element category. With fewer segments, the whole remainder without
                // slashes becomes the id: "5/" gives "5", but "5/contatto" gives "5contatto".
                // LoadSingleForm receives an empty string rather than the activity token.
                string[] repositoryId_ = values[1].Split(new string[] {
                                  "/" },
                                  StringSplitOptions.None);

                string repositoryId;

                string elementType = "";
                string elementCategory = "";

                if (repositoryId_.Length > 2)
                {
                    repositoryId = repositoryId_[0].Replace("/", "");
                    elementType = repositoryId_[1].Replace("/", "");
                    elementCategory = repositoryId_[2].Replace("/", "");

                }
                else
                {
                    repositoryId = values[1].Replace("/", "");
                }


                string idActivity = ExtractToken(values[0]);

                LoadSingleForm(repositoryId, "", overrideRootPage, elementType, elementCategory);

                return;
            }

            values = Url.ToLower().Split(new string[] {
                                    "/pagina/" },
                                    StringSplitOptions.None);


            if (values.Length > 1)
            {
                // A generic error alert appears only when SearchAndPushPage returns false.
                string repositoryId = values[1].Replace("/", "");

                string idActivity = ExtractToken(values[0]);

                if (!SearchAndPushPage(repositoryId, overrideRootPage))
                {
                    DisplayAlert(Strings.Get("Ops") + "...", Strings.Get("ActionError") + "...", StringsN.Get("Close"), AlertKind.Error);
                }

                return;
            }

            values = Url.ToLower().Split(new string[] {
                                    "/video_category/" },
                                    StringSplitOptions.None);


            if (values.Length > 1)
            {
                // The category slug and activity token are passed on, with null as the second
                // argument.
                string categorySlug = values[1].Replace("/", "");

                string idActivity = ExtractToken(values[0]);

                LoadSingleVideoCategory(categorySlug, null, idActivity, overrideRootPage);

                return;
            }

            values = Url.ToLower().Split(new string[] {
                                    "/videolive/" },
                                    StringSplitOptions.None);



            if (values.Length > 1)
            {
                // Same id and token pattern as the other video routes.
                string selectedItem = values[1].Replace("/", "");
                string idActivity = ExtractToken(values[0]);

                LoadLiveVideo(selectedItem, null, idActivity, overrideRootPage);

                return;
            }


            values = Url.ToLower().Split(new string[] {
                                    "/videoclip/" },
                                    StringSplitOptions.None);



            if (values.Length > 1)
            {
                // Same pattern, calling LoadSingleVideo.
                string selectedItem = values[1].Replace("/", "");
                string idActivity = ExtractToken(values[0]);

                LoadSingleVideo(selectedItem, null, idActivity, overrideRootPage);

                return;
            }


            values = Url.ToLower().Split(new string[] {
                                    "/qr_code/" },
                                    StringSplitOptions.None);


            if (values.Length > 1)
            {
                // The token is the remainder without slashes.
                string tokenCode = values[1].Replace("/", "");
                GetQRCodeData(tokenCode);
                return;
            }


            values = Url.ToLower().Split(new string[] {
                                    "/phone/" },
                                    StringSplitOptions.None);


            if (values.Length > 1)
            {
                // Anything after the marker is ignored.
                HandlePhoneClicked();
                return;
            }


            values = Url.ToLower().Split(new string[] {
                                    "/checkinpage/" },
                                    StringSplitOptions.None);


            if (values.Length > 1)
            {
                // A new themed CheckinPage for "room" is built in each branch.
                if (!overrideRootPage)
                    ControllerPage.PushNewPage(new CheckinPage("room").GetThemedPage());
                else
                    ControllerPage.PushNewRootPage(new CheckinPage("room").GetThemedPage());
                return;
            }

            values = Url.ToLower().Split(new string[] {
                                  "/pref_consegna/" },
                                  StringSplitOptions.None);


            if (values.Length > 1)
            {
                // The product id is captured in an action passed to PreferencesConsegna; whether
                // and when that action runs is decided by that page. The modal open is awaited.
                string prodId = values[1].Replace("/", "");


                Action action = () =>
                {
                    AddToCart(prodId);
                };

                var nav = new NavigationPage(new PreferencesConsegna(true,false,action))
                {
                    BarBackgroundColor = Configs.MainColors[0],
                    BarTextColor = Configs.TextColors[0]
                };
                await ControllerPage.OpenModalPage(nav);

                return;
            }


            values = Url.ToLower().Split(new string[] {
                                    "/order/" },
                                    StringSplitOptions.None);


            if (values.Length > 1)
            {
                // "12/05/2024" gives product "12", month "05" and year "2024". "12/05" leaves year
                // null, and "12" leaves month and year null. "12/" gives two segments, so month
                // becomes "" rather than null. Segments are used as split, without slash
                // stripping.
                string prodId = "";
                string month = "";
                string year = "";
                string[] values3 = values[1].Split(new string[] {
                                  "/" },
                                  StringSplitOptions.None);
                if (values3.Length > 1)
                {
                    prodId = values3[0];
                    month = values3[1];
                    if (values3.Length > 2)
                    {
                        year = values3[2];
                    }
                    else
                    {
                        year = null;
                    }
                }
                else
                {
                    prodId = values[1].Replace("/", "");
                    month = null;
                    year = null;
                }

                AddToCart(prodId, month, year);
                return;
            }


            values = Url.ToLower().Split(new string[] {
                                    "/call_phone/" },
                                    StringSplitOptions.None);


            if (values.Length > 1)
            {
                string phone_number = "";
                string[] values3 = values[1].Split(new string[] {
                                  "/" },
                                  StringSplitOptions.None);

                // The number is the lower-cased remainder with slashes removed, so "0123456/"
                // dials "0123456". PhoneDialer.Open from Xamarin.Essentials opens the system
                // dialer with it.
                phone_number = values[1].Replace("/", "");

                PhoneDialer.Open(phone_number);

                return;
            }


            values = Url.ToLower().Split(new string[] {
                                    "/table_qr_code/" },
                                    StringSplitOptions.None);


            if (values.Length > 1)
            {
                string tableCode = values[1].Replace("/", "");

                HandleQrCodeScann();

                return;
            }


            values = Url.ToLower().Split(new string[] {
                                    "/tavolo/" },
                                    StringSplitOptions.None);


            if (values.Length > 1)
            {
                string tableCode = values[1].Replace("/", "");

                // The table code is the remainder without slashes.
                GetTable(tableCode);
                return;
            }
            values = Url.ToLower().Split(new string[] {
                                    "/new_demo/" },
                                    StringSplitOptions.None);



            if (values.Length > 1)
            {
                // Creating a demo is allowed only in a retailer app that is not itself a demo, and
                // only after the login check. Otherwise a fixed warning is shown.
                if (Configs.IsRetailer && !Configs.IsDemo)
                {
                    Helpers.GenericHelpers.CheckLogin(() =>
                    {

                        ControllerPage.PushNewPage(new DemoCode.CreateDemoPage());

                    });
                } else
                {
                    DisplayAlert("Attenzione", "Non ti è consentito eseguire questa operazione in quet'app...", "Chiudi");
                }
                return;
            }


            values = Url.ToLower().Split(new string[] {
                                    "/insert_demo_code/" },
                                    StringSplitOptions.None);



            if (values.Length > 1)
            {

                // Same retailer and non-demo gate as "/new_demo/", but without a login check.
                if (Configs.IsRetailer && !Configs.IsDemo)
                {
                    ControllerPage.PushNewPage(new DemoCode.DemoCodePage().GetThemedPage());
                }else
                {
                    DisplayAlert("Attenzione", "Non ti è consentito eseguire questa operazione in quet'app...", "Chiudi");
                }
                return;
            }

            values = Url.ToLower().Split(new string[] {
                                    "/project_code/" },
                                    StringSplitOptions.None);



            if (values.Length > 1)
            {
                // Only IsRetailer and a non-blank code are required here; IsDemo is not checked,
                // unlike the two routes above.
                string project_code = values[1].Replace("/", "");
                if (Configs.IsRetailer && !string.IsNullOrWhiteSpace(project_code))
                {
                    DemoCode.DemoCodePage.FetchDemo(project_code);
                }else
                {
                    DisplayAlert("Attenzione", "Non ti è consentito eseguire questa operazione in quet'app...", "Chiudi");
                }
                return;
            }

            values = Url.ToLower().Split(new string[] {
                                    "evento/" },
                                    StringSplitOptions.None);



            if (values.Length > 1)
            {
                // Only the first segment is the event id, so "7/dettagli" opens event "7". The
                // push is awaited, but the root replacement is not.
                string[] values5 = values[1].Split(new string[] {
                                  "/" },
                                  StringSplitOptions.None);

                string eventId = values5[0].Replace("/", "");

                var nav = new EventoPage(eventId);


                if (!overrideRootPage)
                    await ControllerPage.PushNewPage(nav);
                else
                    ControllerPage.PushNewRootPage(nav);
                return;
            }


            values = Url.ToLower().Split(new string[] {
                                    "/invite/" },
                                    StringSplitOptions.None);



            if (values.Length > 1)
            {
                // Only the first segment is passed as the invite type.
                string[] values4 = values[1].Split(new string[] {
                                  "/" },
                                  StringSplitOptions.None);
                string inviteType = values4[0].Replace("/", "");


                HandleInviteSelected(inviteType);

                return;
            }


            values = Url.ToLower().Split(new string[] {
                                    "/coupon/" },
                                    StringSplitOptions.None);



            if (values.Length > 1)
            {
                string[] values4 = values[1].Split(new string[] {
                                  "/" },
                                  StringSplitOptions.None);
                // "sconto10/codeagenteab12" gives coupon "sconto10" and second segment
                // "codeagenteab12". The Contains checks run in order, so "codeagente" wins over
                // the later markers. The marker is removed, leaving "ab12".
                string couponCode = values4[0].Replace("/", "");

                if (values4.Length > 1)
                {
                    string codeAgente = values4[1].Replace("/", "");

                    string code = "";

                    if (codeAgente.Contains("codeagente"))
                    {
                        code = codeAgente.Replace("codeagente", "");
                        if(!string.IsNullOrWhiteSpace(code) && !Configs.IsUserLogged)
                        {
                            // Codes are stored upper-cased because the link was lower-cased. A
                            // code is stored only while no user is logged in, and a segment that
                            // was only the marker stores nothing.
                            Configs.FromCodiceAgente = code.ToUpper();
                        }
                            
                    }
                    else if (codeAgente.Contains("w4cdg"))
                    {
                        code = codeAgente.Replace("w4cdg", "");
                        if (!string.IsNullOrWhiteSpace(code) && !Configs.IsUserLogged)
                        {
                            Configs.FromCodiceAgente = code.ToUpper();
                        }
                    }
                    else if (codeAgente.Contains("inviteagente"))
                    {
                        code = codeAgente.Replace("inviteagente", "");
                        if (!string.IsNullOrWhiteSpace(code) && !Configs.IsUserLogged)
                        {
                            Configs.FromCodiceAgente = code.ToUpper();
                            // An "inviteagente" code is stored in both agent fields.
                            Configs.FromInviteAgente = code.ToUpper();

                        }
                    }
                    else {
                        code = codeAgente;
                        if (!string.IsNullOrWhiteSpace(code) && !Configs.IsUserLogged)
                        {
                            // A second segment with no marker is stored whole as a friend code.
                            Configs.FromCodiceAmico = code.ToUpper();
                        }
                    }
                }
                
                // Any codes above are written to Configs before the login check runs, and the
                // coupon itself is handled only after it.
                GenericHelpers.CheckLogin(() =>
                {
                    HandleCouponSelected(couponCode);
                });
                return;
            }



            values = Url.ToLower().Split(new string[] {
                                    "/app/" },
                                    StringSplitOptions.None);



            if (values.Length > 1)
            {
                // "codeagenteab12" alone uses the whole remainder as codeAgente. "xyz/ag1" splits
                // into codeAgente "xyz" and CodiceAgente "ag1". For "abc/", codeAgente is "abc"
                // and CodiceAgente is "".
                string CodiceAgente = "";
                string codeAgente = values[1].Replace("/", "");
                string[] values3 = values[1].ToLower().Split(new string[] {
                                  "/" },
                                  StringSplitOptions.None);
                if(values3.Length > 1)
                {
                    codeAgente = values3[0];
                    CodiceAgente = values3[1];
                }

                string code = "";

                if (codeAgente.Contains("codeagente"))
                {
                    code = codeAgente.Replace("codeagente", "");
                    // Agent codes are used only when Configs.GestioneAgenti is on. The second
                    // argument to HadleCodiceAgente is true only for "inviteagente".
                    if (!string.IsNullOrWhiteSpace(code) && Configs.GestioneAgenti)
                    {
                        HadleCodiceAgente(code, false);
                    }
                    
                }
                else if (codeAgente.Contains("w4cdg"))
                {
                    code = codeAgente.Replace("w4cdg", "");
                    if (!string.IsNullOrWhiteSpace(code) && Configs.GestioneAgenti)
                    {
                        HadleCodiceAgente(code, false);
                    }
                }
                else if (codeAgente.Contains("inviteagente"))
                {
                    code = codeAgente.Replace("inviteagente", "");
                    if (!string.IsNullOrWhiteSpace(code) && Configs.GestioneAgenti)
                    {
                        HadleCodiceAgente(code, true);
                    }
                }
                else {
                    // The friend-code path skips the GestioneAgenti check and passes the second
                    // segment as CodiceAgente, or "" when there is none.
                    code = codeAgente;
                    if (!string.IsNullOrWhiteSpace(code))
                    {
                        HadleCodiceAmico(code, CodiceAgente);
                    }
                }
                return;
            }



            values = Url.ToLower().Split(new string[] {
                                    "/project/" },
                                    StringSplitOptions.None);



            if (values.Length > 1)
            {
                string project_id = values[1].Replace("/", "");

                // The project opens only with a non-blank id and loaded user data that has
                // vis_progetti set. Otherwise the route does nothing.
                if (!string.IsNullOrWhiteSpace(project_id) && Configs.UserData != null && Configs.UserData.vis_progetti)
                {

                    var page = new ProjectsFolderPage(project_id);

                    if (!overrideRootPage)
                        await ControllerPage.PushNewPage(page);
                    else
                        ControllerPage.PushNewRootPage(page);
                }
                return;
            }



            values = Url.ToLower().Split(new string[] {
                                    "/project_messages/" },
                                    StringSplitOptions.None);



            if (values.Length > 1)
            {
                string project_id = values[1].Replace("/", "");

                // With an id, the project chat is always pushed, and overrideRootPage is not
                // consulted. Without one, the project chat list opens and does follow the flag.
                if (!string.IsNullOrWhiteSpace(project_id))
                {

                    var page = new Documents.Chat.ProjectChatPage(project_id);

                    await ControllerPage.PushNewPage(page);
                } else
                {

                    var page = new ProjectsChatList();

                    if (!overrideRootPage)
                        await ControllerPage.PushNewPage(page);
                    else
                        ControllerPage.PushNewRootPage(page);
                }
            }

            values = Url.ToLower().Split(new string[] {
                                    "/tessera_punti/" },
                                    StringSplitOptions.None);

            if (values.Length > 1)
            {

                // With an active card, the account page opens on its PointCard tab as a new root
                // after the login check, whatever overrideRootPage says. Without an active card,
                // navigation returns to the root page.
                if (Configs.HasTesseraAttiva)
                {
                    Helpers.GenericHelpers.CheckLogin(() => {

                        var page = new AccountDetailPage(true, FirstTheme.User.TabSelected.PointCard).GetThemedPage();

                        ControllerPage.PushNewRootPage(page);
                    });
                }
                else
                {
                    ControllerPage.ReturnToRootPage();
                }

            }

            values = Url.ToLower().Split(new string[] {
                                    "/booking/" },
                                    StringSplitOptions.None);



            if (values.Length > 1)
            {
                string order_id = values[1].Replace("/", "");


                    // With an order id, OpenOrderModal gets two nulls and the id after the login
                    // check. An empty id opens a new themed order page instead.
                    if(!string.IsNullOrWhiteSpace(order_id))
                {


                    Helpers.GenericHelpers.CheckLogin(() =>
                    {
                        ControllerPage.OpenOrderModal(null, null, order_id);

                    });
                } else
                {
                    var page = new Product.NewOrderPage(false,false,null).GetThemedPage();


                    if (!overrideRootPage)
                        await ControllerPage.PushNewPage(page);
                    else
                        ControllerPage.PushNewRootPage(page);
                }


            }

            values = Url.ToLower().Split(new string[] {
                                    "/comunicazioni/" },
                                    StringSplitOptions.None);


            if (values.Length > 1)
            {
                string idNotification = values[1].Replace("/", "");
                // The communication loads only for a non-blank id.
                if (!string.IsNullOrWhiteSpace(idNotification))
                {
                    LoadSingleCommunication(idNotification);
                }

            }
        }
    }
}
