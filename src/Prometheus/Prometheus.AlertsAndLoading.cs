/*
 * Gathers app-wide helpers on the application class: popup alerts, a loading flag and progress
 * dialog, a toast banner, input-string validators, opening other apps or switching to a demo,
 * user-data requests, a payment-logo grid and money formatting. The alert methods return a task
 * that a TaskCompletionSource completes when the popup raises OnDismiss. The warning and error
 * helpers all funnel into the single-button DisplayAlert. The popup methods share the static
 * locker and _currentInstance, while the toast methods share _toastView, _toastMessage and
 * IsShowingToastStatusChanging. ActivateDemo and ResetDemo both rewrite the current app id and
 * name in Core.Configs, persist them and rebuild MainPage.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Valsaria.Utils;
// ------------------------------------------------------------------------------
namespace Prometheus
{
    public partial class Prometheus : Application, ILogoutManager, Valsaria.UI.Pages.IPopupHelper, Valsaria.UI.Pages.WebExceptionHelper, Valsaria.UI.Pages.IRefreshMenu, IRefreshContentManager, Valsaria.UI.Pages.ILoadingPage, IDebugger
    {
        // ------------------------------------------------------------------------------
        public static void AddBeaconNotification(string idProdotto, string chat, string indiceSede, string major, string minor,
                                                 string entrataUscita, string rangeRegione, string id_categoria)
        {
            // Builds the query values for a beacon entry or exit. Only an exactly empty product id
            // is replaced with "0", so a null one passes through unchanged. A null, empty or blank
            // category id always becomes "0".
            var postData = new System.Collections.Generic.Dictionary<string, string>();
            if (idProdotto != "")
            {
                postData["id_prodotto"] = idProdotto;
            }
            else
            {
                postData["id_prodotto"] = "0";
            }
            postData["chat"] = chat;
            postData["indice_sede"] = indiceSede;
            postData["minor"] = minor;
            postData["major"] = major;
            postData["entrata_uscita"] = entrataUscita;
            postData["range_regione"] = rangeRegione;
            if (string.IsNullOrWhiteSpace(id_categoria))
            {
                id_categoria = "0";
            }
            postData["category_id"] = id_categoria;
            var helper = new global::Prometheus.Core.Utils.HttpHelper();
            helper.Get<HttpResponse>("api_add_beacon_notification.php", postData);
            // The response body is never read; any result only triggers a refresh of the
            // notification badge through NotificationManager.
            helper.OnResult += (sender, e) =>
            {
                global::Prometheus.Core.Utils.NotificationManager.UpdateBadge();
            };
        }
        // ------------------------------------------------------------------------------
        public static EventHandler MenuRefreshed { get; set; }
        public void RefreshMenu()
        {
            // The controller page rebuilds its menu first. Then the static MenuRefreshed event
            // tells other listeners that this has happened, always with a null sender.
            Navigation.ControllerPage.RefreshMenu();
            MenuRefreshed?.Invoke(null, new EventArgs());
        }
        // ------------------------------------------------------------------------------
        public System.Threading.Tasks.Task AppDisplayAlert(string title, string message, string cancel, AlertKind alertKind = AlertKind.Undefined)
        {
            // An explicit kind is passed straight through. Otherwise the kind is guessed from the
            // title. The localized "Error" text is checked first, so a title that contains both it
            // and a success word still shows as an error. Next, SuccessSubString or Great give
            // Success, and anything else gives Generic.
            if (alertKind != AlertKind.Undefined)
            {
                return DisplayAlert(title, message, cancel, alertKind);
            }
            else
            {
                AlertKind kind;
                if (title.Contains(Valsaria.Resources.Strings.Get("Error")))
                {
                    kind = AlertKind.Error;
                }
                else if (title.Contains(global::Prometheus.Resources.Strings.Get("SuccessSubString")) || title.Contains(global::Prometheus.Resources.Strings.Get("Great")))
                {
                    kind = AlertKind.Success;
                }
                else
                {
                    kind = AlertKind.Generic;
                }
                return DisplayAlert(title, message, cancel, kind);
            }
        }
        // ------------------------------------------------------------------------------
        public static System.Threading.Tasks.Task<bool> ShowGenericPopup(Valsaria.UI.Pages.IPopup popup)
        {
            // The lock is held only while the page is built and the push is started. PushAsync is
            // not awaited, so the task is returned before the popup is on screen. The supplied
            // popup's Content is set into a fresh PopupPage, so the popup object itself is never
            // pushed.
            lock (locker)
            {
                System.Threading.Tasks.TaskCompletionSource<bool> tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
                Rg.Plugins.Popup.Pages.PopupPage popUpPg = new Rg.Plugins.Popup.Pages.PopupPage();
                popUpPg.Content = popup.Content;

                popup.OnDismiss += async (sender, e) =>
                {
                    // The page is removed only while it is still on the popup stack, so a
                    // dismissal after the page was popped elsewhere does not try to remove it
                    // again. Non-null event args complete the task with true, and null args
                    // complete it with false.
                    if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Contains(popUpPg))
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(popUpPg);
                    }
                    if (e != null)
                    {
                        tcs.TrySetResult(true);
                    }
                    else
                    {
                        tcs.TrySetResult(false);
                    }
                };
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popUpPg);

                return tcs.Task;
            }
        }
        public static System.Threading.Tasks.Task<bool> DisplayAlert(string title, string message, string accept, string cancel, AlertKind kind = AlertKind.Undefined)
        {
            string image;
            // Maps the kind to the header image; Undefined and any unlisted kind give null.
            switch (kind)
            {
                case AlertKind.Error: image = "alertError.png"; break;
                case AlertKind.Generic: image = "app_alert.png"; break;
                case AlertKind.Success: image = "alertSuccess.png"; break;
                default: image = null; break;
            }

            System.Threading.Tasks.TaskCompletionSource<bool> tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
            global::Prometheus.Popups.AcceptCancelTextPopup popup = new global::Prometheus.Popups.AcceptCancelTextPopup(title, message, accept, cancel, image);
            // The dismiss handler removes the sender page and completes the task with the Result
            // carried by the event args. Those args must be OrderSummaryPopup.PopupEventArgs, or
            // the cast throws. ActivateDemo and ResetDemo read a true result as the accept choice.
            popup.OnDismiss += async (sender, e) =>
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(sender as Rg.Plugins.Popup.Pages.PopupPage);
                tcs.TrySetResult(((global::Prometheus.FirstTheme.Popups.OrderSummaryPopup.PopupEventArgs)e).Result);
            };
            // The push is not awaited; the returned task finishes only when the user dismisses the
            // popup.
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
            return tcs.Task;
        }
        public static async void CloseTxtAlert(global::Prometheus.Popups.AcceptCancelTextPopup callTxtPopup)
        {
            // Removal is awaited before Opened is cleared, so the flag stays true until the page
            // is actually off the popup stack.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(callTxtPopup);
            callTxtPopup.Opened = false;
        }
        /// <summary>
        /// Works like CloseTxtAlert, and then stops audio through StopAudio once the popup is gone.
        /// </summary>
        public static async void CloseTxtAlertCoda(global::Prometheus.Popups.AcceptCancelTextPopup turnoTxtPopup)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(turnoTxtPopup);
            turnoTxtPopup.Opened = false;
            Prometheus.StopAudio();
        }
        public static System.Threading.Tasks.Task<bool> DisplayTxtAlert(global::Prometheus.Popups.AcceptCancelTextPopup txtPopup, string title, string message, string accept, string cancel, AlertKind kind = AlertKind.Undefined)
        {
            string image;
            switch (kind)
            {
                case AlertKind.Error: image = "alertError.png"; break;
                case AlertKind.Generic: image = "app_alert.png"; break;
                case AlertKind.Success: image = "alertSuccess.png"; break;
                default: image = null; break;
            }

            System.Threading.Tasks.TaskCompletionSource<bool> tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
            // Unlike in the four-argument DisplayAlert, the caller owns this popup instance. Its
            // Opened flag tells the caller whether the popup is up: it is set right after the push
            // starts. The dismiss handler clears it after removing the page and completing the
            // task.
            global::Prometheus.Popups.AcceptCancelTextPopup popup = txtPopup;
            popup.OnDismiss += async (sender, e) =>
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(sender as Rg.Plugins.Popup.Pages.PopupPage);
                tcs.TrySetResult(((global::Prometheus.FirstTheme.Popups.OrderSummaryPopup.PopupEventArgs)e).Result);
                txtPopup.Opened = false;
            };
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
            txtPopup.Opened = true;
            return tcs.Task;
        }
        /// <summary>
        /// This single-button alert is used by DisplayWarning, DisplayError, DisplayUnknownError
        /// and AppDisplayAlert. It is shown through the current application instance's ShowPopup
        /// rather than pushed directly, so _currentInstance must already be set.
        /// </summary>
        public static System.Threading.Tasks.Task DisplayAlert(string title, string message, string cancel, AlertKind alertKind = AlertKind.Undefined)
        {
            lock (locker)
            {
                Page currentpage = GetPageOnScreen();
                // The one button carries the "dismiss" action and the caller's cancel text, so the
                // alert offers a single way out.
                var items = new System.Collections.Generic.List<Core.Entities.Button>();
                var btnOk = new Core.Entities.Button();
                btnOk.Action = "dismiss";
                btnOk.Text = cancel;
                items.Add(btnOk);
                System.Threading.Tasks.TaskCompletionSource<bool> tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();

                // Undefined yields a null icon; the initial empty string is kept only if the kind
                // matches none of the four cases.
                string icon = "";
                switch (alertKind)
                {
                    case AlertKind.Undefined: icon = null; break;
                    case AlertKind.Generic: icon = "app_alert.png"; break;
                    case AlertKind.Error: icon = "alertError.png"; break;
                    case AlertKind.Success: icon = "alertSuccess.png"; break;
                }
                var popup = new global::Prometheus.Popups.TextPopup(7, title, message, icon, items, "");
                Valsaria.UI.Pages.IPopup _popup = popup.GetThemedPopup();

                _popup.SkipPopUpShowingRestrictions = true;
                // Any dismissal completes the task, always with true, since there is no choice to
                // report; callers only await it.
                _popup.OnDismiss += (sender, e) =>
                {
                    tcs.TrySetResult(true);
                };

                _currentInstance.ShowPopup(_popup);
                return tcs.Task;
            }
        }

        public static System.Threading.Tasks.Task DisplayWarning(string warning, Exception exception = null)
        {
            // Shows a Generic alert with the localized Warning title and a Close button; the task
            // ends when the alert is dismissed.
            return DisplayAlert(Valsaria.Resources.Strings.Get("Warning"), warning, Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic);
        }

        public static System.Threading.Tasks.Task DisplayError(string error, Exception exception = null)
        {
            // A supplied exception is reported through App Center's Crashes.TrackError before the
            // alert is shown. The report is therefore recorded even if the user never dismisses
            // the alert.
            if (exception != null)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
            }
            return DisplayAlert(Valsaria.Resources.Strings.Get("Error"), error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
        }

        public static System.Threading.Tasks.Task DisplayUnknownError(Exception exception = null)
        {
            if (exception != null)
            {
                // Reports the exception the same way as DisplayError, but the message shown is the
                // localized UnknownError text.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
            }
            return DisplayAlert(Valsaria.Resources.Strings.Get("Error"), Valsaria.Resources.Strings.Get("UnknownError"), Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
        }

        // ------------------------------------------------------------------------------
        private async void ShareElement(string url, string titolo, string testo)
        {
            // When both services are available, the user picks one from an action sheet. Cancel,
            // or dismissing the sheet, matches neither case, and nothing is shared. Facebook
            // receives the title and text, while Google+ receives only the url. When just one
            // service exists it is used directly; when there are none, nothing happens.
            if (_fbShareService != null && _gplusShareService != null)
            {
                var action = await CurrentPage.DisplayActionSheet(global::Prometheus.Resources.Strings.Get("ShareGenericQuestion"),
                                                                  Valsaria.Resources.Strings.Get("Cancel"), null, "Facebook", "Google+");
                switch (action)
                {
                    case "Facebook": _fbShareService.ShareContent(url, titolo, testo); break;
                    case "Google+": _gplusShareService.ShareContent(url); break;
                }
            }
            else
            {
                if (_fbShareService != null)
                {
                    _fbShareService.ShareContent(url, titolo, testo);
                }
                if (_gplusShareService != null)
                {
                    _gplusShareService.ShareContent(url);
                }
            }
        }

        // ------------------------------------------------------------------------------
        public bool IsLoading
        {
            // Forwards to the static AppIsLoading, so ILoadingPage consumers and static callers
            // share one flag.
            get => AppIsLoading;
            set => AppIsLoading = value;
        }
        // ------------------------------------------------------------------------------
        public static bool AppIsLoading
        {
            get => _isLoading;
            set
            {
                // SetLoading runs only when the value actually changes, so setting true twice
                // calls it once. The field is updated before that call.
                bool isChanging = _isLoading != value;
                _isLoading = value;
                if (isChanging)
                {
                    SetLoading(_isLoading);
                }
            }
        }

        // ------------------------------------------------------------------------------
        static Acr.UserDialogs.IProgressDialog _prDialog { get; set; }
        public static double LoadingProgress
        {
            get
            {
                // PercentComplete is an integer from 0 to 100, so it is scaled back to the 0 to 1
                // range. Before any dialog exists, the progress reads 0.
                if (_prDialog != null)
                {
                    return ((double)(_prDialog.PercentComplete)) / 100.0;
                }
                return 0;
            }
            set
            {
                // The dialog is created lazily on the first assignment and then reused. A value
                // from 0 to 1 is truncated to a whole percent and shown: 0.456 becomes 45, so
                // reading it back gives 0.45. Any value outside that range, such as -1 or 2, hides
                // the dialog instead.
                if (_prDialog == null) { _prDialog = Acr.UserDialogs.UserDialogs.Instance.Progress("Sto caricando"); }
                if (value >= 0 && value <= 1)
                {
                    var intVal = (int)(value * 100);
                    _prDialog.PercentComplete = intVal;
                    _prDialog.Show();
                }
                else
                {
                    _prDialog.Hide();
                }
            }
        }
        // ------------------------------------------------------------------------------
        private static bool _isShowingToast => !string.IsNullOrWhiteSpace(_toastMessage);
        private static Valsaria.UI.Widgets.ToastView _toastView { get; set; }
        private static string _privateToastMessage { get; set; }
        /// <summary>
        /// Every assignment also pushes the text into _toastView, so the view has to exist before
        /// the first assignment.
        /// </summary>
        private static string _toastMessage
        {
            get => _privateToastMessage;
            set
            {
                _privateToastMessage = value;
                _toastView.SetMessage(_privateToastMessage);
            }
        }
        public static void InitializeToastView()
        {
            _toastView = new Valsaria.UI.Widgets.ToastView();
            // Re-applies the stored message to the new view. When this is called from
            // DisplayToastMessage's showing branch, the stored message is blank. The inner call
            // then matches neither branch and only sets the blank text through _toastMessage. It
            // finishes synchronously, because no await is reached.
            DisplayToastMessage(_toastMessage);
        }
        public static async void DisplayToastMessage(string message, int duration)
        {
            // Shows the message, waits duration milliseconds, then hides whatever toast is current
            // at that moment.
            DisplayToastMessage(message);
            await System.Threading.Tasks.Task.Delay(duration);
            HideToastMessage();
        }
        public static async void DisplayToastMessage(string message)
        {
            // There are three cases. With no toast shown, a non-blank message pushes a new view.
            // With a toast shown, a blank message removes it. Otherwise, such as a text change on
            // a shown toast or a hide when nothing is shown, only the stored message is updated at
            // the end.
            bool shouldDisplayMessage = !string.IsNullOrWhiteSpace(message);
            if (_isShowingToast == false && shouldDisplayMessage)
            {
                InitializeToastView();
                _toastView.SetMessage(message);
                // IsShowingToastStatusChanging is polled every 30 ms so that a push and a removal
                // of the toast page never run at the same time.
                while (IsShowingToastStatusChanging)
                {
                    await System.Threading.Tasks.Task.Delay(30);
                }
                IsShowingToastStatusChanging = true;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(_toastView);
                IsShowingToastStatusChanging = false;
                // The timer checks once a second. When the stored message has become blank, it
                // calls HideToastMessage and returns false, which stops the timer. If the
                // blank-message branch already removed the page, that call only clears the stored
                // message again.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    var shouldContinueDisplaying = _isShowingToast;
                    if (shouldContinueDisplaying == false)
                    {
                        HideToastMessage();
                    }
                    return shouldContinueDisplaying;
                });
            }
            else if (_isShowingToast && shouldDisplayMessage == false)
            {
                while (IsShowingToastStatusChanging)
                {
                    await System.Threading.Tasks.Task.Delay(30);
                }
                IsShowingToastStatusChanging = true;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(_toastView);
                IsShowingToastStatusChanging = false;
            }
            // The message is stored last, after the push or removal has finished, so
            // _isShowingToast changes only once the page change is complete.
            _toastMessage = message;
        }
        public static void HideToastMessage()
        {
            DisplayToastMessage(null);
        }

        // ------------------------------------------------------------------------------
        public static string ValidateIntegerString(string input)
        {
            // Blank input gives "0". Commas and points are stripped before parsing, so "1.234" and
            // "1,234" both give "1234", and "12,5" gives "125". Text that still fails to parse
            // leaves val at 0 and returns "0".
            if (string.IsNullOrWhiteSpace(input)) { return "0"; }
            input = input.Replace(",", "").Replace(".", "");
            bool integerConversion = double.TryParse(input, out double val);
            return val.ToString();
        }
        /// <summary>
        /// Treats the entry as a cash-register field, where digits shift in from the right as
        /// cents. An empty or null new text returns null, as does any amount that works out to
        /// zero.
        /// </summary>
        public static string ValidateCurrencyAmmountString(string oldVal, string newVal)
        {
            string result = default;
            if (newVal == null || newVal.Length == 0) { return result; }

            string newestCharacter;
            if (newVal.Length == 1)
            {
                newestCharacter = newVal;
            }
            else
            {
                var val = newVal.ToCharArray();
                newestCharacter = val[val.Length - 1].ToString();
            }

            // Only the last character of the new text is examined, as the key just typed.
            bool isInt = int.TryParse(newestCharacter, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var intVal);
            bool oldIsInt;
            double oldIntValue;
            // A blank or "0.00" previous value counts as zero, so the first digit starts from an
            // empty amount.
            if (string.IsNullOrWhiteSpace(oldVal) || oldVal == "0.00")
            {
                oldIsInt = true;
                oldIntValue = 0;
            }
            else
            {
                oldIsInt = double.TryParse(oldVal, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out oldIntValue);
            }

            if (isInt && oldIsInt)
            {
                // The new digit is appended to the previous amount in cents. From "0.05", typing 2
                // gives newVal "0.052": 0.05 times 100 formats as "5", "52" parses to 52, and
                // dividing by 100 returns "0.52". From "0.00", typing 5 gives "05" and then
                // "0.05". F0 rounds away the small error of the double product.
                string oldDoubleWithoutDecimalSign = (oldIntValue * 100).ToString("F0");
                var intString = oldDoubleWithoutDecimalSign + newestCharacter;
                double oldconverted;
                bool valorizmed;
                // The typed digit is appended only when the text grew. Otherwise, as when a
                // character was deleted, the new text itself is parsed with the current culture
                // and divided by 100.
                if (oldVal != null && oldVal.Length < newVal.Length)
                {
                    valorizmed = double.TryParse(intString, out oldconverted);
                }
                else
                {
                    valorizmed = double.TryParse(newVal, out oldconverted);
                }
                if (valorizmed)
                {
                    if (oldconverted == 0) { return result; }
                    var val = oldconverted / 100;
                    // "F" formats with the current culture, so a comma decimal separator is turned
                    // back into a point.
                    return val.ToString("F").Replace(",", ".");
                }
            }
            else if (oldIsInt)
            {
                // A non-digit keystroke on a valid previous amount is rejected by returning the
                // previous text, with commas turned into points. An unparseable previous value
                // falls through to null.
                return oldVal?.Replace(",", ".");
            }
            return result;
        }
        public static string ValidatePositiveDoubleString(string input)
        {
            // Blank input gives an empty string. Unparseable input gives "0", the value that a
            // failed TryParse leaves in val.
            if (string.IsNullOrWhiteSpace(input)) { return ""; }
            bool integerConversion = double.TryParse(input, out double val);
            if (integerConversion == false)
            {
                return val.ToString();
            }
            char decimalSeparator;
            // A point wins as the separator when present; otherwise a comma is assumed, even if
            // the text has none.
            if (input.Contains("."))
            {
                decimalSeparator = '.';
            }
            else
            {
                decimalSeparator = ',';
            }
            // Leading zeros are trimmed only from whole numbers, so "007" becomes "7" while "0.5"
            // keeps its zero.
            if (input.Length > 1 && input.Contains(decimalSeparator.ToString()) == false)
            {
                input = input.TrimStart('0');
            }
            var values = input.Split(decimalSeparator);
            // The decimal part is cut to two digits, not rounded: "3.149" gives "3.14".
            if (values.Length > 1)
            {
                if (values[1].Length > 2)
                {
                    return values[0] + decimalSeparator + values[1].Substring(0, 2);
                }
                return values[0] + decimalSeparator + values[1];
            }
            return input;
        }
        // ------------------------------------------------------------------------------
        public static async void HandleActivitySelection(Core.Entities.Activity selectedActivity)
        {
            // Tries three steps in order: open the app by its url scheme, then open its store
            // page, then switch to the demo in place through ActivateDemo. Nothing happens without
            // an activity, or without an IAppHandler registered with DependencyService.
            var dep = DependencyService.Get<IAppHandler>();
            if (selectedActivity == null || dep == null) { return; }

            bool openRes = false;
            if (string.IsNullOrWhiteSpace(selectedActivity.UrlScheme) == false)
            {
                openRes = await dep.LaunchApp(selectedActivity.UrlScheme + "://");
            }

            bool storeOpenRes = false;
            //se non è aperta l'app prova ad aprire lo store corrispondente
            if (openRes == false && string.IsNullOrWhiteSpace(selectedActivity.GetStoreUrl) == false)
            {
                storeOpenRes = await dep.LaunchApp(selectedActivity.GetStoreUrl);
            }
            //se non si è aperto nè lo schema dell'app nè lo store evito il prompt ed uso il link della demo specifica
            if (openRes == false && storeOpenRes == false)
            {
                ActivateDemo(selectedActivity);
            }
        }
        // ------------------------------------------------------------------------------
        public string GetSchema()
        {
            // Reads the scheme of Core.Configs.CurrentActivity, which ActivateDemo and ResetDemo
            // set to null when switching apps.
            return Core.Configs.CurrentActivity.UrlScheme;
        }
        // ------------------------------------------------------------------------------
        public static async void HandleOpenApp(Core.Entities.Activity selectedActivity)
        {
            // Works like HandleActivitySelection, with two differences. On Android the package
            // name is tried first, and the url scheme is used on other platforms or when no
            // package name is set. There is also no demo fallback: if neither the app nor the
            // store opens, nothing else is done.
            var dep = DependencyService.Get<IAppHandler>();
            if (selectedActivity == null || dep == null) { return; }

            bool openRes = false;
            if (Xamarin.Forms.Device.RuntimePlatform == "Android" && string.IsNullOrWhiteSpace(selectedActivity.AndroidPkgName) == false)
            {
                openRes = await dep.LaunchApp(selectedActivity.AndroidPkgName);
            }
            else if (dep != null && string.IsNullOrWhiteSpace(selectedActivity.UrlScheme) == false)
            {
                openRes = await dep.LaunchApp(selectedActivity.UrlScheme + "://");
            }

            bool storeOpenRes = false;
            //se non è aperta l'app prova ad aprire lo store corrispondente
            if (openRes == false && string.IsNullOrWhiteSpace(selectedActivity.GetStoreUrl) == false)
            {
                storeOpenRes = await dep.LaunchApp(selectedActivity.GetStoreUrl);
            }
        }
        // ------------------------------------------------------------------------------
        public static async void ActivateDemo(Core.Entities.Activity selectedActivity)
        {
            // Selecting the app that is already current does nothing. The confirmation uses the
            // two-button DisplayAlert, and only a true result switches apps.
            if (selectedActivity.Id == Core.Configs.CurrentAppId) { return; }
            bool confirmred = await DisplayAlert(selectedActivity.Name, "Vuoi aprire questo progetto?", "Apri", "Annulla", AlertKind.Success);
            if (confirmred)
            {
                // The activity's id and Htaccess value become the current app and are saved under
                // the same keys that ResetDemo restores. The cached activity, the image cache and
                // the load-once flag are reset, so nothing from the previous app is reused.
                Core.Configs.CurrentAppId = selectedActivity.Id;
                Core.Configs.CurrentAppName = selectedActivity.Htaccess;
                Valsaria.Utils.UserPreferences.Save("current_app_id", selectedActivity.Id);
                Valsaria.Utils.UserPreferences.Save("current_app_name", selectedActivity.Htaccess);
                Core.Configs.CurrentActivity = null;
                Valsaria.UI.Widgets.SmoothImageView.ClearImageCache();
                Core.Configs.LoadAtLeasOnce = false;
                global::Prometheus.Navigation.MenuPage.ShowAdminActivities = false;
                // MainPage is replaced rather than pushed onto, so the whole navigation stack is
                // discarded. The FirstLoadPage is created after the configuration above has been
                // written.
                var firstPage = new global::Prometheus.Navigation.FirstLoadPage("Sto scaricando i dati necessari a visualizzare quest'app. Ci vorranno solo pochi attimi...");
                Xamarin.Forms.Application.Current.MainPage = new Valsaria.UI.Pages.NavigationPage(firstPage)
                {
                    BarTextColor = Color.FromHex("#D3DEDE"),
                    BarBackgroundColor = Color.FromHex("#69BFBB"),
                };
            }
        }
        // ------------------------------------------------------------------------------
        static public void LoadSingleCommunityUserById(string user_id, Action<global::Prometheus.Core.HttpResponses.CommunityUserListHttpResponse> continueWith = null, Action<Exception> errorCallBack = null)
        {
            // Handlers are attached before the request is sent. The result args are cast to the
            // typed HttpHelperEventArgs, and the response is passed to continueWith; both
            // callbacks are optional.
            var helper = new global::Prometheus.Core.Utils.HttpHelper();
            helper.OnResult += (sender, e) =>
            {
                var data = ((HttpHelperEventArgs<global::Prometheus.Core.HttpResponses.CommunityUserListHttpResponse>)e).response;
                continueWith?.Invoke(data);
            };
            helper.OnError += (sender, e) =>
            {
                errorCallBack?.Invoke(e);
            };

            // Queries api_community.php with action get_users_list for the one user id.
            var getValues = new System.Collections.Generic.Dictionary<string, string>()
            {
                { "action", "get_users_list" },{ "user_id", user_id },
            };
            helper.Get<global::Prometheus.Core.HttpResponses.CommunityUserListHttpResponse>("api_community.php", getValues);
        }
        // ------------------------------------------------------------------------------
        static public void LoadUserData(Action<global::Prometheus.Core.HttpResponses.UserDataHttpResponse> continueWith = null, Action<Exception> errorCallBack = null)
        {
            var helper = new global::Prometheus.Core.Utils.HttpHelper();
            helper.Get<global::Prometheus.Core.HttpResponses.UserDataHttpResponse>("api_user_data.php");
            helper.OnResult += (sender, e) =>
            {
                var data = ((HttpHelperEventArgs<global::Prometheus.Core.HttpResponses.UserDataHttpResponse>)e).response;
                // Only a response with Success equal to 1 updates Core.Configs and saves the user.
                // continueWith still receives every response, successful or not.
                if (data.Success == 1)
                {
                    // The new data is compared with the stored data before it is overwritten, so
                    // the menu is rebuilt only when the two differ according to Equals.
                    bool isNew = data.Equals(global::Prometheus.Core.Configs.UserData) == false;
                    global::Prometheus.Core.Configs.UserData = data;
                    global::Prometheus.Core.Configs.InviteFriendText = data.invite_message;
                    global::Prometheus.Core.Configs.InviteClienteText = data.invite_cliente_messagge;
                    global::Prometheus.Core.Configs.SaveCurrentUser(data.user);
                    if (isNew)
                    {
                        global::Prometheus.Navigation.ControllerPage.RefreshMenu();
                    }
                }
                continueWith?.Invoke(data);
            };
            helper.OnError += (sender, e) =>
            {
                errorCallBack?.Invoke(e);
            };
        }
        // ------------------------------------------------------------------------------
        public static async void ResetDemo(Action<bool> continueWith = null)
        {
            // Asks before returning to the retailer app; declining calls continueWith with false
            // right away.
            bool confirmred = await DisplayAlert("Tornare a " + Core.Configs.RetailerAppName + "?", "Vuoi tornare a " + Core.Configs.RetailerAppName + "?", "Ok", "Annulla", AlertKind.Generic);
            if (confirmred)
            {
                // The app goes back to its own app id and name, and both are persisted just as in
                // ActivateDemo.
                Core.Configs.CurrentAppId = Core.Configs.AppId;
                Core.Configs.CurrentAppName = Core.Configs.AppName;
                Valsaria.Utils.UserPreferences.Save("current_app_id", Core.Configs.AppId);
                Valsaria.Utils.UserPreferences.Save("current_app_name", Core.Configs.AppName);
                Core.Configs.CurrentActivity = null;
                Valsaria.UI.Widgets.SmoothImageView.ClearImageCache();
                Core.Configs.LoadAtLeasOnce = false;
                global::Prometheus.Navigation.MenuPage.ShowAdminActivities = false;

                var firstPage = new global::Prometheus.Navigation.FirstLoadPage("Sto tornando a " + Core.Configs.RetailerAppName + ". Ci vorranno solo pochi attimi...");
                // On confirmation, continueWith(true) is not called at once. It runs from
                // FirstLoadPage's static LoadingOver event, when that event is raised.
                global::Prometheus.Navigation.FirstLoadPage.LoadingOver += (sender, args) =>
                {
                    continueWith?.Invoke(true);
                };
                Xamarin.Forms.Application.Current.MainPage = new Valsaria.UI.Pages.NavigationPage(firstPage)
                {
                    BarTextColor = Color.FromHex("#D3DEDE"),
                    BarBackgroundColor = Color.FromHex("#69BFBB"),
                };
            }
            else
            {
                continueWith?.Invoke(false);
            }
        }
        // ------------------------------------------------------------------------------
        public void WriteLine(object value)
        {
        }
        // ------------------------------------------------------------------------------
        public static Grid GetCardsPreview(string gateway, bool paypall = true)
        {
            // Builds a row-wrapped grid of payment logos for the gateway name; an unrecognized
            // name gives an empty grid. Braintree adds the PayPal logos only when paypall is true.
            Grid grd = new Grid()
            {
                Padding = new Thickness(0, 7, 0, 0),
            };
            var items = new System.Collections.Generic.List<string>();
            switch (gateway)
            {
                case "Satispay": items.Add("satispay.png"); break;
                case "ClearPay": items.Add("clearpay.png"); break;
                case "Stripe":
                    {
                        items.Add("visa1.png");
                        items.Add("mastercard1.png");
                        items.Add("americanExpress.png");
                        items.Add("logo3ds.png");
                    }
                    break;
                case "Braintree":
                    {
                        items.Add("visa1.png");
                        items.Add("mastercard1.png");
                        items.Add("maestro1.png");
                        items.Add("jcb.png");
                        items.Add("discoverNetworLogo.png");
                        items.Add("americanExpress.png");
                        items.Add("dinersclub.png");
                        items.Add("unionpay.png");
                        if (paypall)
                        {
                            items.Add("paypal.png");
                            items.Add("logo_3rate.png");
                        }
                    }
                    break;
                case "Paypal": { items.Add("paypal.png"); items.Add("logo_3rate.png"); } break;
            }
            int currentRow = -1;
            // mainAxe is the number of logos per row: one or two when there are exactly that many,
            // otherwise three.
            int mainAxe = 3;
            if (items.Count == 1) { mainAxe = 1; }
            else if (items.Count == 2) { mainAxe = 2; }
            // Column 0 is a star column that absorbs the spare width, so the logos sit in the
            // auto-sized columns to its right. One logo, or none, gets three columns, and two or
            // more get four.
            grd.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grd.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            if (items.Count == 2)
            {
                grd.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
            if (items.Count > 2)
            {
                grd.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
            grd.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            for (int i = 0; i < items.Count; i++)
            {
                // Logo i goes to column (i mod mainAxe) + 1, and a new row starts at each column
                // 1. Stripe's four logos fill columns 1 to 3 of row 0 and column 1 of row 1.
                // Braintree with PayPal has ten logos and takes four rows.
                var countX = (i % mainAxe) + 1;
                if (countX == 1)
                {
                    grd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    currentRow++;
                }
                // Card marks are 34 by 21. The wider ClearPay and Satispay logos get a width of
                // 92, each with its own height.
                int imgHeight = 21;
                int imgWidth = 34;
                if (items[i] == "clearpay.png")
                {
                    imgHeight = 36;
                    imgWidth = 92;
                }
                if (items[i] == "satispay.png")
                {
                    imgHeight = 29;
                    imgWidth = 92;
                }
                var img = new Image()
                {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromFile(items[i]),
                    HeightRequest = imgHeight,
                    WidthRequest = imgWidth,
                };
                grd.Children.Add(img, countX, currentRow);
            }
            return grd;
        }

        // ------------------------------------------------------------------------------
        public static string NumberFormat(object value, bool showValuta = true)
        {
            try
            {
                string result = "";
                string separator = "";
                // A string is read with the invariant culture after commas become points, so
                // "1234,5" and "1234.5" both parse as 1234.5, and a decimal (a lottery's prize) is
                // taken as its double. A string that does not parse, or a value of another type,
                // ends in the catch and yields "".
                if (value is string) { value = double.Parse(((string)value).Replace(",", ".").Trim(), System.Globalization.CultureInfo.InvariantCulture); }
                if (value is decimal) value = (double)(decimal)value;
                // Only values from 1000 up get the grouping format. So 999.5 formats as "999.50"
                // and 1234.5 as "1,234.50", before the separators are swapped.
                if ((double)value >= 1000)
                {
                    separator = "{0:0,0.00}";
                }
                else
                {
                    separator = "{0:0.00}";
                }

                if (showValuta)
                {
                    // The currency symbol from Configs.Valuta is put in front, followed by a
                    // space, inside the format string itself.
                    result = string.Format(System.Globalization.CultureInfo.InvariantCulture, global::Prometheus.Core.Configs.Valuta + " " + separator, value);
                }
                else
                {
                    result = string.Format(System.Globalization.CultureInfo.InvariantCulture, separator, value);
                }
                // The three replacements go through a placeholder so the comma and point swap
                // without one overwriting the other. The invariant culture groups by comma and uses
                // a point for decimals, so 1234.5 formats to "1,234.50", becomes "1*234.50", then
                // takes Decimali for the point and Migliaia for the star. With Migliaia "." and
                // Decimali "," that gives "1.234,50".
                result = result.Replace(",", "*");
                result = result.Replace(".", global::Prometheus.Core.Configs.Decimali);
                result = result.Replace("*", global::Prometheus.Core.Configs.Migliaia);
                return result;
            }
            catch
            {
                return "";
            }
        }
        // ------------------------------------------------------------------------------
    }
}
