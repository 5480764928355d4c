/*
 * Looks up user-facing text by key and language code in a fixed in-memory table of per-language
 * dictionaries that the static constructor builds once. Get picks the language from its argument,
 * or from Configs.LanguageCode when none is given. It returns the stored text when the entry is
 * present and non-empty; otherwise it retries against the English table, so English acts as the
 * complete fallback set. Only a key that is absent or empty in English itself raises an exception.
 * Nothing modifies the table after construction, so every lookup only reads the shared _trans
 * field.
 */
using System.Collections.Generic;

namespace Valsaria.Resources
{
    /// <summary>
    /// Static, so every caller shares one table; translations can be added or changed only by
    /// editing the initializer below, never at run time.
    /// </summary>
    public static class Strings
    {

        /// <summary>
        /// Serves both as the key of the English dictionary and as the target of every fallback. It
        /// must stay equal to a key present in the table: if it were missing, the unknown-language
        /// branch would call Get with Default, find it unknown again and recurse until the stack
        /// overflows.
        /// </summary>
        private const string Default = "en";

        /// <summary>
        /// Both key and lang are matched with the dictionaries' default comparer, which is ordinal
        /// and case-sensitive, so Get("Error", "IT") finds no "IT" table and returns the English
        /// "Error" instead of the Italian text. A null key makes ContainsKey throw
        /// ArgumentNullException. A null lang is replaced first, but if the configured code is also
        /// null, the same exception comes from the outer ContainsKey call. Recursion goes at most
        /// one call deep, because the retry always uses Default.
        /// </summary>
        public static string Get(string key, string lang = null)
        {
            // Only null switches to the configured language; an empty string is kept as is and,
            // having no table, falls back to English through the last branch.
            if (lang == null)
                lang = Configs.LanguageCode;

            // Two separate conditions lead to a fallback: the language has no table at all
            // (handled in the outer else), or it has a table but the key is missing or blank
            // (handled in the inner else). Both end in the same English lookup.
            if (_trans.ContainsKey(lang))
            {
                // An entry stored as "" is not translated yet and falls back like a missing
                // one, so Get("Answer", "es") returns the English text.
                if (_trans[lang].ContainsKey(key) && _trans[lang][key] != "")
                {
                    // Example: Get("Close", "it") finds the Italian table with a non-empty entry
                    // and returns its text without touching English.
                    return _trans[lang][key];
                }
                else
                {
                    // A key that is simply absent from a non-English table also lands here, e.g.
                    // Get("OK", "it") or Get("MissingConnection", "de"), because those tables lack
                    // those keys; the retry returns the English value. Comparing lang with Default
                    // keeps the retry from looping when English itself lacks the key, and turns
                    // that case into the exception below.
                    if (lang != Default)
                        return Get(key, Default);
                    else
                        throw new KeyNotFoundException("The key: \"" + key + "\" for language: \"" + lang + "\" was not found.");
                }
            }
            else
            {
                // An unknown language code such as "pt" is not an error: the call is repeated with
                // Default, so the caller gets the English text or, if English lacks the key, the
                // KeyNotFoundException from that second call.
                return Get(key, Default);
            }
        }

        #region Translations

