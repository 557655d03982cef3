// Stands in for Android.Text.Format.DateFormat.Is24HourFormat: the phone's locale (this machine's culture) decides.
using System.Globalization;
using Android.Content;

namespace Android.Text.Format
{
    public class DateFormat : Java.Lang.Object
    {
        public static bool Is24HourFormat(Context context) =>
            CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("H");
    }
}
