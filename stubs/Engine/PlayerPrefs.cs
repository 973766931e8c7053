// Stand-in for the Unity engine, written from the project's calls: PlayerPrefs, kept in a JSON file
// (playerprefs.json) under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object gate = new object();
        static Dictionary<string, object> values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        public static void SetInt(string key, int value) => Set(key, value);

        public static void SetFloat(string key, float value) => Set(key, value);

        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);

        public static float GetFloat(string key) => GetFloat(key, 0f);

        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);

        public static bool HasKey(string key)
        {
            lock (gate)
            {
                return Values.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (gate)
            {
                if (Values.Remove(key))
                {
                    Write();
                }
            }
        }

        public static void DeleteAll()
        {
            lock (gate)
            {
                Values.Clear();
                Write();
            }
        }

        public static void Save()
        {
            lock (gate)
            {
                Write();
            }
        }

        // Stand-in only: forgets the values held in memory and reads the file again, as a restarted program would.
        public static void Reload()
        {
            lock (gate)
            {
                values = null;
            }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = Read();
                }
                return values;
            }
        }

        static void Set(string key, object value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            lock (gate)
            {
                Values[key] = value;
                // Every Set, like DeleteKey and DeleteAll, rewrites the whole file at once, while
                // Unity keeps changes in memory until Save is called or the application quits.
                Write();
            }
        }

        // A key written with another type reads as the default, as in the engine.
        static T Get<T>(string key, T defaultValue)
        {
            lock (gate)
            {
                return key != null && Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
            }
        }

        static Dictionary<string, object> Read()
        {
            var result = new Dictionary<string, object>();
            try
            {
                if (!File.Exists(FilePath))
                {
                    return result;
                }
                JObject root = JObject.Parse(File.ReadAllText(FilePath));
                foreach (JProperty p in ((JObject)root["ints"] ?? new JObject()).Properties())
                {
                    result[p.Name] = (int)p.Value;
                }
                foreach (JProperty p in ((JObject)root["floats"] ?? new JObject()).Properties())
                {
                    result[p.Name] = (float)p.Value;
                }
                foreach (JProperty p in ((JObject)root["strings"] ?? new JObject()).Properties())
                {
                    result[p.Name] = (string)p.Value;
                }
            }
            catch (Exception e) when (e is IOException || e is JsonException || e is InvalidCastException || e is UnauthorizedAccessException)
            {
                Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message);
            }
            return result;
        }

        static void Write()
        {
            var ints = new JObject();
            var floats = new JObject();
            var strings = new JObject();
            foreach (KeyValuePair<string, object> kv in Values)
            {
                switch (kv.Value)
                {
                    case int i:
                        ints[kv.Key] = i;
                        break;
                    case float f:
                        floats[kv.Key] = f;
                        break;
                    case string s:
                        strings[kv.Key] = s;
                        break;
                }
            }
            var root = new JObject { ["ints"] = ints, ["floats"] = floats, ["strings"] = strings };
            try
            {
                Directory.CreateDirectory(Application.persistentDataPath);
                string tmp = FilePath + ".tmp";
                File.WriteAllText(tmp, root.ToString(Formatting.Indented));
                File.Move(tmp, FilePath, true);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Debug.LogWarning("PlayerPrefs: could not write " + FilePath + ": " + e.Message);
            }
        }
    }
}
