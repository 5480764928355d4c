/*
 * Reads JSON for any IElement type: it loads the object into a JObject, chooses a concrete class
 * from its tipo value, then has the serializer fill that instance from the same token. Only
 * categoria and prodotto are handled; any other value throws NotImplementedException.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prometheus.Core.Entities;

namespace Prometheus.Core.HttpResponses.Converters
{
    public class ElementConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(IElement).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);


            // A missing tipo key casts to null, which reaches the default branch and throws.
            string t = (string)jo["tipo"];


            IElement element;


            switch (t)
            {
                case "categoria":
                    element = new Category();
                    break;
                case "prodotto":
                    element = new Entities.Product();
                    break;
                default:
                    throw new NotImplementedException();
            }

            // Populate fills the instance that already exists instead of deserializing to
            // IElement, which would route back into this converter.
            serializer.Populate(jo.CreateReader(), element);

            return element;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
        }
    }
}
