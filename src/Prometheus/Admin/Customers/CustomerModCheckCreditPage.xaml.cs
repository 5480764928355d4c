/*
 * Shows the credit page for one customer: a header with name, birthday, fidelity card and current
 * credit, above a TabbedView of operation and history tabs. LoadView builds both. It is public so
 * child tabs, which receive this page in their constructors, can call it to refresh everything.
 * _previousIndex keeps the selected tab across rebuilds. One Whitelabel and AdminAppId combination
 * keeps only the credit calculator tab and shows crediti without a currency in place of the credit
 * value.
 */
using System;
using System.Collections.Generic;
using Prometheus.Admin.Customers.Core;
using Prometheus.Core;
using Prometheus.Resources;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using Tab = Prometheus.Core.Entities.Tab;

namespace Prometheus.Admin.Customers
{
    public partial class CustomerModCheckCreditPage : Valsaria.UI.Pages.LoadingPage
    {
        Clienti _currentCliente{ get; set; }
        Core.TabbedView tabbedView {get;set;}
        /// <summary>
        /// Position of the credit-movements tab in the tab list, set in LoadView.
        /// </summary>
        int moovmentIndex = 0;
        int moovmentTesseraIndex = 0;

        bool refreshing = false;

        /// <summary>
        /// The selected tab, updated on every TabChanged so a rebuilt TabbedView reopens on the
        /// same tab.
        /// </summary>
        int _previousIndex = 0;

        /// <summary>
        /// Set at the first DidAppear; until then, LoadView leaves firing OnAppearing on the tabbed
        /// view to that handler.
        /// </summary>
        bool _loaded { get; set; } = false;


        int _index = 0;

        public CustomerModCheckCreditPage(Clienti currentCliente)
        {
            InitializeComponent();

            BackgroundColor = Configs.AdminConsoleBGColor;

            BarButton.MainColor = Configs.TextColors[0];

            CreditoLabel.TextColor = Configs.TextColors[0];
            CustomerName.TextColor = Configs.TextColors[0];
            CustomerBirthday.TextColor = Configs.TextColors[0];
            CreditoSubTitle.TextColor = Configs.TextColors[0];
            TesseraDetail.TextColor = Configs.TextColors[1];

            NavigationPage.SetHasNavigationBar(this, false);

            Title = "Modifica credito";

            

            _currentCliente = currentCliente;


            // Runs before the page appears, so _loaded is still false and OnAppearing is deferred
            // to DidAppear.
            LoadView();

            // On the first appearance only, restores the selected tab and forwards the appearing
            // event to the tabbed view.
            DidAppear += (object sender, EventArgs e) => {
                if (tabbedView != null && !_loaded) {
                    _loaded = true;
                    tabbedView.Index = _previousIndex;
                    tabbedView.OnAppearing?.Invoke(sender, e);
                }
            };


            Prometheus.TrackEvent("(ADMIN) Page: \"Modify Customer Credit\" visited (CustomerModCheckCreditPage)");
        }

