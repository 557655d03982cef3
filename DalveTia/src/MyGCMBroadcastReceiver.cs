using Android.App;
using Android.Content;

namespace DalveTia
{
    /// <summary>
    /// Receives the broadcast sent when a push notification arrives; an open notifications screen
    /// reloads its list.
    /// </summary>
    public class MyGCMBroadcastReceiver : BroadcastReceiver
    {
        public const string GCMBROADCAST_STARTED = "DalveTia.GCMBROADCAST_STARTED";

        readonly Activity activity;

        public MyGCMBroadcastReceiver(Activity activity)
        {
            this.activity = activity;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            var notificationsActivity = activity as NotificationsActivity;
            if (notificationsActivity != null)
            {
                notificationsActivity.RefreshData();
            }
        }
    }
}
