// Stand-in for Xamarin.Essentials' Preferences, SecureStorage and FileSystem: JSON files and folders under the data folder (CHARTBUILDER_DATA, else ./data).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    static class DataFolder
    {
        public static readonly string Root = GetRoot();

        static string GetRoot()
        {
            var folder = Environment.GetEnvironmentVariable("CHARTBUILDER_DATA");
            return string.IsNullOrEmpty(folder) ? Path.Combine(Directory.GetCurrentDirectory(), "data") : Path.GetFullPath(folder);
        }

        public static string SubFolder(string name)
        {
            var folder = Path.Combine(Root, name);
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>
    /// String values by key, loaded from one JSON file on first use and written back on each change.
    /// </summary>
    class JsonFileStore
    {
        readonly string _file;
        readonly Dictionary<string, string> _values;

        public JsonFileStore(string fileName)
        {
            _file = Path.Combine(DataFolder.Root, fileName);
            _values = File.Exists(_file)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(_file))
                : new Dictionary<string, string>();
        }

        public bool TryGet(string key, out string value)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out value);
            }
        }

        public void Set(string key, string value)
        {
            lock (_values)
            {
                if (value == null)
                    _values.Remove(key);
                else
                    _values[key] = value;
                Save();
            }
        }

        public bool Remove(string key)
        {
            lock (_values)
            {
                var removed = _values.Remove(key);
                if (removed)
                    Save();
                return removed;
            }
        }

        void Save()
        {
            Directory.CreateDirectory(DataFolder.Root);
            File.WriteAllText(_file, JsonConvert.SerializeObject(_values, Formatting.Indented));
        }
    }

    public static class Preferences
    {
        static readonly JsonFileStore Store = new JsonFileStore("preferences.json");

        public static string Get(string key, string defaultValue)
            => Store.TryGet(key, out var value) ? value : defaultValue;

        public static bool Get(string key, bool defaultValue)
            => Store.TryGet(key, out var value) ? bool.Parse(value) : defaultValue;

        public static DateTime Get(string key, DateTime defaultValue)
            => Store.TryGet(key, out var value) ? DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) : defaultValue;

        public static void Set(string key, string value) => Store.Set(key, value);

        public static void Set(string key, bool value) => Store.Set(key, value.ToString());

        public static void Set(string key, DateTime value) => Store.Set(key, value.ToString("o", CultureInfo.InvariantCulture));

        public static void Remove(string key) => Store.Remove(key);
    }

    public static class SecureStorage
    {
        static readonly JsonFileStore Store = new JsonFileStore("securestorage.json");

        public static Task<string> GetAsync(string key)
            => Task.FromResult(Store.TryGet(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            Store.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => Store.Remove(key);
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => DataFolder.SubFolder("AppData");

        public static string CacheDirectory => DataFolder.SubFolder("Cache");
    }
}
