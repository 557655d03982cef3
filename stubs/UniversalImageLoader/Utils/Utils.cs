// Stands in for Universal Image Loader's utils: the cache folder and removing one uri from the caches.
using System.IO;
using Android.App;
using Android.Content;
using Com.Nostra13.Universalimageloader.Cache.Disc;
using Com.Nostra13.Universalimageloader.Cache.Memory;

namespace Com.Nostra13.Universalimageloader.Utils
{
    public static class StorageUtils
    {
        // The app's cache folder inside the data folder.
        public static Java.IO.File GetCacheDirectory(Context context)
        {
            string dir = Path.Combine(AndroidHost.DataDir, "cache", "uil-images");
            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }
    }

    public static class MemoryCacheUtils
    {
        public static void RemoveFromCache(string imageUri, IMemoryCache memoryCache) => memoryCache.Remove(imageUri);
    }

    public static class DiskCacheUtils
    {
        public static bool RemoveFromCache(string imageUri, IDiskCache diskCache) => diskCache.Remove(imageUri);
    }
}
