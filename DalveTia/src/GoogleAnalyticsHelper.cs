/*
 * Sends Google Analytics hits for an activity. Each method creates a tracker for
 * Global.GaTrackingId, names the screen after the activity's LocalClassName, and sends either a
 * screen view or an event with a category, action and label.
 */
using Android.App;
using Android.Gms.Analytics;
using Android.Gms.Analytics.HitBuilders;
using GalriVel;

namespace DalveTia
{
    public static class GoogleAnalyticsHelper
    {
        public static void SendAppView(Activity activity)
        {
            // Each call builds a new tracker rather than keeping one between calls.
            var tracker = GoogleAnalytics.GetInstance(activity).NewTracker(Global.GaTrackingId);
            tracker.SetScreenName(activity.LocalClassName);
            // Records a screen view only; no event fields are set.
            tracker.Send(new ScreenViewBuilder().Build());
        }

        public static void SendUXClickEvent(Activity activity, string label)
        {
            var tracker = GoogleAnalytics.GetInstance(activity).NewTracker(Global.GaTrackingId);
            tracker.SetScreenName(activity.LocalClassName);

            // Category and action are fixed here; only the label varies per call.
            tracker.Send(new EventBuilder()
                            .SetCategory("UX")
                            .SetAction("Click")
                            .SetLabel(label)
                            .Build());
        }

        /// <summary>
        /// The e-mail address goes out as the event label under Service-Login, with the caller
        /// choosing the action.
        /// </summary>
        public static void SendUserEmail(Activity activity, string action, string email)
        {
            var tracker = GoogleAnalytics.GetInstance(activity).NewTracker(Global.GaTrackingId);
            tracker.SetScreenName(activity.LocalClassName);

            tracker.Send(new EventBuilder()
                        .SetCategory("Service-Login")
                        .SetAction(action)
                        .SetLabel(email)
                        .Build());
        }

        public static void SendUserRegisteredEmail(Activity activity, string email)
        {
            var tracker = GoogleAnalytics.GetInstance(activity).NewTracker(Global.GaTrackingId);
            tracker.SetScreenName(activity.LocalClassName);

            // Marks a successful registration, again with the e-mail address as the label.
            tracker.Send(new EventBuilder()
                        .SetCategory("Registration")
                        .SetAction("Success")
                        .SetLabel(email)
                        .Build());
        }
    }
}
