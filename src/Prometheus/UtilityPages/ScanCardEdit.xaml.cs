using System;
using System.Collections.Generic;
using Prometheus.Utils;
using Lorvara;
using Lorvara.Core.Models;
using Lorvara.Core.Models.Interfaces;
using Xamarin.Forms;
using View = Xamarin.Forms.View;

namespace Prometheus.UtilityPages
{
    public partial class ScanCardEdit
    {
        // Dati per il passaggio di parametri alla pagina

        public String IdContatto { get; set; }
        public CardData CurrentData { get; set; }
        public String ImageCard { get; set; }

        private bool _loaded;
        public Dictionary<string, string> queryParams;
        public String Mode { get; set; }

        public bool isModal { get; set; }
        public EventHandler OnModalClosed { get; set; }
        public EventHandler OnNewOne { get; set; }
        private LorvaraFormListView ListView { get; set; }
        public ILorvaraListViewSection Section { get; set; }

        public ScanCardEdit(CardData data, String mode, String image, String idContatto)
        {
            InitializeComponent();
            this.CurrentData = data;
            this.Mode = mode;
            this.ImageCard = image;
            this.IdContatto = idContatto;
            this.queryParams = new Dictionary<string, string> { { "action", "save" } };
            this.Section = new FormListViewSection { DataSource = new List<ILorvaraListViewItem>() };
        }
        private void Inizializza()
        {
            this.CancelButton.IsVisible = true;
            this.grid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
            this.grid.ColumnDefinitions[1].Width = 5;

            if (this.Mode == "edit")
            {
                this.Title = "Salva contatto";
                this.SubmitButton.Text = "SALVA";

                if (String.IsNullOrEmpty(this.IdContatto))
                {

                    this.CancelButton.IsVisible = false;
                    this.grid.ColumnDefinitions[0].Width = 0;
                    this.grid.ColumnDefinitions[1].Width = 0;

                }

            }
            else
            {
                this.Title = "Dettagli contatto";
                this.SubmitButton.Text = "MODIFICA";
                this.CancelButton.IsVisible = false;
                this.grid.ColumnDefinitions[0].Width = 0;
                this.grid.ColumnDefinitions[1].Width = 0;
            }




        }
        private void LoadView()
        {
            this.Mode = "view";

            //set navbar title e pulsanti

            Inizializza();

            //sistemo visibilità controlli
            this.EditStk.IsVisible = false;
            this.ViewStk.IsVisible = true;

            //load View mode

            this.ViewStk.Children.Clear();
            if (this.CurrentData.card != null)
            {
                Image image = new Xamarin.Forms.Image
                {
                    Source = this.CurrentData.card,
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 250,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 0, 0, 20),
                };
                List<global::Prometheus.Core.Entities.Image> list_immagine = new List<global::Prometheus.Core.Entities.Image>();
                global::Prometheus.Core.Entities.Image image1 = new global::Prometheus.Core.Entities.Image() { AbsolutePath = this.CurrentData.card, Preview = this.CurrentData.card };
                list_immagine.Add(image1);

                var tgr = new TapGestureRecognizer();
                tgr.Tapped += async (sender, args) =>
                {
                    //carosello
                    var page = Valsaria.UI.Themes.Instantiator.GetThemedPage<Media.GalleryPage>(list_immagine);
                    await global::Prometheus.Navigation.ControllerPage.OpenModalPage(page);
                };
                tgr.NumberOfTapsRequired = 1;
                image.GestureRecognizers.Add(tgr);
                this.ViewStk.Children.Add(image);
            }

            StackLayout stk = new StackLayout { Margin = new Thickness(20, 0, 20, 20) };
            //AGGIUNGI AI CONTATTI
            Label label = new Label();
            FormattedString fs = new FormattedString();

            Span sp1 = new Span()
            {
                Text = "\uf2ba",
                FontSize = 19,
                TextColor = Color.Green,
                FontFamily = Device.RuntimePlatform == Device.iOS ? "FontAwesome" : Device.RuntimePlatform == Device.Android ? "Fonts/FontAwesome.ttf#FontAwesome" : null
            };
            fs.Spans.Add(sp1);

            Span sp2 = new Span()
            {
                Text = "  Aggiungi ai contatti",
                FontSize = 17,
                TextColor = Color.Green,
                FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Bold" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null
            };



            fs.Spans.Add(sp2);
            label.FormattedText = fs;
            var tgr1 = new TapGestureRecognizer();
            tgr1.Tapped += (object sender, EventArgs args) =>
            {
                try
                {
                    DependencyService.Get<IAddContact>().AddContactData(CurrentData);
                }
                catch (Exception e)
                {

                }

            };
            label.GestureRecognizers.Add(tgr1);

