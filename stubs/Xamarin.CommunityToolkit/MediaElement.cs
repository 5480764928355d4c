// Stand-in of package Xamarin.CommunityToolkit (not served here) for the headless host: the app only constructs these two.
using System;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Core
{
    public sealed class MediaSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) =>
            string.IsNullOrWhiteSpace(value) ? null : Uri.TryCreate(value, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? (object)uri : value;
    }
}

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class MediaElement : View
    {
    }
}
