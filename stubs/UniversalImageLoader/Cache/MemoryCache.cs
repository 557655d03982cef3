// Stands in for Universal Image Loader's memory cache (IMemoryCache, LruMemoryCache): decoded bitmaps by uri.
using System.Collections.Generic;
using Android.Graphics;

namespace Com.Nostra13.Universalimageloader.Cache.Memory
{
    public interface IMemoryCache
    {
        Bitmap Get(string key);
        void Put(string key, Bitmap value);
        void Remove(string key);
        void Clear();
    }
}

namespace Com.Nostra13.Universalimageloader.Cache.Memory.Impl
{
    // Keeps every bitmap put until removed or cleared; the size limit is not enforced (the app shows few pictures).
    public class LruMemoryCache : Com.Nostra13.Universalimageloader.Cache.Memory.IMemoryCache
    {
        readonly Dictionary<string, Bitmap> map = new Dictionary<string, Bitmap>();

        public LruMemoryCache(int maxSize)
        {
        }

        public Bitmap Get(string key)
        {
            lock (map)
                return map.TryGetValue(key, out var bitmap) ? bitmap : null;
        }

        public void Put(string key, Bitmap value)
        {
            lock (map)
                map[key] = value;
        }

        public void Remove(string key)
        {
            lock (map)
                map.Remove(key);
        }

        public void Clear()
        {
            lock (map)
                map.Clear();
        }
    }
}
