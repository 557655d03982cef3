/*
 * Final setup screen. Back does nothing, so the only way on is Next. Next marks the first
 * notification and, when online, starts a background fetch of notifications. It then loads goal
 * settings and goals into GlobalBundle and opens MainScreenActivity as a fresh task.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using System;
using DalveTia.Activities;
using Android.Content.PM;
using System.Threading;
using Android.Gms.Analytics;

namespace DalveTia
{
	[Activity (Label = "RegistrationDoneActivity", ScreenOrientation=ScreenOrientation.Portrait)]			
	public class RegistrationDoneActivity : BaseActivity
	{

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.registration_done);

			ActionBar.SetCustomView (Resource.Layout.custom_action_bar_title);
			ActionBar.SetDisplayOptions (ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
			ActionBar.SetDisplayHomeAsUpEnabled (false);

			TextView titleName = FindViewById<TextView> (Resource.Id.title_name);

			titleName.Text = "Setup complete";

			Button startButton = FindViewById<Button> (Resource.Id.next_Button);

			startButton.Click += OnNextClick;
			GoogleAnalyticsHelper.SendAppView (this);
		}

		protected override void OnStart ()
		{
			base.OnStart ();
			// Paired with the stop report in OnStop, so analytics sees when this screen is
			// visible.
			GoogleAnalytics.GetInstance (this).ReportActivityStart (this);
		}

		protected override void OnStop ()
		{
			base.OnStop ();
			GoogleAnalytics.GetInstance (this).ReportActivityStop (this);
		}

		/// <summary>
		/// Leaving it empty blocks going back into the registration steps.
		/// </summary>
		public override void OnBackPressed ()
		{
			//Don't handle nothing
		}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.profile_menu, menu);
			return true;
		}

		void OnNextClick (object sender, EventArgs e) 
		{
			UserDefaultsHelper.SetIsFirstNotification ("true");

			if (HelperMethods.IsNetworkConnectionOn (this, false)) 
			{
				// This is not awaited: the main screen opens while notifications are still being
				// fetched.
				ThreadPool.QueueUserWorkItem (o => UserDefaultsHelper.GetNotificationsFromServer ());
			}

			GlobalBundle.dbAllGoalSettings = DatabaseHelper.GetGoalSettings ();
			GlobalBundle.dbAllGoals = DatabaseHelper.GetAllGoals ();
			var setUserProfileIntent = new Intent (this, typeof(MainScreenActivity));
			// NewTask together with ClearTask clears the back stack, leaving MainScreenActivity as
			// its only entry.
			setUserProfileIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
			StartActivity (setUserProfileIntent);

			Finish ();
		}
	}
}
