// Stand-in for Xamarin.Essentials' Preferences (Xamarin.Essentials): the app's settings, kept in a file in the
// phone's app data folder (PhoneHost's Phone.DataDirectory), written again on each change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using PhoneHost;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The app's settings, kept across runs.
    /// </summary>
    public static class Preferences
    {
        static readonly PreferenceFile File = new PreferenceFile("preferences.json");

        /// <summary>
        /// The stored text, or the default when the key is not set.
        /// </summary>
        public static string Get(string key, string defaultValue)
        {
            return File.Get(key) ?? defaultValue;
        }

        /// <summary>
        /// The stored flag, or the default when the key is not set.
        /// </summary>
        public static bool Get(string key, bool defaultValue)
        {
            var value = File.Get(key);
            return value == null ? defaultValue : bool.Parse(value);
        }

        /// <summary>
        /// Stores the text; null removes the key.
        /// </summary>
        public static void Set(string key, string value)
        {
            File.Set(key, value);
        }

        /// <summary>
        /// Stores the flag.
        /// </summary>
        public static void Set(string key, bool value)
        {
            File.Set(key, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Removes the key.
        /// </summary>
        public static void Remove(string key)
        {
            File.Set(key, null);
        }

        /// <summary>
        /// Removes every key.
        /// </summary>
        public static void Clear()
        {
            File.Clear();
        }
    }

    /// <summary>
    /// One file of settings (text by key) in the phone's app data folder.
    /// </summary>
    sealed class PreferenceFile
    {
        readonly string name;
        Dictionary<string, string> values;

        public PreferenceFile(string name)
        {
            this.name = name;
        }

        string Path => System.IO.Path.Combine(Phone.DataDirectory, name);

        public string Get(string key)
        {
            lock (this)
            {
                return Values.TryGetValue(key, out var value) ? value : null;
            }
        }

        public void Set(string key, string value)
        {
            lock (this)
            {
                if (value == null)
                {
                    Values.Remove(key);
                }
                else
                {
                    Values[key] = value;
                }
                Save();
            }
        }

        public void Clear()
        {
            lock (this)
            {
                Values.Clear();
                Save();
            }
        }

        Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = System.IO.File.Exists(Path)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(System.IO.File.ReadAllText(Path))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        void Save()
        {
            Directory.CreateDirectory(Phone.DataDirectory);
            var temporary = Path + ".new";
            System.IO.File.WriteAllText(temporary, JsonConvert.SerializeObject(values, Formatting.Indented));
            if (System.IO.File.Exists(Path))
            {
                System.IO.File.Replace(temporary, Path, null);
            }
            else
            {
                System.IO.File.Move(temporary, Path);
            }
        }
    }
}
