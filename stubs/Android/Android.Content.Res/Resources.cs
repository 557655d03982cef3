// Stands in for Android.Content.Res.Resources: values from the app's Resources/values/*.xml (embedded in
// the app assembly), drawables as placeholder objects, identifiers, and a phone's display metrics.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources System = new Resources();

        readonly Dictionary<string, XElement> values = new Dictionary<string, XElement>();
        bool loaded;

        public static Resources GetSystem() => System;

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public Configuration Configuration { get; } = new Configuration();

        void Load()
        {
            if (loaded)
                return;
            lock (values)
            {
                if (loaded)
                    return;
                // Only the unqualified Resources/values/ folder is read, so a qualified folder
                // such as values-de or values-night is never chosen. Android would pick one of
                // these to match the device's configuration.
                foreach (var name in AndroidHost.EmbeddedNames().Where(n => n.StartsWith("Resources/values/")).OrderBy(n => n))
                    foreach (var e in AndroidHost.LoadEmbeddedXml(name).Root.Elements())
                    {
                        string type = e.Name.LocalName;
                        if (type == "item")
                            type = (string)e.Attribute("type") ?? type;
                        if (type == "string-array" || type == "integer-array")
                            type = "array";
                        if (type == "dimen" || type == "color" || type == "string" || type == "array" || type == "bool" || type == "integer" || type == "plurals" || type == "style")
                            values[type + "/" + (string)e.Attribute("name")] = e;
                    }
                loaded = true;
            }
        }

        XElement Value(int id, string expectedType)
        {
            Load();
            string name = AndroidHost.ResourceName(id);
            if (name == null || !values.TryGetValue(name, out var e))
                throw new NotFoundException("Resource ID #0x" + id.ToString("x") + " (" + name + ") is not a " + expectedType);
            return e;
        }

        // Follows "@type/name" references to the final text.
        string Resolve(string text, string expectedType)
        {
            for (int i = 0; i < 10 && text != null && text.StartsWith("@"); i++)
            {
                int id = AndroidHost.ResourceRef(text);
                string lower = text.ToLowerInvariant();
                // Every system colour other than black and transparent comes out white here.
                // Android resolves each @android:color to its own defined value.
                if (lower.StartsWith("@android:color/"))
                    return lower.EndsWith("black") ? "#ff000000" : lower.EndsWith("transparent") ? "#00000000" : "#ffffffff";
                text = Value(id, expectedType).Value.Trim();
            }
            return text;
        }

        static string Unescape(string s) => s.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\t", "\t");

        public string GetString(int id) => Unescape(Resolve(Value(id, "string").Value, "string"));

        public string GetText(int id) => GetString(id);

        public string[] GetStringArray(int id) =>
            Value(id, "array").Elements("item").Select(x => Unescape(Resolve(x.Value, "string"))).ToArray();

        public int[] GetIntArray(int id) =>
            Value(id, "array").Elements("item").Select(x => int.Parse(Resolve(x.Value, "integer"), CultureInfo.InvariantCulture)).ToArray();

        public int GetInteger(int id) => int.Parse(Resolve(Value(id, "integer").Value, "integer"), CultureInfo.InvariantCulture);

        public bool GetBoolean(int id) => bool.Parse(Resolve(Value(id, "bool").Value, "bool"));

        public Color GetColor(int id) => new Color(ColorValue(id));

        internal int ColorValue(int id)
        {
            string name = AndroidHost.ResourceName(id);
            string text = name != null && name.StartsWith("android:") ? Resolve("@" + name, "color") : Resolve(Value(id, "color").Value.Trim(), "color");
            return ParseColor(text);
        }

        internal static int ParseColor(string text)
        {
            string hex = text.TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            uint v = uint.Parse(hex, NumberStyles.HexNumber);
            if (hex.Length == 6)
                v |= 0xff000000;
            return unchecked((int)v);
        }

        public float GetDimension(int id)
        {
            string text = Resolve(Value(id, "dimen").Value.Trim(), "dimen");
            string unit = new string(text.SkipWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            float v = float.Parse(text.Substring(0, text.Length - unit.Length), CultureInfo.InvariantCulture);
            switch (unit)
            {
                case "dp":
                case "dip": return v * DisplayMetrics.Density;
                case "sp": return v * DisplayMetrics.ScaledDensity;
                case "pt": return v * DisplayMetrics.Xdpi / 72f;
                case "in": return v * DisplayMetrics.Xdpi;
                case "mm": return v * DisplayMetrics.Xdpi / 25.4f;
                default: return v;
            }
        }

        /// <summary>
        /// Math.Round rounds halves to even here, so 2.5 px gives 2, where Android gives 3. A
        /// nonzero dimension smaller than half a pixel gives 0 here, while Android gives 1, or -1
        /// if the dimension is negative.
        /// </summary>
        public int GetDimensionPixelSize(int id) => (int)Math.Round(GetDimension(id));

        public int GetDimensionPixelOffset(int id) => (int)GetDimension(id);

        public Drawable GetDrawable(int id)
        {
            string name = AndroidHost.ResourceName(id);
            if (name == null)
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            if (name.Contains("color/"))
                return new ColorDrawable(new Color(ColorValue(id)));
            return new ResourceDrawable { ResourceName = name };
        }

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            int slash = name.IndexOf('/');
            if (slash >= 0)
            {
                defType = name.Substring(0, slash).TrimStart('@');
                name = name.Substring(slash + 1);
            }
            return AndroidHost.ResourceId(defPackage == "android" ? "android:" + defType : defType, name);
        }

        public string GetResourceEntryName(int id)
        {
            string n = AndroidHost.ResourceName(id) ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            return n.Substring(n.IndexOf('/') + 1);
        }

        // Whether a theme ("@style/X") has no action bar: windowActionBar false, or a NoActionBar parent.
        internal bool ThemeHidesActionBar(string theme)
        {
            Load();
            for (int i = 0; i < 10 && theme != null; i++)
            {
                string name = theme.Substring(theme.IndexOf('/') + 1);
                if (!values.TryGetValue("style/" + name, out var style))
                    return theme.Contains("NoActionBar");
                if (style.Elements("item").Any(x => (string)x.Attribute("name") == "android:windowActionBar" && x.Value.Trim() == "false"))
                    return true;
                theme = (string)style.Attribute("parent") ?? (name.Contains('.') ? name.Substring(0, name.LastIndexOf('.')) : null);
            }
            return false;
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }

    // A drawable resource: a placeholder that knows its name (drawing is a no-op).
    public sealed class ResourceDrawable : Drawable
    {
        public string ResourceName { get; set; }
    }
}
