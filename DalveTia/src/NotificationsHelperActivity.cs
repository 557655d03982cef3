/*
 * Activity that closes itself as soon as it is created, showing no content.
 */
using Android.App;
using Android.OS;
using Android.Widget;

namespace DalveTia
{
	[Activity(Label = "NotificationsHelperActivity")]			
	public class NotificationsHelperActivity : Activity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			Finish ();
		}
	}
}
