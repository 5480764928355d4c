/*
 * WebView that reloads its HTML when its width changes on Android or iOS, unless a
 * ReloadSizeHandler takes over, and that exposes handler properties set by callers.
 */
using System;
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class WebView : Xamarin.Forms.WebView
    {
        public WebView()
        {
        }

        public string CurrentHtmlSource
        {
            get
            {
                // Returns the HTML string only for an HtmlWebViewSource; any other source, or
                // none, gives an empty string.
                if(Source is HtmlWebViewSource)
                {
                    return ((HtmlWebViewSource)Source).Html;
                }
                return "";
            }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if ("Width" == propertyName)
            {
                if (Device.OS == TargetPlatform.Android || Device.OS == TargetPlatform.iOS)
                {
                    ReloadSize();
                }
            }
        }

        public void ReloadSize()
        {
            // A set ReloadSizeHandler replaces the default reload entirely.
            if (this.ReloadSizeHandler != null)
            {
                ReloadSizeHandler.Invoke(this, new EventArgs());
                return;
            }
            // Assigning a new HtmlWebViewSource with the same HTML makes the view load it again; a
            // source that is not HTML makes the cast throw, and the exception is swallowed.
            try
            {
                var html = ((HtmlWebViewSource)Source).Html;
                this.Source = new HtmlWebViewSource { Html = html };
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Does nothing unless PauseHandler is set.
        /// </summary>
        public void Pause()
        {
            if (this.PauseHandler != null)
            {
                PauseHandler(this, new EventArgs());
            }
        }

        public EventHandler ReloadSizeHandler { set; get; }
        public EventHandler PauseHandler { set; get; }

        public EventHandler ContentSizeChanged { set; get; }
    }
}
