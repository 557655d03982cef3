/*
 * Collects a new user's age, weight and height through three seek bars, writing each change into
 * GlobalBundle.newUser, then opens CreateProfileDataActivity with the "address" extra it was
 * started with. OnCreate sets defaults in InitializeComponents, attaches the change handlers, and
 * only then calls SetWeightScaleValue, so moving the weight bar to the local user's stored weight
 * goes through the weight handler and updates newUser. Saving from the menu checks that no bar is
 * at 0 before moving on.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Analytics;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidHUD;
using DalveTia.Activities;
using DalveTia.Helpers;
using System;
using System.Globalization;
using System.Threading.Tasks;


namespace DalveTia
{
	[Activity (Label = "SaveUserActivity", ScreenOrientation = ScreenOrientation.Portrait)]			
	public class SaveUserActivity : BaseActivity
	{
		/// <summary>
		/// Each bar runs from 0 to its max and moves one step per key press; height steps are
		/// inches, shown as feet and inches.
		/// </summary>
		const int KEY_PROGESS_INCREMENT = 1;
		const int AGE_SEEK_BAR_MAX = 120;
		const int AGE_SEEK_BAR_PROGRESS = 0;

		const int WEIGHT_SEEK_BAR_MAX = 550;
		const int WEIGHT_SEEK_BAR_PROGRESS = 0;	
		const int HEIGHT_SEEK_BAR_MAX = 120;
		const int HEIGHT_SEEK_BAR_PROGRESS = 0;
		const int HEIGHT_SEEK_BAR_KEY_PROGRESS_INCREMENT = 1;

		//MAIN OBJECTS
		SeekBar ageSeekBar;
		SeekBar weightSeekBar;
		SeekBar heightSeekBar;
		TextView ageTextView;
		TextView weightTextView;
		TextView heightTextView;

		/// <summary>
		/// Passed through unchanged from the starting intent to CreateProfileDataActivity.
		/// </summary>
		string address;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			address = Intent.GetStringExtra ("address");			

			SetContentView (Resource.Layout.SaveUserActivityLayout);

			this.ActionBar.SetCustomView (Resource.Layout.CustomActionBarProfile);
			this.ActionBar.SetDisplayOptions (ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
			this.ActionBar.SetDisplayHomeAsUpEnabled (true);   

			FindViewById<TextView> (Resource.Id.action_bar_title).Text = "Your stats";

			InitializeEvents ();

			SetWeightScaleValue();			

			GoogleAnalyticsHelper.SendAppView (this);
		}

		private void SetWeightScaleValue()
		{
			if (GlobalBundle.localUser != null && GlobalBundle.localUser.WeightImperial != null)
			{
				// The stored weight is rounded to the nearest whole value, so 150.6 sets the bar
				// to 151.
				weightSeekBar.Progress = (int)Math.Round(GlobalBundle.localUser.WeightImperial.Value);
			}
		}

		protected override void OnStart()
		{
			base.OnStart();
			GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
		}

		protected override void OnResume()
		{			
			base.OnResume();
			//Clear the current language cache on start of activity to prevent bugs with languages which is not listed in the documentation (sr-SP for example)
			CultureInfo.CurrentCulture.ClearCachedData();
		}

		protected override void OnStop()
		{
			base.OnStop();
			GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
		}

		void InitializeComponents()
		{
			//------------FIND BY ID------------
			ageSeekBar = FindViewById<SeekBar> (Resource.Id.ageSeekBar);
			weightSeekBar = FindViewById<SeekBar> (Resource.Id.weightSeekBar);
			heightSeekBar = FindViewById<SeekBar> (Resource.Id.heightSeekBar);
			ageTextView = FindViewById<TextView> (Resource.Id.ageTextView);
			heightTextView = FindViewById<TextView> (Resource.Id.heightTextView);
			weightTextView = FindViewById<TextView> (Resource.Id.weightTextView);
			//------------FIND BY ID------------


			//------------SET VALUES------------
			ageSeekBar.KeyProgressIncrement = KEY_PROGESS_INCREMENT;
			ageSeekBar.Max = AGE_SEEK_BAR_MAX;
			ageSeekBar.Progress = AGE_SEEK_BAR_PROGRESS;

			weightSeekBar.KeyProgressIncrement = KEY_PROGESS_INCREMENT;
			weightSeekBar.Max = WEIGHT_SEEK_BAR_MAX;
			weightSeekBar.Progress = WEIGHT_SEEK_BAR_PROGRESS;

			heightSeekBar.Max = HEIGHT_SEEK_BAR_MAX;
			heightSeekBar.Progress = HEIGHT_SEEK_BAR_PROGRESS;
			heightSeekBar.KeyProgressIncrement = HEIGHT_SEEK_BAR_KEY_PROGRESS_INCREMENT;		
			//------------SET VALUES------------

			if (GlobalBundle.newUser == null)
				GlobalBundle.newUser = new GalriVel.User ();

			// These defaults stay in newUser while the bars still show 0; the handlers are not
			// attached yet, so setting Progress above did not overwrite them, and a later bar
			// change replaces the matching value.
			GlobalBundle.newUser.DateOfBirth = new DateTime (DateTime.Now.Year - 12, 1, 1).ToString ("MM/dd/yyyy");
			GlobalBundle.newUser.RegistrationDate = DateTime.Now.ToString ("MM/dd/yyyy");		
			GlobalBundle.newUser.WeightImperial = 100;
			GlobalBundle.newUser.HeightImperial = 66;

			int ageProgress = ageSeekBar.Progress;
			ageTextView.Text = ageProgress.ToString ();
			weightTextView.Text = weightSeekBar.Progress.ToString ();
			int heightProgress = heightSeekBar.Progress;
			// With progress at 0 this shows 0'0".
			var ff = Math.Round (heightProgress / 12m, decimals : 0) + "'" + (heightProgress % 12).ToString () + "\"";
			heightTextView.Text = ff;
		}

		void InitializeEvents ()
		{
			InitializeComponents ();

			ageSeekBar.ProgressChanged += AgeSeekBarProgressChangedEvent;
			weightSeekBar.ProgressChanged += WeightSeekBarProgressChangedEvent;
			heightSeekBar.ProgressChanged += HeightSeekBarProgressChangedEvent;
		}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.HomeScreenMenu, menu);
			return true;
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			// Any other item, including the up button, closes the activity.
			if (item.ItemId == Resource.Id.action_save_user)
				SaveUserButtonOnClickEvent ();
			else 
			{
				Finish ();		
			}
			return true;
		}		

		/// <summary>
		/// Save user button on click event.
		/// </summary>
		void SaveUserButtonOnClickEvent ()
		{
			// Checks run age, weight, height; only the first bar found at 0 gets a warning and
			// nothing is saved.
			if (ageSeekBar.Progress <= 0)
			{
				var alert = new Android.App.AlertDialog.Builder(this);
				alert.SetTitle ("Warning");
				alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
				alert.SetMessage ("Please choose age!");
				alert.SetPositiveButton("OK", (ss,ee) =>{});
				alert.Show();
			}
			else
				if (weightSeekBar.Progress <= 0)
			{
				var alert = new Android.App.AlertDialog.Builder(this);
				alert.SetTitle ("Warning");
				alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
				alert.SetMessage ("Please choose weight!");
				alert.SetPositiveButton("OK", (ss,ee) =>{});
				alert.Show();
			}
			else 	
				if (heightSeekBar.Progress <= 0)
			{
				var alert = new Android.App.AlertDialog.Builder(this);
				alert.SetTitle ("Warning");
				alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
				alert.SetMessage ("Please choose height!");
				alert.SetPositiveButton("OK", (ss,ee) =>{});
				alert.Show();
			}
			else
			{
				AndHUD.Shared.Show (this, "Loading...", -1, MaskType.Clear);

				// The HUD dismissal and StartActivity run inside the task; only the error path
				// goes back to the UI thread.
				Task.Factory.StartNew(() => {
					try 
					{		
						AndHUD.Shared.Dismiss();	
						Intent intent = new Intent (this, typeof(CreateProfileDataActivity));
						intent.PutExtra ("address", address);

						StartActivity (intent);
					}
					catch (System.Exception ex)
					{
						RunOnUiThread(() =>
							{
								AndHUD.Shared.Dismiss();

								var alert = new Android.App.AlertDialog.Builder(this);
								alert.SetTitle (Resource.String.Error);
								alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
								alert.SetMessage (ex.Message);		
								alert.SetPositiveButton("OK", (ss,ee) =>{});

								AndHUD.Shared.Dismiss();
								alert.Show();
							});
					}
				});
			}
		}

		void AgeSeekBarProgressChangedEvent (object sender, SeekBar.ProgressChangedEventArgs e)
		{
			// SAVE CHANGES TO CURRENT USER
			int value = e.SeekBar.Progress;
			ageTextView.Text = value.ToString ();				
			// A value of 30 gives 1 January of the year thirty years back, written month/day/year
			// with the invariant culture.
			GlobalBundle.newUser.DateOfBirth = new DateTime (DateTime.Now.Year - value, 1, 1).ToString ("MM/dd/yyyy", CultureInfo.InvariantCulture);		
		}

		void WeightSeekBarProgressChangedEvent (object sender, SeekBar.ProgressChangedEventArgs e)
		{
			// SAVE CHANGES TO CURRENT USER
			int value = e.SeekBar.Progress;
			weightTextView.Text = value.ToString ();				

			GlobalBundle.newUser.WeightImperial = value;

			// Any weight that differs from the stored rounded weight turns off automatic weight.
			// Here localUser is checked for null the same way SetWeightScaleValue does.
			if (GlobalBundle.localUser != null && GlobalBundle.localUser.WeightImperial.HasValue && value != (int)Math.Round(GlobalBundle.localUser.WeightImperial.Value))
			{
				GlobalBundle.IsGetWeightAuto = false;
			}
		}

		void HeightSeekBarProgressChangedEvent (object sender, SeekBar.ProgressChangedEventArgs e)
		{
			// SAVE CHANGES TO CURRENT USER
			int value = e.SeekBar.Progress;
			// Feet are truncated, so 70 shows 5'10".
			var ff = (int)(value / 12m) + "'" + (value % 12m).ToString () + "\"";
			heightTextView.Text = ff;

			// SAVE CHANGES TO CURRENT USER
			GlobalBundle.newUser.HeightImperial = value;		
		}
	}
}
