// Stands in for Android.Provider.MediaStore.Images.Media.GetBitmap: decodes the image the content URI names.
using Android.Content;
using Android.Graphics;

namespace Android.Provider
{
    public sealed class MediaStore : Java.Lang.Object
    {
        public sealed class Images : Java.Lang.Object
        {
            public sealed class Media : Java.Lang.Object
            {
                public static Bitmap GetBitmap(ContentResolver cr, Android.Net.Uri url)
                {
                    using (var stream = cr.OpenInputStream(url))
                        return BitmapFactory.DecodeStream(stream);
                }
            }
        }
    }
}
