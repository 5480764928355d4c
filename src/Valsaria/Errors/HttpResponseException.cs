/*
 * Exception for a failed HTTP call that keeps the parsed server reply; its message is the reply's
 * formatted error text.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Valsaria.Utils;

namespace Valsaria.Errors
{
    /// <summary>
    /// Exception raised for an unsuccessful HTTP response.
    /// </summary>
    public class HttpResponseException : HttpRequestException
    {
        public string RequestUrl { get; set; }

        public string SimpleResponse { get; set; }

        public HttpResponse ParsedResponse { get; internal set; }

        public Exception ParentException { get; set; }

        public string ResponceFailedToParse { get; set; }

        /// <summary>
        /// A null parsedResponse throws NullReferenceException in the base call. Only
        /// ParsedResponse is set here; the other properties are left unset.
        /// </summary>
        public HttpResponseException(HttpResponse parsedResponse, Exception innerException = null)
            : base(parsedResponse.GetFormattedErrorMessage(), innerException)
        {
            ParsedResponse = parsedResponse;

        }

    }
}
