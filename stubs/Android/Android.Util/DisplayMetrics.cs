// Stands in for Android.Util.DisplayMetrics: the metrics of a 720x1280 xhdpi phone.
namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 720;
        public int HeightPixels { get; set; } = 1280;
        public float Density { get; set; } = 2f;
        public float ScaledDensity { get; set; } = 2f;
        public int DensityDpi { get; set; } = 320;
        public float Xdpi { get; set; } = 320f;
        public float Ydpi { get; set; } = 320f;
    }
}
