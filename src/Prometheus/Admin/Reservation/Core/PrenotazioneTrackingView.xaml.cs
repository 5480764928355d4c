/*
 * Shows one tracking entry of a reservation: its date, author, text and attached files, plus a
 * delete icon per file when editing is allowed. The constructor fills the labels from the
 * ReservationTracking and builds a grid with one row per file. Tapping a file name opens its link,
 * and tapping a trash icon asks for confirmation and then calls deleteFile, which posts the
 * deletion and tells the owner through FileDeletedSuccessfully.
 */
using Prometheus;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.Utils;

namespace Prometheus.Admin.Reservation.Core {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotazioneTrackingView : ContentView
    {
        public ReservationTracking CurrentTrack { get; set; }
        private Page _parentPage { get; set; }
        private bool _show_edit { get; set; }
        public EventHandler<string> FileDeletedSuccessfully { get; set; }
        /// <summary>
        /// show_edit is a string flag: only "1" turns on edit mode, and null or any other value
        /// leaves it off.
        /// </summary>
        public PrenotazioneTrackingView(ReservationTracking currentTrack, Page parentPage, string show_edit, EventHandler<string> fileDeletedSuccessfully)
        {
            this.InitializeComponent();
            this.CurrentTrack = currentTrack;
            this._parentPage = parentPage;
            FileDeletedSuccessfully = fileDeletedSuccessfully;

            if (show_edit == null) {
                _show_edit = false;
            } else {
                _show_edit = show_edit == "1" ? true : false;
            }
            // DateTime.Parse reads the value with the current culture and throws out of the
            // constructor if it can't; the label then shows day, month, year, hours and minutes.
            if (!string.IsNullOrWhiteSpace(CurrentTrack.data)) {
                DateTime parsed = DateTime.Parse(CurrentTrack.data);
                string format = "dd/MM/yyyy HH:mm";
                DataLbl.Text = parsed.ToString(format);
            }
            if (CurrentTrack.utente != null) {
                // First and last name joined by a space; without utente the label keeps its XAML
                // text.
                UtenteLbl.Text = CurrentTrack.utente.nome_utente + " " + CurrentTrack.utente.cognome_utente;
            }
           
            // Rebuilt from empty: the operators-only marker and a blank line come first when
            // solo_operatori is "1", then the entry's text.
            TestoLbl.Text = "";
            if (CurrentTrack.solo_operatori == "1")
                TestoLbl.Text += "(Solo per operatori)\n\n";
            if (!string.IsNullOrWhiteSpace(CurrentTrack.testo))
                TestoLbl.Text += CurrentTrack.testo;
            if (CurrentTrack.allegati != null && CurrentTrack.allegati.Count > 0) {
                // One grid holds all files: column 0 is auto-width for the trash icon, column 1
                // takes the rest, and each file adds an auto-height row at index.
                Grid grd = new Grid
                {
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.Start,
                    ColumnSpacing = 10,
                    Padding = 0
                };
                grd.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                int index = 0;
                foreach (ElencoFiles file in CurrentTrack.allegati) {
                    grd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    var label = new Label
                    {
                        TextColor = Color.FromHex("#303030"),
                        HorizontalOptions = LayoutOptions.Start,
                        Text = file.file,
                        FontSize = 15,
                        FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android") ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null,
                    };
                    var tapGestureRecognizer = new TapGestureRecognizer();
                    // C# gives each foreach iteration its own file variable, so each tap opens its
                    // own row's link; a null or malformed app_path throws in Uri and is shown as
                    // an error.
                    tapGestureRecognizer.Tapped += (sender, args) => {
                        try {
                            Device.OpenUri(new Uri(file.app_path));
                        } catch (Exception e) { _ = Prometheus.DisplayUnknownError(e); }
                    };
                    label.GestureRecognizers.Add(tapGestureRecognizer);
                    // In edit mode the icon takes column 0 and the name column 1; otherwise the
                    // name sits in column 0, the auto-width one.
                    if (_show_edit) {
                        grd.Children.Add(label, 1, index);
                        var image = new Xamarin.Forms.Image() { Source = "trashMedium.png", HorizontalOptions = LayoutOptions.Start };
                        var tapGestureRecognizer2 = new TapGestureRecognizer();
                        tapGestureRecognizer2.Tapped += async (sender, args) => {
                            if (await Prometheus.DisplayAlert("Cancella allegato", "Confermi l'operazione?", "Ok", "Annulla")){
                                // Sends the entry's id and the file's server path, not the name
                                // shown on the label.
                                deleteFile(CurrentTrack.id, file.path);
                            }
                        };
                        image.GestureRecognizers.Add(tapGestureRecognizer2);
                        grd.Children.Add(image, 0, index);
                    } else {
                        grd.Children.Add(label, 0, index);
                    }

                    index++;
                }

                FileStk.Children.Add(grd);
            }
        }
        /// <summary>
        /// On success the owner is notified to reload; loading is only cleared on the failure paths,
        /// so the handler that reloads must clear it.
        /// </summary>
        private void deleteFile (string id_tracking, string file) {
            Prometheus.AppIsLoading = true;
            Dictionary<string, string> queryParams = new Dictionary<string, string>();
            // The action goes in the query, while the entry id and file path go in the JSON body.
            queryParams["action"] = "delete_file";
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields["id_tracking"] = id_tracking;
            fields["file"] = file;
            HttpHelper helper = new HttpHelper();
            helper.JsonPost<GenericHttpResponse>("api_tracking.php", queryParams, fields);
            helper.OnResult += async (sender, e) => {
                HttpHelperEventArgs<GenericHttpResponse> args = (HttpHelperEventArgs<GenericHttpResponse>)e;
                GenericHttpResponse response = args.response;
                if (response.Success == 1) {                  
                    FileDeletedSuccessfully?.Invoke(this, null);
                } else {
                    Prometheus.AppIsLoading = false;
                    if (string.IsNullOrWhiteSpace(response.Error))
                        await Prometheus.DisplayUnknownError();
                    else
                        await Prometheus.DisplayError(response.Error);
                }

            };
            helper.OnError += (sender, e) => {
                Prometheus.AppIsLoading = false;
                Prometheus.DisplayUnknownError(e);
            };
        }
    }
}
