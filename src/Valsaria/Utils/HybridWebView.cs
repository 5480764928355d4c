/*
 * Defines a Xamarin.Forms view that carries a page address and cookies as bindable properties, and
 * forwards string messages to one registered callback. Cookies can be supplied as a list of
 * name/value/url records, as a script string or as a header string; the view itself only stores
 * them. RegisterAction sets the callback, InvokeAction passes data to it, and Cleanup removes it.
 * Calls made before registration or after Cleanup are silently dropped.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Valsaria.Utils
{

    /// <summary>
    /// Plain record of one cookie's url, value and name, used as the element type of the Cookies
    /// list.
    /// </summary>
    public class HybridWebViewCookie
    {
        public string url;
        public string value;
        public string name;
    }

    public class HybridWebView : View
    {
        /// <summary>
        /// Holds at most one callback; a later RegisterAction replaces the previous one.
        /// </summary>
        Action<string> action;

        #region PROPERTIES

        /// <summary>
        /// All four properties default to null and bind two-way, so a value set on the view flows
        /// back to a bound source.
        /// </summary>
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            propertyName: "Uri",
            returnType: typeof(string),
            declaringType: typeof(HybridWebView),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.TwoWay);

        // cookies as array
        public static readonly BindableProperty CookiesProperty = BindableProperty.Create(
            propertyName: "Cookies",
            returnType: typeof(List<HybridWebViewCookie>),
            declaringType: typeof(HybridWebView),
            defaultValue: default(List<HybridWebViewCookie>),
            defaultBindingMode: BindingMode.TwoWay);

        //cookies as script
        public static readonly BindableProperty CookiesScriptProperty = BindableProperty.Create(
            propertyName: "CookiesScript",
            returnType: typeof(string),
            declaringType: typeof(HybridWebView),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.TwoWay);

        //cookies as header
        public static readonly BindableProperty CookiesHeaderProperty = BindableProperty.Create(
            propertyName: "CookiesHeader",
            returnType: typeof(string),
            declaringType: typeof(HybridWebView),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.TwoWay);


        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public string CookiesHeader
        {
            get { return (string)GetValue(CookiesHeaderProperty); }
            set { SetValue(CookiesHeaderProperty, value); }
        }

        public string CookiesScript
        {
            get { return (string)GetValue(CookiesScriptProperty); }
            set { SetValue(CookiesScriptProperty, value); }
        }

        public List<HybridWebViewCookie> Cookies
        {
            get { return (List<HybridWebViewCookie>)GetValue(CookiesProperty); }
            set { SetValue(CookiesProperty, value); }
        }

        #endregion

        // Action invoked from web view
        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        // cleanup object
        public void Cleanup()
        {
            action = null;
        }

        /// <summary>
        /// Returns without effect when no callback is set or data is null; exceptions thrown by the
        /// callback propagate to the caller.
        /// </summary>
        public void InvokeAction(string data)
        {
            if (action == null || data == null)
            {
                return;
            }
            action.Invoke(data);
        }

    }
}
