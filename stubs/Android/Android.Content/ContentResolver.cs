// Stands in for Android.Content.ContentResolver: opens file:// (or plain path) content the Phone provides.
using System.IO;

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            string s = uri.ToString();
            return File.OpenRead(s.StartsWith("file://") ? s.Substring(7) : s);
        }
    }
}
