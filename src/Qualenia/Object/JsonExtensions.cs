using System;
using Newtonsoft.Json;
using qualenia.Functional;

namespace Qualenia.Object
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Indented JSON for logs; an object that can't be written gives the reason instead.
        /// </summary>
        public static string ToPrettyJson(this object value)
        {
            try
            {
                return JsonConvert.SerializeObject(value, Formatting.Indented,
                    new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
            }
            catch (Exception ex)
            {
                return string.Format("<{0}: {1}>", value?.GetType().Name, ex.Message);
            }
        }

        public static string SerializeJson(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T DeSerializeJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// The object read from the JSON, or why it can't be read.
        /// </summary>
        public static Exceptional<T> ParseJson<T>(this string json, JsonSerializerSettings settings)
        {
            return Exceptional.From(() => JsonConvert.DeserializeObject<T>(json, settings));
        }
    }
}
