// Stands in for Android.OS.Bundle: a typed key/value map; parcelables travel through a Parcel as on Android.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Map = new Dictionary<string, object>();

        public Bundle() { }

        public Bundle(Bundle b)
        {
            if (b != null)
                PutAll(b);
        }

        public void PutAll(Bundle b)
        {
            foreach (var kv in b.Map)
                Map[kv.Key] = kv.Value;
        }

        public bool IsEmpty => Map.Count == 0;
        public int Size() => Map.Count;
        public ICollection<string> KeySet() => Map.Keys.ToList();
        public bool ContainsKey(string key) => Map.ContainsKey(key);
        public void Remove(string key) => Map.Remove(key);
        public void Clear() => Map.Clear();
        public object Get(string key) => Map.TryGetValue(key, out var v) ? v : null;

        T Value<T>(string key, T def) => Map.TryGetValue(key, out var v) && v is T t ? t : def;

        public void PutString(string key, string value) => Map[key] = value;
        public void PutInt(string key, int value) => Map[key] = value;
        public void PutBoolean(string key, bool value) => Map[key] = value;
        public void PutLong(string key, long value) => Map[key] = value;
        public void PutDouble(string key, double value) => Map[key] = value;
        public void PutFloat(string key, float value) => Map[key] = value;
        public void PutStringArray(string key, string[] value) => Map[key] = value;
        public void PutIntArray(string key, int[] value) => Map[key] = value;
        public void PutBundle(string key, Bundle value) => Map[key] = value;
        public void PutIntegerArrayList(string key, IList<Java.Lang.Integer> value) => Map[key] = value?.ToList();
        public void PutStringArrayList(string key, IList<string> value) => Map[key] = value?.ToList();
        public void PutParcelable(string key, IParcelable value) => Map[key] = value == null ? null : Parcel.Marshal(value);
        public void PutParcelableArrayList(string key, System.Collections.IEnumerable value) =>
            Map[key] = value?.Cast<IParcelable>().Select(Parcel.Marshal).ToList();

        public string GetString(string key) => Value<string>(key, null);
        public string GetString(string key, string defaultValue) => Value(key, defaultValue);
        public int GetInt(string key) => Value(key, 0);
        public int GetInt(string key, int defaultValue) => Value(key, defaultValue);
        public bool GetBoolean(string key) => Value(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Value(key, defaultValue);
        public long GetLong(string key) => Value(key, 0L);
        public long GetLong(string key, long defaultValue) => Value(key, defaultValue);
        public double GetDouble(string key) => Value(key, 0.0);
        public double GetDouble(string key, double defaultValue) => Value(key, defaultValue);
        public float GetFloat(string key) => Value(key, 0f);
        public float GetFloat(string key, float defaultValue) => Value(key, defaultValue);
        public string[] GetStringArray(string key) => Value<string[]>(key, null);
        public int[] GetIntArray(string key) => Value<int[]>(key, null);
        public Bundle GetBundle(string key) => Value<Bundle>(key, null);
        public IList<Java.Lang.Integer> GetIntegerArrayList(string key) => Value<List<Java.Lang.Integer>>(key, null);
        public IList<string> GetStringArrayList(string key) => Value<List<string>>(key, null);
        public Java.Lang.Object GetParcelable(string key) => Map.TryGetValue(key, out var v) && v is Parcel.Marshalled m ? m.Unmarshal() : null;
        public System.Collections.IList GetParcelableArrayList(string key) =>
            Map.TryGetValue(key, out var v) && v is List<Parcel.Marshalled> l ? l.Select(m => m.Unmarshal()).ToList() : null;
    }
}
