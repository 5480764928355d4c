/*
 * Shows the platform share sheet for a title, text and URL through Xamarin.Essentials and returns
 * its task so callers can await it.
 */
using Xamarin.Essentials;
using System.Threading.Tasks;
using Prometheus.Core;
using Prometheus.Resources;
using Xamarin.Forms;
using System;
using HtmlAgilityPack;

namespace Prometheus.Services
{
    static public class ShareService
    {
        static public Task ShareText(string title,string textToShare,string url)
        {
            // On an iOS tablet the sheet is anchored to a zero-sized rectangle at (0, 20); every
            // other platform and idiom passes Rectangle.Empty.
            return Xamarin.Essentials.Share.RequestAsync(new ShareTextRequest
            {
                Text = textToShare,
                Title = title,
                Uri = url,
                PresentationSourceBounds = Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet ? new System.Drawing.Rectangle(0, 20, 0, 0) : System.Drawing.Rectangle.Empty
            });
        }
    }
     
}
