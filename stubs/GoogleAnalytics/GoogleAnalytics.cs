// Stands in for Google Analytics (Google Play services): trackers take screen names and hits; nothing is recorded or sent.
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Android.Gms.Analytics
{
    public class GoogleAnalytics : Java.Lang.Object
    {
        static readonly GoogleAnalytics instance = new GoogleAnalytics();

        public static GoogleAnalytics GetInstance(Context context) => instance;

        public void ReportActivityStart(Activity activity)
        {
        }

        public void ReportActivityStop(Activity activity)
        {
        }

        public Tracker NewTracker(string trackingId) => new Tracker();
    }

    public class Tracker : Java.Lang.Object
    {
        public void SetScreenName(string screenName)
        {
        }

        public void Send(IDictionary<string, string> hit)
        {
        }
    }
}
