// Stands in for Android.OS.Build: the phone's model and Android version (KitKat 4.4).
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        JellyBeanMr2 = 18,
        Kitkat = 19,
        Lollipop = 21
    }

    public static class Build
    {
        public static string Manufacturer => "Phone";
        public static string Model => "Phone";
        public static string Device => "phone";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Kitkat;
            public static string Release => "4.4";
            public static int Sdk => 19;
        }
    }
}
