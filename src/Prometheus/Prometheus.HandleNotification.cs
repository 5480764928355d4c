/*
 * Routes an incoming push payload, a string-to-string dictionary keyed by "type", to the action
 * for that type. The action may refresh the page on screen, open a target page or URL, show an
 * alert, or start a video call. HandleNotification first filters the payload (null, missing type,
 * hidden notifications, a live admin call), then marks CurrentApplicationStatus as ProcessingPush
 * and switches on the type. Most cases split on AppStatusWhenPush: when it is Launching or Closed
 * the target is opened straight away; otherwise the current page is reloaded in place or an
 * expandable alert is shown over it. State is shared through instance fields such as PageOnScreen,
 * the call flags and the chat and queue ids, and UI work that is not awaited is queued with
 * Device.BeginInvokeOnMainThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prometheus;

public partial class Prometheus
{
    /// <summary>
    /// Many branches read keys with the dictionary indexer, so a key that a branch needs but the
    /// payload lacks raises KeyNotFoundException from that point. Branches that guard with
    /// ContainsKey fall back to defaults or return instead. The caller's dictionary is changed in
    /// place by the codice_invio insert and is also kept in this.UserInfo.
    /// </summary>
    public async Task HandleNotification(Dictionary<String, String> UserInfo)
    {
        // A null payload has nothing to route, so both status fields go back to Active and the
        // method ends; SkipMissingFields and the stored UserInfo keep their previous values.
        if (UserInfo == null)
        {
            CurrentApplicationStatus = AppStatus.Active;
            AppStatusWhenPush = AppStatus.Active;
            return;
        }
        // Without a "type" key the switch has no case to pick, so the payload is treated like a
        // null one: both statuses reset to Active and the method ends.
        if (!UserInfo.ContainsKey("type"))
        {
            CurrentApplicationStatus = AppStatus.Active;
            AppStatusWhenPush = AppStatus.Active;
            return;
        }
        // Set for any payload that has a type, before the HideNotifications filter, so it is true
        // even for pushes that are dropped next.
        SkipMissingFields = true;

        // Inserting a null value lets later branches index "codice_invio" without a
        // KeyNotFoundException, which push_sondaggio relies on. Because the key now exists,
        // ContainsKey checks below are true even when the push had no code, so those branches get
        // null instead of their own default. A route such as "/dynamicpage/prodotto/" + "42" + "/"
        // + null then becomes "/dynamicpage/prodotto/42/". The insert changes the caller's
        // dictionary.
        if (!UserInfo.ContainsKey("codice_invio"))
        {
            UserInfo.Add("codice_invio", null);
        }
        String type = UserInfo["type"];
        // While HideNotifications is true only "new_call" and "tuo_turno" get past this point. Any
        // other type returns with the status fields left as they were, because ProcessingPush is
        // not set until further down.
        if (HideNotifications && (type != "new_call" && type != "tuo_turno"))
            return;

        // The page on screen is captured once, before the switch, and the cases compare against or
        // navigate from this snapshot. Lambdas queued to the main thread read the PageOnScreen
        // field later, so a newer push that overwrites it also changes what those lambdas see.
        PageOnScreen = GetPageOnScreen();
        // Copies the parameter into the field of the same name so other members can read the
        // payload after this method returns; the code below keeps using the parameter.
        this.UserInfo = UserInfo;

        // During an admin video call every push but "new_call" is dropped, and the status is not
        // set to ProcessingPush. The "new_call" branch below closes the live admin call and opens
        // the new one.
        if (type != "new_call" && AgoraConsts.VideoCallType == Videocall.VideoCallType.Admin && AgoraConsts.VideoCallInProgress)
        {
            return;
        }

        // Marks that a push is being handled. Branches that finish their work reset both
        // CurrentApplicationStatus and AppStatusWhenPush to Active. A branch that returns or
        // breaks without doing so leaves ProcessingPush in place.
        CurrentApplicationStatus = AppStatus.ProcessingPush;

        // Declared outside the switch because all switch sections share one scope; only the
        // "in_gestione" case assigns them.
        String title_gestione, message_gestione;
        switch (type)
        {
            // The title and message keys carry the configured language code, e.g. with
            // LanguageCode "en" the case reads "title_en" and "message_en". The message and the
            // queue id are read only when the title key exists, and then with the indexer, so a
            // payload with a title but without "id_coda_gestione" throws here.
            case "in_gestione":
                title_gestione = "";
                message_gestione = "";
                var id_coda_gestione = "";
                if (UserInfo.ContainsKey("title_" + Valsaria.Configs.LanguageCode))
                {
                    title_gestione = UserInfo["title_" + Valsaria.Configs.LanguageCode];
                    message_gestione = UserInfo["message_" + Valsaria.Configs.LanguageCode];
                    id_coda_gestione = UserInfo["id_coda_gestione"];
                }

                // Acts only when the pushed queue id and the stored idCoda are both non-empty and
                // equal, e.g. "12" and "12". A payload without the localized title leaves the id
                // empty, so the case only breaks.
                if ((!String.IsNullOrEmpty(id_coda_gestione)) && (!String.IsNullOrEmpty(idCoda)) && id_coda_gestione == idCoda)
                {
                    // Cleared before the UI work is queued, so it is already false when the
                    // main-thread callback runs.
                    PresentedPopupCoda = false;
                    // When the app was launching or closed at push time, the text is shown as a
                    // plain alert. Otherwise HandleOkPressed is started on the main thread and its
                    // task is discarded, so this method neither waits for it nor observes its
                    // exceptions.
                    if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert(title_gestione, message_gestione, Valsaria.Resources.Strings.Get("OK"), "");
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _ = HandleOkPressed();
                        });
                    }
                }
                break;
            // Same pattern as "in_gestione" with the id read from "id_coda_goodbye", but the
            // foreground path runs HandleCancelPressed instead of HandleOkPressed.
            case "goodbye_coda":
                var title_goodbye = "";
                var message_goodbye = "";
                var id_coda_goodbye = "";
                if (UserInfo.ContainsKey("title_" + Valsaria.Configs.LanguageCode))
                {
                    title_goodbye = UserInfo["title_" + Valsaria.Configs.LanguageCode];
                    message_goodbye = UserInfo["message_" + Valsaria.Configs.LanguageCode];
                    id_coda_goodbye = UserInfo["id_coda_goodbye"];
                }
                if ((!String.IsNullOrEmpty(id_coda_goodbye)) && (!String.IsNullOrEmpty(idCoda)) && id_coda_goodbye == idCoda)
                {
                    PresentedPopupCoda = false;
                    if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert(title_goodbye, message_goodbye, Valsaria.Resources.Strings.Get("OK"), "");
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _ = HandleCancelPressed();
                        });
                    }
                }
                break;
            // The queue id comes from "id_coda_next". The two navigation branches below need both
            // ids to be non-empty, but not equal; equality with idCoda is checked only before
            // TuoTurno. Example: id_coda_next "7" and idCoda "3" still refresh an open
            // CodaCassaPage but do not show the turn popup.
            case "tuo_turno":
                var title_tuo_turno = "";
                var message_tuo_turno = "";
                var id_coda_tuo_turno = "";
                if (UserInfo.ContainsKey("title_" + Valsaria.Configs.LanguageCode))
                {
                    title_tuo_turno = UserInfo["title_" + Valsaria.Configs.LanguageCode];
                    message_tuo_turno = UserInfo["message_" + Valsaria.Configs.LanguageCode];
                    id_coda_tuo_turno = UserInfo["id_coda_next"];
                }
                if ((!String.IsNullOrEmpty(id_coda_tuo_turno)) && (!String.IsNullOrEmpty(idCoda)))
                {
                    // At launch or from closed state the queue page is pushed onto the captured
                    // page's navigation stack, and the push is awaited before the statuses reset.
                    if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                    {
                        var pageCassa = new CodaCasse.CodaCassaPage(false);
                        await PageOnScreen.Navigation.PushAsync(pageCassa);
                        CurrentApplicationStatus = AppStatus.Active;
                        AppStatusWhenPush = AppStatus.Active;
                        return;
                    }
                    // A queue page already on screen is refreshed in place with the argument
                    // "true" (refresh_coda passes "false"), and the turn popup is skipped.
                    if (PageOnScreen != null && PageOnScreen is CodaCasse.CodaCassaPage)
                    {
                        ((CodaCasse.CodaCassaPage)PageOnScreen).RefreshBackground("true");
                        CurrentApplicationStatus = AppStatus.Active;
                        AppStatusWhenPush = AppStatus.Active;
                        return;
                    }
                    if (id_coda_tuo_turno == idCoda)
                    {
                        // Reached only in the foreground with a page other than CodaCassaPage on
                        // screen. The shared turnoTxtPopup field is passed in, and the status
                        // fields are left as they are.
                        TuoTurno(turnoTxtPopup, title_tuo_turno, message_tuo_turno, true);
                    }
                }
                break;
            // During launch or closed state nothing is refreshed, and the method returns with the
            // status still ProcessingPush. In the foreground the admin cash page is tested before
            // the customer queue page; if neither is on screen the case just breaks.
            case "refresh_coda":
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    return;
                }
             
                if (PageOnScreen != null && PageOnScreen is Admin.CodaCasse.CassaPage)
                {
                    ((Admin.CodaCasse.CassaPage)PageOnScreen).RefreshBackground();
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                if (PageOnScreen != null && PageOnScreen is CodaCasse.CodaCassaPage)
                {
                    ((CodaCasse.CodaCassaPage)PageOnScreen).RefreshBackground("false");
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                break;
            // Parses the count with Int32.Parse, e.g. "3" sets the cart badge through
            // UpdateBadge(true, 3). A non-numeric, null or out-of-range value throws
            // FormatException, ArgumentNullException or OverflowException out of this method. A
            // missing key returns before parsing.
            case "set_badge_cart":
                String numero_prodotti = null;
                if (!UserInfo.ContainsKey("numero_prodotti"))
                {
                    return;
                }
                numero_prodotti = UserInfo["numero_prodotti"];
                global::Prometheus.Core.Utils.NotificationManager.UpdateBadge(true, Int32.Parse(numero_prodotti));
                break;
            // booking_id is required; the title and message use the fixed Italian keys with "" as
            // fallback. The alert is awaited in place, so the method stays suspended until the
            // user answers. The first button calls QuatarelJoin with the booking id; the other
            // marks the push read through SetPushLetta.
            case "cohost_request":
                String id_prenotazioni_prodotti_request = null;
                String title_request = "";
                String message_request = "";
                if(!UserInfo.ContainsKey("booking_id"))
                {
                    return;
                }
                id_prenotazioni_prodotti_request = UserInfo["booking_id"];
                if (UserInfo.ContainsKey("title_it"))
                {
                    title_request = UserInfo["title_it"];
                }
                if (UserInfo.ContainsKey("message_it"))
                {
                    message_request = UserInfo["message_it"];
                }

                var joinResult_request = await DisplayAlert(title_request, message_request, "Aderisci", "Chiudi");
                if (joinResult_request)
                {
                    QuatarelJoin(id_prenotazioni_prodotti_request);
                }
				else
				{
                    SetPushLetta(id_prenotazioni_prodotti_request, "cohost_request");
				}
				break;
            case "community_post":
                
                // The language code is read once and used for both keys. Without a localized title
                // the case returns; with one, the message key is read with the indexer and must
                // exist. A new CommunityPostPage is set as root only when the user picks the first
                // button.
                var languageCode = Valsaria.Configs.LanguageCode;
                if (UserInfo.ContainsKey("post_id"))
                {
                    var post_id = UserInfo["post_id"];
                }
                if (!UserInfo.ContainsKey("title_" + languageCode))
                {
                    return;
                }
                String title_community = UserInfo["title_" + languageCode];
                String message_community = UserInfo["message_" + languageCode];
                var joinResult_community = await DisplayAlert(title_community, message_community, Valsaria.Resources.Strings.Get("Open"), Valsaria.Resources.Strings.Get("Close"));
                if (!joinResult_community)
                {
                    return;
                }

                var communityPostPage = new FirstTheme.Community.CommunityPostPage();
                Navigation.ControllerPage.SetRootPage(communityPostPage);
                break;
            // SetPushLetta runs before the alert is shown, so the push is marked with
            // "cohost_accepted" whichever button the user picks. Accepting then replaces the root
            // page with the themed NewCandidaturePage.
            case "cohost_accepted":
                String id_prenotazioni_prodotti_accepted = null;
                String title_accepted = "";
                String message_accepted = "";
                if (!UserInfo.ContainsKey("booking_id"))
                {
                    return;
                }
                id_prenotazioni_prodotti_accepted = UserInfo["booking_id"];
                if (UserInfo.ContainsKey("title_it"))
                {
                    title_accepted = UserInfo["title_it"];
                }
                if (UserInfo.ContainsKey("message_it"))
                {
                    message_accepted = UserInfo["message_it"];
                }
                SetPushLetta(id_prenotazioni_prodotti_accepted, "cohost_accepted");
                var joinResult_accepted = await DisplayAlert(title_accepted, message_accepted, "Vai alle tue candidature", "Chiudi");
                if (joinResult_accepted)
                {
                    var candidaturaPage = new Product.NewCandidaturePage(null).GetThemedPage();
                    Navigation.ControllerPage.SetRootPage(candidaturaPage);
                }
                break;
            case "on_air":
                // Only raises Core.Configs.IsBlinking; no page or status field is touched.
                Core.Configs.IsBlinking = true;
                break;
            case "new_call":
                // The badge is cleared first. Then call_id is required, and CheckCallinProgress is
                // awaited to learn whether the call is still open; a missing id or a closed call
                // returns here. mode is optional: only the value "start" opens the admin call
                // page, and any other value, null included, opens the user call page.
                Core.Utils.NotificationManager.UpdateBadge(false, 0);
                String id_call = null;
                String mode = null;
                if (UserInfo.ContainsKey("call_id"))
                {
                    id_call = UserInfo["call_id"];
                }
                if (UserInfo.ContainsKey("mode"))
                {
                    mode = UserInfo["mode"];
                }
                if (id_call == null)
                    return;

                var isCallAvailable = await CheckCallinProgress(id_call);
                if (!isCallAvailable)
                    return;

                // De-duplicates across pushes: a repeat of the last seen call id is flagged as
                // already presented, while a new id is recorded and clears the flag. Example: two
                // foreground pushes for call "55". The first stores "55" and shows the popup; the
                // second finds last_call_id equal, sets the flag, and the foreground guard below
                // returns.
                if (last_call_id == id_call)
                {
                    isPresentedIncomingCall = true;
                }
                else
                {
                    last_call_id = id_call;
                    isPresentedIncomingCall = false;
                }

                // An incoming-call popup that is still open also counts as presented, whatever the
                // call id.
                if (callTxtPopup != null && callTxtPopup.Opened)
                {
                    isPresentedIncomingCall = true;
                }
                // Launch or closed path. It tests only inCall and isVideoCallPageOpening, not
                // isPresentedIncomingCall, so a call already marked as presented can still be
                // shown here.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    if (inCall)
                    {
                        return;
                    }
                    if (isVideoCallPageOpening)
                    {
                        return;
                    }

                    // The call state is checked a second time right before the popup, and here a
                    // closed call produces an alert instead of a silent return.
                    var checkInProgress = await CheckCallinProgress(id_call);
                    if (!checkInProgress)
                    {
                        await DisplayAlert("Chiamata Terminata", "L'utente non è più in chiamata", "Chiudi");
                        return;
                    }

                    // Set before the popup is awaited, so pushes handled while the popup is open
                    // see the call as presented.
                    isPresentedIncomingCall = true;
                    // The popup text uses the fixed Italian keys read with the indexer, so both
                    // keys must be present in the payload.
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];

                    // The popup is stored in callTxtPopup before it is shown, so the Opened check
                    // above can find it on the next push; the awaited result decides between
                    // joining and rejecting.
                    callTxtPopup = new Popups.AcceptCancelTextPopup(title, message, Valsaria.Resources.Strings.Get("Open"), "Rifiuta", null);
                    var result = await DisplayTxtAlert(callTxtPopup, title, message, Valsaria.Resources.Strings.Get("Open"), "Rifiuta");
                    if (result)
                    {
                        // The popup is marked closed and the opening flag is checked again, since
                        // another push may have started opening a call page while this one waited
                        // on the user.
                        callTxtPopup.Opened = false;
                        if (isVideoCallPageOpening)
                        {
                            return;
                        }
                        // All three flags are set before the page helper is called, so pushes
                        // arriving during the open are stopped by the inCall and
                        // isVideoCallPageOpening guards.
                        inCall = true;
                        isPresentedIncomingCall = false;
                        
                        isVideoCallPageOpening = true;
                        if (mode == "start")
                        {
                            // Both callbacks handed to the helper clear the same three flags, so
                            // whichever one the helper invokes, the next new_call push is not
                            // blocked. The false argument sits where the foreground path passes
                            // open_live.
                            Videocall.Utils.VideocallHelper.OpenAdminCallPage(id_call, false, () =>
                            {
                                inCall = false;
                                isPresentedIncomingCall = false;
                                isVideoCallPageOpening = false;
                            }, () =>
                            {
                                inCall = false;
                                isPresentedIncomingCall = false;
                                isVideoCallPageOpening = false;
                            });
                        }
                        else
                        {
                            Videocall.Utils.VideocallHelper.OpenUserCallPage(id_call, false, () =>
                            {
                                inCall = false;
                                isPresentedIncomingCall = false;
                                isVideoCallPageOpening = false;
                            }, () =>
                            {
                                inCall = false;
                                isPresentedIncomingCall = false;
                                isVideoCallPageOpening = false;
                            });
                        }
                    }
                    else
                    {
                        // Rejection: the popup and presented flag are cleared, and a GET with
                        // action "call_busy" and the call id is sent to api_videocall_utils.php.
                        // The request is not awaited, and the status fields reset right after it
                        // starts.
                        callTxtPopup.Opened = false;
                        isPresentedIncomingCall = false;
                        var httpCallBusy = new Core.Utils.HttpHelper();
                        var getParamsCallBusy = new Dictionary<string, string>() { { "action", "call_busy" }, { "call_id", id_call } };
                        httpCallBusy.Get<Core.HttpResponses.CallHttpResponse>("api_videocall_utils.php", getParamsCallBusy);
                        httpCallBusy.OnResult += (s, e) =>
                        {
                        };
                        httpCallBusy.OnError += (s, e) =>
                        {
                        };
                        CurrentApplicationStatus = AppStatus.Active;
                        AppStatusWhenPush = AppStatus.Active;
                    }
                }
                else
                {
                    // Foreground path: a call already presented (same id or an open popup) or a
                    // call in progress stops here.
                    if (isPresentedIncomingCall || inCall)
                    {
                        return;
                    }

                    var checkInProgress = await CheckCallinProgress(id_call);
                    if (!checkInProgress)
                    {
                        await DisplayAlert("Chiamata Terminata", "L'utente non è più in chiamata", "Chiudi");
                        return;
                    }

                    isPresentedIncomingCall = true;
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];

                    callTxtPopup = new Popups.AcceptCancelTextPopup(title, message, Valsaria.Resources.Strings.Get("Open"), "Rifiuta", null);
                    var result = await DisplayTxtAlert(callTxtPopup, title, message, Valsaria.Resources.Strings.Get("Open"), "Rifiuta");
                    if (result)
                    {
                        callTxtPopup.Opened = false;
                        // The isVideoCallPageOpening guard is skipped while an admin video call is
                        // live, so a new call can take over from it. In any other state, a call
                        // page that is already opening stops this one.
                        if (AgoraConsts.VideoCallType != Videocall.VideoCallType.Admin || !AgoraConsts.VideoCallInProgress)
                        {
                            if (isVideoCallPageOpening)
                            {
                                return;
                            }
                        }
                        inCall = true;
                        isPresentedIncomingCall = false;
                        isVideoCallPageOpening = true;
                        // With mode "start" and a live admin call, the current call UI is torn
                        // down first: CloseAgora is raised, the custom controller page is reset
                        // and the modal page is closed and awaited. Only then is OpenAdminCallPage
                        // called, with open_live true; otherwise open_live stays false.
                        if (mode == "start")
                        {
                            bool open_live = false;
                            if (AgoraConsts.VideoCallType == Videocall.VideoCallType.Admin && AgoraConsts.VideoCallInProgress)
                            {
                                open_live = true;
                                CloseAgora = true;
                                Navigation.ControllerPage.ResetCustomControllerPage();
                                await Navigation.ControllerPage.CloseModalPage();
                            }
                            Videocall.Utils.VideocallHelper.OpenAdminCallPage(id_call, open_live, () =>
                            {
                                inCall = false;
                                isPresentedIncomingCall = false;
                                isVideoCallPageOpening = false;
                            }, () =>
                            {
                                inCall = false;
                                isPresentedIncomingCall = false;
                                isVideoCallPageOpening = false;
                            });
                        }
                        else
                        {
                            // Same flag-clearing callbacks as the admin branch, so the user call
                            // page also leaves the next push unblocked when it ends.
                            Videocall.Utils.VideocallHelper.OpenUserCallPage(id_call, false, () =>
                            {
                                inCall = false;
                                isPresentedIncomingCall = false;
                                isVideoCallPageOpening = false;
                            }, () =>
                            {
                                inCall = false;
                                isPresentedIncomingCall = false;
                                isVideoCallPageOpening = false;
                            });
                        }
                    }
                    else
                    {
                        // Same rejection handling as the launch path: call_busy is requested for
                        // the id, and the statuses reset without waiting for the reply.
                        callTxtPopup.Opened = false;
                        isPresentedIncomingCall = false;
                        var httpCallBusy = new Core.Utils.HttpHelper();
                        var getParamsCallBusy = new Dictionary<string, string>() { { "action", "call_busy" }, { "call_id", id_call } };
                        httpCallBusy.Get<Core.HttpResponses.CallHttpResponse>("api_videocall_utils.php", getParamsCallBusy);
                        httpCallBusy.OnResult += (s, e) =>
                        {
                        };
                        httpCallBusy.OnError += (s, e) =>
                        {
                        };
                        CurrentApplicationStatus = AppStatus.Active;
                        AppStatusWhenPush = AppStatus.Active;
                    }
                }
                break;
            case "end_call":
                // The five values are copied into instance fields before immediateEndCall is
                // queued, because it is passed as a parameterless delegate and receives nothing
                // else. All five keys are read with the indexer, so each must be present.
                title2 = UserInfo["title_it"];
                message2 = UserInfo["message_it"];
                id_utente = UserInfo["id_utente"];
                device = UserInfo["device"];
                call_id_cancel = UserInfo["call_id"];
                Device.BeginInvokeOnMainThread(immediateEndCall);
                break;
            case "menu_changed":
                // The status fields are reset before Core.Configs.Initialize runs, so they are
                // already Active even if that call throws.
                CurrentApplicationStatus = AppStatus.Active;
                AppStatusWhenPush = AppStatus.Active;
                Core.Configs.Initialize();
                break;
            case "messages_read":
                // ReadMessages runs only with a non-blank id list; the statuses reset either way.
                if (UserInfo.ContainsKey("messages_ids") && !String.IsNullOrWhiteSpace(UserInfo["messages_ids"]))
                {
                    ReadMessages(UserInfo["messages_ids"]);
                }
                CurrentApplicationStatus = AppStatus.Active;
                AppStatusWhenPush = AppStatus.Active;
                break;
            case "simple_alert":
                // The message is looked up inside the queued lambda from the captured parameter,
                // so a missing "message" key fails on the main thread rather than in this method.
                // The alert has no title.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.ControllerPage.DisplayAlert(null, UserInfo["message"], "Chiudi");
                });
                break;
            case "go_to_lottery":
                // Core.Configs.Initialize and RefreshMenu run before branching, on both paths. At
                // launch the fixed route "/lottery/" is opened through HandleOpenUrl; in the
                // foreground an expandable alert is shown and its result is not used here.
                Core.Utils.NotificationManager.UpdateBadge(false, 0);
                Core.Configs.Initialize();
                RefreshMenu();
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    var url_tavolo = "/lottery/";
                    HandleOpenUrl(url_tavolo);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                else
                {
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai alle Lotterie", "Chiudi");
                    });
                }
                break;
            case "go_to_instant_win":
                // At launch id_instant_win is required. A payload without it returns before any
                // navigation and without resetting the status; with it, an InstantWinPage for that
                // id is pushed as a new root. The foreground path does not read the id.
                global::Prometheus.Core.Utils.NotificationManager.UpdateBadge(false, 0);
                global::Prometheus.Core.Configs.Initialize();
                RefreshMenu();
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    String id_instant_win = null;
                    if (!UserInfo.ContainsKey("id_instant_win"))
                        return;
                    id_instant_win = UserInfo["id_instant_win"];
                    var wheelPage = new global::Prometheus.UI.InstantWin.InstantWinPage(id_instant_win);
                    global::Prometheus.Navigation.ControllerPage.PushNewRootPage(wheelPage);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                else
                {
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai alle Ruote", "Chiudi");
                    });
                }
                break;
            case "new_message":
                // chat_id is optional and stays null without an "id" key. At launch a ChatPage is
                // pushed with "0", the required "nome_sede" value and the chat id.
                String chat_id = null;
                if (UserInfo.ContainsKey("id"))
                {
                    chat_id = UserInfo["id"];
                }
                Core.Utils.NotificationManager.UpdateBadge(false, 0);
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    var chatPage0 = new Messages.ChatPage("0", UserInfo["nome_sede"], "", chat_id);
                    var themedPage0 = chatPage0.GetThemedPage();
                    await PageOnScreen.Navigation.PushAsync(themedPage0);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                var childMessage = true;
                if (String.IsNullOrWhiteSpace(chat_id))
                {
                    childMessage = true;
                }
                // In the foreground, an open page implementing Core.Entities.IChatPage only
                // reloads its messages, with no popup.
                if (PageOnScreen != null && PageOnScreen is Core.Entities.IChatPage)
                {
                    ((Core.Entities.IChatPage)PageOnScreen).LoadMessages();
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                // A MessagesPage is built only to compare its themed page type with the page on
                // screen. On a match that page is refreshed and the statuses reset, but there is
                // no return, so the notification popup below is queued as well.
                var messagesPage = new global::Prometheus.Messages.MessagesPage().GetThemedPage();
                if (PageOnScreen != null && PageOnScreen.GetType() == messagesPage.GetType())
                {
                    ((Valsaria.UI.Pages.IRefreshablePage)PageOnScreen).Refresh();
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    _ = ShowNotificationMessage();
                });
                break;
            case "new_message_community":
                global::Prometheus.Core.Utils.NotificationManager.UpdateBadge(false, 0);
                // Needs id_chat, titolo_chat, title_it and message_it; without any of them the
                // statuses reset and the method ends. The chat id and title go into fields, where
                // the launch branch and the queued ShowNotificationMessageCommunity can reach
                // them.
                if (!UserInfo.ContainsKey("id_chat") || !UserInfo.ContainsKey("titolo_chat") || !UserInfo.ContainsKey("title_it") || !UserInfo.ContainsKey("message_it"))
                {
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                idChatCommunity = UserInfo["id_chat"];
                var idApp = global::Prometheus.Core.Configs.CurrentAppId;
                nomeVisualizzatoCommunity = UserInfo["titolo_chat"];
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    await PageOnScreen.Navigation.PushAsync(new global::Prometheus.Admin.Chat.BraviroChatWD.BraviroChatPageWD("api_chat_community_clienti.php", idChatCommunity, nomeVisualizzatoCommunity, "0"));
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                // An admin chat page is reloaded in place only when its IdChat matches and its
                // IdAttivita equals the current app id; any other page gets the popup.
                if (PageOnScreen != null && PageOnScreen is Admin.Chat.IChatPage && ((Admin.Chat.IChatPage)PageOnScreen).IdChat == idChatCommunity && ((Admin.Chat.IChatPage)PageOnScreen).IdAttivita == idApp)
                {
                    ((Admin.Chat.IChatPage)PageOnScreen).LoadMessages();
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    _ = ShowNotificationMessageCommunity();
                });
                break;
            case "new_message_iscritto":
                global::Prometheus.Core.Utils.NotificationManager.UpdateBadge(false, 0);
                // Needs id_attivita, title_it and message_it, plus at least one of id_cliente or
                // sessione_cliente. The subscriber id defaults to "0" and the session to "", so a
                // payload with only a session keeps "0" as the id. senderName is taken from
                // title_it.
                if (!UserInfo.ContainsKey("id_attivita") || !UserInfo.ContainsKey("title_it") || !UserInfo.ContainsKey("message_it") || (!UserInfo.ContainsKey("id_cliente") && !UserInfo.ContainsKey("sessione_cliente")))
                {
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                idAttivita = UserInfo["id_attivita"];
                senderName = UserInfo["title_it"];
                idIscritto = "0";
                sessioneIscritto = "";
                if (UserInfo.ContainsKey("id_cliente"))
                {
                    idIscritto = UserInfo["id_cliente"];
                }
                if (UserInfo.ContainsKey("sessione_cliente"))
                {
                    sessioneIscritto = UserInfo["sessione_cliente"];
                }
                this.assegnabile = new List<Admin.Chat.Utente>();
                // At launch the admin panel has to open first. If OpenAdminPanel reports false,
                // the statuses reset and nothing is pushed; otherwise the admin chat page for the
                // subscriber is pushed with the empty assegnabile list.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    var adminOpened = await OpenAdminPanel();
                    if (!adminOpened)
                    {
                        CurrentApplicationStatus = AppStatus.Active;
                        AppStatusWhenPush = AppStatus.Active;
                        return;
                    }
                    await PageOnScreen.Navigation.PushAsync(new global::Prometheus.Admin.Chat.BraviroChatWD.BraviroChatPageWD(idAttivita, senderName, idIscritto, sessioneIscritto, assegnabile));
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                // Reload in place needs the same subscriber id and activity, plus one of: both
                // sessions blank, equal sessions, or a subscriber id other than "0". Example: no
                // id_cliente and sessione_cliente "abc" give id "0". A page with id "0", the same
                // activity and session "abc" reloads, while one with session "xyz" falls through
                // to the popup. With id_cliente "17" the session is not compared.
                if (PageOnScreen != null && PageOnScreen is Admin.Chat.IChatPage && (((Admin.Chat.IChatPage)PageOnScreen).IdIscritto == idIscritto && ((Admin.Chat.IChatPage)PageOnScreen).IdAttivita == idAttivita) &&
                    ((String.IsNullOrWhiteSpace(((Admin.Chat.IChatPage)PageOnScreen).SessioneIscritto) && String.IsNullOrWhiteSpace(sessioneIscritto)) || (((Admin.Chat.IChatPage)PageOnScreen).SessioneIscritto == sessioneIscritto || idIscritto != "0")))
                {
                    ((Admin.Chat.IChatPage)PageOnScreen).LoadMessages();
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    _ = ShowNotificationMessageAdmin();
                });
                break;
            case "new_message_azienda":
                global::Prometheus.Core.Utils.NotificationManager.UpdateBadge(false, 0);
                // All five keys are required. The chat id, activity id and title are kept in
                // fields, and the users list is reset to empty before the page or popup uses it.
                if (!UserInfo.ContainsKey("id_chat") || !UserInfo.ContainsKey("id_attivita") || !UserInfo.ContainsKey("titolo_chat") || !UserInfo.ContainsKey("title_it") || !UserInfo.ContainsKey("message_it"))
                {
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                idChat = UserInfo["id_chat"];
                idAttivitaChat = UserInfo["id_attivita"];
                nomeVisualizzato = UserInfo["titolo_chat"];
                this.users = new List<Admin.Chat.Utente>();
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    var adminOpened = await OpenAdminPanel();
                    if (!adminOpened)
                    {
                        CurrentApplicationStatus = AppStatus.Active;
                        AppStatusWhenPush = AppStatus.Active;
                        return;
                    }
                    await PageOnScreen.Navigation.PushAsync(new global::Prometheus.Admin.Chat.BraviroChatWD.BraviroChatPageWD("api_azienda_chat_admin.php", idChat, idAttivitaChat, nomeVisualizzato, "0", "", this.users));
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                // Reload in place happens only when the admin chat page shows both the same chat
                // id and the same activity id as the payload.
                if (PageOnScreen != null && PageOnScreen is Admin.Chat.IChatPage && ((Admin.Chat.IChatPage)PageOnScreen).IdChat == idChat && ((Admin.Chat.IChatPage)PageOnScreen).IdAttivita == idAttivitaChat)
                {
                    ((Admin.Chat.IChatPage)PageOnScreen).LoadMessages();
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    _ = ShowNotificationMessageAzienda();
                });
                break;
            case "open_user_profile_azienda":
                global::Prometheus.Core.Utils.NotificationManager.UpdateBadge(false, 0);
                // Both ids are required and stored in fields. At launch, after the admin panel
                // opens, LoadCustomerById fetches the customer, and its callback shows the actions
                // popup for the first result only; nothing is shown when HasResults is false. The
                // statuses reset as soon as the load returns, without waiting for that callback.
                if (!UserInfo.ContainsKey("id_iscritto") || !UserInfo.ContainsKey("admin_activity_id"))
                {
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                id_iscritto = UserInfo["id_iscritto"];
                admin_activity_id = UserInfo["admin_activity_id"];
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    var adminOpened = await OpenAdminPanel();
                    if (!adminOpened)
                    {
                        CurrentApplicationStatus = AppStatus.Active;
                        AppStatusWhenPush = AppStatus.Active;
                        return;
                    }
                    global::Prometheus.Admin.AdminPage.LoadCustomerById(id_iscritto, admin_activity_id, (result) =>
                    {
                        if (result.HasResults)
                        {
                            var customer = result.Customers.First();
                            global::Prometheus.Admin.Utils.AdminHelper.ShowCustomerActionsPopup(PageOnScreen, customer, null, null);
                        }
                    });
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _ = ShowNotificationUserProfileAzienda();
                    });
                }
                break;
            case "webpage":
                Core.Utils.NotificationManager.UpdateBadge(false, 0);
                // At launch the route "/webpage/" + page_id is opened, with "0" when the key is
                // missing, e.g. page_id "15" gives "/webpage/15". In the foreground only an
                // expandable alert with the fixed Italian texts is shown.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    var element_id = "0";
                    if (UserInfo.ContainsKey("page_id"))
                    {
                        element_id = UserInfo["page_id"];
                    }
                    var url_product = "/webpage/" + element_id;
                    HandleOpenUrl(url_product);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                else
                {
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai alla pagina", "Chiudi");
                    });
                }
                break;
            case "new_offer":
                Core.Utils.NotificationManager.UpdateBadge(false, 0);
                // Builds "/dynamicpage/prodotto/{product_id}/{codice_invio}" with "0" as the
                // default id, e.g. "42" and "ab" give "/dynamicpage/prodotto/42/ab". The
                // codice_invio key exists here in any case because of the insert near the top, so
                // its "" default is not what a code-less push produces.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    var productId = "0";
                    if (UserInfo.ContainsKey("product_id"))
                    {
                        productId = UserInfo["product_id"];
                    }
                    var codiceInvio = "";
                    if (UserInfo.ContainsKey("codice_invio"))
                    {
                        codiceInvio = UserInfo["codice_invio"];
                    }
                    var urlnews = "/dynamicpage/prodotto/" + productId + "/" + codiceInvio;
                    HandleOpenUrl(urlnews);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                else
                {
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai alla pagina", "Chiudi");
                    });
                }
                break;
            case "pagina":
                Core.Utils.NotificationManager.UpdateBadge(false, 0);
                // Same route pattern as "new_offer", with the segment "pagina" and the id taken
                // from "element_id".
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    var productId = "0";
                    if (UserInfo.ContainsKey("element_id"))
                    {
                        productId = UserInfo["element_id"];
                    }
                    var codiceInvio = "";
                    if (UserInfo.ContainsKey("codice_invio"))
                    {
                        codiceInvio = UserInfo["codice_invio"];
                    }
                    var urlnews = "/dynamicpage/pagina/" + productId + "/" + codiceInvio;
                    HandleOpenUrl(urlnews);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                else
                {
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai alla pagina", "Chiudi");
                    });
                }
                break;
            case "sezione":
                Core.Utils.NotificationManager.UpdateBadge(false, 0);
                // Same as "pagina" but with the "sezione" segment.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    var productId = "0";
                    if (UserInfo.ContainsKey("element_id"))
                    {
                        productId = UserInfo["element_id"];
                    }
                    var codiceInvio = "";
                    if (UserInfo.ContainsKey("codice_invio"))
                    {
                        codiceInvio = UserInfo["codice_invio"];
                    }
                    var urlSezione = "/dynamicpage/sezione/" + productId + "/" + codiceInvio;
                    HandleOpenUrl(urlSezione);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                else
                {
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai alla pagina", "Chiudi");
                    });
                }
                break;
            case "booking":
                Core.Utils.NotificationManager.UpdateBadge(false, 0);
                // booking_id is read with the indexer before the status check, so it is required
                // on both paths; it is kept in ResId. At launch an order modal opens when a
                // current activity is set; without one the themed home page is pushed instead.
                ResId = UserInfo["booking_id"];
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    if (Core.Configs.CurrentActivity != null)
                    {
                        Navigation.ControllerPage.OpenOrderModal(null, null, ResId, false, false);
                    }
                    else
                    {
                        var homePage = new UtilityPages.DynamicBlockPage(null, "homepage", "0", "");

                        var goHomePage = homePage.GetThemedPage();
                        await PageOnScreen.Navigation.PushAsync(goHomePage);
                    }
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                else
                {
                    // In the foreground, a page that is not a cart detail page gets an alert, and
                    // the case breaks with the status still ProcessingPush. Past this check
                    // PageOnScreen is either null or an ICartDetailPage, which is why the cast
                    // below needs only the null test.
                    if (PageOnScreen != null && !(PageOnScreen is Core.ICartDetailPage))
                    {
                        var title = UserInfo["title_it"];
                        var message = UserInfo["message_it"];
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Visualizza", "Chiudi");
                        });
                        break;
                    }
                    if (PageOnScreen == null)
                    {
                        return;
                    }
                    else
                    {
                        ((Core.ICartDetailPage)PageOnScreen).ForceRefresh(UserInfo["title_it"], UserInfo["message_it"]);
                        CurrentApplicationStatus = AppStatus.Active;
                        AppStatusWhenPush = AppStatus.Active;
                    }
                }
                break;
            case "booking_invite":
                Core.Utils.NotificationManager.UpdateBadge(false, 0);
                // Same flow as "booking", with the id kept in InvId and an InvitoDetailPage pushed
                // at launch when an activity is set.
                InvId = UserInfo["booking_id"];
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    if (Core.Configs.CurrentActivity != null)
                    {
                        var detailInvito = new global::Prometheus.Product.InvitoDetailPage(null, InvId, false).GetThemedPage();
                        await PageOnScreen.Navigation.PushAsync(detailInvito);
                    }
                    else
                    {
                        var homePage = new UtilityPages.DynamicBlockPage(null, "homepage", "0", "");
                        var goHomePage = homePage.GetThemedPage();
                        await PageOnScreen.Navigation.PushAsync(goHomePage);
                    }
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                else
                {
                    if (PageOnScreen != null && !(PageOnScreen is Core.ICartDetailPage))
                    {
                        var title = UserInfo["title_it"];
                        var message = UserInfo["message_it"];
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Visualizza", "Chiudi");
                        });
                        break;
                    }
                    if (PageOnScreen == null)
                    {
                        return;
                    }
                    else
                    {
                        ((Core.ICartDetailPage)PageOnScreen).ForceRefresh(UserInfo["title_it"], UserInfo["message_it"]);
                        CurrentApplicationStatus = AppStatus.Active;
                        AppStatusWhenPush = AppStatus.Active;
                    }
                }
                break;
            case "go_to_cart":
                global::Prometheus.Core.Utils.NotificationManager.UpdateBadge(false, 0);
                // At launch the cart page is pushed on the captured page's stack, or the home page
                // when there is no current activity; this branch ends with break instead of
                // return.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    if (Core.Configs.CurrentActivity != null)
                    {
                        var cartPage = new global::Prometheus.Product.NewCartPage(false).GetThemedPage();
                        await PageOnScreen.Navigation.PushAsync(cartPage);
                    }
                    else
                    {
                        var homePage = new UtilityPages.DynamicBlockPage(null, "homepage", "0", "");
                        var goHomePage = homePage.GetThemedPage();
                        await PageOnScreen.Navigation.PushAsync(goHomePage);
                    }
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                }
                else
                {
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai al carrello", "Chiudi");
                    });
                }
                break;
            case "go_to_user_moovments":
                Core.Utils.NotificationManager.UpdateBadge(false, 0);
                // At launch the login check and redirect run inside a main-thread lambda, and the
                // statuses reset there only after CheckLogin completes. In the foreground the open
                // account page is refreshed when one exists, or LoadUserData runs otherwise. Then
                // a movements page on screen is refreshed, or an alert is shown.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Helpers.GenericHelpers.CheckLogin(async () =>
                        {
                            global::Prometheus.Core.Utils.RedirectManager.GoToUserMoovments(false, false, "", "");
                        }, true, null, "");
                        CurrentApplicationStatus = AppStatus.Active;
                        AppStatusWhenPush = AppStatus.Active;
                    });
                }
                else
                {
                    if (FirstTheme.User.NewAccountDetailPage.CurrentInstance != null)
                    {
                        FirstTheme.User.NewAccountDetailPage.CurrentInstance.RefreshData();
                    }
                    else
                    {
                        LoadUserData();
                    }
                    if (PageOnScreen != null && PageOnScreen is Core.Entities.ICustomerMoovmentPage)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            ((Core.Entities.ICustomerMoovmentPage)PageOnScreen).Refresh();
                        });
                        break;
                    }
                    else
                    {
                        var title = UserInfo["title_it"];
                        var message = UserInfo["message_it"];
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai movimenti", "Chiudi", false);
                        });
                    }
                }
                break;
            case "go_to_user_moovments_crediti":
                global::Prometheus.Core.Utils.NotificationManager.UpdateBadge(false, 0);
                // Same as "go_to_user_moovments" except that GoToUserMoovments gets true as its
                // first argument.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Helpers.GenericHelpers.CheckLogin(async () =>
                        {
                            global::Prometheus.Core.Utils.RedirectManager.GoToUserMoovments(true, false, "", "");
                        }, true, null, "");
                        CurrentApplicationStatus = AppStatus.Active;
                        AppStatusWhenPush = AppStatus.Active;
                    });
                }
                else
                {
                    if (FirstTheme.User.NewAccountDetailPage.CurrentInstance != null)
                    {
                        FirstTheme.User.NewAccountDetailPage.CurrentInstance.RefreshData();
                    }
                    else
                    {
                        LoadUserData();
                    }
                    if (PageOnScreen != null && PageOnScreen is Core.Entities.ICustomerMoovmentPage)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            ((Core.Entities.ICustomerMoovmentPage)PageOnScreen).Refresh();
                        });
                        break;
                    }
                    else
                    {
                        var title = UserInfo["title_it"];
                        var message = UserInfo["message_it"];
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai movimenti", "Chiudi", false);
                        });
                    }
                }
                break;
            case "go_to_user_profile":
                global::Prometheus.Core.Utils.NotificationManager.UpdateBadge(false, 0);
                // At launch CheckLogin is started without await, so the statuses reset before the
                // login check or redirect completes. The foreground path refreshes the user data
                // as the movements cases do and then shows the alert unconditionally.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    global::Prometheus.Helpers.GenericHelpers.CheckLogin(async () =>
                    {
                        global::Prometheus.Core.Utils.RedirectManager.GoToUserProfile(false, "");
                    }, true);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                }
                else
                {
                    if (FirstTheme.User.NewAccountDetailPage.CurrentInstance != null)
                    {
                        FirstTheme.User.NewAccountDetailPage.CurrentInstance.RefreshData();
                    }
                    else
                    {
                        LoadUserData();
                    }
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai all'account", "Chiudi");
                    });
                }
                break;
            case "go_to_community":
                global::Prometheus.Core.Utils.NotificationManager.UpdateBadge(false, 0);
                // At launch the community intro page becomes the new root; in the foreground an
                // alert is shown.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    var pageMoov = new Community.CommunityIntroPage().GetThemedPage();
                    Navigation.ControllerPage.PushNewRootPage(pageMoov);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                }
                else
                {
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai alla Community", "Chiudi");
                    });
                }
                break;
            case "go_to_community_profile":
                // The id handed to the users list page comes from the "titolo_chat" key, read with
                // the indexer before the status check, so that key is required on both paths.
                id_user_community = UserInfo["titolo_chat"];
                global::Prometheus.Core.Utils.NotificationManager.UpdateBadge(false, 0);
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    // The community user list is chosen only for a logged-in community member,
                    // otherwise the intro page.
                    if (global::Prometheus.Core.Configs.IsUserLogged && global::Prometheus.Core.Configs.GetCurrentUser() != null && global::Prometheus.Core.Configs.GetCurrentUser().Community == true)
                    {
                        var pageMoov = new Community.CommunityUsersListPage().GetThemedPage(id_user_community);
                        Navigation.ControllerPage.PushNewRootPage(pageMoov);
                    }
                    else
                    {
                        var pageMoov = new Community.CommunityIntroPage().GetThemedPage();
                        Navigation.ControllerPage.PushNewRootPage(pageMoov);
                    }
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                }
                else
                {
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai al profilo community", "Chiudi");
                    });
                }
                break;
            case "push_category":
                global::Prometheus.Core.Utils.NotificationManager.UpdateBadge(false, 0);
                // Category route "/dynamicpage/categoria/{category_id}/{codice_invio}", e.g.
                // category_id "9" with no code gives "/dynamicpage/categoria/9/". Unlike most link
                // cases, this branch ends with break rather than return.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    var productId = "0";
                    if (UserInfo.ContainsKey("category_id"))
                    {
                        productId = UserInfo["category_id"];
                    }
                    var codiceInvio = "";
                    if (UserInfo.ContainsKey("codice_invio"))
                    {
                        codiceInvio = UserInfo["codice_invio"];
                    }
                    var urlCategory = "/dynamicpage/categoria/" + productId + "/" + codiceInvio;
                    
                     HandleOpenUrl(urlCategory);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    
                }
                else
                {
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai alla pagina", "Chiudi");
                    });
                }
                break;
            case "news":
                // Same route pattern using "news_articolo" and "news_id"; this case leaves the
                // badge untouched.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    var productId = "0";
                    if (UserInfo.ContainsKey("news_id"))
                    {
                        productId = UserInfo["news_id"];
                    }
                    var codiceInvio = "";
                    if (UserInfo.ContainsKey("codice_invio"))
                    {
                        codiceInvio = UserInfo["codice_invio"];
                    }
                    var urlnews = "/dynamicpage/news_articolo/" + productId + "/" + codiceInvio;
                    HandleOpenUrl(urlnews);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                else
                {
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai alla pagina", "Chiudi");
                    });
                }
                break;
            case "booking_timer_started":
                // Stores the closing date string as received, without parsing; a payload without
                // the key changes nothing but the statuses.
                if (UserInfo.ContainsKey("table_closing_date"))
                {
                    global::Prometheus.Core.Configs.TableCartExpireDate = UserInfo["table_closing_date"];
                }
                CurrentApplicationStatus = AppStatus.Active;
                AppStatusWhenPush = AppStatus.Active;
                break;
            case "new_table_order":
                // At launch a Tavoli object is built from table_id, which must be present and
                // non-blank, plus the optional number and activity, and a TableReservationPage
                // opens for it; otherwise an error alert is shown. Both outcomes end with return
                // and leave the status fields as set above.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    if (UserInfo.ContainsKey("table_id") && !String.IsNullOrWhiteSpace(UserInfo["table_id"]))
                    {
                        var table = new global::Prometheus.Admin.Tables.Tavoli();
                        table.id = UserInfo["table_id"];
                        if (UserInfo.ContainsKey("table_number") && !String.IsNullOrWhiteSpace(UserInfo["table_number"]))
                        {
                            table.numero = UserInfo["table_number"];
                        }
                        if (UserInfo.ContainsKey("activity_id") && !String.IsNullOrWhiteSpace(UserInfo["activity_id"]))
                        {
                            table.id_attivita = UserInfo["activity_id"];
                        }
                        var detailPage = new global::Prometheus.Admin.Reservation.TableReservationPage(table);
                        await Navigation.ControllerPage.PushNewPage(detailPage);
                    }
                    else
                    {
                        await DisplayAlert("Ops...", "Si è verificato un errore nell'apertura di questa notifica...", "Chiudi", Valsaria.Utils.AlertKind.Error);
                    }
                    return;
                }
                else
                {
                    // The foreground alert falls back to placeholder texts when the Italian title
                    // or message key is absent, so this path does not throw on a missing key.
                    var title = UserInfo.ContainsKey("title_it") ? UserInfo["title_it"] : "Nessun titolo...";
                    var message = UserInfo.ContainsKey("message_it") ? UserInfo["message_it"] : "Nessun messaggio...";
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Visualizza dettaglio", "Chiudi");
                    });
                }
                break;
            case "new_form_azienda":
                // At launch a non-blank id_form_iscritto opens the admin panel and then
                // FormDetailPage, while a missing id shows an error alert. Unlike
                // "new_table_order", the statuses reset after either outcome.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    if (UserInfo.ContainsKey("id_form_iscritto") && !String.IsNullOrWhiteSpace(UserInfo["id_form_iscritto"]))
                    {
                        var adminOpened = await OpenAdminPanel();
                        if (!adminOpened)
                        {
                            CurrentApplicationStatus = AppStatus.Active;
                            AppStatusWhenPush = AppStatus.Active;
                            return;
                        }
                        var detailPage = new global::Prometheus.Admin.Forms.FormDetailPage(UserInfo["id_form_iscritto"], false);
                        await Navigation.ControllerPage.PushNewPage(detailPage);
                    }
                    else
                    {
                        await DisplayAlert("Ops...", "Si è verificato un errore nell'apertura di questa notifica...", "Chiudi", Valsaria.Utils.AlertKind.Error);
                    }
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                else
                {
                    var title = UserInfo.ContainsKey("title_it") ? UserInfo["title_it"] : "Nessun titolo...";
                    var message = UserInfo.ContainsKey("message_it") ? UserInfo["message_it"] : "Nessun messaggio...";
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Visualizza dettaglio", "Chiudi");
                    });
                }
                break;
            case "new_order_azienda":
                // order_id is checked before the status branch, so a missing or blank id reports
                // an error on both paths. The detail page is created up front and kept in
                // this.detailPage; only the launch path pushes it here, after the admin panel
                // opens.
                if (!UserInfo.ContainsKey("order_id") || String.IsNullOrWhiteSpace(UserInfo["order_id"]))
                {
                    await DisplayError("Si è verificato un errore nell'apertura di questa notifica", null);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                this.detailPage = new global::Prometheus.Admin.Reservation.ReservationDetailPage(UserInfo["order_id"], null);

                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    var adminOpened = await OpenAdminPanel();
                    if (!adminOpened)
                    {
                        CurrentApplicationStatus = AppStatus.Active;
                        AppStatusWhenPush = AppStatus.Active;
                        return;
                    }
                    await Navigation.ControllerPage.PushNewPage(this.detailPage);
                    return;
                }
                else
                {
                    var title = UserInfo.ContainsKey("title_it") ? UserInfo["title_it"] : "Nessun titolo...";
                    var message = UserInfo.ContainsKey("message_it") ? UserInfo["message_it"] : "Nessun messaggio...";
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Visualizza dettaglio", "Chiudi");
                    });
                }
                break;
            case "registra_presenza":
                // The attendance page is created up front and kept in a field. The queued
                // foreground lambda reads that field when the user confirms, so a later push of
                // this type that replaces it changes which instance gets pushed.
                this.detailPagePresenza = new global::Prometheus.Admin.AdminUsers.PresenzaPage();

                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    var adminOpened = await OpenAdminPanel();
                    if (!adminOpened)
                    {
                        CurrentApplicationStatus = AppStatus.Active;
                        AppStatusWhenPush = AppStatus.Active;
                        return;
                    }
                    await Navigation.ControllerPage.PushNewPage(this.detailPagePresenza);
                    return;
                }
                else
                {
                    // In the foreground, the confirmation alert and the push both run on the main
                    // thread; PushNewPage is not awaited inside the lambda.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var result = await DisplayAlert("Presenza dipendente", "Registrare la tua presenza? occorre che la tua posizione sia attiva!", "Registra", "Chiudi");
                        if (result)
                        {
                            Navigation.ControllerPage.PushNewPage(this.detailPagePresenza);
                        }
                    });
                }
                break;
            case "comunicazione":
                // comunicazione_id is required. Because codice_invio is present after the insert
                // near the top, idIscritto becomes null rather than "" when the push carried no
                // code. sessioneIscritto takes id_pagamento or stays "".
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    String idIscritto = "";
                    String sessioneIscritto = "";
                    if (UserInfo.ContainsKey("codice_invio"))
                    {
                        idIscritto = UserInfo["codice_invio"];
                    }
                    if (UserInfo.ContainsKey("id_pagamento"))
                    {
                        sessioneIscritto = UserInfo["id_pagamento"];
                    }
                    LoadSingleCommunication(UserInfo["comunicazione_id"], idIscritto, sessioneIscritto);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                else
                {
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai alla comunicazione", "Chiudi");
                    });
                }
                break;
            case "push_sondaggio":
                // Both sondaggio_id and codice_invio are read with the indexer. The second cannot
                // be missing here thanks to the insert near the top, but its value may be null.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    LoadSurvey(UserInfo["sondaggio_id"], UserInfo["codice_invio"]);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                else
                {
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai al sondaggio", "Chiudi");
                    });
                }
                break;
            case "video":
                // The media cases share one shape. At launch the matching loader gets id_elemento
                // (required) and the code, null when absent, and the statuses reset; in the
                // foreground an alert is shown.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    String codiceInvio = null;
                    if (UserInfo.ContainsKey("codice_invio"))
                    {
                        codiceInvio = UserInfo["codice_invio"];
                    }
                    LoadSingleVideoGallery(UserInfo["id_elemento"], codiceInvio);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                else
                {
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai al video", "Chiudi");
                    });
                }
                break;
            case "videoclip":
                // Same as "video" but loads through LoadSingleVideo.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    String codiceInvio = null;
                    if (UserInfo.ContainsKey("codice_invio"))
                    {
                        codiceInvio = UserInfo["codice_invio"];
                    }
                    LoadSingleVideo(UserInfo["id_elemento"], codiceInvio);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                else
                {
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai al video", "Chiudi");
                    });
                }
                break;
            case "videolive":
                // Same as "video" but loads through LoadLiveVideo.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    String codiceInvio = null;
                    if (UserInfo.ContainsKey("codice_invio"))
                    {
                        codiceInvio = UserInfo["codice_invio"];
                    }
                    LoadLiveVideo(UserInfo["id_elemento"], codiceInvio);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                else
                {
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai al video", "Chiudi");
                    });
                }                
                break;
            case "video_category":
                // Same as "video" but loads through LoadSingleVideoCategory.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    String codiceInvio = null;
                    if (UserInfo.ContainsKey("codice_invio"))
                    {
                        codiceInvio = UserInfo["codice_invio"];
                    }
                    LoadSingleVideoCategory(UserInfo["id_elemento"], codiceInvio);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                else
                {
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai al video", "Chiudi");
                    });
                }
                break;
            case "gallery":
                // Same as "video" but loads through LoadSingleGallery, with its own alert button
                // text.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    String codiceInvio = null;
                    if (UserInfo.ContainsKey("codice_invio"))
                    {
                        codiceInvio = UserInfo["codice_invio"];
                    }
                    LoadSingleGallery(UserInfo["id_elemento"], codiceInvio);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                else
                {
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai alla galleria di immagini", "Chiudi");
                    });
                }
                break;
            case "reminder":
                // Nothing is shown for this type: the statuses reset and the method returns.
                CurrentApplicationStatus = AppStatus.Active;
                AppStatusWhenPush = AppStatus.Active;
                return;
            case "new_quatarel_messages":
                // The quatarel id is stored in this.id_quatarel before the status check, even when
                // it is null. At launch a blank id returns without navigation or status reset;
                // otherwise QuatarelChatPage is pushed on the captured page's stack.
                String id_quatarel = null;
                if (UserInfo.ContainsKey("id_quatarel"))
                {
                    id_quatarel = UserInfo["id_quatarel"];
                }
                this.id_quatarel = id_quatarel;
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    if (String.IsNullOrWhiteSpace(id_quatarel))
                        return;
                    var chatPage0 = new FirstTheme.Product.Chat.QuatarelChatPage(id_quatarel, true);
                    await PageOnScreen.Navigation.PushAsync(chatPage0);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                // In the foreground any Core.Entities.IChatPage on screen is reloaded; its id is
                // not compared with id_quatarel.
                if (PageOnScreen != null && PageOnScreen is Core.Entities.IChatPage)
                {
                    ((Core.Entities.IChatPage)PageOnScreen).LoadMessages();
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    _ = ShowNotificationMessagequatarel();
                });
                break;
            case "new_project_messages":
                String id_progetto = null;
                if (UserInfo.ContainsKey("id_progetto"))
                {
                    id_progetto = UserInfo["id_progetto"];
                }
                this.id_progetto = id_progetto;
                // At launch a non-blank project id opens that project's chat page; without one,
                // the project chat list becomes the new root instead.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    if (!String.IsNullOrWhiteSpace(id_progetto))
                    {
                        var chatPage0 = new Documents.Chat.ProjectChatPage(id_progetto);
                        await Navigation.ControllerPage.PushNewPage(chatPage0);
                        CurrentApplicationStatus = AppStatus.Active;
                        AppStatusWhenPush = AppStatus.Active;
                        return;
                    }
                    else
                    {
                        var chatPage0 = new Documents.ProjectsChatList();
                        Navigation.ControllerPage.PushNewRootPage(chatPage0);
                        CurrentApplicationStatus = AppStatus.Active;
                        AppStatusWhenPush = AppStatus.Active;
                        return;
                    }
                }
                // Foreground handling matches "new_quatarel_messages": an open chat page reloads,
                // otherwise ShowNotificationMessagesproject is queued.
                if (PageOnScreen != null && PageOnScreen is Core.Entities.IChatPage)
                {
                    ((Core.Entities.IChatPage)PageOnScreen).LoadMessages();
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    _ = ShowNotificationMessagesproject();
                });
                break;
            case "new_project_access":
                // id_progetto_cartella is required and kept in a field; at launch the folder page
                // for it becomes the new root.
                if (!UserInfo.ContainsKey("id_progetto_cartella"))
                {
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                this.id_progetto_cartella = UserInfo["id_progetto_cartella"];
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    var folderPage = new Documents.ProjectsFolderPage(this.id_progetto_cartella);
                    Navigation.ControllerPage.PushNewRootPage(folderPage);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                    return;
                }
                else
                {
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Visualizza dettaglio", "Chiudi");
                    });
                }
                break;
            case "open_live_stream":
                global::Prometheus.Core.Utils.NotificationManager.UpdateBadge(false, 0);
                // At launch the user video call page opens. Its two callbacks clear inCall and
                // isPresentedIncomingCall but not isVideoCallPageOpening, and the method returns
                // without resetting the status fields.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    Videocall.Utils.VideocallHelper.OpenUserVideoCallPage(() =>
                    {
                        inCall = false;
                        isPresentedIncomingCall = false;
                    }, () =>
                    {
                        inCall = false;
                        isPresentedIncomingCall = false;
                    });
                    return;
                }
                else
                {
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Visualizza", "Chiudi");
                    });
                }
                break;
            case "go_to_home":
                Core.Utils.NotificationManager.UpdateBadge(false, 0);
                // At launch the themed home page built from a DynamicBlockPage becomes the new
                // root; in the foreground an alert is shown.
                if (AppStatusWhenPush == AppStatus.Launching || AppStatusWhenPush == AppStatus.Closed)
                {
                    var pageMoov = new UtilityPages.DynamicBlockPage(null, "homepage", "0", "").GetThemedPage();
                    Navigation.ControllerPage.PushNewRootPage(pageMoov);
                    CurrentApplicationStatus = AppStatus.Active;
                    AppStatusWhenPush = AppStatus.Active;
                }
                else
                {
                    var title = UserInfo["title_it"];
                    var message = UserInfo["message_it"];
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.ControllerPage.DisplayExpandableAlert(title, message, "Vai alla Home", "Chiudi");
                    });
                }
                break;
            // Unknown types are ignored apart from resetting both status fields to Active.
            default:
                CurrentApplicationStatus = AppStatus.Active;
                AppStatusWhenPush = AppStatus.Active;
                break;
        }
    }
}
