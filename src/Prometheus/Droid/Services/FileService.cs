/*
 * Builds Android geo: URIs for map pins and opens any URI with a view intent, so OpenMapPin simply
 * chains the two.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Net;
using Prometheus.Droid.Services;
using Valsaria.Services;

namespace Prometheus.Droid.Services
{
    public class FileService : IFileService
    {
        public string GetOpenMapPinUrl(double lat, double lng, string mapPinLabel)
        {
            var stringLng = lng.ToString();
            var stringLat = lat.ToString();

            // En algunos dispositivos el punto es la coma
            stringLat = stringLat.Replace(',', '.');
            stringLng = stringLng.Replace(',', '.');

            // Example: lat 40.4, lng -3.7 and label Home give geo:40.4,-3.7?q=40.4,-3.7(Home), the
            // query repeating the point so the map shows a labelled pin.
            var uri = "geo:" + stringLat + "," + stringLng + "?q=" + stringLat + "," + stringLng + "(" + mapPinLabel +
                      ")";

            return uri;
        }

        public void OpenFile(string url)
        {
            try
            {
                var i = new Intent(Intent.ActionView);
                // NewTask is needed because the activity is started from the application context
                // rather than an activity; any exception, for example when no app handles the URI,
                // is ignored.
                i.SetFlags(ActivityFlags.NewTask);
                i.SetData(Android.Net.Uri.Parse(url));
                Application.Context.StartActivity(i);
            }
            catch (Exception)
            {
            }
        }

        public void OpenMapPin(double lat, double lng, string mapPinLabel)
        {
            var sUri = GetOpenMapPinUrl(lat, lng, mapPinLabel);
            OpenFile(sUri);
        }
    }
}
