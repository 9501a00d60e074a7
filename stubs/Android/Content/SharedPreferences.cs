// Stand-in for Android's shared preferences (Android.Content.ISharedPreferences): one JSON file
// per name in the data folder (ZENVILIN_DATA, default ./zenvilin-data), written on Apply/Commit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Android.Content
{
    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        bool Contains(string key);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        void Apply();
        bool Commit();
    }

    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> all = new Dictionary<string, SharedPreferences>();
        readonly string file;
        readonly Dictionary<string, string> values;

        SharedPreferences(string name)
        {
            string folder = Environment.GetEnvironmentVariable("ZENVILIN_DATA") ?? Path.Combine(Directory.GetCurrentDirectory(), "zenvilin-data");
            file = Path.Combine(folder, name + ".json");
            values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
        }

        internal static SharedPreferences Get(string name)
        {
            lock (all) {
                if (!all.TryGetValue(name, out SharedPreferences p)) {
                    all[name] = p = new SharedPreferences(name);
                }
                return p;
            }
        }

        public bool Contains(string key)
        {
            lock (values) {
                return values.ContainsKey(key);
            }
        }

        public string GetString(string key, string defValue)
        {
            lock (values) {
                return values.TryGetValue(key, out string v) ? v : defValue;
            }
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly List<Action<Dictionary<string, string>>> changes = new List<Action<Dictionary<string, string>>>();

            public Editor(SharedPreferences prefs)
            {
                this.prefs = prefs;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                changes.Add(v => v[key] = value);
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                changes.Add(v => v.Remove(key));
                return this;
            }

            /// <summary>
            /// This writes the file before it returns; Android's apply updates memory at once and
            /// writes the file in the background.
            /// </summary>
            public void Apply() => Commit();

            public bool Commit()
            {
                lock (prefs.values) {
                    changes.ForEach(c => c(prefs.values));
                    changes.Clear();
                    Directory.CreateDirectory(Path.GetDirectoryName(prefs.file));
                    File.WriteAllText(prefs.file, JsonSerializer.Serialize(prefs.values));
                }
                // An I/O failure throws from the write above instead of giving false, as Android's
                // commit does.
                return true;
            }
        }
    }
}
