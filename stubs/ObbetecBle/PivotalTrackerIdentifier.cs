// Stands in for the Java BLE library's com.obbetec.android.ble.PivotalTrackerIdentifier: finds a band and reports its identifier.
using Android.App;

namespace Com.Obbetec.Android.Ble
{
    public class PivotalTrackerIdentifier : Java.Lang.Object
    {
        readonly Activity activity;
        readonly IPivotalTrackerIdentifierCallback callback;

        public PivotalTrackerIdentifier(Activity activity, IPivotalTrackerIdentifierCallback callback, Java.Lang.Object options)
        {
            this.activity = activity;
            this.callback = callback;
        }

        public bool Initialize() { return true; }
        public void SetAutoDisconnect(bool autoDisconnect) { }
        public void StartScanning() { }
        public void StopScanning() { }
        public void Disconnect() { }
        public void Close() { }
    }
}
