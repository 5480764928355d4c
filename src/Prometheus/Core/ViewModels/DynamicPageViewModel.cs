/*
 * Holds the data for a dynamic page and turns its list of link URLs into one Command per URL.
 * Assigning through Urls rebuilds Commands, so Commands[i] matches Urls[i]; writing _urls directly
 * does not rebuild them. A command opens an external URI, opens a gallery from Images or from the
 * current activity's images, hands the URL to the application's own URL handler, or does nothing
 * for a blank entry. Exceptions raised while a command runs are swallowed inside it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Prometheus.Core.Entities;
using Prometheus.UtilityPages;
using Valsaria;
using Valsaria.Errors;
using Valsaria.UI.Pages;
using static Valsaria.UI.Themes.Instantiator;
using Xamarin.Forms;
using Grid = Xamarin.Forms.Grid;

namespace Prometheus.Core.ViewModels {
    public class DynamicPageViewModel {
       
        public bool IsLoader;
        public string Id { get; set; }
       
        [JsonIgnore]
        public TableViewBlockPage FromPage { get; set; }
        public string PageTitle { get; set; }
        public bool HasParallax { get; set; }
        public string xml { get; set; }
        public List<string> _urls { get; set; }

        public List<string> Urls {
            get {
                return _urls;
            }
            set {
                _urls = value;
                SetCommands();
            }
        }

        public List<Command> Commands { get; private set; }
        public List<string> Texts { get; set; }

        public List<List<Entities.Image>> Images { get; set; }
        public void SetCommands()
        {
            

            Commands = new List<Command>();
            // With no URLs, Commands becomes an empty list, never null.
            if(Urls == null || Urls.Count == 0)
            {
                return;
            }

            // Each lambda captures its own url, because the foreach variable is fresh on every
            // iteration.
            foreach (string url in Urls)
            {
                Command command;
                // Blank entries still get a no-op command, which keeps each command at the same
                // index as its URL.
                if (string.IsNullOrWhiteSpace(url))
                {
                    command = new Command(()=> { });
                    
                }
                else if (url.StartsWith("http", StringComparison.Ordinal) || ((Configs.CurrentActivity != null) && (Configs.CurrentActivity.UrlScheme != null) && url.StartsWith(Configs.CurrentActivity.UrlScheme, StringComparison.Ordinal)))
                {
                    // Reached for URLs starting with "http" (so "https" too) or with the current
                    // activity's UrlScheme; these open through Device.OpenUri.
                    command = new Command(()=> {
                        try
                        {
                            Device.OpenUri(new Uri(url));
                        }
                        catch (Exception ex)
                        {
                        }
                    });
                   
                }
                else if(url.Contains("opengallery") || url.Contains("openlogo"))
                {
                    // This test comes after the http one, so an http URL that contains opengallery
                    // still opens externally.
                    command = new Command(()=> {
                        try
                        {
                            HandleSpecialActions(url);
                        }
                        catch (Exception ex)
                        {
                        }
                    });
                    
                }
                else
                {

                    // Every other URL goes to the application's HandleOpenUrl with both flags
                    // false. The cast requires Application.Current to be the Prometheus
                    // application class.
                    command = new Command(() =>
                    {
                        try
                        {
                            var prometheusApplication = ((Prometheus)Application.Current);
                           prometheusApplication.HandleOpenUrl(url, false, false);
                        }
                        catch (Exception ex)
                        {
                        }
                    });
                }
                Commands.Add(command);
                
            }
        }

        /// <summary>
        /// Splits the lowercased URL on "/opengallery/". The part after it holds a gallery index
        /// and an optional image index, so "x/opengallery/2/5" opens Images[2] at image 5 and
        /// "x/opengallery/2" opens it at image 0. A non-numeric index makes int.Parse throw, and
        /// the calling command swallows the exception.
        /// </summary>
        private void HandleSpecialActions(string Url)
        {

            string[] UrlParts = Url.ToLower().Split(new string[] { "/opengallery/" }, StringSplitOptions.None);
            // A URL that contains opengallery without the surrounding slashes does not split, so
            // it falls through to the openlogo test. That test uses the original casing, not the
            // lowercased one.
            if(UrlParts.Length > 1)
            {


                string[] GalleryIndexParams = UrlParts[1].Split(new string[] { "/" }, StringSplitOptions.None);
                string GalleryIndex = GalleryIndexParams[0].Replace("/", "");
                int GalleryIndexInt = int.Parse(GalleryIndex);

                int imageIndex = 0;
                if(GalleryIndexParams.Length > 1)
                {
                    string ImageIndex = GalleryIndexParams[1].Replace("/", "");
                    imageIndex = int.Parse(ImageIndex);

                }


                // A gallery index past the end of Images, or one that points to a null entry, does
                // nothing; the image index is passed on without a check.
                if (Images != null && Images.Count > GalleryIndexInt && Images[GalleryIndexInt] != null)
                {
                    Prometheus.OpenGalleryPage(Images[GalleryIndexInt], imageIndex);
                    
                }
            } else if(Url.Contains("openlogo"))
            {
                // Opens the current activity's own Images from the first image, but only when both
                // the activity and its images exist.
                if(Configs.CurrentActivity != null && Configs.CurrentActivity.Images != null){
                    Prometheus.OpenGalleryPage(Configs.CurrentActivity.Images, 0);

                }



            }



            
        }
    }
}
