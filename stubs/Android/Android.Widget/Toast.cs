// Stands in for Android.Widget.Toast: a shown toast is recorded for the Phone's screen.
using Android.App;
using Android.Content;

namespace Android.Widget
{
    /// <summary>
    /// Show passes on only the text; Duration is kept but goes nowhere.
    /// </summary>
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        string text;

        public Toast(Context context) { }

        public ToastLength Duration { get; set; }

        public static Toast MakeText(Context context, string text, ToastLength duration) =>
            new Toast(context) { text = text, Duration = duration };

        public static Toast MakeText(Context context, int resId, ToastLength duration) =>
            MakeText(context, context.Resources.GetString(resId), duration);

        public void SetText(string s) => text = s;

        public void Show() => AndroidHost.Toast(text);
    }
}
