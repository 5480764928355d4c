/*
 * A WebView subclass with a bindable string Uri property. When the value changes through the
 * bindable-property system, the static callback raises the instance's UriChanged handler with the
 * view as sender.
 */
using System;
using Xamarin.Forms;

namespace Prometheus.Activity.ActivityCore
{
    public class UserAgentWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            propertyName: "Uri",
            returnType: typeof(string),
            declaringType: typeof(UserAgentWebView),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.OneWay, null, HandleBindingPropertyChangedDelegate);

        private static void HandleBindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue)
        {
            // The callback is static and shared by every instance, so the cast is what routes the
            // change to the right view. UriChanged is a settable property, so assigning it with =
            // replaces any earlier handler.
            if (bindable is UserAgentWebView) {
                ((UserAgentWebView)bindable).UriChanged?.Invoke(bindable, new EventArgs());
            }
        }
        
        public string Uri {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
        
        public EventHandler UriChanged { get; set; }
    }
}
