/*
 * Chooses a concrete IPageElement from the JSON tipo value, then lets the serializer fill the new
 * instance from the loaded JObject. Four values are mapped. Here only raccolte maps to
 * VideoGallery, and raccoltecategorie, any other value or a missing tipo throws
 * NotImplementedException.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prometheus.Core.Entities;

namespace Prometheus.Core.HttpResponses.Converters
{
    public class PageElementConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(IPageElement).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);


            // A missing key casts to null and falls to the default branch.
            string t = (string)jo["tipo"];


            IPageElement element;


            switch (t)
            {
                case "gallerie":
                    element = new AppGallery();
                    break;
                case "raccolte":
                    element = new VideoGallery();
                    break;
                case "pagina":
                    element = new Pagina();
                    break;
                case "forms":
                    element = new Form();
                    break;
                default:
                    // An unmapped tipo aborts the whole deserialization call.
                    throw new NotImplementedException();
            }


            // Populate fills the existing instance so the converter is not re-entered for the same
            // object.
            serializer.Populate(jo.CreateReader(), element);

            return element;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
        }
    }
}
