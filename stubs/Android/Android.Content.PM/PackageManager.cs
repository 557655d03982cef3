// Stands in for Android.Content.PM.PackageManager and PackageInfo: the app's own package, read from
// Properties/AndroidManifest.xml embedded in the app assembly; no system features beyond Bluetooth LE.
using System;
using System.Xml.Linq;
using Android.App;

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        Sensor = 4
    }

    [Flags]
    public enum ConfigChanges
    {
        Locale = 4,
        Keyboard = 16,
        KeyboardHidden = 32,
        Orientation = 128,
        ScreenSize = 1024
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    [Flags]
    public enum PackageInfoFlags
    {
        None = 0
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureBluetoothLe = "android.hardware.bluetooth_le";
        public const string FeatureSensorStepCounter = "android.hardware.sensor.stepcounter";
        public const string FeatureSensorStepDetector = "android.hardware.sensor.stepdetector";

        internal static readonly PackageManager Instance = new PackageManager();

        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        public virtual bool HasSystemFeature(string name) => name == FeatureBluetoothLe;

        /// <summary>
        /// Only the app's own package is known here: any other name throws NameNotFoundException,
        /// whereas Android returns the info of any installed package. The flags argument is
        /// ignored.
        /// </summary>
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var manifest = AndroidHost.LoadEmbeddedXml("Properties/AndroidManifest.xml")?.Root;
            if (manifest == null || (string)manifest.Attribute("package") != packageName)
                throw new NameNotFoundException(packageName);
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = (string)manifest.Attribute(android + "versionName"),
                VersionCode = int.TryParse((string)manifest.Attribute(android + "versionCode"), out var c) ? c : 0
            };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}
