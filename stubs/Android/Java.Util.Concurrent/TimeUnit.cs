// Stands in for Java.Util.Concurrent.TimeUnit: converts durations between units, truncating toward zero.
namespace Java.Util.Concurrent
{
    public sealed class TimeUnit : Java.Lang.Object
    {
        readonly long millis;

        TimeUnit(long millis)
        {
            this.millis = millis;
        }

        public static TimeUnit Milliseconds { get; } = new TimeUnit(1);

        public static TimeUnit Days { get; } = new TimeUnit(86400000);

        public long Convert(long sourceDuration, TimeUnit sourceUnit) => sourceDuration * sourceUnit.millis / millis;
    }
}
