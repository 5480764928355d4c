/*
 * Runs HTTP GET, form POST, JSON POST and multipart uploads through HttpClient and reports results
 * through the OnResult and OnError handler properties instead of return values. The void methods
 * queue their work with Task.Run and return at once. Each request turns the status-bar network
 * indicator on, reads the response body as a string and wraps it with an optional JsonConverter in
 * HttpHelperEventArgs<TResponse>. Successes go to the Xamarin.Forms main thread, and errors go
 * there when returnOnMainThread is true. The static ComposeQueryUrl and EncodePostContent build
 * the query strings and form bodies. MultipartPostAsync and SynchronousGet return their results
 * directly.
 */
using Newtonsoft.Json;
using Prometheus.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Valsaria.Utils
{
    /// <summary>
    /// An instance holds a single OnResult/OnError pair, so every request started on the same
    /// instance reports to whichever handlers are set when its callback runs.
    /// </summary>
    public class HttpHelper
    {
        /// <summary>
        /// Applied to each HttpClient the instance methods create, and also to the cancellation
        /// timer in MultipartPost; the constructor sets it to 60 seconds. The static SynchronousGet
        /// cannot see it and uses its own 30 seconds.
        /// </summary>
        public TimeSpan RequestTimeout { get; set; }

        /// <summary>
        /// Resolved once when the instance is constructed. Every use is guarded by a null check, so
        /// requests still run when no implementation is registered.
        /// </summary>
        private readonly IStatusBarHelper _barHelper = DependencyService.Get<IStatusBarHelper>();

        public HttpHelper()
        {
            RequestTimeout = TimeSpan.FromSeconds(60);
        }


        /// <summary>
        /// Returns before the request is sent. queryParams are appended through ComposeQueryUrl.
        /// With returnOnMainThread false, OnResult must already be attached when the response
        /// arrives, or nothing is reported.
        /// </summary>
        public void Get<TResponse>(string url,
            Dictionary<string, string> queryParams = null,
            JsonConverter jsonConverter = null, bool returnOnMainThread = true)
        {
            Task.Run(async () =>
            {
                try
                {
                    if (_barHelper != null)
                    {
                        _barHelper.NetworkActivityIndicatorVisible(true);
                    }

                    // Exceeding RequestTimeout makes GetAsync throw, which lands in the outer
                    // catch and is reported through OnError.
                    var httpClient = new HttpClient { Timeout = RequestTimeout };
                    var httpQueryUrl = ComposeQueryUrl(url, queryParams);
                    var response = await httpClient.GetAsync(new Uri(httpQueryUrl));

                    // GetAsync does not throw on 4xx or 5xx status codes, so error bodies are
                    // handed to OnResult like any other result.
                    var result = response.Content.ReadAsStringAsync().Result;

                    if (_barHelper != null)
                    {
                        _barHelper.NetworkActivityIndicatorVisible(false);
                    }


                    // Callers attach OnResult on the main thread right after this call returns,
                    // so for the main thread the handler is looked up there, once it is attached.
                    if (OnResult != null || returnOnMainThread)
                    {
                        // Used by the pool-thread branch; the main-thread branch builds its own
                        // instance inside the queued callback.
                        var httpHelperEventArgs = new HttpHelperEventArgs<TResponse>(result, jsonConverter);

                        if (returnOnMainThread)
                        {
                            // BeginInvokeOnMainThread only queues the callback, so the task ends
                            // before the handler runs. That is why a handler exception is caught
                            // inside the callback, where it clears the indicator and goes to
                            // OnError on the main thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    OnResult?.Invoke(this, new HttpHelperEventArgs<TResponse>(result, jsonConverter));
                                }
                                catch (Exception ex)
                                {
                                    if (_barHelper != null)
                                    {
                                        _barHelper.NetworkActivityIndicatorVisible(false);
                                    }

                                    if (OnError != null)
                                    {
                                        OnError(this, ex);
                                    }
                                }
                            });
                        }
                        else
                        {
                            // Runs on the thread-pool thread. If the handler throws, the outer
                            // catch takes the exception and, because returnOnMainThread is false
                            // here, calls OnError on this same thread.
                            OnResult(this, httpHelperEventArgs);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Covers a malformed URL rejected by new Uri, network failures, timeouts, and
                    // exceptions thrown by a pool-thread OnResult handler.
                    if (_barHelper != null)
                    {
                        _barHelper.NetworkActivityIndicatorVisible(false);
                    }


                    if (OnError != null)
                    {
                        // OnError is checked on the pool thread before anything is queued, so a
                        // handler attached after this point does not receive this error.
                        if (returnOnMainThread)
                        {
                            Device.BeginInvokeOnMainThread(() => OnError(this, ex));
                        }
                        else
                        {
                            OnError(this, ex);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The method contains no await. The request and body read block on .Result on the caller's
        /// thread, and the returned task is already complete.
        /// </summary>
        public static async Task<string> SynchronousGet(string url, Dictionary<string, string> queryParams = null)
        {
            var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

            var httpQueryUrl = ComposeQueryUrl(url, queryParams);
            var response = httpClient.GetAsync(new Uri(httpQueryUrl)).Result;

           return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// The body is form-url-encoded by EncodePostContent. Success is queued to the main thread
        /// whatever returnOnMainThread says; the flag only chooses the thread for OnError.
        /// </summary>
        public void Post<TResponse>(string url,
            Dictionary<string, string> queryParams = null,
            Dictionary<string, string> postParams = null,
            JsonConverter jsonConverter = null,
            bool returnOnMainThread = true)
        {
            Task.Run(async () =>
            {
                try
                {
                    var httpClient = new HttpClient { Timeout = RequestTimeout };
                    var httpQueryUrl = ComposeQueryUrl(url, queryParams);
                    var httpMultipartContent = EncodePostContent(postParams);

                    // The indicator is turned on only after the URL and body are built. A failure
                    // before this point still reaches the catch, which clears it.
                    if (_barHelper != null)
                    {
                        _barHelper.NetworkActivityIndicatorVisible(true);
                    }

                    var httpPostResult = await httpClient.PostAsync(new Uri(httpQueryUrl), httpMultipartContent);

                    if (_barHelper != null)
                    {
                        _barHelper.NetworkActivityIndicatorVisible(false);
                    }

                    var result = httpPostResult.Content.ReadAsStringAsync().Result;
                    // looked up on the main thread, as in Get
                    {
                        // InvokeResult looks up OnResult when the callback runs and turns a
                        // handler exception into an OnError call on the main thread.
                        Device.BeginInvokeOnMainThread(() => InvokeResult(new HttpHelperEventArgs<TResponse>(result, jsonConverter)));
                    }
                }
                catch (Exception ex)
                {
                    if (_barHelper != null)
                    {
                        _barHelper.NetworkActivityIndicatorVisible(false);
                    }


                    if (OnError != null)
                    {
                        if (returnOnMainThread)
                        {
                            Device.BeginInvokeOnMainThread(() => OnError(this, ex));
                        }
                        else
                        {
                            OnError(this, ex);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// postParams become a flat JSON object of strings, for example {"id":"7","name":"x"}.
        /// </summary>
        public void JsonPost<TResponse>(string url,
            Dictionary<string, string> queryParams = null,
            Dictionary<string, string> postParams = null,
            JsonConverter jsonConverter = null,
            bool returnOnMainThread = true)
        {
            Task.Run(async () =>
            {
                try
                {
                    var httpClient = new HttpClient { Timeout = RequestTimeout };
                    // Without this replacement, SerializeObject(null) would send the literal body
                    // null instead of {}.
                    if (postParams == null)
                        postParams = new Dictionary<string, string>();

                    var httpQueryUrl = ComposeQueryUrl(url, queryParams);
                    var json = JsonConvert.SerializeObject(postParams);

                    if (_barHelper != null)
                    {
                        _barHelper.NetworkActivityIndicatorVisible(true);
                    }

                    // StringContent sets the Content-Type header to application/json with a utf-8
                    // charset.
                    var httpPostResult = await httpClient.PostAsync(new Uri(httpQueryUrl), new StringContent(json, Encoding.UTF8, "application/json"));

                    if (_barHelper != null)
                    {
                        _barHelper.NetworkActivityIndicatorVisible(false);
                    }

                    var result = httpPostResult.Content.ReadAsStringAsync().Result;
                    // looked up on the main thread, as in Get
                    {

                        Device.BeginInvokeOnMainThread(() => InvokeResult(new HttpHelperEventArgs<TResponse>(result, jsonConverter)));
                    }
                }
                catch (Exception ex)
                {
                    if (_barHelper != null)
                    {
                        _barHelper.NetworkActivityIndicatorVisible(false);
                    }


                    if (OnError != null)
                    {
                        if (returnOnMainThread)
                        {
                            Device.BeginInvokeOnMainThread(() => OnError(this, ex));
                        }
                        else
                        {
                            OnError(this, ex);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Sends at most one file part. When bytesStreamParam.Value is null, an empty multipart
        /// body is posted. The pair's Key becomes the form field name, and FileName becomes the
        /// part's file name.
        /// </summary>
        public void MultipartPost<TResponse>(string url,
            Dictionary<string, string> queryParams, KeyValuePair<string, FileByteStream> bytesStreamParam,
            JsonConverter jsonConverter = null,
            bool returnOnMainThread = true)
        {
            Task.Run(async () =>
            {
                try
                {
                    var httpClient = new HttpClient { Timeout = RequestTimeout };

                    var httpQueryUrl = ComposeQueryUrl(url, queryParams);
                    var multipartbytesStreamContent = new MultipartFormDataContent();


                    if (bytesStreamParam.Value != null)
                    {
                        var bytesContent = new ByteArrayContent(bytesStreamParam.Value.ByteStream);

                        multipartbytesStreamContent.Add(bytesContent, bytesStreamParam.Key, bytesStreamParam.Value.FileName);
                    }


                    if (_barHelper != null)
                    {
                        _barHelper.NetworkActivityIndicatorVisible(true);
                    }

                    var cancellationTokenSource = new CancellationTokenSource();
                    // The token and HttpClient.Timeout use the same RequestTimeout. Whichever
                    // expires first cancels the upload, and the resulting exception goes to the
                    // catch and then to OnError.
                    cancellationTokenSource.CancelAfter(RequestTimeout);



                    var httpPostResult = await httpClient.PostAsync(httpQueryUrl, multipartbytesStreamContent, cancellationTokenSource.Token);

                    if (_barHelper != null)
                    {
                        _barHelper.NetworkActivityIndicatorVisible(false);
                    }

                    var result = httpPostResult.Content.ReadAsStringAsync().Result;
                    // looked up on the main thread, as in Get
                    {
                        Device.BeginInvokeOnMainThread(() => InvokeResult(new HttpHelperEventArgs<TResponse>(result, jsonConverter)));
                    }
                }
                catch (Exception ex)
                {
                    if (_barHelper != null)
                    {
                        _barHelper.NetworkActivityIndicatorVisible(false);
                    }


                    if (OnError != null)
                    {
                        if (returnOnMainThread)
                        {
                            Device.BeginInvokeOnMainThread(() => OnError(this, ex));
                        }
                        else
                        {
                            OnError(this, ex);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Awaitable variant that raises neither OnResult nor OnError. Any exception results in
        /// null, and a success returns args built without a JsonConverter.
        /// </summary>
        public async Task<HttpHelperEventArgs<TResponse>> MultipartPostAsync<TResponse>(string url,
            Dictionary<string, string> queryParams, KeyValuePair<string, FileByteStream> bytesStreamParam)
        {
            try
            {
                var httpClient = new HttpClient { Timeout = RequestTimeout };

                // Runs before the URL is built, so the parameters it returns go into the query
                // string alongside the caller's.
                queryParams = Prometheus.Core.Configs.AddStaticHttpQueryParams(queryParams, false);


                // url is relative to the configured base. For example, "files/upload" becomes
                // BaseUrl + "/files/upload", and a leading slash on url would give two slashes.
                url = string.Format("{0}/{1}", Prometheus.Core.Configs.BaseUrl, url);
                var httpQueryUrl = ComposeQueryUrl(url, queryParams);
                var multipartbytesStreamContent = new MultipartFormDataContent();


                if (bytesStreamParam.Value != null)
                {
                    var bytesContent = new ByteArrayContent(bytesStreamParam.Value.ByteStream);

                    multipartbytesStreamContent.Add(bytesContent, bytesStreamParam.Key, bytesStreamParam.Value.FileName);
                }


                if (_barHelper != null)
                {
                    _barHelper.NetworkActivityIndicatorVisible(true);
                }

                var httpPostResult = await httpClient.PostAsync(httpQueryUrl, multipartbytesStreamContent);

                // Here the body is read before the indicator is cleared, so the indicator stays on
                // for the whole download.
                var result = httpPostResult.Content.ReadAsStringAsync().Result;

                if (_barHelper != null)
                {
                    _barHelper.NetworkActivityIndicatorVisible(false);
                }


                return new HttpHelperEventArgs<TResponse>(result, null);
            }
            catch (Exception)
            {
                if (_barHelper != null)
                {
                    _barHelper.NetworkActivityIndicatorVisible(false);
                }
            }

            // Reached only through the catch, so null means the request or body read failed.
            return null;
        }

        /// <summary>
        /// Runs the OnResult handler and turns any exception it throws into an OnError call on the
        /// same thread. The indicator is cleared again so a throwing handler cannot leave it shown.
        /// </summary>
        private void InvokeResult(EventArgs eventArgs)
        {
            try
            {
                // The EventArgs parameter lets one helper serve every TResponse. The handler
                // receives exactly the HttpHelperEventArgs instance built by the caller.
                OnResult?.Invoke(this, eventArgs);
            }
            catch (Exception ex)
            {
                if (_barHelper != null)
                {
                    _barHelper.NetworkActivityIndicatorVisible(false);
                }

                if (OnError != null)
                {
                    OnError(this, ex);
                }
            }
        }

        /// <summary>
        /// A plain EventHandler, so handlers get EventArgs and must cast it to the
        /// HttpHelperEventArgs&lt;TResponse&gt; matching the request's type argument. Being a
        /// property, assigning it replaces the previous handler instead of adding one.
        /// </summary>
        public EventHandler OnResult { get; set; }

        /// <summary>
        /// Receives the exception from the request, or from a throwing OnResult handler. Assignment
        /// replaces any earlier handler.
        /// </summary>
        public EventHandler<Exception> OnError { get; set; }

        /// <summary>
        /// Always adds '?' after baseUrl, so null or empty parameters give baseUrl followed by a
        /// bare '?'. Pairs are joined in dictionary enumeration order.
        /// </summary>
        public static string ComposeQueryUrl(string baseUrl, Dictionary<string, string> queryParams)
        {
            if (queryParams == null)
            {
                queryParams = new Dictionary<string, string>();
            }

            var queryParamsPair = queryParams.Select(queryParamsEntry => new KeyValuePair<string, string>(queryParamsEntry.Key, queryParamsEntry.Value)).ToList();
            // FormUrlEncodedContent escapes each key and value and encodes spaces as '+'. For
            // example, {"q":"a b","n":"1"} gives "q=a+b&n=1". The content is in memory, so .Result
            // returns without waiting on I/O.
            var queryParamsString = new FormUrlEncodedContent(queryParamsPair).ReadAsStringAsync().Result;

            return string.Format("{0}?{1}", baseUrl, queryParamsString);
        }

        /// <summary>
        /// Null is treated as an empty dictionary, which gives an empty body. The returned content
        /// carries the application/x-www-form-urlencoded type, and {"user":"a&amp;b"} encodes as
        /// "user=a%26b".
        /// </summary>
        public static FormUrlEncodedContent EncodePostContent(Dictionary<string, string> postParams)
        {
            if (postParams == null)
            {
                postParams = new Dictionary<string, string>();
            }

            var postParamsPair = postParams.Select(postParamsEntry => new KeyValuePair<string, string>(
                postParamsEntry.Key, postParamsEntry.Value)).ToList();

            return new FormUrlEncodedContent(postParamsPair);
        }

    }
}