            stk.Children.Add(label);

            var separator = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Gray, HeightRequest = 0.5, Margin = new Thickness(0, 2, 0, 5) };
            stk.Children.Add(separator);

            //NOME
            label = new Label()
            {
                TextColor = Color.FromHex("#0f0f0f"),
                Text = "Nome",
                FontSize = 15,
                FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Bold" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null
            };
            stk.Children.Add(label);
            label = new Label()
            {
                TextColor = Color.FromHex("#0f0f0f"),
                Text = this.CurrentData.firstName,
                FontSize = 15,
                FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null
            };

            stk.Children.Add(label);
            separator = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Gray, HeightRequest = 0.5, Margin = new Thickness(0, 2, 0, 5) };
            stk.Children.Add(separator);

            //COGNOME
            label = new Label()
            {
                TextColor = Color.FromHex("#0f0f0f"),
                Text = "Cognome",
                FontSize = 15,
                FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Bold" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null
            };
            stk.Children.Add(label);
            label = new Label()
            {
                TextColor = Color.FromHex("#0f0f0f"),
                Text = this.CurrentData.lastName,
                FontSize = 15,
                FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null
            };

            stk.Children.Add(label);
            separator = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Gray, HeightRequest = 0.5, Margin = new Thickness(0, 2, 0, 5) };
            stk.Children.Add(separator);

            //SECONDO NOME
            label = new Label()
            {
                TextColor = Color.FromHex("#0f0f0f"),
                Text = "Secondo nome",
                FontSize = 15,
                FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Bold" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null
            };
            stk.Children.Add(label);
            label = new Label()
            {
                TextColor = Color.FromHex("#0f0f0f"),
                Text = this.CurrentData.middleName,
                FontSize = 15,
                FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null
            };

            stk.Children.Add(label);
            separator = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Gray, HeightRequest = 0.5, Margin = new Thickness(0, 2, 0, 5) };
            stk.Children.Add(separator);

            //EMAIL
            if (this.CurrentData.emails != null && this.CurrentData.emails.Count > 0)
            {
                label = new Label()
                {
                    TextColor = Color.FromHex("#0f0f0f"),
                    Text = "Email",
                    FontSize = 15,
                    FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Bold" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null
                };
                stk.Children.Add(label);

                for (int i = 0; i < this.CurrentData.emails.Count; i++)
                {
                    label = new Label()
                    {
                        TextColor = Color.FromHex("#0f0f0f"),
                        Text = this.CurrentData.emails[i].address,
                        FontSize = 15,
                        FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null
                    };

                    stk.Children.Add(label);
                }

                separator = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Gray, HeightRequest = 0.5, Margin = new Thickness(0, 2, 0, 5) };
                stk.Children.Add(separator);
            }
            //TELEPHONE
            if (this.CurrentData.phones != null && this.CurrentData.phones.Count > 0)
            {
                label = new Label()
                {
                    TextColor = Color.FromHex("#0f0f0f"),
                    Text = "Telefono",
                    FontSize = 15,
                    FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Bold" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null
                };
                stk.Children.Add(label);

                for (int i = 0; i < this.CurrentData.phones.Count; i++)
                {
                    label = new Label()
                    {
                        TextColor = Color.FromHex("#0f0f0f"),
                        Text = this.CurrentData.phones[i].number,
                        FontSize = 15,
                        FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null
                    };

                    stk.Children.Add(label);
                }

                separator = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Gray, HeightRequest = 0.5, Margin = new Thickness(0, 2, 0, 5) };
                stk.Children.Add(separator);
            }
            //AZIENDA
            if (this.CurrentData.jobs != null && this.CurrentData.jobs.Count > 0)
            {
                label = new Label()
                {
                    TextColor = Color.FromHex("#0f0f0f"),
                    Text = "Azienda",
                    FontSize = 15,
                    FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Bold" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null
                };
                stk.Children.Add(label);
                label = new Label()
                {
                    TextColor = Color.FromHex("#0f0f0f"),
                    Text = this.CurrentData.jobs[0].company,
                    FontSize = 15,
                    FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null
                };

                stk.Children.Add(label);
                separator = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Gray, HeightRequest = 0.5, Margin = new Thickness(0, 2, 0, 5) };
                stk.Children.Add(separator);

                label = new Label()
                {
                    TextColor = Color.FromHex("#0f0f0f"),
                    Text = "Ruolo",
                    FontSize = 15,
                    FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Bold" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null
                };

                stk.Children.Add(label);
                label = new Label()
                {
                    TextColor = Color.FromHex("#0f0f0f"),
                    Text = this.CurrentData.jobs[0].title,
                    FontSize = 15,
                    FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null
                };

                stk.Children.Add(label);
                separator = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Gray, HeightRequest = 0.5, Margin = new Thickness(0, 2, 0, 5) };
                stk.Children.Add(separator);
            }

            //WEBSITE
            if (this.CurrentData.websites != null && this.CurrentData.websites.Count > 0)
            {
                label = new Label()
                {
                    TextColor = Color.FromHex("#0f0f0f"),
                    Text = "Sito web",
                    FontSize = 15,
                    FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Bold" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null
                };
                stk.Children.Add(label);

                for (int i = 0; i < this.CurrentData.websites.Count; i++)
                {
                    label = new Label()
                    {
                        TextColor = Color.FromHex("#0f0f0f"),
                        Text = this.CurrentData.websites[i].url,
                        FontSize = 15,
                        FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null
                    };

                    stk.Children.Add(label);
                }

                separator = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Gray, HeightRequest = 0.5, Margin = new Thickness(0, 2, 0, 5) };
                stk.Children.Add(separator);
            }

            //NOTE
            label = new Label()
            {
                TextColor = Color.FromHex("#0f0f0f"),
                Text = "Note",
                FontSize = 15,
                FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Bold" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null
            };
            stk.Children.Add(label);
            label = new Label()
            {
                TextColor = Color.FromHex("#0f0f0f"),
                Text = this.CurrentData.notes,
                FontSize = 15,
                FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null
            };

            stk.Children.Add(label);
            separator = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Gray, HeightRequest = 0.5, Margin = new Thickness(0, 2, 0, 5) };
            stk.Children.Add(separator);

            //ADDRESS
            if (this.CurrentData.addresses != null && this.CurrentData.addresses.Count > 0)
            {
                label = new Label()
                {
                    TextColor = Color.FromHex("#0f0f0f"),
                    Text = "Indirizzo",
                    FontSize = 15,
                    FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Bold" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null
                };
                stk.Children.Add(label);

                for (int i = 0; i < this.CurrentData.addresses.Count; i++)
                {
                    label = new Label()
                    {
                        TextColor = Color.FromHex("#0f0f0f"),
                        Text = this.CurrentData.addresses[i].fullAddress,
                        FontSize = 15,
                        FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null
                    };

                    stk.Children.Add(label);
                }

                separator = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Gray, HeightRequest = 0.5, Margin = new Thickness(0, 2, 0, 5) };
                stk.Children.Add(separator);
            }

            this.ViewStk.Children.Add(stk);

            this.IsLoading = false;
        }
        private void LoadViewEdit()
        {
            this.Mode = "edit";

            //set navbar title e pulsanti

            Inizializza();






            //sistemo visibilità controlli
            this.EditStk.IsVisible = true;
            this.ViewStk.IsVisible = false;

            //load Edit mode

            this.EditStk.Children.Clear();

            this.ListView = null;
            this.ListView = new LorvaraFormListView();
            this.ListView.Sections = null;
            this.ListView.ClearAll();

            var list = new List<ILorvaraListViewSection>();
            ((List<ILorvaraListViewItem>)this.Section.DataSource).Clear();
            list.Add(this.Section);
            this.ListView.Sections = list;

            ILorvaraListViewItem entry = new LorvaraTextObject();
            entry.Tag = "firstName";
            entry.Text = "Nome";
            entry.IsNecessary = true;
            entry.NecessaryLabel = global::Prometheus.FirstTheme.Resources.Strings.Get("FieldRequired");

            if (this.CurrentData != null)
            {
                entry.Value = this.CurrentData.firstName;
            }

            ((List<ILorvaraListViewItem>)this.Section.DataSource).Add(entry);
            this.ListView.ReloadListView(false);


            entry = new LorvaraTextObject();
            entry.Tag = "lastName";
            entry.Text = "Cognome";
            entry.IsNecessary = true;
            entry.NecessaryLabel = global::Prometheus.FirstTheme.Resources.Strings.Get("FieldRequired");


            if (this.CurrentData != null)
            {
                entry.Value = this.CurrentData.lastName;
            }

            ((List<ILorvaraListViewItem>)this.Section.DataSource).Add(entry);
            this.ListView.ReloadListView(false);


            entry = new LorvaraTextObject();
            entry.Tag = "middleName";
            entry.Text = "Secondo nome";
            entry.IsNecessary = false;
            entry.NecessaryLabel = global::Prometheus.FirstTheme.Resources.Strings.Get("FieldRequired");

            if (this.CurrentData != null)
            {
                entry.Value = this.CurrentData.middleName;
            }

            ((List<ILorvaraListViewItem>)this.Section.DataSource).Add(entry);
            this.ListView.ReloadListView(false);

            for (int i = 0; i < 3; i++)
            {

                entry = new LorvaraTextObject();
                entry.Tag = "email" + i;
                entry.Text = "Email";
                entry.IsNecessary = false;
                entry.NecessaryLabel = global::Prometheus.FirstTheme.Resources.Strings.Get("FieldRequired");

                if (this.CurrentData.emails != null && this.CurrentData.emails.Count > i)
                {
                    entry.Value = this.CurrentData.emails[i].address;
                }

                ((List<ILorvaraListViewItem>)this.Section.DataSource).Add(entry);
                this.ListView.ReloadListView(false);
            }
            for (int i = 0; i < 3; i++)
            {
                entry = new LorvaraTextObject();
                entry.Tag = "phone" + i;
                entry.Text = "Telefono";
                entry.IsNecessary = false;
                entry.NecessaryLabel = global::Prometheus.FirstTheme.Resources.Strings.Get("FieldRequired");

                if (this.CurrentData.phones != null && this.CurrentData.phones.Count > i)
                {
                    entry.Value = this.CurrentData.phones[i].number;
                }

                ((List<ILorvaraListViewItem>)this.Section.DataSource).Add(entry);
                this.ListView.ReloadListView(false);
            }

            entry = new LorvaraTextObject();
            entry.Tag = "jobs_company";
            entry.Text = "Azienda";
            entry.IsNecessary = false;
            entry.NecessaryLabel = global::Prometheus.FirstTheme.Resources.Strings.Get("FieldRequired");

            if (this.CurrentData.jobs != null && this.CurrentData.jobs.Count > 0)
            {
                entry.Value = this.CurrentData.jobs[0].company;
            }

            ((List<ILorvaraListViewItem>)this.Section.DataSource).Add(entry);
            this.ListView.ReloadListView(false);

            entry = new LorvaraTextObject();
            entry.Tag = "jobs_title";
            entry.Text = "Ruolo";
            entry.IsNecessary = false;
            entry.NecessaryLabel = global::Prometheus.FirstTheme.Resources.Strings.Get("FieldRequired");

            if (this.CurrentData.jobs != null && this.CurrentData.jobs.Count > 0)
            {
                entry.Value = this.CurrentData.jobs[0].title;
            }

            ((List<ILorvaraListViewItem>)this.Section.DataSource).Add(entry);
            this.ListView.ReloadListView(false);

            for (int i = 0; i < 2; i++)
            {
                entry = new LorvaraTextObject();
                entry.Tag = "website" + i;
                entry.Text = "Sito web";
                entry.IsNecessary = false;
                entry.NecessaryLabel = global::Prometheus.FirstTheme.Resources.Strings.Get("FieldRequired");

                if (this.CurrentData.websites != null && this.CurrentData.websites.Count > i)
                {
                    entry.Value = this.CurrentData.websites[i].url;
                }

                ((List<ILorvaraListViewItem>)this.Section.DataSource).Add(entry);
                this.ListView.ReloadListView(false);
            }

            entry = new LorvaraTextAreaObject();
            entry.Tag = "notes";
            entry.Text = "Note";
            entry.IsNecessary = false;
            entry.NecessaryLabel = global::Prometheus.FirstTheme.Resources.Strings.Get("FieldRequired");

            if (this.CurrentData.notes != null)
            {
                entry.Value = this.CurrentData.notes;
            }

            ((List<ILorvaraListViewItem>)this.Section.DataSource).Add(entry);
            this.ListView.ReloadListView(false);

            for (int i = 0; i < 3; i++)
            {
                entry = new LorvaraTextObject();
                entry.Tag = "address" + i;
                entry.Text = "Indirizzo";
                entry.IsNecessary = false;
                entry.NecessaryLabel = global::Prometheus.FirstTheme.Resources.Strings.Get("FieldRequired");

                if (this.CurrentData.addresses != null && this.CurrentData.addresses.Count > i)
                {
                    entry.Value = this.CurrentData.addresses[i].fullAddress;
                }
                ((List<ILorvaraListViewItem>)this.Section.DataSource).Add(entry);
                this.ListView.ReloadListView(false);
            }
            this.EditStk.Children.Add(this.ListView);

            this.IsLoading = false;
        }



        private async void submitMissingField(bool sendFields)
        {

            Prometheus.AppIsLoading = true;

            if (this.IdContatto != null)
                queryParams["id_contatto"] = this.IdContatto;
            if (this.ImageCard != null)
                queryParams["immagine"] = this.ImageCard;

            if (sendFields)
            {
                var fields = this.FieldsToDictionary();

                global::Prometheus.Core.Utils.HttpHelper httpHelperS = new global::Prometheus.Core.Utils.HttpHelper();
                httpHelperS.JsonPost<global::Prometheus.Core.HttpResponses.SendFieldsHttpResponse>("api_scancard.php", queryParams, fields, null);



                httpHelperS.OnResult += async (object sender, EventArgs e) =>
                {
                    Valsaria.Utils.HttpHelperEventArgs<global::Prometheus.Core.HttpResponses.SendFieldsHttpResponse> response = ((Valsaria.Utils.HttpHelperEventArgs<global::Prometheus.Core.HttpResponses.SendFieldsHttpResponse>)e);
                    global::Prometheus.Core.HttpResponses.SendFieldsHttpResponse response1 = response.response;
                    if (response1.Success == 1)
                    {

                        this.IdContatto = response1.id_contatto;
                        this.CurrentData = response1.contatto;


                        submitMissingField(false);
                    }
                    else
                    {
                        Prometheus.AppIsLoading = false;
                        if (string.IsNullOrWhiteSpace(response1.Error))
                        {
                            await Prometheus.DisplayUnknownError();
                        }
                        else
                        {
                            await Prometheus.DisplayError(response1.Error);
                        }
                    }
                };
                httpHelperS.OnError += (object sender, Exception e) =>
                {
                    Prometheus.AppIsLoading = false;
                    Prometheus.DisplayUnknownError(e);
                };


            }
            else
            {
                Prometheus.AppIsLoading = false;

                await Prometheus.DisplayAlert(global::Valsaria.Resources.Strings.Get("Great"),
               "Contatto salvato!",
               global::Valsaria.Resources.Strings.Get("Close"),
               global::Valsaria.Utils.AlertKind.Success);

                if (this.isModal)
                {

                    //go to View Mode
                    this.LoadView();

                }
            }
        }


        private void ConfirmContatto(object sender, EventArgs e)
        {
            if (this.Mode == "edit")
            {



                var check = CheckFields();
                if (check)
                {

                    //invia chiamata http per inviare contatto edit
                    submitMissingField(true);
                }
                else
                {

                    Prometheus.DisplayAlert($"{(global::Valsaria.Resources.Strings.Get("Error"))}!", $"{(global::Valsaria.Resources.Strings.Get("RequiredFieldsError"))}.", "OK", global::Valsaria.Utils.AlertKind.Error);
                }
            }
            else
            {
                //load view page in edit mode
                this.IsLoading = true;
                LoadViewEdit();
            }
        }

        private void CancelEdit(object sender, EventArgs e)
        {
            //load view page in view mode


        
            this.IsLoading = true;
            this.LoadView();
        }

        /// <summary>
        /// Questo metodo estra i dati dal listView e genera il dictionary dei dati
        /// </summary>
        /// <returns>Il dictionary dei campi</returns>
        public Dictionary<string, string> GetFieldsDictionary()
        {
            try
            {
                

                Dictionary<string, string> dict = new Dictionary<string, string>();

                    if (this.ListView.Sections != null)
                    {

                        foreach (Lorvara.Core.Models.Interfaces.ILorvaraListViewSection section in this.ListView.Sections)
                        {
                            if (section.DataSource != null)
                            {
                                foreach (Lorvara.Core.Models.Interfaces.ILorvaraListViewItem item in section.DataSource)
                                {
                                    try
                                    {
                                        if (!String.IsNullOrWhiteSpace(item.Tag))
                                        {


                                            dict[item.Tag] = item.Value;

                                        }
                                    }
                                    catch (Exception exw)
                                    {

                                    }


                                }
                            }
                        }
                    }

                    return dict;
                

            }
            catch (Exception ex)
            {
                Prometheus.DisplayUnknownError(ex);
                return null;
            }


        }
        public Dictionary<string, string> FieldsToDictionary()
        {
            return this.ListView.GetAllValues();
        }
        public bool CheckFields()
        {
            return this.ListView.CheckFields();
        }




        private void fai(object sender, EventArgs e)
        {
            //load view
            if (!this._loaded)
            {
                this._loaded = true;

                if (this.Mode == "edit")
                {
                    this.LoadViewEdit();
                }
                else
                {
                    this.LoadView();
                }

            }
        }
    }
}
