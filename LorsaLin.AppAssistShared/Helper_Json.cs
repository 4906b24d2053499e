/*
 * Serializes objects to single-line JSON with camel-case property names and with dates written in
 * UTC.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace LorsaLin.AppAssist
{
    public static class Helper_Json
    {
        /// <summary>
        /// Convert an object to JSON format
        /// </summary>
        public static string ToJSON(object _obj)
        {
            if (_obj == null) return "";
            var json = JsonConvert.SerializeObject(_obj, Formatting.Indented, jsonSerializerSettings);
            // Indented output with its line breaks removed, so indentation spaces remain between
            // tokens. Null input returns an empty string, not "null".
            json = json.Replace("\r\n", "").Replace("\n", "");
            return json;
        }

        private static JsonSerializerSettings jsonSerializerSettings
        {
            get
            {
                // A new settings object is built on each access.
                return new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver(),
                    DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                    DateParseHandling = DateParseHandling.DateTime,
                };
            }
        }
    }
}
