/*
 * Agent chat list page: loads the agents from the server each time it appears, filters them by
 * first name as the user types, and opens a chat with a tapped agent or with all agents.
 * DataSource holds the full server list and is shared by the loader, the search and the selection
 * handler. DataSourceFiltered holds the current search result. SearchActive records whether the
 * filtered list is the one on screen. The classes at the end describe the JSON response and each
 * agent row, including derived display properties for the cells.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.Navigation;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Messages.ChatWD;
using Prometheus.Navigation;
using Prometheus.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;

namespace Prometheus.Messages
{
    public partial class ChatAgenti : LoadingPage
    {
        /// <summary>
        /// Stays null until the first successful load.
        /// </summary>
        public ObservableCollection<Agenti> DataSource;

        public ObservableCollection<Agenti> DataSourceFiltered;

        public bool SearchActive = false;
        public string Attivita = "";

        public ChatAgenti()
        {
            InitializeComponent();

            // DataSource is still null here, so the list stays empty until UpdateMessageList
            // succeeds.
            listView.ItemsSource = DataSource;
            Title = "Messaggi";
            // Reloading on every appearance refreshes unread counts when the user comes back from
            // a chat.
            DidAppear += (sender, args) => UpdateMessageList();
        }

        public void UpdateMessageList()
        {
            try
            {
                // The loading state is cleared on a result, on an HTTP error, or when setting up
                // the request throws.
                IsLoading = true;
                Core.Entities.User loggedUser = Configs.GetCurrentUser();

                Dictionary<string, string> param = new Dictionary<string, string>();
                param["action"] = "get_agenti";

                HttpHelper helper = new HttpHelper();
                // Asks api_chat_agenti.php for the agent list with action=get_agenti.
                helper.Get<ChatAgentiResponse>("api_chat_agenti.php", param, null, true);

                // A new helper and new handlers are created per call, so repeated appearances do
                // not add handlers to a shared object.
                helper.OnResult += (sender, e) =>
                {

                    var eventargs = (Valsaria.Utils.HttpHelperEventArgs<ChatAgentiResponse>)e;
                    ChatAgentiResponse response = eventargs.response;
                    IsLoading = false;
                    // A Success value of exactly 1 counts as success; any other value shows the
                    // server's Error text.
                    if (response.Success == 1)
                    {
                        DataSource = response.agenti;
                        listView.ItemsSource = DataSource;
                        titolo.Text = response.titolo;
                        testo_1.Text = response.testo_1.ToUpper();
                        BtnMenuText.Text = response.testo_2;
                        // Takes the first agent's full name as the title for the "chat with all"
                        // page; with no agents the title stays as it was.
                        if (response.agenti.Count > 0)
                            Attivita = response.agenti[0].nome_cognome;
                        // With no menu colours configured, both the text and the background of the
                        // button fall back to white.
                        BtnMenuText.MainColor = Configs.CurrentMenuColors != null ? Configs.CurrentMenuColors.AppMenuHeaderTesto : Color.White;
                        BtnMenuText.BackgroundColor = Configs.CurrentMenuColors != null ? Configs.CurrentMenuColors.AppMenuHeaderSfondo : Color.White;
                    }
                    else
                    {
                        DisplayAlert("Errore", response.Error, "Ok");
                    }
                };
                helper.OnError += (sender, e) =>
                {
                    IsLoading = false;
                };
            }
            catch (Exception)
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Only agents marked disponibile open a chat; for the others a warning is shown. Before
        /// pushing the chat page, any search is dropped and the full list is restored.
        /// </summary>
        void CellSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (listView.SelectedItem != null)
            {
                if (((Agenti)e.SelectedItem).disponibile == true)
                {
                    SearchActive = false;
                    listView.ItemsSource = DataSource;
                    var id_attivita = (((Agenti)e.SelectedItem).id_attivita);
                    var name = (((Agenti)e.SelectedItem).nome_cognome);
                    var id_agente = (((Agenti)e.SelectedItem).id);
                    ControllerPage.PushNewPage(new ChatPageWD("0", name, "", id_attivita, id_agente));
                }
                else
                {
                    Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"), "Chiudi prima la Conversazione con l'Agente corrente", Valsaria.Resources.Strings.Get("Close"), Valsaria.Utils.AlertKind.Generic);
                }
            }
            // Clearing the selection lets the same row be tapped again. The ItemSelected event
            // this raises carries a null item, which the check at the top ignores.
            listView.SelectedItem = null;
        }

        /// <summary>
        /// Opens the group chat with "all" as the agent id and no activity id. The title is the
        /// first agent's name, or "" if no load has succeeded yet.
        /// </summary>
        void ApriChat (object sender, EventArgs e)
        {
            ControllerPage.PushNewPage(new ChatPageWD("0", Attivita, "",null, "all"));
        }

        /// <summary>
        /// Matching is a case-insensitive substring test on the first name only; the surname is not
        /// searched. Typing "an" keeps every agent whose nome contains "an" in any case. Clearing
        /// the text restores the full list.
        /// </summary>
        void SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            string newText = e.NewTextValue;
            if (newText != null && newText.Length > 0)
            {
                SearchActive = true;
                DataSourceFiltered = new ObservableCollection<Agenti>();
                // The filter rebuilds a new collection on every keystroke; before DataSource has
                // loaded it finds nothing.
                for (var i = 0; DataSource != null && i < DataSource.Count; i++)
                {
                    if (DataSource[i].nome.ToLower().Contains(newText.ToLower()) == true)
                    {
                        DataSourceFiltered.Add(DataSource[i]);
                    }
                }
                listView.ItemsSource = DataSourceFiltered;
            }
            else
            {
                SearchActive = false;
                listView.ItemsSource = DataSource;
            }
        }

        /// <summary>
        /// Empty handler: filtering happens as the text changes, not when the search button is
        /// pressed.
        /// </summary>
        void Handle_SearchButtonPressed(object sender, EventArgs e)
        {
        }
    }

    /// <summary>
    /// JSON response for the agent list: the agents plus the title and the two texts shown on the
    /// page.
    /// </summary>
    public class ChatAgentiResponse : Valsaria.Utils.HttpResponse
    {
        public ObservableCollection<Agenti> agenti { get; set; }
        public string titolo { get; set; }
        public string testo_1 { get; set; }
        public string testo_2 { get; set; }
    }

    public class Agenti
    {
        public string id { get; set; }
        public List<Image> images { get; set; }
        public string id_attivita { get; set; }
        public string email { get; set; }
        public string nome { get; set; }
        public string cognome { get; set; }
        public string presentazione { get; set; }
        public string testo { get; set; }
        public string data { get; set; }
        public bool disponibile { get; set; }
        public bool enabled { get; set; }
        public int non_letti { get; set; }

        /// <summary>
        /// Badge text: counts below 100 show as the number, so 150 becomes "99+".
        /// </summary>
        public string NonLetti
        {
            get
            {
                if (this.non_letti < 100) {
                    return this.non_letti.ToString();
                } 
                else {
                    return "99+";
                }
            }
        }
        /// <summary>
        /// The badge is hidden only at exactly zero.
        /// </summary>
        public bool BadgeVisibleAll
        {
            get
            {
                if (this.non_letti == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// The badge colour follows the menu header background, with black as the fallback.
        /// </summary>
        public Color ColorNonLetti
        {
            get
            {
                if (Configs.CurrentMenuColors == null)
                {
                    return Color.Black;
                }
                else
                {
                    return Configs.CurrentMenuColors.AppMenuHeaderSfondo;
                }
            }
        }

        /// <summary>
        /// Parses data with the current culture and shows only the time, e.g. a time of 14:05
        /// becomes "14:05". Empty or whitespace data gives "".
        /// </summary>
        public string orario
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(data))
                {
                    var orario = DateTime.Parse(data).ToString("HH:mm");
                    return String.Format("{0}", orario);
                }
                else
                {
                    return ("");
                }
            }
        }

        /// <summary>
        /// Always false for agent rows.
        /// </summary>
        public bool BadgeSend
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Full name used as the chat title and for the group chat title.
        /// </summary>
        public string nome_cognome
        {
            get
            {
                return this.nome + " " + this.cognome;
            }
        }

        /// <summary>
        /// Agent cells always get a transparent background.
        /// </summary>
        public Color cellColor
        {
            get
            {
                return Color.Transparent;
                
            }
        }
    }

    /// <summary>
    /// Inside this namespace the name Image refers to this class, not to Xamarin.Forms.Image,
    /// because types in the enclosing namespace take precedence over using directives; that is why
    /// Agenti.images binds to it.
    /// </summary>
    public class Image
    {
        public string file { get; set; }
        public string foto { get; set; }
        public string path { get; set; }
        public string preview { get; set; }
        public string previewBig { get; set; }
        public string previewMini { get; set; }
        public bool show { get; set; }
        public double size { get; set; }
    }

}
