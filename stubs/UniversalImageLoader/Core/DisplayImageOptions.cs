// Stands in for Universal Image Loader's DisplayImageOptions and its Builder: caching choices and the displayer.
using Com.Nostra13.Universalimageloader.Core.Display;

namespace Com.Nostra13.Universalimageloader.Core
{
    public class DisplayImageOptions
    {
        public bool CacheInMemory { get; private set; }
        public bool CacheOnDisc { get; private set; }
        public IBitmapDisplayer Displayer { get; private set; } = new SimpleBitmapDisplayer();

        public class Builder
        {
            readonly DisplayImageOptions options = new DisplayImageOptions();

            // The view keeps its picture until the new one is loaded (a failed load leaves it as it is).
            public Builder ResetViewBeforeLoading(bool reset) => this;

            public Builder Displayer(IBitmapDisplayer displayer)
            {
                options.Displayer = displayer;
                return this;
            }

            public Builder CacheInMemory(bool cache)
            {
                options.CacheInMemory = cache;
                return this;
            }

            public Builder CacheOnDisc(bool cache)
            {
                options.CacheOnDisc = cache;
                return this;
            }

            public DisplayImageOptions Build() => options;
        }
    }
}
