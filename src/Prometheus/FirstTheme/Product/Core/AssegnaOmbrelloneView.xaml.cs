/*
 * Shows a picker for choosing one ombrellone from a list and reports the choice to the owner. The
 * constructor stores the list and an optional preselected id, then builds the picker items. It
 * also fills a dictionary that maps each displayed label back to its ReservationOmbrellone. When
 * the picker loses focus, the chosen label is looked up in that dictionary, SelectedOmbrellone is
 * set or cleared, and SelectedOmbrelloneChanged is raised.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Widgets;
using Valsaria.Resources;
using Valsaria.Utils;
using Prometheus.UtilityPages;
using Prometheus.Navigation;
using Prometheus.Admin.Reservation;

namespace Prometheus.FirstTheme.Product.Core
{
	public partial class AssegnaOmbrelloneView : ContentView
	{
        public ReservationOmbrellone SelectedOmbrellone { get; set; }
        public EventHandler SelectedOmbrelloneChanged { get; set; }

        public List<ReservationOmbrellone> Ombrelloni { get; set; }
        public string Id_ombrellone_selezionato { get; set; }
        /// <summary>
        /// Maps each picker label to its ombrellone; if two items produce the same label, the later
        /// one overwrites the earlier.
        /// </summary>
        private Dictionary<string, ReservationOmbrellone> OperatoriIdsAssociation { get; set; } = new Dictionary<string, ReservationOmbrellone>();


        public AssegnaOmbrelloneView(List<ReservationOmbrellone> ombrelloni, string id_ombrellone_selezionato = null)
        {
			InitializeComponent ();

            Ombrelloni = ombrelloni;
            Id_ombrellone_selezionato = id_ombrellone_selezionato;
            // Must run after both properties are assigned, because it reads Ombrelloni and
            // Id_ombrellone_selezionato.
            SetOmbrellonePickerItemSource();
        }

        /// <summary>
        /// The selection is committed on focus loss, not on index change. A null SelectedItem
        /// returns without raising anything. The blank first entry is never a dictionary key, so
        /// choosing it clears the selection and still raises the event.
        /// </summary>
        void Handle_Unfocused_Ombrellone(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            if (OmbrellonePicker.SelectedItem == null)
                return;

            string value = (string)OmbrellonePicker.SelectedItem;

            if (OperatoriIdsAssociation.ContainsKey(value) && OperatoriIdsAssociation[value] != null)
            {
                SelectedOmbrellone = OperatoriIdsAssociation[value];
                SelectedOmbrelloneChanged?.Invoke(this, new EventArgs());
            }
            else
            {
                // empty selection
                SelectedOmbrellone = null;
                SelectedOmbrelloneChanged?.Invoke(this, new EventArgs());
            }
        }

        void Handle_SelectedIndexChanged_Ombrellone(object sender, System.EventArgs e)
        {
        }

        public void SetOmbrellonePickerItemSource()
        {
            // With no items, the picker is disabled, and the dictionary and item list are left as
            // they were.
            if (Ombrelloni == null || Ombrelloni.Count == 0)
            {
                this.OmbrellonePicker.IsEnabled = false;
                return;
            }

            OperatoriIdsAssociation = new Dictionary<string, ReservationOmbrellone>();

            List<string> ombrellones = new List<string>();
            // A blank leading entry stands for no selection, so every real item sits at its list
            // index plus one.
            ombrellones.Add("");

            int index = -1;

            for (int i = 0; i < Ombrelloni.Count; i++)
            {
                string value = Ombrelloni[i].ombrellone;
                // Example: if the preselected id matches the item at i = 2, index becomes 3
                // because of the blank entry. If several items match, the last one wins.
                if (!string.IsNullOrWhiteSpace(Id_ombrellone_selezionato) && Ombrelloni[i].id == Id_ombrellone_selezionato)
                    index = i + 1;

                // Label fallback: the ombrellone name, then the id, then the 1-based position. For
                // example, a third item with neither a name nor an id is shown as "3".
                if (string.IsNullOrWhiteSpace(value))
                    value = !string.IsNullOrWhiteSpace(Ombrelloni[i].id) ? Ombrelloni[i].id : (i + 1).ToString();

                string content = value;

                ombrellones.Add(content);

                // save for id retrieval
                OperatoriIdsAssociation[content] = Ombrelloni[i];
            }

            this.OmbrellonePicker.ItemsSource = ombrellones;

            if (index >= 0)
            {
                // The item is read from Items after ItemsSource is set, so the index counts the
                // blank entry.
                this.OmbrellonePicker.SelectedItem = OmbrellonePicker.Items[index];
            }
            this.OmbrellonePicker.IsEnabled = true;
        }
    }
}
