/*
 * Android entry renderer that subscribes to a CustomButtonEntry's MyPropertiesChanged event and
 * calls UpdateView on each notification, plus once right after subscribing. UpdateView reads the
 * element's ShowButton value.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Android.Graphics.Drawables;
using AndroidX.AppCompat.Widget;
using Prometheus.Admin.Customers.Core.Widgets;
using Xamarin.Forms.Platform.Android;

using Xamarin.Forms;
using Button = Android.Widget.Button;
using View = Android.Views.View;


namespace Prometheus.Droid
{
    public class CustomButtonEntryRenderer : EntryRenderer
    {
        /// <summary>
        /// Guards the subscription below, so the handler is attached at most once per renderer,
        /// even if OnElementChanged runs again for another element.
        /// </summary>
        private bool _firsLoad = true;
        public CustomButtonEntryRenderer(Context context) : base(context)
        {
           
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // The type test keeps the cast below valid; a plain Entry skips the subscription.
            if (Element is CustomButtonEntry && _firsLoad)
            {
                _firsLoad = false;
                
                ((CustomButtonEntry)Element).MyPropertiesChanged += (sender, ev) =>
                {
                  
                    UpdateView();
                };
                // Runs once immediately so the initial ShowButton state is read before any change
                // event arrives.
                UpdateView();
            }
            
            
        }
        
        void UpdateView()
        {
            if (Element is CustomButtonEntry)
            {
                var show = ((CustomButtonEntry)Element).ShowButton;
            }
        }

        private void OnPropertiesChanged(object sender, System.EventArgs ev)
        {
            UpdateView();
        }
    }
}
