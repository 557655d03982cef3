// Stands in for Android.Util.IAttributeSet: the attributes of one layout XML element.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;

namespace Android.Util
{
    public interface IAttributeSet
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceURI, string name);
        bool GetAttributeBooleanValue(string namespaceURI, string name, bool defaultValue);
        int GetAttributeIntValue(string namespaceURI, string name, int defaultValue);
        float GetAttributeFloatValue(string namespaceURI, string name, float defaultValue);
        int GetAttributeResourceValue(string namespaceURI, string name, int defaultValue);
    }

    // The attribute set over a layout element, and the helpers resolving "@string/x", "@dimen/x", "12dp".
    internal class AttributeSet : Java.Lang.Object, IAttributeSet
    {
        public const string AndroidNs = "http://schemas.android.com/apk/res/android";
        readonly XAttribute[] attrs;

        public AttributeSet(XElement element)
        {
            Element = element;
            attrs = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray();
        }

        public XElement Element { get; }

        public int AttributeCount => attrs.Length;

        public string GetAttributeName(int index) => attrs[index].Name.LocalName;

        public string GetAttributeValue(int index) => attrs[index].Value;

        // A namespace other than android's matches the app's own attributes in any namespace.
        public string GetAttributeValue(string namespaceURI, string name)
        {
            foreach (var a in attrs)
            {
                if (a.Name.LocalName == name && (a.Name.NamespaceName == (namespaceURI ?? "")
                    || (namespaceURI != null && namespaceURI != AndroidNs && a.Name.NamespaceName != AndroidNs && a.Name.NamespaceName != "")))
                {
                    return a.Value;
                }
            }
            return null;
        }

        public bool GetAttributeBooleanValue(string namespaceURI, string name, bool defaultValue)
        {
            string v = GetAttributeValue(namespaceURI, name);
            // Only the exact text "true" gives true here; Android's parser also accepts "1" and
            // "TRUE".
            return v == null ? defaultValue : v == "true";
        }

        public int GetAttributeIntValue(string namespaceURI, string name, int defaultValue)
        {
            string v = GetAttributeValue(namespaceURI, name);
            // This stub reads decimal only, and unparsable text gives defaultValue. Android's
            // parser also reads hex forms such as "0x1F" and throws on text it cannot parse.
            return v != null && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        }

        public float GetAttributeFloatValue(string namespaceURI, string name, float defaultValue)
        {
            string v = GetAttributeValue(namespaceURI, name);
            // Unparsable text gives defaultValue here, where Android's parser throws.
            return v != null && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        }

        public int GetAttributeResourceValue(string namespaceURI, string name, int defaultValue)
        {
            string v = GetAttributeValue(namespaceURI, name);
            return v != null ? ResourceRef(v) ?? defaultValue : defaultValue;
        }

        // "@type/name", "@+id/name" or "@android:type/name" → the resource id; null for a literal.
        public static int? ResourceRef(string v)
        {
            int id = AndroidHost.ResourceRef(v);
            return id == 0 ? (int?)null : id;
        }

        public static string ResolveString(Context c, string v)
        {
            if (v != null && v.StartsWith("@string/"))
            {
                return c.Resources.GetString(ResourceRef(v).Value);
            }
            return v?.Replace("\\n", "\n").Replace("\\'", "'");
        }

        public static float ResolveDimension(Context c, string v, float defaultValue)
        {
            if (string.IsNullOrEmpty(v))
            {
                return defaultValue;
            }
            if (v.StartsWith("@dimen/"))
            {
                return c.Resources.GetDimension(ResourceRef(v).Value);
            }
            int i = 0;
            while (i < v.Length && (char.IsDigit(v[i]) || v[i] == '.' || v[i] == '-'))
            {
                i++;
            }
            if (!float.TryParse(v.Substring(0, i), NumberStyles.Float, CultureInfo.InvariantCulture, out float n))
            {
                return defaultValue;
            }
            string unit = v.Substring(i);
            return unit == "dp" || unit == "dip" || unit == "sp" ? n * c.Resources.DisplayMetrics.Density : n;
        }

        public static int ResolveLayoutSize(Context c, string v)
        {
            if (v == "match_parent" || v == "fill_parent")
            {
                return -1;
            }
            if (v == null || v == "wrap_content")
            {
                return -2;
            }
            return (int)ResolveDimension(c, v, -2);
        }

        // "#RRGGBB", "#AARRGGBB" or "@color/x" → ARGB.
        public static int? ResolveColor(Context c, string v)
        {
            if (string.IsNullOrEmpty(v))
            {
                return null;
            }
            return v.StartsWith("@") ? c.Resources.ColorValue(ResourceRef(v) ?? 0) : Resources.ParseColor(v);
        }
    }
}
