/*
 * Event arguments that deserialize a JSON response string into TResult on construction, turning
 * any failure into an HttpResponseException.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Valsaria.Errors;

namespace Valsaria.Utils
{
	public class HttpHelperEventArgs<TResult> : EventArgs
	{
		public TResult response { get; set; }

		private string _responceToParse { get; set; }

		public HttpHelperEventArgs(string response, JsonConverter jsonConverter = null)
		{
			try
			{
				// Settings stay null unless a converter is given, so the default serializer
				// settings apply.
				JsonSerializerSettings? settings = null;
				if (jsonConverter != null)
                {
					settings = new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.None
					};
					
					settings.Converters.Add(jsonConverter);
                }

				// Raw text is kept only while parsing, so the catch block can attach it on
				// failure.
				_responceToParse = response;
				this.response = JsonConvert.DeserializeObject<TResult>(response, settings);
				_responceToParse = null;
			}
			catch (Exception err)
			{
				var toThrow = new HttpResponseException(new HttpResponse()
                {
					Success = 0,
					Error = "Server response not in the right format.",
					ErrorMessage = "Server response not in the right format."
				})
				{ 
					ParentException = err
                };

				// Only JSON reader errors carry the raw text.
				if (err is JsonReaderException && !String.IsNullOrWhiteSpace(_responceToParse))
                {
					toThrow.ResponceFailedToParse = _responceToParse;
                }

				throw toThrow;
			}
		}
	}
}
