/*
 * Loads the Appeal user settings and the activity categories once, on the first appearance, and
 * builds a settings table from them. The table holds notification switches, the position switch,
 * the search range and one switch per category or subcategory. The cells are kept in fields so
 * Save can read their current state. Save posts the values back together with the stored position
 * fields, which this page never edits. Until loading succeeds, settings stays null and the Save
 * button does nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using Xamarin.Forms;

namespace Prometheus.Appeal.User
{
    /// <summary>
    /// Appeal user settings from api_user_settings.php: notifications, position, search range and
    /// the chosen activity categories. The toolbar button saves them.
    /// </summary>
    public class AppealSettingsPage : LoadingPage
    {
        /// <summary>
        /// Null until the first successful load; Save checks it.
        /// </summary>
        AppealSettings settings;
        /// <summary>
        /// Top-level categories followed by all of their subcategories, in one flat list.
        /// </summary>
        List<ActivityCategoryAppeal> categories;
        SwitchCell notificheCategorie, notifichePreferiti, usaPosizione;
        EntryCell raggio;
        bool _loaded;

        public AppealSettingsPage()
        {
            Title = "Impostazioni";
            // The button exists from the start, but Save returns at once until the settings have
            // loaded.
            ToolbarItems.Add(new ToolbarItem(Valsaria.Resources.Strings.Get("Save"), null, Save));
            DidAppear += (sender, e) =>
            {
                if (_loaded)
                    return;
                _loaded = true;
                Load();
            };
        }

        void Load()
        {
            IsLoading = true;
            var helper = new HttpHelper();
            helper.Get<AppealSettingsHttpResponce>("api_user_settings.php", new Dictionary<string, string> { { "action", "get" } });
            helper.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<AppealSettingsHttpResponce>)e).response;
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsLoading = false;
                    if (response.Success == 1)
                        LoadView(response.settings ?? new AppealSettings(), response.categories ?? new List<ActivityCategoryAppeal>());
                    else
                        Prometheus.DisplayError(response.Error);
                });
            };
            helper.OnError += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() => IsLoading = false);
                Prometheus.DisplayUnknownError(e);
            };
        }

        void LoadView(AppealSettings appealSettings, List<ActivityCategoryAppeal> appealCategories)
        {
            settings = appealSettings;
            // Flattens one level only. With A (subcategories A1, A2) and B, the list becomes A, B,
            // A1, A2. A sub-subcategory would not appear.
            categories = appealCategories.Concat(appealCategories.Where(c => c.subcategories != null).SelectMany(c => c.subcategories)).ToList();

            // Only the text "1" turns a switch on; anything else, null included, leaves it off.
            notificheCategorie = new SwitchCell { Text = "Notifiche categorie", On = settings.notifiche_categorie == "1" };
            notifichePreferiti = new SwitchCell { Text = "Notifiche preferiti", On = settings.notifiche_preferiti == "1" };
            usaPosizione = new SwitchCell { Text = "Usa la mia posizione", On = settings.usa_posizione == "1" };
            raggio = new EntryCell { Label = "Raggio di ricerca (km)", Text = settings.query_range, Keyboard = Keyboard.Numeric };

            var categorieSection = new TableSection("Categorie");
            foreach (var categoria in categories)
            {
                var cell = new SwitchCell { Text = categoria.Text, On = categoria.Selected };
                // The switch writes its state as the text "true" or "false" into Value; Save then
                // picks categories by Selected.
                cell.OnChanged += (sender, e) => categoria.Value = e.Value ? "true" : "false";
                categorieSection.Add(cell);
            }

            // The whole content is replaced, so a second LoadView would rebuild every cell.
            InnerContent = new TableView
            {
                Intent = TableIntent.Settings,
                HasUnevenRows = true,
                Root = new TableRoot
                {
                    new TableSection("Notifiche") { notificheCategorie, notifichePreferiti },
                    new TableSection("Ricerca") { usaPosizione, raggio },
                    categorieSection
                }
            };
        }

        void Save()
        {
            if (settings == null)
                return;
            var param = new Dictionary<string, string>
            {
                { "action", "save" },
                { "notifiche_categorie", notificheCategorie.On ? "1" : "0" },
                { "notifiche_preferiti", notifichePreferiti.On ? "1" : "0" },
                { "usa_posizione", usaPosizione.On ? "1" : "0" },
                { "query_range", raggio.Text },
                { "lat", settings.lat },
                { "lng", settings.lng },
                { "formatted_address", settings.formatted_address },
                { "place_id", settings.place_id },
                { "categorie", string.Join(",", categories.Where(c => c.Selected).Select(c => c.id)) }
            };

            IsLoading = true;
            var http = new HttpHelper();
            http.Post<HttpResponse>("api_user_settings.php", param, param);
            http.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<HttpResponse>)e).response;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    IsLoading = false;
                    if (response.Success == 1)
                        await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Great"), "Impostazioni salvate", Valsaria.Resources.Strings.Get("Close"), AlertKind.Success);
                    else
                        await Prometheus.DisplayError(response.Error);
                });
            };
            http.OnError += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() => IsLoading = false);
                Prometheus.DisplayUnknownError(e);
            };
        }
    }
}
