/*
 * A delegate type for callbacks that receive a Json.NET JObject.
 */
using Newtonsoft.Json.Linq;

public delegate void JsonDelegate(JObject json);
