/*
 * Models the JSON body of a server reply, mapping snake_case fields through JsonProperty, and
 * builds a user-facing error text from it. HttpResponseException takes its message from
 * GetFormattedErrorMessage.
 */
using System;

using Newtonsoft.Json;

using Valsaria.Resources;


namespace Valsaria.Utils
{
    public class HttpResponse
    {
        [JsonProperty("success")]
        public int Success { get; set; }

        private string _error { get; set; }

        [JsonProperty("error")]
        public string Error
        {
            get
            {
                return _error;
            }

            set
            {
                _error = value;
            }
        }

        [JsonProperty("error_code")]
        public string ErrorCode { get; set; }

        [JsonProperty("error_message")]
        public string ErrorMessage { get; set; }

        [JsonProperty("commands")]
        public string CommandsWs { get; set; }

        /// <summary>
        /// Takes the first available text in this order: ErrorMessage, Error, the caller's default,
        /// then a localized generic message. A whitespace-only ErrorMessage or Error is skipped,
        /// but an empty default is still used. A period is appended if missing, and then a
        /// non-blank ErrorCode is added in parentheses; for example, Error "Bad token" with code
        /// "E12" gives "Bad token. (E12)".
        /// </summary>
        public virtual string GetFormattedErrorMessage(string defaultErrorMessageIfNull = null)
        {
            String errorMessage;
            if (!string.IsNullOrWhiteSpace(ErrorMessage))
            {
                errorMessage = ErrorMessage;
            }
            else if (!string.IsNullOrWhiteSpace(Error))
            {
                errorMessage = Error;
            }
            else if (defaultErrorMessageIfNull != null)
            {
                errorMessage = defaultErrorMessageIfNull;
            }
            else
            {
                errorMessage = string.Format(
                    "{0}. {1}.",
                    Strings.Get("UnknownError"),
                    Strings.Get("TryLater"));
            }

            if (!errorMessage.EndsWith("."))
            {
                errorMessage = string.Format("{0}.", errorMessage);
            }

            if (!string.IsNullOrWhiteSpace(ErrorCode))
            {
                errorMessage = string.Format(
                    "{0} ({1})",
                    errorMessage,
                    ErrorCode);
            }

            return errorMessage;
        }
    }
}
