/*
 * Sends app requests through the inherited HTTP helper. Before each request it adds the static
 * query parameters from Configs and puts Configs.BaseUrl in front of the relative path. Get, Post,
 * JsonPost and MultipartPost share one error path: an AggregateException is unwrapped to its base
 * exception. An HTTP error whose parsed code is invalid_login first logs the user out through
 * Configs.Logout and is then rethrown as InvalidLoginException; any other error is rethrown
 * unwrapped. SynchronousGet builds the URL the same way but blocks until it has the response body.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Prometheus.Core.Errors;
using Valsaria.Errors;
using Valsaria.UI;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using Device = Xamarin.Forms.Device;


namespace Prometheus.Core.Utils {
    public class HttpHelper : Valsaria.Utils.HttpHelper {
        public HttpHelper() {
            OnError += (sender, ex) => {
                
                if (ex is HttpResponseException) {
                    var httpEx = (HttpResponseException)ex;
                    if (!string.IsNullOrWhiteSpace(httpEx.ResponceFailedToParse))
                    {
                    }
                }
            };
        }
        

        /// <summary>
        /// The relative url is joined with a single slash, so BaseUrl B and url "list.php" give
        /// "B/list.php"; a url with a leading slash would give a double slash. returnOnMainThread
        /// is passed on to the inherited Get, while the other senders always pass true.
        /// </summary>
        public void Get<TResponse>(string url, Dictionary<string, string> queryParams = null, JsonConverter jsonConverter = null, bool returnOnMainThread = true) {
            try {
                // queryParams is replaced by whatever AddStaticHttpQueryParams returns, so the
                // inherited call also receives the static parameters.
                queryParams = Configs.AddStaticHttpQueryParams(queryParams);
                var completeUrl = string.Format("{0}/{1}", Configs.BaseUrl, url);
                PrintDebugCurl(completeUrl, queryParams);
                base.Get<TResponse>(completeUrl, queryParams, jsonConverter, returnOnMainThread);
            }
            catch (AggregateException aggregateEx) {
                // GetBaseException goes through nested AggregateExceptions to the innermost cause,
                // so the check below sees the actual HTTP error.
                var ex = aggregateEx.GetBaseException();
                if (ex is HttpResponseException) {
                    var httpEx = (HttpResponseException)ex;
                    if (httpEx.ParsedResponse.ErrorCode == InvalidLoginException.ErrorCode) {

                        // Logout runs before the throw, so any caller that catches
                        // InvalidLoginException finds Logout already done.
                        Configs.Logout();
                        throw new InvalidLoginException(httpEx);
                    }
                    // Other HTTP errors, and non-HTTP errors in the next throw, reach the caller
                    // without their AggregateException wrapper.
                    throw ex;
                }
                throw ex;
            }
        }



        /// <summary>
        /// Static variant that builds the URL and adds the static parameters exactly like Get, then
        /// returns the response body as a string.
        /// </summary>
        public static async Task<string> SynchronousGet(string url, Dictionary<string, string> queryParams = null)
        {
            queryParams = Configs.AddStaticHttpQueryParams(queryParams);
            var completeUrl = string.Format("{0}/{1}", Configs.BaseUrl, url);
            PrintDebugCurl(completeUrl, queryParams);
            // Result blocks until the inherited call finishes, so the returned Task is already
            // complete. Failures come out as AggregateException, because this method has no
            // invalid_login handling.
            return Valsaria.Utils.HttpHelper.SynchronousGet(completeUrl, queryParams).Result;

        }

        /// <summary>
        /// Same flow as Get, but the form post parameters also go to PrintDebugCurl, and the
        /// main-thread flag is always true.
        /// </summary>
        public void Post<TResponse>(string url, Dictionary<string, string> queryParams = null, Dictionary<string, string> postParams = null, JsonConverter jsonConverter = null) {
            try {
                queryParams = Configs.AddStaticHttpQueryParams(queryParams);
                var completeUrl = string.Format("{0}/{1}", Configs.BaseUrl, url);
                PrintDebugCurl(completeUrl, queryParams, postParams);
                // This call passes five arguments, so it cannot bind to this four-parameter
                // method. It reaches an inherited overload instead of recursing.
                Post<TResponse>(completeUrl, queryParams, postParams, jsonConverter, true);
            }
            catch (AggregateException aggregateEx) {
                var ex = aggregateEx.GetBaseException();
                if (ex is HttpResponseException) {
                    var httpEx = (HttpResponseException)ex;
                    if (httpEx.ParsedResponse.ErrorCode == InvalidLoginException.ErrorCode) {
                        Configs.Logout();
                        throw new InvalidLoginException(httpEx);
                    }
                    throw ex;
                }
                throw ex;
            }
        }



        /// <summary>
        /// Same flow as Post, except that the body goes to the inherited JsonPost and the debug
        /// text is built as JSON.
        /// </summary>
        public void JsonPost<TResponse>(string url, Dictionary<string, string> queryParams = null, Dictionary<string, string> postParams = null, JsonConverter jsonConverter = null) {
            try {
                queryParams = Configs.AddStaticHttpQueryParams(queryParams);
                var completeUrl = string.Format("{0}/{1}", Configs.BaseUrl, url);
                PrintDebugCurl(completeUrl, queryParams, postParams, true);
                JsonPost<TResponse>(completeUrl, queryParams, postParams, jsonConverter, true);
            }
            catch (AggregateException aggregateEx) {
                var ex = aggregateEx.GetBaseException();
                if (ex is HttpResponseException) {
                    var httpEx = (HttpResponseException)ex;
                    if (httpEx.ParsedResponse.ErrorCode == InvalidLoginException.ErrorCode) {
                        Configs.Logout();
                        throw new InvalidLoginException(httpEx);
                    }
                    throw ex;
                }
                throw ex;
            }
        }

        /// <summary>
        /// Unlike the other senders, it does not call PrintDebugCurl. The upload is passed as a
        /// single key and FileByteStream pair.
        /// </summary>
        public void MultipartPost<TResponse>(string url, Dictionary<string, string> queryParams, KeyValuePair<string, FileByteStream> bytesStreamParam, JsonConverter jsonConverter = null) {
            try
            {
                queryParams = Configs.AddStaticHttpQueryParams(queryParams);
                MultipartPost<TResponse>(string.Format("{0}/{1}", Configs.BaseUrl, url), queryParams, bytesStreamParam, jsonConverter, true);
            }
            catch (AggregateException aggregateEx)
            {
                var ex = aggregateEx.GetBaseException();
                if (ex is HttpResponseException)
                {
                    var httpEx = (HttpResponseException)ex;
                    if (httpEx.ParsedResponse.ErrorCode == InvalidLoginException.ErrorCode)
                    {
                        Configs.Logout();
                        throw new InvalidLoginException(httpEx);
                    }
                    throw ex;
                }
                throw ex;
            }

        }

        private static void PrintDebugCurl(string url, Dictionary<string, string> queryParams, Dictionary<string, string> postParams = null, bool isJson = false) {
            string queryUrl = ComposeQueryUrl(url, queryParams);

            string postParamsStr = null;
            if (postParams != null) {
                // isJson selects JSON serialisation of postParams; otherwise the inherited form
                // encoder is used, and its content is read back synchronously through Result.
                if (isJson) {
                    postParamsStr = JsonConvert.SerializeObject(postParams);
                } else {
                    var content = Valsaria.Utils.HttpHelper.EncodePostContent(postParams);
                    postParamsStr = content.ReadAsStringAsync().Result;
                }
            }            
        }
    }
}
