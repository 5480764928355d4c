/*
 * Lets the user pick an operator from a list of reservation users and reports the choice through
 * SelectedOperatoreChanged. The constructor runs SetOperatorePickerItemSource, which builds
 * numbered picker titles, a title-to-user map and an optional preselection.
 * Handle_Unfocused_Operatore commits the choice only when the picker loses focus, by looking up
 * the chosen title in that map.
 */
using System;
using System.Collections.Generic;
using Prometheus.Admin.Reservation;
using Xamarin.Forms;

namespace Prometheus.FirstTheme.Product.Core
{
	public partial class AssegnaOperatoreView : ContentView
    {
        public ReservationUser SelectedOperatore { get; set; }
        public EventHandler SelectedOperatoreChanged { get; set; }
        public List<ReservationUser> Operatori { get; set; }
        public string Id_operatore_selezionato { get; set; }
        Dictionary<string, ReservationUser> OperatoriIdsAssociation { get; set; } = new Dictionary<string, ReservationUser>();

        public AssegnaOperatoreView(List<ReservationUser> utenti, string id_operatore_selezionato = null)
		{
			InitializeComponent ();
			Operatori = utenti;
			Id_operatore_selezionato = id_operatore_selezionato;
			SetOperatorePickerItemSource();
        }

        void Handle_Unfocused_Operatore(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // With no item chosen, the previous SelectedOperatore is kept and no event is raised.
            if (OperatorePicker.SelectedItem == null)
                return;

            string operatore_title = (string)OperatorePicker.SelectedItem;
            if(OperatoriIdsAssociation.ContainsKey(operatore_title) && OperatoriIdsAssociation[operatore_title] != null)
            {
                SelectedOperatore = OperatoriIdsAssociation[operatore_title];
                SelectedOperatoreChanged?.Invoke(this, new EventArgs());
            }
            else
            {
                // The leading blank entry has no key in the map, so choosing it clears the
                // selection and still raises the event.
                SelectedOperatore = null;
                SelectedOperatoreChanged?.Invoke(this, new EventArgs());
            }
        }

        void Handle_SelectedIndexChanged_Operatore (object sender, System.EventArgs e)
        {
        }

		public void SetOperatorePickerItemSource()
		{
			// A null or empty list only disables the picker; any earlier items and map stay as
			// they were.
			if (Operatori == null || Operatori.Count == 0)
			{
                OperatorePicker.IsEnabled = false;
                return;
			}

            OperatoriIdsAssociation = new Dictionary<string, ReservationUser>();
			List<string> items = new List<string>();
			items.Add("");
			int selectedIndex = -1;

			for (int i = 0; i < Operatori.Count; i++)
			{
				string user = Operatori[i].user;
				if(string.IsNullOrWhiteSpace(user))
                {
					user = Operatori[i].email;
                }

				// If several users match the id, the last match sets the selection.
				if (!String.IsNullOrWhiteSpace(Id_operatore_selezionato) && Operatori[i].id == Id_operatore_selezionato)
                {
                    selectedIndex = i + 1;
                }

                // Titles are numbered from 1 because the blank entry takes index 0, and the number
                // keeps titles unique when users share a name; e.g. a user "u1" and an email-only
                // user "e@x" give "1 - u1" and "2 - e@x".
                string user_title = (i + 1).ToString() + " - " + user;
				items.Add(user_title);
                OperatoriIdsAssociation[user_title] = Operatori [i];
			}

			OperatorePicker.ItemsSource = items;

			if (selectedIndex >= 0)
			{
                OperatorePicker.SelectedItem = OperatorePicker.Items[selectedIndex];
			}

            OperatorePicker.IsEnabled = true;
        }
	}
}
