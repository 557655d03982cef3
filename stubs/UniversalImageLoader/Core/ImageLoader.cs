// Stands in for Universal Image Loader's ImageLoader: loads an image (memory cache, disk cache, then download),
// decodes it and shows it in the ImageView on the UI thread; a failure leaves the view as it is.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using Com.Nostra13.Universalimageloader.Cache.Disc;
using Com.Nostra13.Universalimageloader.Cache.Memory;

namespace Com.Nostra13.Universalimageloader.Core
{
    public class ImageLoader
    {
        public static ImageLoader Instance { get; } = new ImageLoader();

        ImageLoaderConfiguration configuration;

        // The uri each view last asked for, so a late answer for an older request is not shown.
        readonly ConditionalWeakTable<ImageView, string> requested = new ConditionalWeakTable<ImageView, string>();

        public IMemoryCache MemoryCache => Config.MemoryCache;

        public IDiskCache DiskCache => Config.DiskCache;

        ImageLoaderConfiguration Config =>
            configuration ?? throw new InvalidOperationException("ImageLoader must be init with configuration before using");

        public void Init(ImageLoaderConfiguration configuration)
        {
            // A null configuration is just not kept here, so later calls still throw; the
            // library's init throws on null at once. A second init is ignored, as in the library.
            if (this.configuration == null)
                this.configuration = configuration;
        }

        public void ClearMemoryCache() => MemoryCache.Clear();

        public void ClearDiskCache() => DiskCache.Clear();

        public void DisplayImage(string uri, ImageView imageView)
        {
            var config = Config;
            var options = config.DefaultDisplayImageOptions;
            requested.AddOrUpdate(imageView, uri);
            if (string.IsNullOrEmpty(uri))
                return;
            // The memory cache is keyed by the bare uri here, where the library's key also carries
            // the target size.
            var cached = options.CacheInMemory ? config.MemoryCache.Get(uri) : null;
            if (cached != null)
            {
                options.Displayer.Display(cached, imageView);
                return;
            }
            Task.Run(() =>
            {
                try
                {
                    byte[] bytes = options.CacheOnDisc ? config.DiskCache.Get(uri) : null;
                    if (bytes == null)
                    {
                        using (var stream = config.ImageDownloader.GetStream(uri, null))
                        using (var buffer = new MemoryStream())
                        {
                            stream.CopyTo(buffer);
                            bytes = buffer.ToArray();
                        }
                        if (options.CacheOnDisc)
                            config.DiskCache.Save(uri, bytes);
                    }
                    var bitmap = config.ImageDecoder.Decode(bytes);
                    if (bitmap == null)
                        return;
                    if (options.CacheInMemory)
                        config.MemoryCache.Put(uri, bitmap);
                    AndroidHost.Post(() =>
                    {
                        if (requested.TryGetValue(imageView, out var current) && current == uri)
                            options.Displayer.Display(bitmap, imageView);
                    });
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("ImageLoader: " + uri + ": " + e.Message);
                }
            });
        }
    }
}
