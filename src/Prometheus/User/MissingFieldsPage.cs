/*
 * Drives a form of missing user fields: GetThemedPage builds the themed view from a field list, an
 * optional previous page and optional conditional values, and subscribes to the view's events.
 * Submitting runs _submitMissingField as a chain of passes. The first pass posts all values with
 * action save. Later passes upload each file field and then any stored files. The last pass sends
 * the form mail, opens payment if something is owed, and closes or returns. The shared queryParams
 * dictionary is used by every field request, so each call overwrites its "action" entry and ids
 * from a save build up in it. Field values and signature files are kept in user preferences under
 * keys built from id_prenotazione and indice, and GetThemedPage must run before any total is set,
 * because those setters write into the view it creates.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Social.Facebook;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Prometheus.Product.Payments;
using Prometheus.Resources;
using Prometheus.UtilityPages;
using Valsaria.UI.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;
using Xamarin.Forms;
using PreviewFieldsPage = Prometheus.FirstTheme.User.PreviewFieldsPage;

namespace Prometheus.User
{
    /// <summary>
    /// Wrapper that exposes the themed missing-fields view through IThemedPage. Callers set the
    /// public fields and properties before GetThemedPage, since it copies Intestazione, showSave
    /// and fileSavedFields into the view when it builds it.
    /// </summary>
    public class MissingFieldsPage: IThemedPage
    {
        /// <summary>
        /// Endpoint for every request except the form mail. The parameterless constructor sets it
        /// to api_user_fields_v2.php.
        /// </summary>
        public string api;
        /// <summary>
        /// Query string shared by all requests of this instance. Each request overwrites "action",
        /// file uploads leave "id_campo" set, and a successful save adds id_form_iscritti and
        /// id_questionario_iscritti. The final step checks id_form_iscritti to decide whether to
        /// send the form mail.
        /// </summary>
        public Dictionary<string, string> queryParams;
        /// <summary>
        /// Programmatically sets the action to be called when this completes its purpose (among the "IsModal" stuff)
        /// </summary>
        /// <value>The completion call back.</value>
        public Action CompletionCallBack { get; set; }
        /// <summary>
        /// Set only by the two-argument constructor. When true, the final step closes modal pages
        /// instead of popping the navigation stack.
        /// </summary>
        public bool IsModal { get; private set; }
        public string Intestazione { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Sent as the "mode" post field with the save request.
        /// </summary>
        public string Mode { get; set; }

        /// <summary>
        /// When true, confirming the form runs the sizing request and its preview instead of the
        /// normal save chain.
        /// </summary>
        public bool DimensionamentoImpianto { get; set; }

        /// <summary>
        /// Raised after a completed submission with the value of campo_password from the saved
        /// fields, or null if no such field was posted.
        /// </summary>
        public EventHandler<string> FieldSavedSuccessfully { get; set; }

        /// <summary>
        /// Raised last after a completed submission, with the profile id returned by the save
        /// response.
        /// </summary>
        public EventHandler<string> QuestSavedSuccessfully { get; set; }

        /// <summary>
        /// Raised when the view's save button is pressed. The subscriber decides what to store.
        /// </summary>
        public EventHandler SaveCurrentFieldsState { get; set; }
        /// <summary>
        /// Invoked just before the success alert at the end of a submission, so stored state can be
        /// cleared.
        /// </summary>
        public EventHandler ClearCurrentFieldsState { get; set; }
        public EventHandler ListCurrentFieldsState { get; set; }

        /// <summary>
        /// Marks a questionnaire. Dismissing then returns to the root page, and a non-modal
        /// submission without a previous page pops nothing.
        /// </summary>
        public bool IsQuestionario { get; set; }

        /// <summary>
        /// When true, the final step shows alertTitle and alertText. The title must not be null
        /// then, because Contains is called on it to choose the alert kind.
        /// </summary>
        public bool showAlert;
        public bool showSave;
        public string alertText;
        public string alertTitle;

        /// <summary>
        /// Number of modal pages closed, or pages popped, after a successful submission. With 0,
        /// nothing is closed.
        /// </summary>
        public int HowManyPop;

        /// <summary>
        /// Profile id from the last successful save response, passed on to QuestSavedSuccessfully.
        /// </summary>
        private string idProfilo { get; set; }


        /// <summary>
        /// Value of campo_password captured after a successful save and passed to
        /// FieldSavedSuccessfully.
        /// </summary>
        private string _password;

        /// <summary>
        /// Themed view created by GetThemedPage. It is null until then and is replaced on each
        /// call.
        /// </summary>
        private FirstTheme.User.MissingFieldsPage firstThemeMissingFieldsPage { get; set; }

        /// <summary>
        /// Id of the saved entry. It is sent with every field request and replaced by the non-empty
        /// id that a save response returns.
        /// </summary>
        public string id_form_iscritti { get; set; }
        public string id_questionario_iscritti { get; set; }
        /// <summary>
        /// Together with indice, forms the preference keys under which field values and files are
        /// stored.
        /// </summary>
        public string id_prenotazione { get; set; }
        public string indice { get; set; }

        public DynamicBlockPage blockPage { get; set; }

        /// <summary>
        /// Tags of file fields uploaded by the file pass, so the stored-file pass does not send
        /// them again. Entries are never removed, so a later submission from the same instance
        /// still skips those tags.
        /// </summary>
        private Dictionary<string, bool> sentFileFields { get; set; } = new Dictionary<string, bool>();

        private string _totale { get; set; }
        /// <summary>
        /// Form total shown by the view. The setter pushes the value straight into the themed view,
        /// which must already exist.
        /// </summary>
        private string Totale
        {
            get => _totale;
            set
            {
                _totale = value;
                firstThemeMissingFieldsPage.ImpostaTotale(_totale);
            }

        }

        private List<Dictionary<string, FileByteStream>> _fileSavedFields { get; set; }

        /// <summary>
        /// Files restored for fields, one dictionary per entry keyed by field tag. GetThemedPage
        /// hands the list to the view, and the stored-file pass uploads it and then sets it to
        /// null.
        /// </summary>
        public List<Dictionary<string, FileByteStream>> fileSavedFields
        {
            get => _fileSavedFields;
            set { _fileSavedFields = value; }
        }

        private string _totale_impianto { get; set; }
        /// <summary>
        /// Plant total, written into the themed view by the setter in the same way as Totale.
        /// </summary>
        private string TotaleImpianto
        {
            get => _totale_impianto;
            set
            {
                _totale_impianto = value;
                firstThemeMissingFieldsPage.ImpostaTotaleImpianto(_totale_impianto);
            }
        }

        private string _totale_batteria { get; set; }
        /// <summary>
        /// Battery total, written into the themed view by the setter in the same way as Totale.
        /// </summary>
        private string TotaleBatteria
        {
            get => _totale_batteria;
            set
            {
                _totale_batteria = value;
                firstThemeMissingFieldsPage.ImpostaTotaleBatteria(_totale_batteria);
            }
        }

        /// <summary>
        /// Sets the default endpoint and an empty query dictionary. The other constructor chains
        /// here.
        /// </summary>
        public MissingFieldsPage()
        {
            api = "api_user_fields_v2.php";
            queryParams = new Dictionary<string, string>();
        }

        public MissingFieldsPage(bool isModal, string intestazione) : this()
        {
            IsModal = isModal;
            Intestazione = intestazione;
        }

        /// <summary>
        /// Returns Title as it is. GetThemedPage falls back to the localized MissingFieldsTitle
        /// when it is blank.
        /// </summary>
        private string _getTitle()
        {
            return Title;
        }

        /// <summary>
        /// Asks the server for the form total from the current field values plus id_form_iscritti.
        /// A response with Success other than 1 shows 0. A transport error also shows 0, after the
        /// generic error dialog.
        /// </summary>
        private void _calcolaTotale(FirstTheme.User.MissingFieldsPage firstThemeMissingFieldsPage)
        {
            Dictionary<string, string> postParams = firstThemeMissingFieldsPage.FieldsToDictionary();
            // Overwrites the shared action key; the next request from this instance replaces it
            // again.
            queryParams["action"] = "calcola_totale";

            postParams["id_form_iscritti"] = id_form_iscritti ;
           

            HttpHelper helper = new HttpHelper();
            helper.Post<SendtotalelHttpResponse>(api, queryParams, postParams);
            helper.OnResult += async delegate (object sender, EventArgs e)
            {
                // The helper raises its result as plain EventArgs, and the cast to the typed args
                // gives the parsed response.
                HttpHelperEventArgs<SendtotalelHttpResponse> helperEventArgs = (HttpHelperEventArgs<SendtotalelHttpResponse>)e;
                SendtotalelHttpResponse response = helperEventArgs.response;

                if (response.Success == 1)
                {
                    Totale = response.totale;
                }
                else
                {
                    Totale = "0";
                }
            };

            helper.OnError += delegate (object sender, Exception e)
            {
                Prometheus.DisplayUnknownError(e);
                Totale = "0";
            };
        }


        /// <summary>
        /// Same request as _calcolaTotale with action calcola_totale_impianto, writing the result,
        /// or 0 on failure, to TotaleImpianto.
        /// </summary>
        private void _calcolaTotaleImpianto(FirstTheme.User.MissingFieldsPage firstThemeMissingFieldsPage)
        {
            Dictionary<string, string> postParams = firstThemeMissingFieldsPage.FieldsToDictionary();
            queryParams["action"] = "calcola_totale_impianto";

            postParams["id_form_iscritti"] = id_form_iscritti;

            HttpHelper helper = new HttpHelper();
            helper.Post<SendtotalelHttpResponse>(api, queryParams, postParams);
            helper.OnResult += async delegate (object sender, EventArgs e)
            {
                HttpHelperEventArgs<SendtotalelHttpResponse> helperEventArgs = (HttpHelperEventArgs<SendtotalelHttpResponse>)e;
                SendtotalelHttpResponse response = helperEventArgs.response;

                if (response.Success == 1)
                {
                    TotaleImpianto = response.totale;
                    
                }
                else
                {
                    TotaleImpianto = "0";
                    
                }
            };

            helper.OnError += delegate (object sender, Exception e)
            {
                Prometheus.DisplayUnknownError(e);
                TotaleImpianto = "0";
            };
        }


        /// <summary>
        /// Same request as _calcolaTotale with action calcola_totale_batteria, writing the result,
        /// or 0 on failure, to TotaleBatteria.
        /// </summary>
        private void _calcolaTotaleBatteria(FirstTheme.User.MissingFieldsPage firstThemeMissingFieldsPage)
        {
            Dictionary<string, string> postParams = firstThemeMissingFieldsPage.FieldsToDictionary();
            queryParams["action"] = "calcola_totale_batteria";

            postParams["id_form_iscritti"] = id_form_iscritti;

            HttpHelper helper = new HttpHelper();
            helper.Post<SendtotalelHttpResponse>(api, queryParams, postParams);
            helper.OnResult += async delegate (object sender, EventArgs e)
            {
                HttpHelperEventArgs<SendtotalelHttpResponse> helperEventArgs = (HttpHelperEventArgs<SendtotalelHttpResponse>)e;
                SendtotalelHttpResponse response = helperEventArgs.response;

                if (response.Success == 1)
                {
                    TotaleBatteria = response.totale;
                    
                }
                else
                {
                    TotaleBatteria = "0";
                    
                }
            };

            helper.OnError += delegate (object sender, Exception e)
            {
                Prometheus.DisplayUnknownError(e);
                TotaleBatteria = "0";
            };
        }



        /// <summary>
        /// Posts the field values with action dimensiona_impianto. On success, it shows the
        /// returned fields in a PreviewFieldsPage opened modally inside its own navigation page. A
        /// failed response does nothing, and nothing here re-enables the submit button.
        /// </summary>
        private void _dimensionaImpianto(FirstTheme.User.MissingFieldsPage firstThemeMissingFieldsPage)
        {
            Dictionary<string, string> postParams = firstThemeMissingFieldsPage.FieldsToDictionary();
            queryParams["action"] = "dimensiona_impianto";

            postParams["id_form_iscritti"] = id_form_iscritti;

            HttpHelper helper = new HttpHelper();
            helper.Post<DimensionaImpiantolHttpResponse>(api, queryParams, postParams);
            helper.OnResult += async delegate (object sender, EventArgs e)
            {
                HttpHelperEventArgs<DimensionaImpiantolHttpResponse> helperEventArgs = (HttpHelperEventArgs<DimensionaImpiantolHttpResponse>)e;
                DimensionaImpiantolHttpResponse response = helperEventArgs.response;

                if (response.Success == 1)
                {



                    // The preview gets the shared query dictionary and the values just posted,
                    // together with the fields the server computed.
                    var page = new PreviewFieldsPage(queryParams, postParams, response.campi);
                    page.OnClose += async delegate (object sender1, EventArgs e1)
                    {
                        // The preview passes its results as the sender. The keys go_to_form,
                        // id_form_iscritti and from_id_form_iscritto must be present, or the
                        // dictionary indexer throws.
                        var closeParams = (Dictionary<string, string>)sender1;
                        // An empty go_to_form ends the flow here: a success alert, then the form
                        // mail with remake "0". A non-empty value instead loads that form after
                        // the pop below, with the returned entry id.
                        if (closeParams["go_to_form"] == "")
                        {
                            await Prometheus.DisplayAlert(Strings.Get("Success"), $"{Valsaria.Resources.Strings.Get("Great")}", Valsaria.Resources.Strings.Get("Close"), AlertKind.Success);
                            SendFormMail("", closeParams["id_form_iscritti"], closeParams["from_id_form_iscritto"], "0");

                        }



                        // The pop is only scheduled on the main thread, so the go_to_form check
                        // below runs right after scheduling, not after the pop has finished.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ControllerPage.PopBack(true);
                        });
                        if (closeParams["go_to_form"] != "")
                            {
                                Prometheus.LoadSingleForm(closeParams["go_to_form"], "", false, null, null, closeParams["id_form_iscritti"]);

                            }

                    };
                    // Wrapped in a navigation page so that the bar colours from Configs and the
                    // close button can be set.
                    var p = new Valsaria.UI.Pages.NavigationPage(page);

                    p.BarBackgroundColor = global::Prometheus.Core.Configs.MainColors[0];
                    p.BarTextColor = global::Prometheus.Core.Configs.TextColors[0];
                    // Close resets the custom controller page registered below and closes the
                    // modal, both on the main thread.
                    p.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ControllerPage.ResetCustomControllerPage();
                            ControllerPage.CloseModalPage();
                        });
                    }));

                    await ControllerPage.OpenModalPageAsync(p);


                    // Registered as the custom controller page once the modal has opened; the
                    // Close button and the questionnaire dismiss reset it.
                    ControllerPage.SetCustomControllerPage(p);

                    p = null;
                } 

            };

            helper.OnError += delegate (object sender, Exception e)
            {
                Prometheus.DisplayUnknownError(e);
                Totale = "0";
            };
        }




        /// <summary>
        /// Submission chain that calls itself. With sendFields true, it posts all values with
        /// action save and, on success, calls itself with sendFields false and the payment data
        /// from the response. With sendFields false, it takes the first branch that applies: upload
        /// file fields, else upload stored files, else finish. The first two branches call it again
        /// when done, so each call performs one stage. Example: a form with one file field goes
        /// save, file pass, stored-file pass if any, then the final step.
        /// </summary>
        private async void _submitMissingField(FirstTheme.User.MissingFieldsPage firstThemeMissingFieldsPage, bool sendFields, IList<ITaggedField> fileFields,  Page previousPage = null, bool da_pagare = false, int tot_da_pagare = 0, List<PaymentMethod> methods = null, string id_prenotazione =null)
        {
            // Loading stays on across all passes and is turned off on errors or in the final step.
            firstThemeMissingFieldsPage.IsLoading = true;
            if (sendFields)
            {
                Dictionary<string, string> postParams = firstThemeMissingFieldsPage.FieldsToDictionary();
                queryParams["action"] = "save";
                postParams["mode"] = Mode;
                postParams["id_form_iscritti"] = id_form_iscritti;
                postParams["id_questionario_iscritti"] = id_questionario_iscritti;

                HttpHelper helper = new HttpHelper();
                helper.Post<SendFieldsHttpResponse>(api, queryParams, postParams);
                helper.OnResult += async delegate (object sender, EventArgs e)
                {
                    HttpHelperEventArgs<SendFieldsHttpResponse> helperEventArgs = (HttpHelperEventArgs<SendFieldsHttpResponse>)e;
                    SendFieldsHttpResponse response = helperEventArgs.response;

                    // Only non-empty ids overwrite the current ones, so a response without them
                    // keeps the ids already known.
                    if (response.Success == 1)
                    {
                        if (!string.IsNullOrEmpty(response.id_form_iscritti))
                        {
                            id_form_iscritti = response.id_form_iscritti;
                        }
                        if (!string.IsNullOrEmpty(response.id_questionario_iscritti))
                        {
                            id_questionario_iscritti = response.id_questionario_iscritti;
                        }
                        if (response.id_profilo != null )
                        {
                            idProfilo = response.id_profilo;
                        }

                        // A returned user replaces the stored current user, and the menu is
                        // rebuilt to match.
                        if (response.user != null)
                        {
                            Configs.SaveCurrentUser(response.user);
                            ControllerPage.RefreshMenu();
                        }

            
                        // Stored in the shared query so that the file uploads and the final mail
                        // step see the entry id.
                        if (!string.IsNullOrEmpty(response.id_form_iscritti))
                        {
                            queryParams["id_form_iscritti"] = response.id_form_iscritti;
                        }
                        if (!string.IsNullOrEmpty(response.id_questionario_iscritti))
                        {
                            queryParams["id_questionario_iscritti"] = response.id_questionario_iscritti;
                        }

                        if (postParams.ContainsKey("campo_password"))
                        {
                            _password = postParams["campo_password"];
                        }


                        // Next stage is the file pass, carrying the payment data from the save
                        // response.
                        _submitMissingField(firstThemeMissingFieldsPage, false, fileFields, previousPage, response.da_pagare, response.totale_da_pagare, response.metodi_pagamento,response.id_prenotazione);
                    }
                    else
                    {
                        // On failure, the button is re-enabled so the user can resend. The server
                        // message is shown when present, otherwise a generic error.
                        firstThemeMissingFieldsPage.SubmitButton.IsEnabled = true;
                        Prometheus.AppIsLoading = false;
                        if (string.IsNullOrWhiteSpace(response.Error))
                        {
                            await Prometheus.DisplayUnknownError(null);
                        }
                        else
                        {
                            await Prometheus.DisplayError(response.Error, null);
                        }
                    }
                };

                helper.OnError += delegate (object sender, Exception e)
                {
                    firstThemeMissingFieldsPage.SubmitButton.IsEnabled = true;
                    firstThemeMissingFieldsPage.IsLoading = false;
                    Prometheus.DisplayUnknownError(e);
                };
            }
            else
            {

                // File pass. It always works on fileFields[0]. A field is removed from the list
                // only when it yields no file, so while getFirstFile keeps returning a file, the
                // same field is uploaded again.
                if (fileFields != null && fileFields.Count > 0)
                {
                    while(fileFields != null && fileFields.Count > 0)
                    {
                        try
                        {
                            HttpHelper helper = new HttpHelper();

                            // The list is typed as ITaggedField, but every entry here must be a
                            // file field, or the cast throws and the outer catch ends the
                            // submission with an error.
                            ITaggedFileField fields = (ITaggedFileField)fileFields[0];

                            // delete all removed files
                            string deletedFields = fields.GetDeletedFields();
                            // Only when the field reports deletions, a JSON request with action
                            // modify_files sends their names for the field's tag. Its result is
                            // not read, and the 100 ms pause runs before the upload.
                            if (deletedFields != null )
                            {
                                helper.JsonPost<SendFieldsHttpResponse>(api, new Dictionary<string, string>() {
                {"action","modify_files"}
            }, new Dictionary<string, string>() {
                {"filenames",deletedFields },
                { "id_campo", fields.Tag }
            });

                                await Task.Delay(100);
                            }



                            // send the files
                            var fileStream = new KeyValuePair<string, FileByteStream>();
                            // If reading the file fails, fileStream keeps its default, so Value is
                            // null and the field is dropped below. The button is re-enabled in
                            // that case.
                            try
                            {
                                fileStream = fields.getFirstFile();
                            }
                            catch (Exception)
                            {
                                firstThemeMissingFieldsPage.SubmitButton.IsEnabled = true;
                            }
                            if (fileStream.Value != null)
                            {
                                queryParams["action"] = "save_file";
                                queryParams["id_campo"] = fields.Tag;
                                // Recorded before the upload, so a tag counts as sent even if this
                                // request fails.
                                sentFileFields[fields.Tag] = true;

                                HttpHelperEventArgs<SendFieldsHttpResponse> helperEventArgs = await helper.MultipartPostAsync<SendFieldsHttpResponse>(api, queryParams, fileStream);
                                SendFieldsHttpResponse response = helperEventArgs.response;
                                // Any failed upload stops the chain here, and no later stage, mail
                                // or event runs.
                                if (response.Success != 1)
                                {
                                    firstThemeMissingFieldsPage.SubmitButton.IsEnabled = true;
                                    firstThemeMissingFieldsPage.IsLoading = false;
                                    // Unlike the save step, only an empty string selects the
                                    // generic message. A null Error goes to DisplayError.
                                    if (response.Error == "")
                                    {
                                        await Prometheus.DisplayUnknownError(null);
                                    }
                                    else
                                    {
                                        await Prometheus.DisplayError(response.Error, null);
                                    }
                                    return;
                                }
                            }
                            else
                            {
                                // The loop ends only once every field has been removed this way,
                                // and the list passed in is emptied in place.
                                fileFields.Remove(fields);
                            }
                        } catch (Exception e)
                        {
                            firstThemeMissingFieldsPage.SubmitButton.IsEnabled = true;
                            firstThemeMissingFieldsPage.IsLoading = false;
                            await Prometheus.DisplayUnknownError(e);
                            return;
                        }
                    }

                    // fileFields is empty now, so this call moves on to the stored-file pass or to
                    // the final step.
                    _submitMissingField(firstThemeMissingFieldsPage, false, fileFields, previousPage, da_pagare, tot_da_pagare, methods,id_prenotazione);
                }

                else if (fileSavedFields != null && fileSavedFields.Count > 0)
                {
                    // Stored-file pass. One helper serves every upload, and each file is sent as a
                    // "media" part with its dictionary key as id_campo.
                    HttpHelper helper = new HttpHelper();
                    foreach (var fileDictionnaire in fileSavedFields)
                    {
                        foreach (KeyValuePair<string, FileByteStream> file in fileDictionnaire)
                        {

                            // Skips keys already uploaded by the file pass. Example: with stored
                            // files for tags A and B, where A was sent in the file pass, only B is
                            // uploaded.
                            if (sentFileFields == null || sentFileFields.Count == 0 || !sentFileFields.ContainsKey(file.Key))
                            {

                                // send the files
                                var fileStream = new KeyValuePair<string, FileByteStream>("media",
                                    new FileByteStream {FileName = file.Value.FileName, ByteStream = file.Value.ByteStream});

                                // A failed upload shows an error but, unlike in the file pass, the
                                // loop and the chain continue.
                                if (fileStream.Value != null)
                                {
                                    queryParams["action"] = "save_file";
                                    queryParams["id_campo"] = file.Key;


                                    HttpHelperEventArgs<SendFieldsHttpResponse> helperEventArgs =
                                        await helper.MultipartPostAsync<SendFieldsHttpResponse>(api, queryParams,
                                            fileStream);
                                    SendFieldsHttpResponse response = helperEventArgs.response;
                                    if (response.Success != 1)
                                    {
                                        firstThemeMissingFieldsPage.SubmitButton.IsEnabled = true;
                                        firstThemeMissingFieldsPage.IsLoading = false;
                                        if (response.Error == "")
                                        {
                                            await Prometheus.DisplayUnknownError(null);
                                        }
                                        else
                                        {
                                            await Prometheus.DisplayError(response.Error, null);
                                        }
                                    }


                                }
                            }
                        }
                    }

                    // Cleared so that the recursive call reaches the final step and a later
                    // submission does not upload these files again.
                    fileSavedFields = null;

                    _submitMissingField(firstThemeMissingFieldsPage, false, fileFields, previousPage, da_pagare, tot_da_pagare, methods, id_prenotazione);
                }
                else
                {

                    // Final step. The mail is sent only when a save stored an entry id. remake is
                    // "1" when the query also holds a non-empty id_form_iscritto. Both branches
                    // read from_id_form_iscritto through the indexer, so that key must be in
                    // queryParams.
                    if (queryParams.ContainsKey("id_form_iscritti"))
                    {
                        
                        if (queryParams.ContainsKey("id_form_iscritto") && queryParams["id_form_iscritto"] != null && queryParams["id_form_iscritto"] != "")
                        {
                            SendFormMail("", queryParams["id_form_iscritti"], queryParams["from_id_form_iscritto"],"1");
                        }
                        else
                        {
                            SendFormMail("", queryParams["id_form_iscritti"], queryParams["from_id_form_iscritto"],"0");
                        }
                    }

                    // continue to methods of payment view
                    if (da_pagare)
                    {
                        
                        // Payment happens only when the server flagged it and the total is above
                        // zero. With no payment methods, the button is re-enabled and the flow
                        // stops without closing the page or raising the events.
                        if (tot_da_pagare > 0)
                        {
                            firstThemeMissingFieldsPage.IsLoading = false;
                            if (methods == null || methods.Count == 0)
                            {
                                firstThemeMissingFieldsPage.SubmitButton.IsEnabled = true;
                                return;
                            }
                            // The payment page is pushed and the method returns, so the completion
                            // events below are not raised on this path.
                            var page = new ChoosePaymentMethod(methods, tot_da_pagare, id_prenotazione, null).GetThemedPage();
                            await ControllerPage.PushNewPage(page);
                            return;
                        }
                    }


                    // normal flow
                    firstThemeMissingFieldsPage.IsLoading = false;
                    // There are three endings. A modal form closes HowManyPop modals. With no
                    // previous page, HowManyPop pages are popped unless it is a questionnaire.
                    // Otherwise previousPage becomes current again.
                    if (IsModal)
                    {
                        if (showAlert)
                        {
                            firstThemeMissingFieldsPage.SubmitButton.IsEnabled = true;
                            firstThemeMissingFieldsPage.IsLoading = false;
                            var kind = AlertKind.Generic;
                            // The alert kind is Success when the title contains the localized
                            // Great or the word Grazie, otherwise Generic. Example: the title
                            // "Grazie!" gives Success.
                            if (alertTitle.Contains(Strings.Get("Great")) || alertTitle.Contains("Grazie"))
                            {
                                kind = AlertKind.Success;
                            }

                            // Posted to the main thread without waiting, so the modals start
                            // closing while the alert is up.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(new Action(() =>
                             Prometheus.DisplayAlert(alertTitle, alertText, Valsaria.Resources.Strings.Get("Close"), kind)));




                            ClearCurrentFieldsState?.Invoke(null, null);

                        }

                        // Each close is awaited before the next one starts.
                        for (var i = 0; i < HowManyPop; i++) 
                        {
                        await ControllerPage.CloseModalPage();
                            ControllerPage.AsyncQuataRelInitialization();
                       }
                    }
                    else if (previousPage == null )
                    {
                        if (showAlert)
                        {
                            firstThemeMissingFieldsPage.SubmitButton.IsEnabled = true;
                            firstThemeMissingFieldsPage.IsLoading = false;
                            var kind = AlertKind.Generic;

                            ClearCurrentFieldsState?.Invoke(null, null);
                            if (alertTitle.Contains(Strings.Get("Great"))|| alertTitle.Contains("Grazie"))
                            {
                                kind = AlertKind.Success;
                            }
                            // Here the alert is awaited, so popping starts only after the user
                            // closes it.
                            await Prometheus.DisplayAlert(alertTitle, alertText, Valsaria.Resources.Strings.Get("Close"), kind);
                        }

                       

                        if(!IsQuestionario)
                        {
                            for (var i = 0; i < HowManyPop; i++)
                            {
                                ControllerPage.PopBack(true);
                                ControllerPage.AsyncQuataRelInitialization();
                            }
                        }

                    }
                    else
                    {
                        if (showAlert)
                        {
                            firstThemeMissingFieldsPage.SubmitButton.IsEnabled = true;
                            firstThemeMissingFieldsPage.IsLoading = false;
                            var kind = AlertKind.Generic;

                            ClearCurrentFieldsState?.Invoke(null, null);
                            if (alertTitle.Contains(Strings.Get("Great")) || alertTitle.Contains("Grazie"))
                            {
                                kind = AlertKind.Success;
                            }

                            Xamarin.Forms.Device.BeginInvokeOnMainThread(new Action(() => Prometheus.DisplayAlert(alertTitle, alertText, Valsaria.Resources.Strings.Get("Close"), kind)));
                        }

                        // Returning to a given page makes it current instead of popping pages.
                        Prometheus.CurrentPage = previousPage;
                        ControllerPage.AsyncQuataRelInitialization();
                    }

                    // Reached only on completed submissions, in this order: fields saved,
                    // completion callback, questionnaire saved.
                    FieldSavedSuccessfully?.Invoke(this, _password);
                    CompletionCallBack?.Invoke();
                    QuestSavedSuccessfully?.Invoke(this, idProfilo);
                }
            }

        }


        /// <summary>
        /// Current values from the view through SafeFieldsToDictionary, or null before
        /// GetThemedPage has run.
        /// </summary>
        public Dictionary<string, string> GetFieldsDictionary()
        {
            return firstThemeMissingFieldsPage?.SafeFieldsToDictionary();
        }

        /// <summary>
        /// Builds the files to store for this booking. It starts from the dictionary already stored
        /// under the files key and adds each file field's first file under its tag. Only files
        /// named signature.jpg are kept, and any other file triggers one warning alert per call
        /// saying that files must be loaded again. It does not save the result, and it returns null
        /// before GetThemedPage.
        /// </summary>
        public Dictionary<string, FileByteStream> GetFilesDictionary()
        {
            if (firstThemeMissingFieldsPage != null)
            {
                bool error = false;

                string key = "closing_fields_files_saved_" + id_prenotazione + "_" + indice;
                var savedFiles = UserPreferences.JsonGet<Dictionary<string, FileByteStream>>(key);
                if (savedFiles == null || savedFiles.Count == 0)
                {
                    savedFiles = new Dictionary<string, FileByteStream>();
                }

                var fileFields = firstThemeMissingFieldsPage.fileFields;
                foreach (ITaggedFileField field in fileFields)
                {
                    FileByteStream bytes = null;
                    try
                    {
                        // Each field is asked for its own first file. Any exception there, such
                        // as an out-of-range index, is swallowed.
                        bytes = field.getIndexFile(0);

                        // Add throws on a tag that is already stored. The catch below also
                        // swallows that case, so the older signature stays.
                        if(bytes.FileName == "signature.jpg")
                        {
                            savedFiles.Add(field.Tag, bytes);
                        } else
                        {
                            // The error flag limits the alert to one per call, however many
                            // non-signature files there are.
                            if(!error)
                            {
                                error = true;
                                Prometheus.DisplayAlert("Attenzione", "I file dovraanno esssere ricaricati, non è possibile al momento memorizzarli", Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic);
                            }
                        }

                       
                    } catch (Exception)
                    {

                    }
                }

                return savedFiles;
            }

            return null;
        }

        /// <summary>
        /// Merges the given values with those stored under the fields key and stores the result.
        /// Stored values are written second, so they win on equal keys. Example: dic {campo_1: "a",
        /// campo_2: "b"} with stored {campo_1: "x"} stores {campo_1: "x", campo_2: "b"}.
        /// </summary>
        private void HandleSaveCurrentFieldsState(Dictionary<string, string> dic)
        {
            string key = "closing_fields_saved_" + id_prenotazione + "_" + indice;
            var savedFields = UserPreferences.JsonGet<Dictionary<string,string>>(key);
            var toSaveFields = new Dictionary<string, string>();

            foreach( var entry in dic)
            {
                toSaveFields[entry.Key] = entry.Value; 
            }

            // A missing stored dictionary counts as empty.
            foreach( var entry in savedFields ?? new Dictionary<string, string>())
            {
                toSaveFields[entry.Key] = entry.Value;
            }

            UserPreferences.JsonSave<Dictionary<string, string>>(key, toSaveFields);

        }


        /// <summary>
        /// Fills answers in place from the stored values, matching each field by the key
        /// campo_{Id}, and returns the same list. Nothing changes when nothing is stored or the
        /// list is empty.
        /// </summary>
        private IList<MissingField> SetSavedValues(IList<MissingField> fields)
        {
            string key = "closing_fields_saved_" + id_prenotazione + "_" + indice;
            var savedFields = UserPreferences.JsonGet<Dictionary<string, string>>(key);

            if (fields != null && fields.Count > 0 && savedFields != null)
            {


                foreach (var field in fields)
                {
                    if (savedFields.ContainsKey($"campo_{field.Id}"))
                    {

                        string answer = savedFields[$"campo_{field.Id}"];
                        if(answer != null)
                        {
                            // Multiselect values are joined by a comma and a space. Example: "Red,
                            // Blue" gives the answers Red and Blue.
                            if (field.Type == "multiselect")
                            {
                                var values = answer.Split(", ");
                                field.Answers = new List<string>(values);
                            }
                            else if (field.Type == "range")
                            {
                                // Range values are split on the hyphen. Example: "10-20" sets the
                                // start to 10 and the end to 20. A value without a hyphen is
                                // ignored.
                                var values = answer.Split("-");
                                if(values.Length > 1)
                                {
                                    field.AnswerStartingValue = values[0];
                                    field.AnswerEndingValue = values[1];
                                }
                            }
                            else if(field.Type != "file" && field.Type !="multifile" && field.Type != "signature" && field.Type != "signature")
                            {
                                // File, multifile and signature fields are not filled from the
                                // stored text.
                                field.Answer = answer;
                            }

                        }


                    }
                }
            }

            return fields;
        }

        /// <summary>
        /// Builds the themed view. args holds a field list first, then either a previous page or
        /// conditional values; with three or more arguments it holds both, in that order. A first
        /// argument that is not a field list throws NotSupportedException, and no arguments throws
        /// ArgumentNullException. A second or third argument of another type is treated as absent.
        /// </summary>
        public Page GetThemedPage(params object[] args)
        {
        
            string title = _getTitle();

            if (string.IsNullOrWhiteSpace(title))
            {
                title = Strings.Get("MissingFieldsTitle");
            }

            IList<MissingField> missingFields;
            IList<ValoreCondizionaleCampo> conditionals;
            Page previousPage;
            if (args.Length > 2)
            {
                var arg1 = args[0];
                var arg2 = args[1];
                var arg3 = args[2];

                if (arg1 is IList<MissingField>) missingFields = (IList<MissingField>) arg1;
                else throw new NotSupportedException();

                if (arg2 is Page) previousPage = (Page)arg2;
                else previousPage = null;

                if (arg3 is IList<ValoreCondizionaleCampo>) conditionals = (IList<ValoreCondizionaleCampo>)arg3;
                else conditionals = null;

            } 
            else if (args.Length > 1)
            {
                var arg1 = args[0];
                var arg2 = args[1];

                if (arg1 is IList<MissingField>) missingFields = (IList<MissingField>)arg1;
                else throw new NotSupportedException();

                if (arg2 is Page)
                {
                    previousPage = (Page)arg2;
                    conditionals = null;
                }
                else
                {
                    previousPage = null;

                    if (arg2 is IList<ValoreCondizionaleCampo>) conditionals = (IList<ValoreCondizionaleCampo>)arg2;
                    else conditionals = null;
                }
            }
            else if (args.Length != 0)
            {
                var arg1 = args[0];

                if (arg1 is IList<MissingField>) missingFields = (IList<MissingField>)arg1;
                else throw new NotSupportedException();

                previousPage = null;
                conditionals = null;
            }
            else throw new ArgumentNullException();

            int currentTheme = Configs.CurrentTheme;
            // A new view on each call; the totals, GetFieldsDictionary and GetFilesDictionary then
            // use this one.
            firstThemeMissingFieldsPage = new FirstTheme.User.MissingFieldsPage(missingFields, conditionals)
            {
                Title = title,
                Intestazione = Intestazione,
                showSave = showSave,
            };


            firstThemeMissingFieldsPage.CanShowPopup = false;
            // The view gets the same list object that the stored-file pass will later upload.
            firstThemeMissingFieldsPage.fileSavedFields = fileSavedFields;


            firstThemeMissingFieldsPage.CalcolaTotaleEvent += async delegate (object sender, EventArgs eventArgs)
            {
                _calcolaTotale(firstThemeMissingFieldsPage);
            };

            firstThemeMissingFieldsPage.CalcolaTotaleImpiantoEvent += async delegate (object sender, EventArgs eventArgs)
            {
                _calcolaTotaleImpianto(firstThemeMissingFieldsPage);
            };

            firstThemeMissingFieldsPage.CalcolaTotaleBatteriaEvent += async delegate (object sender, EventArgs eventArgs)
            {
                _calcolaTotaleBatteria(firstThemeMissingFieldsPage);
            };

            // The sender is the field tag. Its campo_{tag} entry is removed from the stored files
            // and the dictionary is saved back. Nothing happens when no files are stored.
            firstThemeMissingFieldsPage.CleanSignatureClicked += async delegate (object sender, EventArgs eventArgs)
            {
                string tag = (string)sender;
                string key = "closing_fields_files_saved_" + id_prenotazione + "_" + indice;
                var savedFile = UserPreferences.JsonGet<Dictionary<string, FileByteStream>>(key);
                if (savedFile == null) return;

                if (savedFile.ContainsKey($"campo_{tag}"))
                {
                    savedFile.Remove($"campo_{tag}");
                }

                UserPreferences.JsonSave(key, savedFile);
            };

            firstThemeMissingFieldsPage.SaveClicked += async delegate (object sender, EventArgs eventArgs)
            {
                SaveCurrentFieldsState?.Invoke(null, null);
            };

            firstThemeMissingFieldsPage.ListClicked += async delegate (object sender, EventArgs eventArgs)
            {
                ListCurrentFieldsState?.Invoke(null, null);
            };



            // Validation comes first, then confirmation. Only a confirmed form goes to sizing, or
            // to the save chain starting with sendFields true.
            firstThemeMissingFieldsPage.SubmitButtonClicked += async delegate (object sender, EventArgs eventArgs)
            {
                var isFormValid = firstThemeMissingFieldsPage.CheckFields();
                if (isFormValid)
                {

                    var dialog = await Prometheus.DisplayAlert("Confermi l'invio?", "", Strings.Get("Confirm"), Valsaria.Resources.Strings.Get("Cancel"), Valsaria.Utils.AlertKind.Generic);
                    if (dialog)
                    {

 
                        IList<ITaggedField> fileFields = firstThemeMissingFieldsPage.fileFields;
                        if (DimensionamentoImpianto == true)
                        {
                            _dimensionaImpianto(firstThemeMissingFieldsPage);

                        } else
                        {
                            // previousPage is the one captured from this GetThemedPage call.
                            _submitMissingField(firstThemeMissingFieldsPage, true, fileFields, previousPage);
                        }
                    }
                }
                else
                {
                    // For an invalid form, the button is re-enabled and a required-fields error is
                    // shown.
                    firstThemeMissingFieldsPage.SubmitButton.IsEnabled = true;
                    await Prometheus.DisplayAlert($"{Valsaria.Resources.Strings.Get("Error")}!", $"{Valsaria.Resources.Strings.Get("RequiredFieldsError")}.", "OK", AlertKind.Error);
                }
            };

            // Questionnaires leave the whole modal flow and return to the root page on the main
            // thread. Other forms pop one page.
            firstThemeMissingFieldsPage.DismissButtonClicked += delegate (object sender, EventArgs eventArgs)
            {
                if (IsQuestionario)
                {

                    Device.BeginInvokeOnMainThread(() =>
                       {
                        ControllerPage.ResetCustomControllerPage();
                           ControllerPage.CloseModalPage();
                        ControllerPage.ReturnToRootPage();
                      });

                } else
                {
                    ControllerPage.PopBack(true);
                    ControllerPage.AsyncQuataRelInitialization();
                }
                
            };

            // Dismiss is offered only when there is no page to return to.
            firstThemeMissingFieldsPage.IsDismissable = previousPage == null;
            firstThemeMissingFieldsPage.IsModal = IsModal;

            return firstThemeMissingFieldsPage;
        }

        /// <summary>
        /// Asks api_attivita_forms.php to send the form mail, with every value in the post body and
        /// no query string. Each call in this class passes an empty IdForm. Transport errors are
        /// ignored.
        /// </summary>
        private void SendFormMail(string IdForm, string idFormIscritto, string from_id_form_iscritto,string remake = "0")
        {
            HttpHelper helper = new HttpHelper();

            Dictionary<string, string> queryParamsMail = new Dictionary<string, string>()
            {
                {"id_form", IdForm },
                { "id_form_iscritti", idFormIscritto },
                { "from_id_form_iscritto", from_id_form_iscritto },
                { "remake", remake },
                {"action","send_mail"}
            };

            helper.Post<SendMailHttpResponse>("api_attivita_forms.php", null, queryParamsMail);
            helper.OnResult += delegate (object sender, EventArgs e)
            {
                HttpHelperEventArgs<SendMailHttpResponse> helperEventArgs = (HttpHelperEventArgs<SendMailHttpResponse>)e;
                SendMailHttpResponse response = helperEventArgs.response;

                // A success with a non-blank form name is reported to Facebook as the sentFormMail
                // app event, with the name under "form".
                if (response.Success == 1 && !(String.IsNullOrWhiteSpace(response.form)))
                {
                    FBAppEventName eventoToSend = FBAppEventName.sentFormMail;
                    Dictionary<string, object> paramFB = new Dictionary<string, object>();
                    paramFB.Add("form", response.form);
                    Prometheus.FacebookTrackEvent(eventoToSend, paramFB);
                }
            };

            helper.OnError += delegate (object sender, Exception e)
            {
            };

        }

       
    }
}