        public void LoadView() {
            // With no customer there is nothing to show, so the page is popped off the navigation
            // stack.
            if (_currentCliente == null) {
                global::Prometheus.Navigation.ControllerPage.PopBack(true);
                return;
            }

            if (_currentCliente.tessera_fidelity != null)
            {
                // Two lines: the card name, then its points.
                string tesseraString = FirstTheme.Resources.Strings.Get("tessera") + ": " + _currentCliente.tessera_fidelity.nome + "\n" + FirstTheme.Resources.Strings.Get("punti_upper") + ": " + _currentCliente.tessera_fidelity.punti;

                TesseraDetail.Text = tesseraString;
                TesseraDetail.IsVisible = true;
            }
            else
            {
                TesseraDetail.IsVisible = false;
            }

            List<Tab> tabsList = new List<Tab>();
            // Outside the special Whitelabel/AdminAppId combination, the order is register,
            // calculate, credit, prizes, spese, credit movements and, when present, points card
            // movements; inside it, only the calculate tab is built.
            if (Configs.Whitelabel != "GARDARO" || Configs.AdminAppId != "2399") {
                Tab regTab = new Tab(global::Prometheus.Resources.Strings.Get("registra_spesa"), new RegisterMoovmentTab(_currentCliente, this));
                tabsList.Add(regTab);
            }

            Tab calcTab = new Tab(global::Prometheus.Resources.Strings.Get("calcola_spesa"), new CalculateCreditTab(_currentCliente, this));
            tabsList.Add(calcTab);

            var creditTabTitle = global::Prometheus.Resources.Strings.Get("buono_spesa_lower");
            if (Configs.Whitelabel == "GARDARO" && Configs.AdminAppId == "2399") {
                creditTabTitle = "SMART CREDIT";
            }

            if (Configs.Whitelabel != "GARDARO" || Configs.AdminAppId != "2399") {
                Tab modTab = new Tab(creditTabTitle, new ModCreditTab(_currentCliente, this){HeightRequest = 1});
                tabsList.Add(modTab);

                // ShowMoovmentTab shows prizes or credit movements depending on its third
                // argument, and each list tab is loaded before it is added.
                ShowMoovmentTab prizesTab = new ShowMoovmentTab(_currentCliente, this, global::Prometheus.Resources.Strings.Get("premi_lower"));
                prizesTab.LoadView();
                Tab prizeTab = new Tab(global::Prometheus.Resources.Strings.Get("premi_vinti_lower"), prizesTab);
                tabsList.Add(prizeTab);

                ShowSpesaMoovmentTab moovoTab = new ShowSpesaMoovmentTab(_currentCliente, this);
                moovoTab.LoadView();
                Tab moovTab = new Tab(global::Prometheus.Resources.Strings.Get("spese_lower"), moovoTab);
                tabsList.Add(moovTab);

                ShowMoovmentTab creditMoovmentTab = new ShowMoovmentTab(_currentCliente, this, "movimenti");
                creditMoovmentTab.LoadView();


                creditTabTitle = global::Prometheus.Resources.Strings.Get("mov_buono_spesa");
                if (Configs.Whitelabel == "GARDARO" && Configs.AdminAppId == "2399") {
                    creditTabTitle = "MOVIMENTI CREDITI";
                }

                Tab creditTab = new Tab(creditTabTitle, creditMoovmentTab);
                tabsList.Add(creditTab);
                // The list is register, calculate, credit, prizes, spese, credit movements at this
                // point, so this gives 5.
                moovmentIndex = tabsList.IndexOf(creditTab);

                // The points card movements tab is added only when has_tessera_punti is set.
                if (_currentCliente.has_tessera_punti) {
                    ShowTesseraMoovmentTab tesseraMoovmentTab = new ShowTesseraMoovmentTab(_currentCliente, this);
                    tesseraMoovmentTab.LoadView();
                    Tab tesseraTab = new Tab(global::Prometheus.Resources.Strings.Get("mov_tessera"), tesseraMoovmentTab);
                    tabsList.Add(tesseraTab);
                    moovmentTesseraIndex = tabsList.IndexOf(creditTab);
                }
            }

           


             

            // Each call creates a new TabbedView opened at _previousIndex, so a refresh requested
            // by a child tab keeps the user on the same tab.
            tabbedView = new TabbedView(tabsList, index:_previousIndex);
            tabsView.Content = tabbedView;
            // After the first appearance, DidAppear no longer forwards OnAppearing, so a rebuilt
            // view receives it here.
            if (_loaded) {
                tabbedView.OnAppearing?.Invoke(this, new EventArgs());
            }

            tabbedView.TabChanged += (object sender, EventArgs e) => {

                _previousIndex = tabbedView.Index;
            };




            CustomerName.Text = _currentCliente.nome_utente + " " + _currentCliente.cognome_utente;
            // The birthday line appears when today is the birthday or compleanno is anything other
            // than the empty string. A null compleanno also passes; the parse then throws, leaving
            // the line visible but blank.
            if (_currentCliente.is_compleanno || _currentCliente.compleanno != "") {
                CustomerBirthday.IsVisible = true;
                if (_currentCliente.is_compleanno) {
                    CustomerBirthday.Text = Strings.Get("today_birthday");
                }else {
                    try {
                        CustomerBirthday.Text = Strings.Get("birthday") + ": " + DateTime.Parse(_currentCliente.compleanno).ToString("dd/MM/yyyy");
                    }catch(Exception ex) {
                        CustomerBirthday.Text = "";
                    }

                }
    
            }else {
                CustomerBirthday.IsVisible = false;
            }

            // The credit is a large number followed by a smaller currency suffix; the special
            // combination shows crediti with no suffix.
            Span mysp = new Span { Text = _currentCliente.valore_credito, FontSize = 45 };
            Span mysp2 = new Span { Text = " " + Configs.Valuta, FontSize = 20 };

            if (Configs.Whitelabel == "GARDARO" && Configs.AdminAppId == "2399") {
                mysp = new Span { Text = _currentCliente.crediti, FontSize = 45 };
                mysp2 = new Span { Text = "", FontSize = 20 };
            }

            // when dealing with multiple Span controls it is 
            // better to put them in a FormattedString class
            var formattedString = new FormattedString();
            formattedString.Spans.Add(mysp);
            formattedString.Spans.Add(mysp2);
            // then assign the FormattedString to the label
            CreditoLabel.FormattedText = formattedString;

            if (Configs.Whitelabel == "GARDARO" && Configs.AdminAppId == "2399") {
                CreditoSubTitle.Text = "Smart Credit attuali";
            }else {
                CreditoSubTitle.Text = global::Prometheus.Resources.Strings.Get("valore_buono_spesa");
            }

        }

        /// <summary>
        /// Pops this page; the page needs its own back action because the constructor hides the
        /// navigation bar.
        /// </summary>
        async void GoBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
