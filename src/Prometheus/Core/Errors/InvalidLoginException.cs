/*
 * Exception for a rejected login: it rebuilds an HttpResponseException from another one, keeping
 * that one's parsed response, inner exception, request URL and simple response.
 */
using Valsaria.Errors;

namespace Prometheus.Core.Errors {
    public class InvalidLoginException : HttpResponseException {
        public const string ErrorCode = "invalid_login";
        public InvalidLoginException(HttpResponseException ex) : base(ex.ParsedResponse, ex.InnerException) {

            this.RequestUrl = ex.RequestUrl;
            this.SimpleResponse = ex.SimpleResponse;

        }
    }
}