        /// <summary>
        /// Runs once, before the first use of Get, and fills _trans. The tables are built with
        /// collection initializers, which call Add, so a key repeated within one language (or a
        /// language code repeated in the outer table) throws ArgumentException here. The runtime
        /// then wraps that exception in TypeInitializationException, and every later call to Get
        /// fails the same way. New keys belong in the English table first, since it is the only
        /// fallback; other tables may omit keys or leave them blank.
        /// </summary>
        static Strings()
        {
            // Outer keys are language codes; inner keys are the message identifiers passed to Get.
            // Coverage differs between tables: the Italian table lacks "OK", and the Albanian,
            // Spanish, French, German and Russian tables lack both "MissingConnection" and "OK"
            // and hold several blank entries. All of these gaps resolve to the English text.
            var dict = new Dictionary<string, Dictionary<string, string>>()
                {

                    //English translations
                    { Default, new Dictionary<string, string>() {
					    {"Error", "Error"},
					    {"RequiredFieldsError", "You need to insert all required information to continue"},
					    {"TryLater", "Please, try later"},
					    {"UnknownError", "An unknown error as occurred"},
					    {"LoggedInError", "You have to be logged to access this feature"},
					    {"Close", "Close"},
					    {"Other", "Other"},
					    {"Delete", "Delete"},
					    {"Select", "Select..."},
					    {"InvalidPasswordError", "The password you entered in invalid"},
					    {"Cancel", "Cancel"},
					    {"Confirm", "Confirm"},
					    {"Save", "Save"},
					    {"Warning", "Warning"},
                        {"JustSelect", "Select"},
                        {"Yes", "Yes"},
                        {"Open", "Open"},
                        {"InvalidTokenMessage", "Your login is no longer valid, do it again please."},
                        {"ConnectionError", "The server seems not responding, check your internet connection and try again."},
                        {"FBError", "The Facebook server seems temporary not responding. Try again later."},
                        {"FBInstall", "You need to install the Facebook app to continue."},
                        {"No", "No"},
                        {"Send", "Send"},
                        {"NoDate", "No Date"},
                        {"Answer", "Answer"},
                        {"Answers", "Answers"},
                        {"Great", "Great"},
                        {"Loading", "Loading"},
                        {"Ops", "Ops"},
                        {"LocationServicesError", "Eneable the location Services from settings to perform this action."},
                        {"MissingConnection", "Your internet connection seems to be missing, the data you see may not be updated ..."},
                        {"Fields", "Fields"},
                        {"ThankYou", "Thank you"},
			            {"NotSupportedMessage", "This feature does not seem to be supported by your device."},
                        {"SignHere", "Sign here"},
                        {"OK", "OK"},


                    }},

                    //Italian translations
					{ "it", new Dictionary<string, string>() {
						{"Error", "Errore"},
						{"RequiredFieldsError", "Compilare tutti i campi obbligatori con le informazioni richieste per proseguire"},
						{"TryLater", "Si prega di riprovare più tardi"},
						{"UnknownError", "Si è verificato un errore sconosciuto"},
						{"LoggedInError", "Devi essere loggato per poter accedere a questa funzionalità"},
						{"Close", "Chiudi"},
						{"Other", "Altro"},
						{"Delete", "Cancella"},
						{"Select", "Seleziona..."},
						{"InvalidPasswordError", "La password inserita è errata"},
						{"Cancel", "Annulla"},
						{"Confirm", "Conferma"},
						{"Save", "Salva"},
						{"Warning", "Attenzione"},
						{"JustSelect", "Seleziona"},
						{"Yes", "Si"},
						{"Open", "Apri"},
						{"InvalidTokenMessage", "Il tuo login non è più valido, effettua di nuovo l'accesso."},
						{"ConnectionError", "Il server sembra non rispondere, controlla la connessione a internet e riprova."},
                        {"FBError", "Il server di Facebook sembra momentaneamente non rispondere. Riprova più tardi."},
                        {"FBInstall", "È necessario installare l'app di facebook per continuare."},
                        {"No", "No"},
                        {"Send", "Invia"},
                        {"NoDate", "Nessuna Data"},
                        {"Answer", "Risposta"},
                        {"Answers", "Risposte"},
                        {"Great", "Ottimo"},
                        {"Loading", "Caricamento"},
                        {"Ops", "Ops"},
                        {"LocationServicesError", "Abilita i servizi di localizzazione dalle impostazioni per completare l'operazione."},
                        {"MissingConnection", "La tua connessione a internet sembra assente, i dati che vedi potrebbero non essere aggiornati..."},
                        {"Fields", "Campi"},
                        {"ThankYou", "Grazie"},
						{"NotSupportedMessage", "Questa funzionalità non sembra essere supportata dal tuo dispositivo."},
                        {"SignHere", "Firma qui"},

					}},

                    //Albanian translations
                    { "al", new Dictionary<string, string>() {
                        {"Error", "Gabim"},
                        {"RequiredFieldsError", "Duhet te kompletoni te gjitha informacionet e detyrueshme per te vazhduar"},
                        {"TryLater", "Ju lutemi te provoni me vone"},
                        {"UnknownError", "U verifikua nje gabim i panjohur"},
                        {"LoggedInError", "Duhet te jesh i regjistruar per te perdorur kete funksjon"},
                        {"Close", "Mbyll"},
                        {"Other", "Tjeter"},
                        {"Delete", "Elimino"},
                        {"Select", "Zgjedh"},
                        {"InvalidPasswordError", "Passwordi qe keni futur eshte i gabuar"},
                        {"Cancel", "Anullo"},
                        {"Confirm", "Konfirmo"},
                        {"Save", "Save"},
                        {"Warning", "Kujdes"},
                        {"JustSelect", "Zgjedh"},
                        {"Yes", "Po"},
                        {"Open", "Hape"},
                        {"InvalidTokenMessage", "Profili juaj nuk eshte me i vlefshem, beni edhe njehere regjistrimin"},
                        {"ConnectionError", "Serveri nuk pergjigjet, kontrolloni linjen e internetit dhe provoni perseri."},
                        {"FBError", "Serveri i Facebook nuk pergjigjet per momentin. Provo me vone"},
                        {"FBInstall", "Duhet te instaloni aplikacionin Facebook per te vazhduar me operacionin."},
                        {"No", "Jo"},
                        {"Send", "Dergo"},
                        {"NoDate", "Nuk ka date"},
                        {"Answer", ""},
                        {"Answers", ""},
                        {"Great", ""},
                        {"Loading", ""},
                        {"Ops", "Ops"},
                        {"LocationServicesError", ""},
                        {"Fields", ""},
                        {"ThankYou", ""},
			            {"NotSupportedMessage", ""},
                        {"SignHere", ""},

                    }},

                    //Spanish translations
                    { "es", new Dictionary<string, string>() {
                        {"Error", "error"},
                        {"RequiredFieldsError", "Rellene todos los campos obligatorios con la información necesaria para continuar"},
                        {"TryLater", "Por favor, inténtelo de nuevo más tarde"},
                        {"UnknownError", "Se ha producido un error desconocido"},
                        {"LoggedInError", "Debe estar registrado para acceder a esta función"},
                        {"Close", "Cerca"},
                        {"Other", "Más"},
                        {"Delete", "Eliminar"},
                        {"Select", "Seleccionar ..."},
                        {"InvalidPasswordError", "La contraseña introducida es incorrecta"},
                        {"Cancel", "Cancelar"},
                        {"Confirm", "Confirmación"},
                        {"Save", "Guardar"},
                        {"Warning", "Precaución"},
                        {"JustSelect", "seleccionar"},
                        {"Yes", "Si"},
                        {"Open", "Abrir"},
                        {"InvalidTokenMessage", "Su nombre de usuario ya no es válido, realiza de nuevo."},
                        {"ConnectionError", "El servidor parece ser que no responde, compruebe su conexión a Internet y vuelve a intentarlo."},
                        {"FBError", "El servidor de Facebook parece convertirse responder temporalmente. Por favor, inténtelo de nuevo más tarde."},
                        {"FBInstall", "Debe instalar la aplicación de Facebook para continuar."},
                        {"No", "No"},
                        {"Send", "Presentar"},
                        {"NoDate", "No Fecha"},
                        {"Answer", ""},
                        {"Answers", ""},
                        {"Great", ""},
                        {"Loading", ""},
                        {"Ops", "Ops"},
                        {"LocationServicesError", ""},
                        {"Fields", ""},
                        {"ThankYou", "Gracias"},
			            {"NotSupportedMessage", ""},
                        {"SignHere", ""},

                    }},

                    //French translations
                    { "fr", new Dictionary<string, string>() {
                        {"Error", "Erreur"},
                        {"RequiredFieldsError", "Remplissez tous les champs avec les informations nécessaires pour continuer"},
                        {"TryLater", "S'il vous plaît réessayer plus tard"},
                        {"UnknownError", "Il y avait une erreur inconnue"},
                        {"LoggedInError", "Vous devez être connecté pour accéder à cette fonctionnalité"},
                        {"Close", "Fermer"},
                        {"Other", "Plus"},
                        {"Delete", "Effacer"},
                        {"Select", "Sélectionnez ..."},
                        {"InvalidPasswordError", "Le mot de passe saisi est incorrect"},
                        {"Cancel", "Annuler"},
                        {"Confirm", "Confirmation"},
                        {"Save", "Garder"},
                        {"Warning", "Prudence"},
                        {"JustSelect", "Sélectionner"},
                        {"Yes", "Oui"},
                        {"Open", "Ouvrir"},
                        {"InvalidTokenMessage", "Votre connexion est plus valide, effectue à nouveau."},
                        {"ConnectionError", "Le serveur semble ne pas répondre, vérifiez votre connexion Internet et essayez à nouveau."},
                        {"FBError", "Le serveur Facebook semble devenir temporairement insensible."},
                        {"FBInstall", "Vous devez installer l'application facebook pour continuer."},
                        {"No", "Aucun"},
                        {"Send", "Soumettre"},
                        {"NoDate", "Non date"},
                        {"Answer", ""},
                        {"Answers", ""},
                        {"Great", ""},
                        {"Loading", ""},
                        {"Ops", "Ops"},
                        {"LocationServicesError", ""},
                        {"Fields", ""},
                        {"ThankYou", "Merci"},
			            {"NotSupportedMessage", ""},
                        {"SignHere", ""},
                    }},

                    //German translations
                    { "de", new Dictionary<string, string>() {
                        {"Error", "Fehler"},
                        {"RequiredFieldsError", "Füllen Sie alle Felder mit den erforderlichen Informationen, um fortzufahren"},
                        {"TryLater", "Bitte versuchen Sie es später noch einmal"},
                        {"UnknownError", "Es war ein unbekannter Fehler"},
                        {"LoggedInError", "Sie müssen angemeldet sein, um diese Funktion nutzen zu können"},
                        {"Close", "schließen"},
                        {"Other", "mehr"},
                        {"Delete", "Löschen"},
                        {"Select", "Wählen Sie ..."},
                        {"InvalidPasswordError", "Das eingegebene Passwort ist falsch"},
                        {"Cancel", "stornieren"},
                        {"Confirm", "Bestätigung"},
                        {"Save", "Speichern"},
                        {"Warning", "Vorsicht"},
                        {"JustSelect", "Attenzione"},
                        {"Yes", "Ja"},
                        {"Open", "geöffnet"},
                        {"InvalidTokenMessage", "Ihr Login ist nicht mehr gültig, führt wieder in."},
                        {"ConnectionError", "Der Server wird schlecht reagiert, überprüfen Sie Ihre Internetverbindung und versuchen Sie es erneut."},
                        {"FBError", "Der Facebook-Server scheint vorübergehend nicht mehr reagiert. Bitte versuchen Sie es später noch einmal."},
                        {"FBInstall", "Sie müssen die App Facebook installieren, um fortzufahren."},
                        {"No", "keine"},
                        {"Send", "einreichen"},
                        {"NoDate", "Nein Datum"},
                        {"Answer", ""},
                        {"Answers", ""},
                        {"Great", ""},
                        {"Loading", ""},
                        {"Ops", "Ops"},
                        {"LocationServicesError", ""},
                        {"Fields", ""},
                        {"ThankYou", "Danke"},
			            {"NotSupportedMessage", ""},
                        {"SignHere", ""},
                    }},

                    //Russian translations
                    { "ru", new Dictionary<string, string>() {
                        {"Error", "ошибка"},
                        {"RequiredFieldsError", ""},
                        {"TryLater", "Пожалуйста, повторите попытку позже"},
                        {"UnknownError", "Был неизвестная ошибка"},
                        {"LoggedInError", "Вы должны войти в систему для доступа к этой функции"},
                        {"Close", "близко"},
                        {"Other", "более"},
                        {"Delete", "Удалить"},
                        {"Select", "Выбрать ..."},
                        {"InvalidPasswordError", "Пароль, который вы ввели неверный"},
                        {"Cancel", "отменить"},
                        {"Confirm", "подтверждение"},
                        {"Save", "Сохранить"},
                        {"Warning", "Сохранить"},
                        {"JustSelect", "выбрать"},
                        {"Yes", "Да"},
                        {"Open", "открытый"},
                        {"InvalidTokenMessage", "Ваш Логин больше не действует, выполняет снова."},
                        {"ConnectionError", "Сервер, как представляется, не отвечать на запросы, проверьте подключение к Интернету и повторите попытку."},
                        {"FBError", "Сервер Facebook, кажется, становится временно отвечать на запросы. Пожалуйста, повторите попытку позже."},
                        {"FBInstall", "Вы должны установить приложение facebook, чтобы продолжить."},
                        {"No", "нет"},
                        {"Send", "представить"},
                        {"NoDate", "Нет Дата"},
                        {"Answer", ""},
                        {"Answers", ""},
                        {"Great", ""},
                        {"Loading", ""},
                        {"Ops", "Ops"},
                        {"LocationServicesError", ""},
                        {"Fields", ""},
                        {"ThankYou", "спасибо"},
			            {"NotSupportedMessage", ""},
                        {"SignHere", ""},
                    }},

                };
            // The table is built in a local and assigned only at the end, so _trans stays null
            // unless the whole initializer has completed without throwing.
            _trans = dict;
        }

        /// <summary>
        /// Shared by all lookups; only the static constructor writes it, and Get only reads from
        /// it, never adding or removing entries.
        /// </summary>
        static Dictionary<string, Dictionary<string, string>> _trans;
        #endregion
    }
}
