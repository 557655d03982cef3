// Stands in for Android.Content.ISharedPreferences: a named key/value store kept as
// DATA/shared_prefs/NAME.xml in the data folder, written on Commit/Apply.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;

namespace Android.Content
{
    public interface ISharedPreferences
    {
        ISharedPreferencesEditor Edit();
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        bool GetBoolean(string key, bool defValue);
        float GetFloat(string key, float defValue);
        bool Contains(string key);
        IDictionary<string, object> All { get; }
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly Dictionary<string, object> map = new Dictionary<string, object>();
        readonly string path;

        public static SharedPreferences Get(string name)
        {
            lock (open)
            {
                if (!open.TryGetValue(name, out var p))
                    open[name] = p = new SharedPreferences(name);
                return p;
            }
        }

        public static void Reset()
        {
            lock (open)
                open.Clear();
        }

        SharedPreferences(string name)
        {
            path = Path.Combine(AndroidHost.DataDir, "shared_prefs", name + ".xml");
            if (!File.Exists(path))
                return;
            foreach (var e in XDocument.Load(path).Root.Elements())
            {
                string k = (string)e.Attribute("name"), v = (string)e.Attribute("value") ?? e.Value;
                switch (e.Name.LocalName)
                {
                    case "int": map[k] = int.Parse(v, CultureInfo.InvariantCulture); break;
                    case "long": map[k] = long.Parse(v, CultureInfo.InvariantCulture); break;
                    case "boolean": map[k] = bool.Parse(v); break;
                    case "float": map[k] = float.Parse(v, CultureInfo.InvariantCulture); break;
                    default: map[k] = v; break;
                }
            }
        }

        T Value<T>(string key, T def)
        {
            lock (map)
                return map.TryGetValue(key, out var v) && v is T t ? t : def;
        }

        public string GetString(string key, string defValue) => Value(key, defValue);
        public int GetInt(string key, int defValue) => Value(key, defValue);
        public long GetLong(string key, long defValue) => Value(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Value(key, defValue);
        public float GetFloat(string key, float defValue) => Value(key, defValue);
        public bool Contains(string key) { lock (map) return map.ContainsKey(key); }
        public IDictionary<string, object> All { get { lock (map) return new Dictionary<string, object>(map); } }
        public ISharedPreferencesEditor Edit() => new Editor(this);

        void Save()
        {
            var root = new XElement("map");
            lock (map)
                foreach (var kv in map)
                {
                    string type = kv.Value is int ? "int" : kv.Value is long ? "long" : kv.Value is bool ? "boolean" : kv.Value is float ? "float" : "string";
                    string text = Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                    root.Add(type == "string" ? new XElement(type, new XAttribute("name", kv.Key), text)
                        : new XElement(type, new XAttribute("name", kv.Key), new XAttribute("value", type == "boolean" ? text.ToLowerInvariant() : text)));
                }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            new XDocument(root).Save(path);
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            readonly HashSet<string> removed = new HashSet<string>();
            bool clear;

            public Editor(SharedPreferences prefs) { this.prefs = prefs; }

            ISharedPreferencesEditor Put(string key, object value)
            {
                if (value == null)
                    return Remove(key);
                changes[key] = value;
                removed.Remove(key);
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) { removed.Add(key); changes.Remove(key); return this; }
            public ISharedPreferencesEditor Clear() { clear = true; return this; }

            public bool Commit()
            {
                lock (prefs.map)
                {
                    if (clear)
                        prefs.map.Clear();
                    foreach (var k in removed)
                        prefs.map.Remove(k);
                    foreach (var kv in changes)
                        prefs.map[kv.Key] = kv.Value;
                    prefs.Save();
                }
                // Always true; a failed write throws out of Save rather than returning false as
                // Android does.
                return true;
            }

            /// <summary>
            /// Writes to disk at once, unlike Android, whose Apply updates memory at once and
            /// writes to disk in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}
