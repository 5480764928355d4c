/*
 * Chooses a concrete IHomePageElement from the JSON tipo value, then lets the serializer fill the
 * new instance from the loaded JObject. Unlike the other two converters, an unknown or missing
 * tipo falls back to GenericHomePageElement instead of throwing, so one unrecognised home page
 * block doesn't stop the rest of the response from loading. Several tipo values share a class, so
 * the chosen class alone doesn't identify the original value.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prometheus.Core.Entities;

namespace Prometheus.Core.HttpResponses.Converters
{
    public class HomePageElementConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(IHomePageElement).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);


            // A missing key casts to null, which reaches the default branch.
            string t = (string)jo["tipo"];


            IHomePageElement element;


            switch (t)
            {
                case "gallerie":
                    element = new AppGallery();
                    break;
                // Both raccolte and raccoltecategorie produce a VideoGallery.
                case "raccolte":
                case "raccoltecategorie":
                    element = new VideoGallery();
                    break;
                case "testo":
                    element = new HomePageTextElement();
                    break;
                case "news":
                    element = new NewsHomePageElement();
                    break;
                // categoria, evidenza, promozione and scadenza all produce a
                // ProductListHomePageElement; the populated data, not the class, must carry any
                // difference between them.
                case "categoria":
                    element = new ProductListHomePageElement();
                    break;
                case "evidenza":
                    element = new ProductListHomePageElement();
                    break;
                case "promozione":
                    element = new ProductListHomePageElement();
                    break;
                case "tags":
                    element = new TagHomePageElement();
                    break;
                case "scadenza":
                    element = new ProductListHomePageElement();
                    break;
                case "blogsezione":
                    element = new BlogHomePageElement();
                    break;
                case "banner":
                    element = new HomePageBannerElement();
                    break;
                case "eventi":
                    element = new Event();
                    break;
                case "prodmap":
                    element = new MapElement();
                    break;
                // Any other value, including null, yields a GenericHomePageElement.
                default:
                    element = new GenericHomePageElement();
                    break;
            }

            // Populate fills the chosen instance directly; deserializing to the interface would
            // call this converter again.
            serializer.Populate(jo.CreateReader(), element);

            return element;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
        }
    }
}
