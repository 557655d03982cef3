// Stands in for Android.Content.Intent: action, component, data, type, flags, categories and extras.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NoHistory = 0x40000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        ReorderToFront = 0x00020000,
        ClearTask = 0x00008000,
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionLocaleChanged = "android.intent.action.LOCALE_CHANGED";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        Bundle extras;

        public Intent() { }

        public Intent(string action) { Action = action; }

        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }

        public Intent(Intent o)
        {
            Action = o.Action; Data = o.Data; Type = o.Type; Flags = o.Flags; Component = o.Component; Package = o.Package;
            Categories.UnionWith(o.Categories);
            if (o.extras != null)
                extras = new Bundle(o.extras);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public ComponentName Component { get; set; }
        public string Package { get; set; }
        /// <summary>
        /// Never null here, unlike Android, whose Categories is null when none were added.
        /// </summary>
        public HashSet<string> Categories { get; } = new HashSet<string>();

        public Bundle Extras => extras == null ? null : new Bundle(extras);

        Bundle E => extras ?? (extras = new Bundle());

        public Intent SetAction(string action) { Action = action; return this; }
        /// <summary>
        /// Android's SetData also clears Type and its SetType clears Data; here each leaves the
        /// other as it was.
        /// </summary>
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetPackage(string package) { Package = package; return this; }
        public Intent SetComponent(ComponentName component) { Component = component; return this; }
        public Intent SetClass(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }

        public static Intent CreateChooser(Intent target, string title)
        {
            var i = new Intent(ActionChooser);
            i.PutExtra(ExtraIntent, target);
            i.PutExtra(ExtraTitle, title);
            return i;
        }

        public Intent PutExtra(string name, string value) { E.PutString(name, value); return this; }
        public Intent PutExtra(string name, int value) { E.PutInt(name, value); return this; }
        public Intent PutExtra(string name, bool value) { E.PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, long value) { E.PutLong(name, value); return this; }
        public Intent PutExtra(string name, double value) { E.PutDouble(name, value); return this; }
        public Intent PutExtra(string name, float value) { E.PutFloat(name, value); return this; }
        public Intent PutExtra(string name, string[] value) { E.PutStringArray(name, value); return this; }
        public Intent PutExtra(string name, int[] value) { E.PutIntArray(name, value); return this; }
        public Intent PutExtra(string name, Bundle value) { E.PutBundle(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { E.PutParcelable(name, value); return this; }
        public Intent PutExtras(Bundle extras) { E.PutAll(extras); return this; }
        public Intent PutIntegerArrayListExtra(string name, IList<Java.Lang.Integer> value) { E.PutIntegerArrayList(name, value); return this; }
        public Intent PutStringArrayListExtra(string name, IList<string> value) { E.PutStringArrayList(name, value); return this; }
        public Intent PutParcelableArrayListExtra(string name, System.Collections.IEnumerable value) { E.PutParcelableArrayList(name, value); return this; }

        public bool HasExtra(string name) => extras != null && extras.ContainsKey(name);
        public string GetStringExtra(string name) => extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);
        public long GetLongExtra(string name, long defaultValue) => extras == null ? defaultValue : extras.GetLong(name, defaultValue);
        public double GetDoubleExtra(string name, double defaultValue) => extras == null ? defaultValue : extras.GetDouble(name, defaultValue);
        public float GetFloatExtra(string name, float defaultValue) => extras == null ? defaultValue : extras.GetFloat(name, defaultValue);
        public Bundle GetBundleExtra(string name) => extras?.GetBundle(name);
        public IList<Java.Lang.Integer> GetIntegerArrayListExtra(string name) => extras?.GetIntegerArrayList(name);
        public Java.Lang.Object GetParcelableExtra(string name) => extras?.GetParcelable(name);

        public int DescribeContents() => 0;

        /// <summary>
        /// Empty body: nothing is written to the parcel, while Android writes the whole intent.
        /// </summary>
        public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags) { }

        /// <summary>
        /// Shorter than Android's form: flags, package, extras and the package part of cmp are not
        /// shown.
        /// </summary>
        public override string ToString() =>
            "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Data != null ? "dat=" + Data + " " : "")
            + (Type != null ? "typ=" + Type + " " : "") + (Component != null ? "cmp=" + Component.ClassName + " " : "") + "}";
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        /// <summary>
        /// The context is not read; the package comes from the host, where Android takes the
        /// context's package name.
        /// </summary>
        public ComponentName(Context context, Type type)
        {
            PackageName = Android.App.AndroidHost.PackageName;
            ClassType = type;
        }

        public ComponentName(string package, string className)
        {
            PackageName = package;
            ClassType = Android.App.AndroidHost.FindType(className);
            classNameText = className;
        }

        readonly string classNameText;
        public Type ClassType { get; }
        public string PackageName { get; }
        public string ClassName => ClassType?.FullName ?? classNameText;
        /// <summary>
        /// Android's ShortClassName gives a leading dot and the rest when the class lies under the
        /// package; this gives the bare type name.
        /// </summary>
        public string ShortClassName => ClassType?.Name ?? classNameText;
    }
}
