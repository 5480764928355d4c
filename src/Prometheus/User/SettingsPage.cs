/*
 * Builds a themed settings list page and wires two behaviours. Tapping a row with a right arrow
 * opens a nested settings page built from that row's child data. The save button validates the
 * list and posts all values to api_user_settings.php. Child data is found by reflection over the
 * tapped item's runtime properties: a collection becomes a section, or is used directly if it
 * already is one, and a single child item becomes a one-row section. Nested pages are new
 * SettingsPage instances created with ShowSaveButton set to false.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Prometheus.Core;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Lorvara.Core.Models;
using Lorvara.Core.Models.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using FormListViewSection = Lorvara.Core.Models.FormListViewSection;
using ILorvaraListViewItem = Lorvara.Core.Models.Interfaces.ILorvaraListViewItem;
using ILorvaraListViewSection = Lorvara.Core.Models.Interfaces.ILorvaraListViewSection;
using LoadingPage = Valsaria.UI.Pages.LoadingPage;
using Prometheus.Resources;

namespace Prometheus.User
{
    public class SettingsPage :  Valsaria.UI.Themes.IThemedPage
    {
        /// <summary>
        /// Holds the most recently built page. The event handlers cast it back to the first theme's
        /// SettingsPage, so it must stay that type.
        /// </summary>
        public LoadingPage page { get; set; }
        public ILorvaraListViewSection Section { get; set; }

        public bool ShowSaveButton { get; set; }

        /// <summary>
        /// Both values are handed unchanged to the themed page built in GetThemedPage.
        /// </summary>
        public SettingsPage(ILorvaraListViewSection Section = null, bool ShowSaveButton = true)
        {
            this.Section = Section;
            this.ShowSaveButton = ShowSaveButton;
        }

        /// <summary>
        /// This method load the specliafic view and set some of its events
        /// </summary>
        /// <param name="args">Navigation parameters</param>
        /// <returns>a Xamarin form page View</returns>
        public Page GetThemedPage(params object[] args)
        {
            switch (Configs.CurrentTheme)
            {
                case 1:
                default:
                    // Every theme value builds the first theme's settings page.
                    page = new FirstTheme.User.SettingsPage(Section, ShowSaveButton);
                    // handle the list view item event
                    ((FirstTheme.User.SettingsPage) page).GlobalCellSelected += (sender, e) =>
                    {
                        // The event args must be FormsListViewEventArgs, or this cast throws
                        // InvalidCastException.
                        ILorvaraListViewItem iTem = ((FirstTheme.User.FormsListViewEventArgs) e).Item;
                        System.Type listItemType = iTem.GetType();
                        // Rows without a right arrow do nothing when tapped.
                        if (iTem.ShowRightArrow)
                        {
                            // Every property is checked, so an item with several qualifying
                            // properties pushes one page per property, in reflection order.
                            foreach (var prop in listItemType.GetRuntimeProperties())
                            {
                                // A section reaches the section branch only if it is also a
                                // collection of items. In that case it is reused as is; a plain
                                // collection is wrapped in a new FormListViewSection titled with
                                // the row text.
                                if (prop.GetValue(iTem) is
                                    System.Collections.Generic.IEnumerable<ILorvaraListViewItem>)
                                {
                                    Page targetPage;
                                    if (prop.GetValue(iTem) is ILorvaraListViewSection)
                                    {
                                        targetPage = new SettingsPage((ILorvaraListViewSection) prop.GetValue(iTem),
                                                false)
                                            .GetThemedPage();
                                    }
                                    else
                                    {
                                        FormListViewSection section = new FormListViewSection()
                                        {
                                            DataSource = (System.Collections.Generic.IEnumerable<ILorvaraListViewItem>)
                                                prop.GetValue(iTem),
                                            SectionTitle = iTem.Text
                                        };
                                        targetPage = new SettingsPage(section, false)
                                            .GetThemedPage();
                                    }
                                    // The pushed page always takes the tapped row's text as its
                                    // title, whichever branch built it.
                                    targetPage.Title = iTem.Text;
                                    ControllerPage.PushNewPage(targetPage);
                                }
                                else if (prop.GetValue(iTem) is ILorvaraListViewItem)
                                {
                                    // A single child item is wrapped in a one-element list so it
                                    // can be shown as a one-row section.
                                    System.Collections.Generic.IList<ILorvaraListViewItem> sectionItem =
                                        new System.Collections.Generic.List<ILorvaraListViewItem>();
                                    sectionItem.Add((ILorvaraListViewItem) prop.GetValue(iTem));
                                    FormListViewSection section = new FormListViewSection()
                                    {
                                        DataSource = sectionItem,
                                        SectionTitle = iTem.Text
                                    };
                                    Page targetpage= new SettingsPage(section, false)
                                            .GetThemedPage();
                                    targetpage.Title = iTem.Text;
                                ControllerPage.PushNewPage(targetpage);
                                }
                            }
                        }
                    };
                    // handle the save button event
                    ((FirstTheme.User.SettingsPage) page).SendButtonClicked += (sender, e) =>
                    {
                        // Nothing is sent when the list's CheckFields returns false.
                        if (((FirstTheme.User.SettingsPage) page).ListView.CheckFields())
                        {
                            // SaveCurrentBannedBeacons runs once SendFields returns, whatever the
                            // server later answers.
                            SendFields(((FirstTheme.User.SettingsPage) page).ListView.GetAllValues(), page);
                            
                            ((FirstTheme.User.SettingsPage) page).SaveCurrentBannedBeacons();
                            
                        }
                    };
                    return page;
            }
        }

        /// <summary>
        /// This method is used to Save the modified Fields
        /// </summary>
        /// <param name="param">Values of the fields</param>
        /// <param name="page">The current page</param>
        public void SendFields(Dictionary<string, string> param, LoadingPage page)
        {
            try
            {
                HttpHelper http = new HttpHelper();
                // The key is written into the dictionary from GetAllValues, so any field named
                // action is overwritten with save.
                param["action"] = "save";
                page.IsLoading = true;
                
                // The same dictionary is passed for both the query and the POST values, so every
                // field goes out twice.
                http.Post<Valsaria.Utils.HttpResponse>("api_user_settings.php", param, param);
                http.OnResult += delegate(object sender, System.EventArgs e)
                {
                    page.IsLoading = false;
                    Valsaria.Utils.HttpHelperEventArgs<Valsaria.Utils.HttpResponse> args =
                        (Valsaria.Utils.HttpHelperEventArgs<Valsaria.Utils.HttpResponse>) e;
                    Valsaria.Utils.HttpResponse hr = args.response;
                    // A null or unsuccessful response only clears loading; no message is shown.
                    if (hr != null && hr.Success == 1)
                    {
                             Prometheus.DisplayAlert(Resources.Strings.Get("Great"),
                             Resources.Strings.Get("Success"), Valsaria.Resources.Strings.Get("Close"),Valsaria.Utils.AlertKind.Success);
                    }
                };
            }
            catch
            {
                // Any exception raised while starting the request is swallowed here after loading
                // is cleared.
                page.IsLoading = false;
            }
        }
    }
}
