// Stand-in for UnityEngine (Unity 4.6 API): PlayerPrefs, kept in a JSON file in the host's data folder.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps preferences in a JSON file under the host's data folder and writes it on every set or
    /// delete. Unity instead keeps them in platform storage and writes them to disk on Save or when
    /// the application quits.
    /// </summary>
    public sealed class PlayerPrefs
    {
        // key -> [kind ("int" or "string"), value as invariant text]
        static Dictionary<string, string[]> entries;
        static string loadedFrom;

        static string FilePath
        {
            get { return Path.Combine(Host.DataFolder, "PlayerPrefs.json"); }
        }

        /// <summary>Reads the file on first use, and again when the host points at another data folder.</summary>
        static Dictionary<string, string[]> Entries
        {
            get
            {
                string path = FilePath;
                if (entries == null || loadedFrom != path)
                {
                    entries = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path))
                        : new Dictionary<string, string[]>();
                    loadedFrom = path;
                }
                return entries;
            }
        }

        static string Get(string key, string kind)
        {
            string[] entry;
            return Entries.TryGetValue(key, out entry) && entry[0] == kind ? entry[1] : null;
        }

        static void Set(string key, string kind, string value)
        {
            Entries[key] = new[] { kind, value };
            Save();
        }

        public static bool HasKey(string key)
        {
            return Entries.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (Entries.Remove(key))
                Save();
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            return Get(key, "string") ?? defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, "string", value ?? "");
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            string value = Get(key, "int");
            return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public static void SetInt(string key, int value)
        {
            Set(key, "int", value.ToString(CultureInfo.InvariantCulture));
        }

        public static void Save()
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(Entries));
        }
    }
}
