// Plain stand-ins of the phone services the app asks DependencyService for, on this machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Valsaria.Utils;

namespace Host
{
	/// <summary>The app's settings store: one JSON file in the data folder.</summary>
	public sealed class FileSettings : ISettings
	{
		readonly string path;
		readonly Dictionary<string, JToken> values;
		readonly object gate = new object();

		public FileSettings(string path)
		{
			this.path = path;
			values = File.Exists(path)
				? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(path)) ?? new Dictionary<string, JToken>()
				: new Dictionary<string, JToken>();
		}

		public T GetValueOrDefault<T>(string key, T defaultValue = default)
		{
			lock (gate)
				return values.TryGetValue(key, out var v) && v.Type != JTokenType.Null ? v.ToObject<T>() : defaultValue;
		}

		public bool AddOrUpdateValue<T>(string key, T value)
		{
			lock (gate) { values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value); Save(); }
			return true;
		}

		public void Remove(string key) { lock (gate) { values.Remove(key); Save(); } }

		public void Clear() { lock (gate) { values.Clear(); Save(); } }

		void Save() => File.WriteAllText(path, JsonConvert.SerializeObject(values));
	}
}
