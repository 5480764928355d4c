/*
 * Shows one QuataRel record, fetched from api_quatarel.php with action get_quatarel by the id
 * given to the constructor, and lets the viewer act on it. The first DidAppear calls Refresh,
 * which runs LoadRequest; on success LoadRequest stores Quatarel and the callback rebuilds every
 * control on the main thread through LoadView. LoadView sets labels and visibility from the
 * viewer's role (tipo_quatarel), the record's ids and string flags, and fills child views for
 * co-host history and periods. The popups and the key handover requests reload the record through
 * Refresh when they are dismissed or succeed, so the page never edits Quatarel locally. The
 * handlers all read Quatarel, so they depend on a load that has already succeeded.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core.Utils;
using Valsaria.UI.Pages;
using Prometheus.Core;
using Prometheus.Core.HttpResponses;
using Prometheus.FirstTheme.Product.Core;
using Prometheus.Popups;
using Lorvara;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.Utils;
using Valsaria.Resources;
using Prometheus.Resources;
using Prometheus.FirstTheme.Product.Chat;
using Prometheus.Navigation;

namespace Prometheus.FirstTheme.Product
{
    public partial class QuataRelPage : LoadingPage, IRefreshablePage
    {
        /// <summary>
        /// Sent as id_prenotazioni_prodotti by LoadRequest and by both key actions, so changing it
        /// before a Refresh makes the page load and act on a different record.
        /// </summary>
        public string IdPrenotazioneProdotto { get; set; }

        /// <summary>
        /// The last record loaded. It is null until the first successful LoadRequest, and each
        /// later success replaces it whole. LoadView and every action handler read it directly.
        /// </summary>
        public QuataRel Quatarel { get; set; }

        /// <summary>
        /// Keeps DidAppear from starting a load after the first one. After that, reloads come only
        /// from explicit Refresh calls made by child views, popups and the key actions.
        /// </summary>
        bool _loaded = false;

        public QuataRelPage(string id_prenotazione_prodotto = null)
        {
            InitializeComponent();

            // The id is only stored here. Nothing is fetched until the page appears.
            IdPrenotazioneProdotto = id_prenotazione_prodotto;

            // _loaded is set before Refresh runs, so a second DidAppear while the first request is
            // still pending does not start another one.
            DidAppear += (sender, e) =>
            {
                if (!_loaded)
                {
                    _loaded = true;
                    Refresh();
                }
            };
            // Only the text is fixed here. The button becomes visible in Refresh's callback once a
            // record has loaded.
            SubmitButton.Text = "APRI LA CHAT";


        }

        /// <summary>
        /// Reloads with the page loader shown. Child views, popups and the key actions all reload
        /// through this overload.
        /// </summary>
        public void Refresh()
        {
            Refresh(true);
        }

        /// <summary>
        /// ShowLoader only decides what LoadRequest sets IsLoading to. The callback runs only when
        /// the server reports Success 1, so a failed reload keeps the previous view on screen.
        /// </summary>
        public void Refresh(bool ShowLoader)
        {
            Action<QuataRelHttpResponse> completionCallBack = (response) =>
            {
                // LoadView changes Xamarin.Forms controls, so the work is posted to the main
                // thread instead of running on whatever thread delivered the HTTP result.
                Device.BeginInvokeOnMainThread(() =>
               {
                   LoadView();
                   // The chat button stays hidden until a load succeeds, because ApriChat reads
                   // Quatarel and would find it null before that.
                   SubmitButton.IsVisible = true;
               });

            };
            LoadRequest(completionCallBack, ShowLoader);
        }

        public bool isModal { get; set; }
        public EventHandler OnModalClosed { get; set; }

        /// <summary>
        /// Fetches the job by IdPrenotazioneProdotto. On success it stores Quatarel before the
        /// callback runs, so LoadView sees the new data.
        /// </summary>
        void LoadRequest(Action<QuataRelHttpResponse> completionCallBack = null, bool showLoader = true)
        {
            // With showLoader false, IsLoading is also set to false. A silent reload therefore
            // clears a loader that something else turned on.
            this.IsLoading = showLoader;

            var urlParameters = new Dictionary<string, string>()
                {
                {"action","get_quatarel"},
                { "id_prenotazioni_prodotti",IdPrenotazioneProdotto },
                };

            var http = new HttpHelper();

            http.Get<QuataRelHttpResponse>("api_quatarel.php", urlParameters, null, true);

            http.OnResult += async (object sender, EventArgs e) =>
            {
                // The args are cast to the generic type used in the Get call above. With an 'as'
                // cast, a type mismatch yields null rather than throwing at this line.
                var eventArgs = e as HttpHelperEventArgs<QuataRelHttpResponse>;
                var response = eventArgs.response;

                // Success is an integer flag. Any value other than 1 shows response.Error in an
                // alert and leaves both Quatarel and the view unchanged.
                if (response.Success == 1)
                {
                    // Quatarel has to be assigned before the callback, because LoadView reads it.
                    Quatarel = response.quatarel;
                    completionCallBack?.Invoke(response);
                    // Refresh's callback only queues LoadView, so the loader can turn off just
                    // before the view is rebuilt.
                    IsLoading = false;
                }
                else
                {
                    await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                }
            };

            // Exceptions from the request arrive here instead of in OnResult. The loader is
            // cleared first, then the generic error dialog is shown.
            http.OnError += async (object sender, Exception e) =>
            {
                IsLoading = false;
                await Prometheus.DisplayUnknownError(e);
            };

        }

        /// <summary>
        /// Builds one co-host history row and wires its ItemRefreshed to a full Refresh. A change
        /// made inside the row therefore reloads the whole record, not just that row.
        /// </summary>
        private QuataRelCohost GetCohostView(string can_voto, CoHost cohost, QuataRelPage page)
        {
            var view = new QuataRelCohost(can_voto, cohost, page);

            view.ItemRefreshed += (object sender, EventArgs args) =>
            {
                Refresh();
            };
            return view;
        }

        /// <summary>
        /// Same wiring for period rows. Each call creates a fresh view, and LoadView clears the
        /// stack before adding rows, so a reload does not stack duplicates.
        /// </summary>
        private QuataRelPeriodo GetPeriodoView(Periodi periodo, QuataRel quatarel, QuataRelPage page)
        {
            var view = new QuataRelPeriodo(periodo, quatarel, page);

            view.ItemRefreshed += (object sender, EventArgs args) =>
            {
                Refresh();
            };

            return view;
        }

        /// <summary>
        /// Rebuilds every label and visibility from Quatarel. Role checks compare tipo_quatarel,
        /// id_cliente and the current user's id, and all ids and flags are compared as strings such
        /// as "0" and "1".
        /// </summary>
        private void LoadView()
        {
            // For example, progressivo "12", id_cliente "7", id_attivita "3" and prodotto "P" give
            // "#12 - 7 - 3 | P". A null field simply leaves a gap, because string concatenation
            // treats null as empty.
            var titolo = "#" + Quatarel.progressivo + " - " + Quatarel.id_cliente + " - " + Quatarel.id_attivita + " | " + Quatarel.prodotto;
            // The page title is fixed text. The record's own details go into TitoloLbl instead.
            Title = "Area di Gestione";
            TitoloLbl.Text = titolo;

            // The label reads "indirizzo, cap comune (sigla) ", with one space before the opening
            // parenthesis and a trailing space after the closing one.
            ImmobileLbl.Text = Quatarel.indirizzo + ", " + Quatarel.cap + " " + Quatarel.comune + " (" + Quatarel.sigla + ") ";


            // Both service dates are parsed with the current culture's rules and shown as
            // dd/MM/yyyy, so any time part in the source text is dropped from the label.
            var date_inizio = DateTime.Parse(Quatarel.data_servizio);
            var date_fine = DateTime.Parse(Quatarel.data_servizio_fine);
            string dataStringServizio = "dd/MM/yyyy";
            InizioLbl.Text = date_inizio.ToString(dataStringServizio);
            FineLbl.Text = date_fine.ToString(dataStringServizio);

            // Concatenating null names yields empty strings in C#. A missing host or co-host
            // therefore shows a label containing a single space.
            HostLbl.Text = Quatarel.nome_utente + " " + Quatarel.cognome_utente;
            Cohost1Lbl.Text = Quatarel.nome_cohost1 + " " + Quatarel.cognome_cohost1;
            Cohost2Lbl.Text = Quatarel.nome_cohost2 + " " + Quatarel.cognome_cohost2;

            // "0000-00-00" is the server's "no date set" value (for cohost2's deactivation "" too,
            // as below), so Parse is only reached for real dates. A scheduled deactivation
            // outranks an admin request, and each line is shown only when the viewer holds that
            // co-host role.
            // a reload shows again a line an earlier load hid
            DeactCohost1Lbl.IsVisible = true;
            if (Quatarel.cohost1.deact_from != "0000-00-00" && Quatarel.tipo_quatarel == "COHOST1")
            {
                string dataString1 = "dd/MM/yyyy";
                var date_in1 = DateTime.Parse(Quatarel.cohost1.deact_from);
                DeactCohost1Lbl.Text = "COHOST1: Disabilitazione programmata per il " + date_in1.ToString(dataString1);
            }
            else if (Quatarel.cohost1.problem_from != "0000-00-00" && Quatarel.tipo_quatarel == "COHOST1")
            {
                string dataString1 = "dd/MM/yyyy";
                var date_in1 = DateTime.Parse(Quatarel.cohost1.problem_from);
                DeactCohost1Lbl.Text = "COHOST1: Richiesta intervento Admin entro il " + date_in1.ToString(dataString1);
            }
            else
            {
                DeactCohost1Lbl.IsVisible = false;
            }

            DeactCohost2Lbl.IsVisible = true;
            // A null cohost2 fails both tests and the line is hidden. A deact_from of "0000-00-00"
            // or "" passes on to the problem_from test instead.
            if (Quatarel.cohost2 != null && Quatarel.cohost2.deact_from != "0000-00-00" && Quatarel.cohost2.deact_from != "" && Quatarel.tipo_quatarel == "COHOST2")
            {
                string dataString1 = "dd/MM/yyyy";
                var date_in1 = DateTime.Parse(Quatarel.cohost2.deact_from);
                DeactCohost2Lbl.Text = "COHOST2: Disabilitazione programmata per il " + date_in1.ToString(dataString1);
            }
            else if (Quatarel.cohost2 != null && Quatarel.cohost2.problem_from != "0000-00-00" && Quatarel.tipo_quatarel == "COHOST2")
            {
                string dataString1 = "dd/MM/yyyy";
                var date_in1 = DateTime.Parse(Quatarel.cohost2.problem_from);
                DeactCohost2Lbl.Text = "COHOST2: Richiesta intervento Admin entro il " + date_in1.ToString(dataString1);
            }
            else
            {
                DeactCohost2Lbl.IsVisible = false;
            }

            // This button appears only for a primary (backup "0") co-host in either slot, and only
            // while stato is neither "evasa" nor "fatturata". When these tests fail, it keeps
            // whatever visibility it already had.
            if (Quatarel.backup == "0")
            {
                if (Quatarel.tipo_quatarel == "COHOST1" || Quatarel.tipo_quatarel == "COHOST2")
                {
                    if (Quatarel.stato != "evasa" && Quatarel.stato != "fatturata")
                    {
                        DeactCohostBtn.IsVisible = true;
                    }
                }
            }

            SwitchCohostBtn.Text = "SWITCH BACKUP <-> PRIMARIO";
            // The scheduled switch line appears for every role as soon as cohost2 carries a switch
            // date. Only the action button below depends on who the viewer is.
            if (Quatarel.cohost2 != null && Quatarel.cohost2.switch_from != "0000-00-00" && Quatarel.cohost2.switch_from != "")
            {
                SwitchCohost.IsVisible = true;

                string dataString1 = "dd/MM/yyyy";
                var date_in1 = DateTime.Parse(Quatarel.cohost2.switch_from);
                SwitchCohostLbl.Text = "Switch programmato per il " + date_in1.ToString(dataString1);
            }
            // The switch button is offered only when a second co-host id is set, the record is
            // marked backup "1", and the current user is the record's id_cliente. Cohost2 must
            // also be absent or have no scheduled deactivation.
            if (Quatarel.id_cohost2 != "0" && Quatarel.backup == "1" && Quatarel.id_cliente == Configs.GetCurrentUser().id)
            {
                if (Quatarel.cohost2 == null || Quatarel.cohost2.deact_from == "0000-00-00" || Quatarel.cohost2.deact_from == "")
                {
                    SwitchCohost.IsVisible = true;
                    SwitchCohostBtn.IsVisible = true;

                    // Writes the same text as the block above, so the label reads identically
                    // whichever block set it.
                    if (Quatarel.cohost2 != null && Quatarel.cohost2.switch_from != "0000-00-00" && Quatarel.cohost2.switch_from != "")
                    {
                        string dataString1 = "dd/MM/yyyy";
                        var date_in1 = DateTime.Parse(Quatarel.cohost2.switch_from);
                        SwitchCohostLbl.Text = "Switch programmato per il " + date_in1.ToString(dataString1);
                    }
                }
            }

            // csegna chiavi host
            if (Quatarel.tipo_quatarel == "HOST" && Quatarel.id_cohost1 != Configs.GetCurrentUser().id)
            {
                // The three role branches below each walk two steps, consegna and then riconsegna.
                // Each step has three states: nothing recorded (consegna_chiavi null, "" or the
                // zero timestamp), recorded but unconfirmed (conferma_* "0"), and confirmed, with
                // the timestamp shown as dd/MM/yyyy HH:mm. Only the first matching branch runs. A
                // viewer who matches none keeps the key controls from the previous load. This HOST
                // branch is skipped when the current user is also id_cohost1.
                if (Quatarel.consegna_chiavi == null || (Quatarel.consegna_chiavi != null && (Quatarel.consegna_chiavi.consegna == "" || Quatarel.consegna_chiavi.consegna == "0000-00-00 00:00:00")))
                {
                    ConsegnaChiaviLbl.IsVisible = false;
                    ConsegnaChiaviButton.IsVisible = true;
                    ConsegnaChiaviButton.Text = "Conferma messa in carico immobile";
                }
                else
                {
                    // Inside this else, consegna_chiavi is already known to be non-null, so the
                    // null test always passes. Here the host waits for the co-host's confirmation
                    // and has no button.
                    if (Quatarel.consegna_chiavi != null && Quatarel.consegna_chiavi.conferma_consegna == "0")
                    {
                        ConsegnaChiaviLbl.Text = "In attesa che il COHOST confermi la presa in carico immobile";
                        ConsegnaChiaviLbl.IsVisible = true;
                        ConsegnaChiaviButton.IsVisible = false;
                    }
                    else
                    {
                        // Any conferma_consegna other than "0" counts as confirmed, and the
                        // consegna timestamp is parsed and shown with its time.
                        string dataString = "dd/MM/yyyy HH:mm";
                        var date_in = DateTime.Parse(Quatarel.consegna_chiavi.consegna);
                        ConsegnaChiaviLbl.Text = "Chiavi consegnate il " + date_in.ToString(dataString);
                        ConsegnaChiaviLbl.IsVisible = true;
                        ConsegnaChiaviButton.IsVisible = false;
                    }
                }
                // riconsegna chiavi host

                if (Quatarel.consegna_chiavi == null || (Quatarel.consegna_chiavi != null && (Quatarel.consegna_chiavi.riconsegna == "" || Quatarel.consegna_chiavi.riconsegna == "0000-00-00 00:00:00")))
                {
                    // While no riconsegna is recorded, the host sees a waiting line only once
                    // can_riconsegna is "1". Before that, both riconsegna controls stay hidden.
                    if (Quatarel.consegna_chiavi != null && Quatarel.consegna_chiavi.can_riconsegna == "1")
                    {
                        RiconsegnaChiaviLbl.Text = "Riconsegna Chiavi: In attesa della riconsegna delle chiavi";
                        RiconsegnaChiaviLbl.IsVisible = true;
                        RiconsegnaChiaviButton.IsVisible = false;
                    }
                    else
                    {
                        RiconsegnaChiaviLbl.IsVisible = false;
                        RiconsegnaChiaviButton.IsVisible = false;
                    }


                }
                else
                {
                    // A riconsegna that is recorded but unconfirmed gives the host the button to
                    // confirm it. A confirmed one shows its timestamp, parsed the same way as
                    // consegna above.
                    if (Quatarel.consegna_chiavi != null && Quatarel.consegna_chiavi.conferma_riconsegna == "0")
                    {
                        RiconsegnaChiaviLbl.IsVisible = false;
                        RiconsegnaChiaviButton.Text = "Conferma la riconsegna delle chiavi";
                        RiconsegnaChiaviButton.IsVisible = true;
                    }
                    else
                    {
                        string dataString = "dd/MM/yyyy HH:mm";
                        var date_in = DateTime.Parse(Quatarel.consegna_chiavi.riconsegna);
                        RiconsegnaChiaviLbl.Text = "Chiavi riconsegnate il " + date_in.ToString(dataString);
                        RiconsegnaChiaviLbl.IsVisible = true;
                        RiconsegnaChiaviButton.IsVisible = false;
                    }
                }


            }
            // consegna chiavi cohost
            else if (Quatarel.tipo_quatarel == "COHOST1" && Quatarel.id_cohost1 != Quatarel.id_cliente)
            {
                // Runs only when co-host 1 is not also the client. The roles mirror the host's:
                // the co-host waits while nothing is recorded, then gets the button to confirm the
                // handover once a consegna awaits confirmation.
                if (Quatarel.consegna_chiavi == null || (Quatarel.consegna_chiavi != null && (Quatarel.consegna_chiavi.consegna == "" || Quatarel.consegna_chiavi.consegna == "0000-00-00 00:00:00")))
                {
                    ConsegnaChiaviLbl.Text = "Consegna Chiavi in corso. Resta in attesa che ti venga messo in carico l'immobile. ";
                    ConsegnaChiaviLbl.IsVisible = true;
                    ConsegnaChiaviButton.IsVisible = false;
                }
                else
                {
                    if (Quatarel.consegna_chiavi != null && Quatarel.consegna_chiavi.conferma_consegna == "0")
                    {
                        ConsegnaChiaviLbl.IsVisible = false;
                        ConsegnaChiaviButton.IsVisible = true;
                        ConsegnaChiaviButton.Text = "Conferma presa in carico immobile";
                    }
                    else
                    {
                        string dataString = "dd/MM/yyyy HH:mm";
                        var date_in = DateTime.Parse(Quatarel.consegna_chiavi.consegna);
                        ConsegnaChiaviLbl.Text = "Chiavi consegnate il " + date_in.ToString(dataString);
                        ConsegnaChiaviLbl.IsVisible = true;
                        ConsegnaChiaviButton.IsVisible = false;
                    }
                }
                // riconsegna chiavi cohost
                if (Quatarel.consegna_chiavi == null || (Quatarel.consegna_chiavi != null && (Quatarel.consegna_chiavi.riconsegna == "" || Quatarel.consegna_chiavi.riconsegna == "0000-00-00 00:00:00")))
                {
                    // The co-host starts the riconsegna. Its button appears when can_riconsegna is
                    // "1" and nothing is recorded yet. Once a riconsegna is recorded, it waits for
                    // the host to confirm it.
                    if (Quatarel.consegna_chiavi != null && Quatarel.consegna_chiavi.can_riconsegna == "1")
                    {
                        RiconsegnaChiaviLbl.IsVisible = false;
                        RiconsegnaChiaviButton.Text = "Riconsegna le chiavi all'HOST";
                        RiconsegnaChiaviButton.IsVisible = true;
                    }
                    else
                    {
                        RiconsegnaChiaviLbl.IsVisible = false;
                        RiconsegnaChiaviButton.IsVisible = false;
                    }
                }
                else
                {
                    if (Quatarel.consegna_chiavi != null && Quatarel.consegna_chiavi.conferma_riconsegna == "0")
                    {
                        RiconsegnaChiaviLbl.Text = "Riconsegna Chiavi: In attesa che l'HOST confermi il ritiro delle chiavi";
                        RiconsegnaChiaviLbl.IsVisible = true;
                        RiconsegnaChiaviButton.IsVisible = false;
                    }
                    else
                    {
                        string dataString = "dd/MM/yyyy HH:mm";
                        var date_in = DateTime.Parse(Quatarel.consegna_chiavi.riconsegna);
                        RiconsegnaChiaviLbl.Text = "Chiavi riconsegnate il " + date_in.ToString(dataString);
                        RiconsegnaChiaviLbl.IsVisible = true;
                        RiconsegnaChiaviButton.IsVisible = false;
                    }
                }
            }
            // consegna chiavi cohost2
            else if (Quatarel.tipo_quatarel == "COHOST2" && Quatarel.backup == "0")
            {
                // Co-host 2 as primary (backup "0") only ever sees status lines. Every state in
                // this branch hides both key buttons. A co-host 2 with backup "1" matches no
                // branch at all.
                if (Quatarel.consegna_chiavi == null || (Quatarel.consegna_chiavi != null && (Quatarel.consegna_chiavi.consegna == "" || Quatarel.consegna_chiavi.consegna == "0000-00-00 00:00:00")))
                {
                    ConsegnaChiaviLbl.Text = "Consegna Chiavi: In attesa della consegna delle chiavi ";
                    ConsegnaChiaviLbl.IsVisible = true;
                    ConsegnaChiaviButton.IsVisible = false;
                }
                else
                {
                    if (Quatarel.consegna_chiavi != null && Quatarel.consegna_chiavi.conferma_consegna == "0")
                    {
                        ConsegnaChiaviLbl.Text = "In attesa che il COHOST confermi il ritiro delle chiavi";
                        ConsegnaChiaviLbl.IsVisible = true;
                        ConsegnaChiaviButton.IsVisible = false;
                    }
                    else
                    {
                        string dataString = "dd/MM/yyyy HH:mm";
                        var date_in = DateTime.Parse(Quatarel.consegna_chiavi.consegna);
                        ConsegnaChiaviLbl.Text = "Chiavi consegnate il " + date_in.ToString(dataString);
                        ConsegnaChiaviLbl.IsVisible = true;
                        ConsegnaChiaviButton.IsVisible = false;
                    }
                }
                // riconsegna chiavi cohost
                if (Quatarel.consegna_chiavi == null || (Quatarel.consegna_chiavi != null && (Quatarel.consegna_chiavi.riconsegna == "" || Quatarel.consegna_chiavi.riconsegna == "0000-00-00 00:00:00")))
                {
                    if (Quatarel.consegna_chiavi != null && Quatarel.consegna_chiavi.can_riconsegna == "1")
                    {
                        RiconsegnaChiaviLbl.Text = "Riconsegna Chiavi: In attesa della riconsegna delle chiavi";
                        RiconsegnaChiaviLbl.IsVisible = true;
                        RiconsegnaChiaviButton.IsVisible = false;
                    }
                    else
                    {
                        RiconsegnaChiaviLbl.IsVisible = false;
                        RiconsegnaChiaviButton.IsVisible = false;
                    }
                }
                else
                {
                    if (Quatarel.consegna_chiavi != null && Quatarel.consegna_chiavi.conferma_riconsegna == "0")
                    {
                        RiconsegnaChiaviLbl.Text = "Riconsegna Chiavi: In attesa che l'HOST confermi il ritiro delle chiavi";
                        RiconsegnaChiaviLbl.IsVisible = true;
                        RiconsegnaChiaviButton.IsVisible = false;
                    }
                    else
                    {
                        string dataString = "dd/MM/yyyy HH:mm";
                        var date_in = DateTime.Parse(Quatarel.consegna_chiavi.riconsegna);
                        RiconsegnaChiaviLbl.Text = "Chiavi riconsegnate il " + date_in.ToString(dataString);
                        RiconsegnaChiaviLbl.IsVisible = true;
                        RiconsegnaChiaviButton.IsVisible = false;
                    }
                }
            }

            // vota il cohost
            if (Quatarel.can_voto == "1" && Quatarel.can_voto_host == "1")
            {
                VotiCohost.IsVisible = true;

                if (Quatarel.mio_voto_host.voto_data != "0000-00-00 00:00:00")
                {//mio boto cohost
                    VisualizzaVotiCohost.IsVisible = true;
                    DaiVotoCohost.IsVisible = false;
                    TuoVotoLbl.Text = Quatarel.mio_voto_host.voto;
                    TuoCommentoLbl.Text = Quatarel.mio_voto_host.voto_commento;
                }
                else
                {
                    VisualizzaVotiCohost.IsVisible = false;
                    DaiVotoCohost.IsVisible = true;
                }
            }
            else
            {
                VotiCohost.IsVisible = false;
            }


            // vota il cohost1
            if (Quatarel.can_voto == "1" && Quatarel.tipo_quatarel == "HOST" && Quatarel.cohost1.id_cliente != Quatarel.id_cliente
                && Quatarel.cohost1.id_cliente != Configs.GetCurrentUser().id)
            {
                // Voting on co-host 1 is offered only to the HOST role, and not when co-host 1 is
                // the client or the current user. voto_host_data follows the same zero-timestamp
                // rule to tell a given vote from a missing one.
                VotiCohost1.IsVisible = true;

                if (Quatarel.cohost1.voto_host_data != "0000-00-00 00:00:00")
                {//mio boto cohost
                    VisualizzaVotiCohost1.IsVisible = true;
                    DaiVotoCohost1.IsVisible = false;
                    TuoVotoLbl1.Text = Quatarel.cohost1.voto_host;
                    TuoCommentoLbl1.Text = Quatarel.cohost1.voto_host_commento;
                }
                else
                {
                    VisualizzaVotiCohost1.IsVisible = false;
                    DaiVotoCohost1.IsVisible = true;
                }
            }
            else
            {
                VotiCohost1.IsVisible = false;
            }


            // storico COHOST 1
            if (Quatarel.history_cohost1 != null && Quatarel.history_cohost1.Count > 0)
            {
                // The children are cleared before rows are added, so a reload replaces the history
                // instead of appending to it.
                HistoryBox1.IsVisible = true;
                HistoryStack1.Children.Clear();
                foreach (var history in Quatarel.history_cohost1)
                {
                    var historyView = GetCohostView(Quatarel.can_voto, history, this);

                    HistoryStack1.Children.Add(historyView);
                }
            }

            // storico COHOST 2
            if (Quatarel.history_cohost2 != null && Quatarel.history_cohost2.Count > 0)
            {
                HistoryBox2.IsVisible = true;
                HistoryStack2.Children.Clear();
                foreach (var history in Quatarel.history_cohost2)
                {
                    // Co-host 2 rows always get can_voto "0", whatever the record's flag says.
                    // Co-host 1 rows get Quatarel.can_voto.
                    var historyView = GetCohostView("0", history, this);

                    HistoryStack2.Children.Add(historyView);
                }
            }

            // Cleared before the null test, so a reload that returns no periodi leaves the stack
            // empty.
            PeriodiStack.Children.Clear();
            if (Quatarel.periodi != null && Quatarel.periodi.Count > 0)
            {
                foreach (var periodo in Quatarel.periodi)
                {
                    var historyView = GetPeriodoView(periodo, Quatarel, this);

                    PeriodiStack.Children.Add(historyView);
                }
            }
        }

        // action switch backup con Primario
        void SwitchCohostAction(object sender, EventArgs e)
        {
            // The same popup handles the switch (true) and the deactivation (false, below). It
            // receives the record id and the viewer's role. Its OnDismiss reloads the record, so
            // the page shows whatever the popup changed on the server.
            var frm = new global::Prometheus.Popups.QuatarelDeact(Quatarel.id, Quatarel.tipo_quatarel, true).GetThemedPopup();
            frm.isBlocking = false;

            ((IPopupHelper)(Application.Current)).RegisterPopup(frm);

            frm.OnDismiss += (object s, EventArgs a) =>
            {
                Refresh();
            };
        }

        // action disattiva Backup
        void DeactCohostAction(object sender, EventArgs e)
        {
            // Deactivation variant of the popup used by SwitchCohostAction, with the same reload
            // on dismiss.
            var frm = new global::Prometheus.Popups.QuatarelDeact(Quatarel.id, Quatarel.tipo_quatarel, false).GetThemedPopup();
            frm.isBlocking = false;

            ((IPopupHelper)(Application.Current)).RegisterPopup(frm);

            frm.OnDismiss += (object s, EventArgs a) =>
            {
                Refresh();
            };
        }

        // action vota la gestione
        void VotaHostAction(object sender, EventArgs e)
        {
            // The vote popup needs the product image, so the product is fetched first through
            // VotaAction. The popup is then built in its callback, aimed at role "HOST" and the
            // record's id_cliente.
            Action<GetProductHttpResponse> completionCallBack = (response) =>
            {
                var frm = new global::Prometheus.Popups.QuatarelVoto(Quatarel.id, "HOST", Quatarel.id_cliente, response.immagine, "DAI UN VOTO ALL'HOST").GetThemedPopup();
                frm.isBlocking = false;

                ((IPopupHelper)(Application.Current)).RegisterPopup(frm);

                frm.OnDismiss += (object s, EventArgs a) =>
                {
                    Refresh();
                };
            };
            VotaAction(completionCallBack);
        }

        // action vota la gestione
        void VotaCohost1Action(object sender, EventArgs e)
        {
            Action<GetProductHttpResponse> completionCallBack = (response) =>
            {
                // Same flow as VotaHostAction, aimed at role "COHOST" and id_cohost1.
                var frm = new global::Prometheus.Popups.QuatarelVoto(Quatarel.id, "COHOST", Quatarel.id_cohost1, response.immagine, "DAI UN VOTO AL COHOST").GetThemedPopup();
                frm.isBlocking = false;

                ((IPopupHelper)(Application.Current)).RegisterPopup(frm);

                frm.OnDismiss += (object s, EventArgs a) =>
                {
                    Refresh();
                };
            };
            VotaAction(completionCallBack);
        }

        /// <summary>
        /// Looks up the product by Quatarel.id_prodotto through api_add_item.php. It toggles the
        /// app-wide Prometheus.AppIsLoading instead of the page's IsLoading. It passes the response
        /// to the callback without checking Success, so callers read immagine from whatever came
        /// back.
        /// </summary>
        public void VotaAction(Action<GetProductHttpResponse> completionCallBack = null)
        {
            Prometheus.AppIsLoading = true;

            var urlParameters = new Dictionary<string, string>()
                {
                { "id_prodotto",Quatarel.id_prodotto },
                {"action","get_product"}
                };

            var http = new HttpHelper();

            http.Get<GetProductHttpResponse>("api_add_item.php", urlParameters, null, true);

            http.OnResult += (object sender, EventArgs e) =>
            {
                var eventArgs = e as HttpHelperEventArgs<GetProductHttpResponse>;

                var response = eventArgs.response;

                Prometheus.AppIsLoading = false;

                completionCallBack?.Invoke(response);
            };

            http.OnError += async (object sender, Exception e) =>
            {
                // On an exception the callback never runs, so no vote popup opens.
                await Prometheus.DisplayUnknownError(e);
            };
        }

        // action consegna Chiavi
        async void ConsegnaChiaviAction(object sender, EventArgs e)
        {

            // Nothing is sent unless the user confirms in the dialog. Cancelling leaves the page
            // unchanged.
            if (await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Confirm"), "Confermi l'operazione?", global::Prometheus.Resources.Strings.Get("Confirm"), Valsaria.Resources.Strings.Get("Cancel"), AlertKind.Success))
            {

                this.IsLoading = true;

                // The request carries the record id and the viewer's tipo_quatarel, so one action
                // name covers both the host's and the co-host's handover step.
                var urlParameters = new Dictionary<string, string>()
                {
                {"action","consegna_chiavi"},
                { "id_prenotazioni_prodotti",IdPrenotazioneProdotto },
                {"tipo_quatarel",Quatarel.tipo_quatarel }
                };

                var http = new HttpHelper();

                http.Get<HttpResponse>("api_quatarel.php", urlParameters, null, true);

                http.OnResult += async (object sender1, EventArgs e1) =>
                {
                    var eventArgs = e1 as HttpHelperEventArgs<HttpResponse>;
                    var response = eventArgs.response;

                    // On success the record is reloaded, so LoadView moves the key controls to
                    // their next state. Otherwise the server's error text is shown.
                    if (response.Success == 1)
                    {
                        IsLoading = false;
                        Refresh();
                    }
                    else
                    {
                        await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                    }
                };

                http.OnError += async (object sender1, Exception e1) =>
                {
                    IsLoading = false;
                    await Prometheus.DisplayUnknownError(e1);
                };
            }
        }

        // action Riconsegna Chiavi
        async void RiconsegnaChiaviAction(object sender, EventArgs e)
        {

            // Same flow as ConsegnaChiaviAction, sending the riconsegna_chiavi action instead.
            if (await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Confirm"), "Confermi l'operazione?", global::Prometheus.Resources.Strings.Get("Confirm"), Valsaria.Resources.Strings.Get("Cancel"), AlertKind.Success))
            {

                this.IsLoading = true;

                var urlParameters = new Dictionary<string, string>()
                {
                {"action","riconsegna_chiavi"},
                { "id_prenotazioni_prodotti",IdPrenotazioneProdotto },
                {"tipo_quatarel",Quatarel.tipo_quatarel }
                };

                var http = new HttpHelper();

                http.Get<HttpResponse>("api_quatarel.php", urlParameters, null, true);

                http.OnResult += async (object sender1, EventArgs e1) =>
                {
                    var eventArgs = e1 as HttpHelperEventArgs<HttpResponse>;
                    var response = eventArgs.response;

                    // On success the record is reloaded so the riconsegna line and button move to
                    // their next state.
                    if (response.Success == 1)
                    {
                        IsLoading = false;
                        Refresh();
                    }
                    else
                    {
                        await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                    }
                };

                http.OnError += async (object sender1, Exception e1) =>
                {
                    IsLoading = false;
                    await Prometheus.DisplayUnknownError(e1);
                };
            }
        }

        // action Apri Chat
        async void ApriChat(object sender, EventArgs e)
        {
            // Writing is allowed by default. It is turned off for a closed record (stato "evasa"
            // or "fatturata") or for a former co-host role (EXCOHOST1 or EXCOHOST2). The chat page
            // opens in every case.
            var can_write_chat = true;

            if (Quatarel.stato == "evasa" || Quatarel.stato == "fatturata" || Quatarel.tipo_quatarel == "EXCOHOST1" || Quatarel.tipo_quatarel == "EXCOHOST2")
            {
                can_write_chat = false;
            }

            // The chat is keyed by Quatarel.id, not by IdPrenotazioneProdotto.
            var chatPage = new QuatarelChatPage(Quatarel.id, can_write_chat);
            await ControllerPage.PushNewPage(chatPage);
        }
    }
}
