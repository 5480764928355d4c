/*
 * Searches records through an HTTP GET to api_schede.php and shows each one as a SchedaView inside
 * SchedeStack. The first DidAppear calls Refresh with empty text, which sends no request and only
 * draws the current list or a placeholder text. Pressing search calls Refresh with the typed text:
 * it goes through GenericHelpers.CheckLogin, clears the stack, sends the request, stores the
 * returned list in ElencoSchede and redraws on the main thread. Emptying the search bar sets the
 * list to null and redraws. Under one configuration, a toolbar button opens a modal page for
 * adding a new record and refreshes the page when it reports a new one.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

using System.Net.Http.Headers;
using Xamarin.Forms;
using static Prometheus.Core.Configs;

using Prometheus.Core.Entities;
using Valsaria.UI.Pages;
using Valsaria.Utils;

using Prometheus.UtilityPages.Core;
using Prometheus.Helpers;
using Prometheus.Navigation;
using Prometheus.Core.Utils;

namespace Prometheus.UtilityPages
{
    public partial class SchedeListPage : LoadingPage, IRefreshablePage
    {

        /// <summary>
        /// Set on the first DidAppear so that only the first appearance triggers Refresh; later
        /// appearances keep whatever the stack already shows.
        /// </summary>
        bool _loaded = false;

        /// <summary>
        /// Holds the last successful search result; LoadView draws only from this list, and
        /// SearchTextChanged sets it to null.
        /// </summary>
        public List<Scheda> ElencoSchede { get; set; }
        public bool isModal { get; set; }
        public EventHandler OnModalClosed { get; set; }
        public SchedeConfig Config { get; set; }
        public bool LoginRequiredNew { get; set; }

        public SchedeListPage(SchedeConfig configurazione)
        {
            InitializeComponent();
            this.Config = configurazione;

            Title = Config.titolo_1;
            SearchBar.Placeholder = Config.placeholder;

            if (Device.RuntimePlatform == Device.Android)
            {
                SearchBar.HeightRequest = 45;
                SearchBar.Margin = new Thickness(0, 0, 0, 5);
            }

            // The add button exists only when Config.visibilita is not 1 and Config.mode is 1; its
            // click passes true to CheckLogin, whereas Refresh passes Config.login_required.
            if (Config.visibilita != 1 && Config.mode == 1)
            {
                ToolbarItems.Add(new ToolbarItem("Aggiungi Nuovo", "add.png", () =>
                {
                   
                    GenericHelpers.CheckLogin(async () =>
                    {
                        var newScheda = new SchedeNuovo
                        {
                            Title = Config.titolo_2,
                            Testo = Config.testo_2
                        };

                        newScheda.isModal = true;

                        // After a new record is created, the search text is emptied and Refresh
                        // runs with empty text, so the stack is redrawn from the current
                        // ElencoSchede without a new request.
                        newScheda.OnNewOne += async (sender1, e1) =>
                        {
                            await Prometheus.DisplayAlert(global::Prometheus.Resources.Strings.Get(global::Prometheus.Resources.LanguageKeys.SuccessKey), "", Valsaria.Resources.Strings.Get(Valsaria.Resources.LanguageKeys.CloseKey), AlertKind.Success);
                            SearchBar.Text = "";
                            this.Refresh();
                        };

                        var navPage = new Valsaria.UI.Pages.NavigationPage(newScheda)
                        {
                            BarBackgroundColor = MainColors[0],
                            BarTextColor = TextColors[0],
                        };

                        // The close button resets the custom controller page before closing the
                        // modal, undoing the SetCustomControllerPage call made after opening.
                        navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png",
                                                  () =>
                                                  {
                                                      Device.BeginInvokeOnMainThread(() =>
                                                      {
                                                          ControllerPage.ResetCustomControllerPage();
                                                          ControllerPage.CloseModalPage();
                                                      });
                                                  },
                                                  ToolbarItemOrder.Default, 0));

                        await ControllerPage.OpenModalPageAsync(navPage);

                        ControllerPage.SetCustomControllerPage(navPage);

                    }, true);
                }));
            }

            DidAppear += (sender, e) =>
            {
                if (_loaded == false)
                {
                    _loaded = true;
                    Refresh();
                }
            };

        }

        public void Refresh()
        {
            // Empty text always sends LoadRequest down its no-request branch, so this overload
            // only redraws.
            Refresh("", true);
        }

        public void Refresh(string text, bool ShowLoader)
        {
            // Ignores its argument, because the result handler stores response.schede in
            // ElencoSchede before invoking it; LoadView is queued on the main thread because it
            // changes SchedeStack.
            Action<SchedaHttpResponse> completioncallback = (SchedaHttpResponse response) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    LoadView();
                });
            };

            GenericHelpers.CheckLogin(() =>
                  {
                      // The stack is cleared before the request, so old results are gone while the
                      // loader shows; LoadView clears it again before drawing.
                      SchedeStack.Children.Clear();

                      LoadRequest(text, completioncallback, ShowLoader);
                  }, Config.login_required);

        }
        void LoadRequest(string text, Action<SchedaHttpResponse> completionCallBack = null, bool showLoader = true)

        {
            // With text, the loader shows only when showLoader is true and a request is sent; with
            // null or empty text, no loader and no request.
            if (!string.IsNullOrEmpty(text))
            {
                IsLoading = showLoader;

                var d = new Dictionary<string, string>();

                d["action"] = "get_schede";
                d["testo"] = text;

                var http = new HttpHelper();
                http.Get<SchedaHttpResponse>("api_schede.php", d);
                http.OnResult += async (sender, e) =>
                {
                    var eapi = (HttpHelperEventArgs<SchedaHttpResponse>)e;
                    var response = eapi.response;

                // Only Success equal to 1 counts as success; any other value shows response.Error
                // in an alert and leaves ElencoSchede unchanged.
                if (response.Success == 1)
                    {
                        ElencoSchede = response.schede;

                        // The callback runs before IsLoading is cleared, but it only queues
                        // LoadView.
                        completionCallBack?.Invoke(response);
                        IsLoading = false;

                    }
                    else
                    {
                        IsLoading = false;
                        await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get(Valsaria.Resources.LanguageKeys.ErrorKey), response.Error, 
                            Valsaria.Resources.Strings.Get(Valsaria.Resources.LanguageKeys.CloseKey), AlertKind.Error);
                    }

                };

                // On transport failure the loader is hidden and an unknown-error alert is shown;
                // the list is not touched.
                http.OnError += async (sender, e) =>
                {
                    IsLoading = false;
                    await Prometheus.DisplayUnknownError(e);
                };
            }
            else
            {
                // With no search text, redraws from the current ElencoSchede, which is null after
                // the bar has been emptied.
                Device.BeginInvokeOnMainThread(() =>
                {
                    LoadView();
                });
            }
        }

        SchedaView GetSchedaView(Scheda scheda)
        {
            var view = new SchedaView(scheda);
            return view;
        }

        void LoadView()
        {
            SchedeStack.Children.Clear();
            // A null or empty list gives three outcomes: with search text, a no-results alert;
            // without text but with SchedeConfiguration.testo_1 set, that text in a centred white
            // box; otherwise an empty stack.
            if (ElencoSchede != null && ElencoSchede.Count > 0)
            {
                foreach (var scheda in ElencoSchede)
                {
                    var schedaView = GetSchedaView(scheda);
                    SchedeStack.Children.Add(schedaView);

                }
            }
            else
            {
                if (!String.IsNullOrEmpty(SearchBar.Text)) {
                    Prometheus.DisplayAlert(global::Prometheus.Resources.Strings.Get(global::Prometheus.Resources.LanguageKeys.NoresultKey), "", Valsaria.Resources.Strings.Get(Valsaria.Resources.LanguageKeys.CloseKey), AlertKind.Generic);
                } else if (!string.IsNullOrEmpty(SchedeConfiguration.testo_1)) {
                    var firstTextView = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        Padding = 10,
                        Spacing = 15,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        BackgroundColor = Color.White
                    };


                    var testolabel = new Label
                    {
                        FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null,
                        FontSize = 14,
                        TextColor = Xamarin.Forms.Color.FromHex("#303030"),
                        Text = SchedeConfiguration.testo_1.ToString()
                    };

                    firstTextView.Children.Add(testolabel);

                    SchedeStack.Children.Add(firstTextView);
                }
            }
        }

        void Handle_SearchButtonPressed(object sender, EventArgs e)
        {
            SearchBar.Unfocus();

            // Null or empty text does nothing, so pressing search on an empty bar does not reload.
            var text = SearchBar.Text;

            // Load the list...
            if (text?.Length > 0)
            {
                Refresh(text, true);
            }
        }

        void SearchTextChanged(object sender, TextChangedEventArgs e)
        {

            // Setting the list to null while the bar is empty makes LoadView show the testo_1
            // placeholder instead of the no-results alert.
            if (string.IsNullOrEmpty(SearchBar.Text))
            {
                ElencoSchede = null;
                Device.BeginInvokeOnMainThread(() =>
                {
                    LoadView();
                });
            }
        }

    }

    /// <summary>
    /// One search result as deserialized from the response, with every field kept as a string and
    /// its fields list in campi.
    /// </summary>
    public class Scheda
    {
        public String id { get; set; }
        public String id_utente { get; set; }
        public String utente { get; set; }
        public String data { get; set; }
        public List<MissingField> campi { get; set; }
    }

    /// <summary>
    /// Adds the schede list to HttpResponse, which supplies the Success and Error values that
    /// LoadRequest checks.
    /// </summary>
    public class SchedaHttpResponse : HttpResponse
    {
        public List<Scheda> schede { get; set; }
    }

}
