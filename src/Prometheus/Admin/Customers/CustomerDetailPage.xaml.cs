/*
 * Shows a read-only detail page for one customer: the full name as a heading, then a stack of
 * IscrittiCampoView rows. The rows cover e-mail, associated agent, custom fields, vote,
 * registration date and last activity date. The constructor stores the customer and builds the
 * rows once, and a null customer leaves the page empty.
 */
using System;

using Prometheus.Admin.Customers.Core;
using Prometheus.Core;
using Prometheus.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Prometheus.Admin.Customers
{
    public partial class CustomerDetailPage : Valsaria.UI.Pages.BaseContentPage
    {
        Clienti _currentCliente { get; set; }

        public CustomerDetailPage(Clienti currentCliente)
        {
            InitializeComponent();

            Title = "Dettaglio iscritto";

            _currentCliente = currentCliente;
            LoadView();
        }

        private void LoadView() {
            if (_currentCliente == null) {
                return;
            }

            IscittoNome.Text = _currentCliente.nome_utente + " " + _currentCliente.cognome_utente;
            // Clearing first keeps a repeated call from duplicating rows.
            CampiStack.Children.Clear();

            CampiStack.Children.Add(new IscrittiCampoView("E-MAIL", _currentCliente.email, null, "#c6c6c6"));

            if (_currentCliente.agente_associato != null) {
                // The agent's name is shown surname first, unlike the heading.
                CampiStack.Children.Add(new IscrittiCampoView("AGENTE", _currentCliente.agente_associato.cognome_utente + " " + _currentCliente.agente_associato.nome_utente, null, "#c6c6c6"));
            }

            // Custom fields, with their answers and files, are listed only when the list is
            // non-empty and the customer's can_edit flag is set.
            if (_currentCliente.campi != null && _currentCliente.campi.Count > 0 && _currentCliente.can_edit) {
                foreach (Reservation.ReservationField currentField in _currentCliente.campi) {
                    CampiStack.Children.Add(new IscrittiCampoView(currentField.campo, currentField.risposta, currentField.files, "#c6c6c6"));
                }
            }

            // A blank vote adds no row.
            if (!string.IsNullOrWhiteSpace(_currentCliente.voto)) {
                CampiStack.Children.Add(new IscrittiCampoView("VOTAZIONE", _currentCliente.voto, null, "#c6c6c6"));
            }


            string stringDate = "";
            // DateTime.Parse uses the current culture, and a null or unparseable value throws. The
            // throw becomes "Nessuna data..." instead of failing the page; the last-activity date
            // below is handled the same way.
            try {
                stringDate = DateTime.Parse(_currentCliente.data_associazione).ToString("dd/MM/yyyy HH:mm");
            }catch {
                stringDate = "Nessuna data...";
            }

            CampiStack.Children.Add(new IscrittiCampoView("DATA DI REGISTRAZIONE", stringDate, null, "#c6c6c6"));

            string stringDate2 = "";
            try {
                stringDate2 = DateTime.Parse(_currentCliente.data_ultima_attivita).ToString("dd/MM/yyyy HH:mm");
            } catch {
                stringDate2 = "Nessuna data...";
            }

            CampiStack.Children.Add(new IscrittiCampoView("DATA ULTIMA ATTIVITÀ", stringDate2, null, "#c6c6c6"));

        }


    }
}
