// Stands in for Android.Content.Res.TypedArray: a view's styled attributes read from its layout element.
using System;
using Android.App;
using Android.Content;
using Android.Util;

namespace Android.Content.Res
{
    public class TypedArray : Java.Lang.Object
    {
        readonly Context context;
        readonly string[] values;

        TypedArray(Context context, string[] values)
        {
            this.context = context;
            this.values = values;
        }

        // attrs holds attribute ids (Resource.Attribute.x); each is looked up by name on the element.
        public static TypedArray Obtain(Context context, IAttributeSet set, int[] attrs)
        {
            var values = new string[attrs.Length];
            for (int i = 0; i < attrs.Length && set != null; i++)
            {
                string name = AndroidHost.ResourceName(attrs[i]);
                name = name?.Substring(name.IndexOf('/') + 1);
                values[i] = name == null ? null : set.GetAttributeValue("http://schemas.android.com/apk/res-auto", name)
                    ?? set.GetAttributeValue(AttributeSet.AndroidNs, name);
            }
            return new TypedArray(context, values);
        }

        public int Length() => values.Length;

        public bool HasValue(int index) => values[index] != null;

        public string GetString(int index) => AttributeSet.ResolveString(context, values[index]);

        public int GetColor(int index, int defValue) => AttributeSet.ResolveColor(context, values[index]) ?? defValue;

        public float GetDimension(int index, float defValue) => AttributeSet.ResolveDimension(context, values[index], defValue);

        public int GetDimensionPixelSize(int index, int defValue) => (int)AttributeSet.ResolveDimension(context, values[index], defValue);

        public int GetInt(int index, int defValue) => values[index] != null && int.TryParse(values[index], out int i) ? i : defValue;

        public int GetInteger(int index, int defValue) => GetInt(index, defValue);

        public float GetFloat(int index, float defValue) => values[index] != null && float.TryParse(values[index], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : defValue;

        public bool GetBoolean(int index, bool defValue) => values[index] == null ? defValue : values[index] == "true";

        public int GetResourceId(int index, int defValue) => AttributeSet.ResourceRef(values[index]) ?? defValue;

        /// <summary>
        /// Recycle does nothing here, so reads after it still work. On Android a recycled
        /// TypedArray must not be used again, and recycling it twice throws.
        /// </summary>
        public void Recycle() { }
    }
}
