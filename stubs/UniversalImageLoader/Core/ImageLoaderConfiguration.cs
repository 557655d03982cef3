// Stands in for Universal Image Loader's ImageLoaderConfiguration and its Builder: keeps the caches, downloader,
// decoder and default options the app gives; thread and size settings are taken and not used.
using Android.Content;
using Com.Nostra13.Universalimageloader.Cache.Disc;
using Com.Nostra13.Universalimageloader.Cache.Disc.Naming;
using Com.Nostra13.Universalimageloader.Cache.Memory;
using Com.Nostra13.Universalimageloader.Core.Assist;
using Com.Nostra13.Universalimageloader.Core.Decode;
using Com.Nostra13.Universalimageloader.Core.Download;

namespace Com.Nostra13.Universalimageloader.Core
{
    /// <summary>
    /// Build hands back the same configuration object on every call, so builder calls made after
    /// Build still change it. A cache, downloader, decoder or default options that was never given
    /// stays null, unlike Universal Image Loader, whose Build fills each of them with a default.
    /// </summary>
    public class ImageLoaderConfiguration
    {
        public IMemoryCache MemoryCache { get; private set; }
        public IDiskCache DiskCache { get; private set; }
        public IImageDownloader ImageDownloader { get; private set; }
        public IImageDecoder ImageDecoder { get; private set; }
        public DisplayImageOptions DefaultDisplayImageOptions { get; private set; }

        public class Builder
        {
            readonly ImageLoaderConfiguration config = new ImageLoaderConfiguration();

            public Builder(Context context)
            {
            }

            public Builder MemoryCacheExtraOptions(int maxImageWidth, int maxImageHeight) => this;

            public Builder DiskCacheExtraOptions(int maxImageWidth, int maxImageHeight, object processor) => this;

            public Builder ThreadPoolSize(int size) => this;

            public Builder ThreadPriority(int priority) => this;

            public Builder TasksProcessingOrder(QueueProcessingType type) => this;

            public Builder DenyCacheImageMultipleSizesInMemory() => this;

            public Builder MemoryCacheSize(int bytes) => this;

            public Builder MemoryCacheSizePercentage(int percent) => this;

            public Builder DiskCacheSize(int bytes) => this;

            public Builder DiskCacheFileCount(int count) => this;

            public Builder WriteDebugLogs() => this;

            public Builder MemoryCache(IMemoryCache memoryCache)
            {
                config.MemoryCache = memoryCache;
                return this;
            }

            public Builder DiskCache(IDiskCache diskCache)
            {
                config.DiskCache = diskCache;
                return this;
            }

            // Names the files of a disk cache the builder would make itself; the app gives its own disk cache.
            public Builder DiskCacheFileNameGenerator(IFileNameGenerator generator) => this;

            public Builder ImageDownloader(IImageDownloader downloader)
            {
                config.ImageDownloader = downloader;
                return this;
            }

            public Builder ImageDecoder(IImageDecoder decoder)
            {
                config.ImageDecoder = decoder;
                return this;
            }

            public Builder DefaultDisplayImageOptions(DisplayImageOptions options)
            {
                config.DefaultDisplayImageOptions = options;
                return this;
            }

            public ImageLoaderConfiguration Build() => config;
        }
    }
}
