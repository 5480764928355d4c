/*
 * Static wrapper over an ISettings key-value store, which is either injected or resolved from
 * DependencyService on first use. It offers typed reads and writes as well as JSON-serialized
 * values. Every accessor calls InitISettings first, so setup is needed only to inject a specific
 * store. ClearAll wipes the store, but first it collects a two-level index of forms rooted at the
 * "form_elenco" key and writes that index back afterwards.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using Xamarin.Forms;

namespace Valsaria.Utils
{
    public class UserPreferences
    {
        public static ISettings AppSettings { get; set; }

        /// <summary>
        /// Create Instance of ISettings interface using Dependency injector
        /// </summary>
        /// <param name="ISettingsInst"></param>
        /// <returns></returns>
        public static ISettings InitISettings(ISettings ISettingsInst = null)
        {
            if (ISettingsInst != null)
            {
                AppSettings = ISettingsInst;
            }

            if (AppSettings == null)
            {
                AppSettings = DependencyService.Get<ISettings>();
            }
            return AppSettings;
        }

        public static TReturn Get<TReturn>(string key, TReturn defaultValue = default(TReturn))
        {
            InitISettings();
            return AppSettings.GetValueOrDefault(key, defaultValue);
        }

        /// <summary>
        /// Reads the key as a string and deserializes it. A missing or blank string, or any
        /// exception during deserialization, yields defaultValue instead of throwing.
        /// </summary>
        public static TReturn JsonGet<TReturn>(string key, TReturn defaultValue = default(TReturn), JsonConverter jsonConverter = null)
        {
            InitISettings();
            var json = AppSettings.GetValueOrDefault<string>(key);
            if (string.IsNullOrWhiteSpace(json))
            {
                return defaultValue;
            }
            try
            {
                JsonSerializerSettings settings;
                // TypeNameHandling.Objects is enabled only when a converter is passed; JsonSave
                // does not enable type names when writing.
                if (jsonConverter != null)
                {
                    settings = new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.Objects,
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    };
                    settings.Converters.Add(jsonConverter);
                }
                else
                {
                    settings = new JsonSerializerSettings
                    {
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    };
                }

                return JsonConvert.DeserializeObject<TReturn>(json, settings);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public static void Save<TValue>(string key, TValue value)
        {
            InitISettings();
            AppSettings.AddOrUpdateValue(key, value);
        }

        /// <summary>
        /// Serialization failures are swallowed, so on error the key keeps its previous value and
        /// the caller gets no signal.
        /// </summary>
        public static void JsonSave<TValue>(string key, TValue value)
        {
            InitISettings();
            try
            {
                var settings = new JsonSerializerSettings
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                };
                var valueSerialized = JsonConvert.SerializeObject(value, Formatting.None, settings);
                AppSettings.AddOrUpdateValue(key, valueSerialized);
            }
            catch (Exception)
            {
                // Unrecovable exception: can't serialize
            }
        }

        public static void Remove(string key)
        {
            InitISettings();
            AppSettings.Remove(key);
        }

        /// <summary>
        /// Keeps saved forms across a full clear. "form_elenco" maps indexes to form keys, each
        /// form key maps indexes to detail keys, and each detail key holds a string-to-string map.
        /// Example: form_elenco {3:"f"}, f {7:"d"} and d {"a":"b"} are rewritten as form_elenco
        /// {0:"f"}, f {0:"d"} and an unchanged d.
        /// </summary>
        public static void ClearAll()
        {
            Dictionary<string, Dictionary<int, string>> formArray = new Dictionary<string, Dictionary<int, string>>();
            Dictionary<string, Dictionary<string, string>> formDetailArray = new Dictionary<string, Dictionary<string, string>>();

            Dictionary<int, string> elencoItems = UserPreferences.JsonGet<Dictionary<int, string>>("form_elenco");
            if (elencoItems != null)
            {
                foreach (KeyValuePair<int, string> elencoItem in elencoItems)
                {
                    // A form key whose JSON is missing or unreadable is dropped, together with all
                    // of its details.
                    Dictionary<int, string> tempElencoItem = UserPreferences.JsonGet<Dictionary<int, string>>(elencoItem.Value);
                    if (tempElencoItem != null)
                    {
                        // A form key listed twice in form_elenco makes Add throw ArgumentException
                        // before Clear runs, so nothing is erased. The same holds for a detail key
                        // shared by two forms.
                        formArray.Add(elencoItem.Value, tempElencoItem);

                        foreach (KeyValuePair<int, string> data in tempElencoItem)
                        {
                            Dictionary<string, string> tempData = UserPreferences.JsonGet<Dictionary<string, string>>(data.Value);
                            if (tempData != null)
                            {
                                formDetailArray.Add(data.Value, tempData);
                            }
                        }
                    }
                }
            }

            // Clear runs only after every read has succeeded, because from here on the kept data
            // exists only in memory.
            UserPreferences.InitISettings();
            UserPreferences.AppSettings.Clear();

            Dictionary<int, string> elenco = new Dictionary<int, string>();
            int i = 0;
            if (formArray != null && formArray.Count > 0)
            {
                foreach (KeyValuePair<string, Dictionary<int, string>> array in formArray)
                {
                    elenco.Add(i, array.Key);
                    // A form whose map is empty still gets an index in form_elenco, but nothing is
                    // saved under its own key.
                    if (array.Value != null && array.Value.Count > 0)
                    {
                        Dictionary<int, string> defArray = new Dictionary<int, string>();
                        int k = 0;
                        foreach (KeyValuePair<int, string> values in array.Value)
                        {
                            defArray.Add(k, values.Value);
                            k = k + 1;
                        }
                        UserPreferences.JsonSave<Dictionary<int, string>>(array.Key, defArray);
                    }
                    i = i + 1;
                }
                // When no form was kept, form_elenco is not rewritten and stays cleared.
                UserPreferences.JsonSave<Dictionary<int, string>>("form_elenco", elenco);
            }

            if (formDetailArray != null && formDetailArray.Count > 0)
            {
                foreach (KeyValuePair<string, Dictionary<string, string>> formDetails in formDetailArray)
                {
                    UserPreferences.JsonSave<Dictionary<string, string>>(formDetails.Key, formDetails.Value);
                }
            }
        }
    }
}
