/*
 * A base Android activity that closes itself when the device locale changes, turns session-expiry
 * events into dialogs, and replaces crashes with an error dialog. OnResume attaches the expiry and
 * unhandled-exception handlers and OnPause detaches them, so only the resumed activity reacts to
 * either. The isShowingExpiredDialog flag keeps a second expiry dialog from stacking on the first.
 * The flag is cleared by each dialog's OK button or by forceLogout.
 */
using System;
using Android.App;
using Android.OS;
using GalriVel;
using Android.Content;
using DalveTia.Common;
using System.Globalization;
using Android.Graphics;
using AndroidHUD;
using Android.Runtime;
using System.Diagnostics;
using Activity = Android.App.Activity;
using System.Threading;

namespace DalveTia.Activities
{
	[BroadcastReceiver(Enabled = true)]
	[IntentFilter(new[] { Intent.ActionBootCompleted })]
	public class LanguageChangeReceiver : BroadcastReceiver
	{
		// The activity to finish when a broadcast arrives; while it is null the broadcast is
		// ignored.
		public Activity _activity;

		// Finishes the linked activity and swallows any exception, so the receiver itself never
		// throws.
		public override void OnReceive(Context context, Intent intent)
		{
			try
			{
				if (_activity != null)
				{
					_activity.Finish();
				}
			}
			catch
			{
			}
		}
	}

	[Activity(Label = "BaseActivity")]
	public class BaseActivity : Activity
	{
		public ProgressDialog progressDialog;

		LanguageChangeReceiver languageChangeReceiver;

		/// <summary>
		/// Handles the expiry first, then deletes stored device codes only when the stored MAC
		/// address is non-null and non-empty.
		/// </summary>
		public void SessionExpiredErrorHandlerCenter(Object sender, EventArgs e)
		{
			System.Console.WriteLine("++++++++++++ ErrorHandlerCenter +++++++++++++++");
			handleTokenWasExpired();
			string macAddress = DatabaseHelper.GetDeviceMacAddress();
			if(macAddress != null && macAddress.Length > 0)
			{
				DatabaseHelper.DeleteAllDeviceCodeAddress();
			}
		}

		public bool isShowingExpiredDialog = false;

		/// <summary>
		/// Starts false and is only read in this class, so whatever sets it decides whether expiry
		/// dialogs can appear at all.
		/// </summary>
		public bool isVisible = false;

		/// <summary>
		/// Tries to log in again. On success it shows a warning whose OK clears the flag and closes
		/// progress UI. On failure it shows an error whose OK logs out, but only if a session still
		/// exists. Both dialogs are built inside RunOnUiThread, so they are created on the UI
		/// thread whichever thread raised the event.
		/// </summary>
		public void handleTokenWasExpired()
		{
			if (isShowingExpiredDialog) return;
			isShowingExpiredDialog = true;
			if (isVisible)
			{
				if (HelperMethods.tryRelogin())
				{
					Action action0 = () =>
					{
						var builder = new AlertDialog.Builder(this);
						builder.SetTitle("Warning");
						builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
						builder.SetCancelable(false);
						builder.SetMessage("Your session was expired! It is refreshed now! Please try again!");
						builder.SetPositiveButton("OK", (ss, ee) =>
						{
							isShowingExpiredDialog = false;
							AndHUD.Shared.Dismiss();
							CloseProgressBar();
						});

						// Shows the dialog only if the activity is still visible and not
						// finishing. The HUD is dismissed first so it does not cover the dialog.
						if (!IsFinishing && isVisible)
						{
							AndHUD.Shared.Dismiss();
							builder.Show();
						}
					};
					RunOnUiThread(action0);
				}
				else
				{
					Action action1 = () =>
					{
						var builder = new AlertDialog.Builder(this);
						builder.SetTitle("Error");
						builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
						builder.SetCancelable(false);
						builder.SetMessage("Your session is expired! It is failed when trying to refresh yours! Please retry to login again!");
						builder.SetPositiveButton("OK", (ss, ee) =>
						{
							isShowingExpiredDialog = false;
							if (GlobalBundle.session != null)
							{
								AndHUD.Shared.Dismiss();
								CloseProgressBar();
								forceLogout();
							}
						});
						if (!IsFinishing && isVisible)
						{
							AndHUD.Shared.Dismiss();
							builder.Show();
						}
					};
					RunOnUiThread(action1);
				}
			}
		}

		// CONTAINER METHODS
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			//register language change receiver
			IntentFilter languageFilter = new IntentFilter(Intent.ActionLocaleChanged);
			// The receiver holds this activity, so a locale change finishes it.
			languageChangeReceiver = new LanguageChangeReceiver();
			languageChangeReceiver._activity = this;
			this.RegisterReceiver(languageChangeReceiver, languageFilter);
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Drops cached culture data, so formatting picks up a locale change made while the
			// activity was paused.
			CultureInfo.CurrentCulture.ClearCachedData();

			//add handler for ExpriedToken
			ServiceHandler.Instance.ErrorHandeler += SessionExpiredErrorHandlerCenter;

			AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;
		}

		protected override void OnPause()
		{
			base.OnPause();

			// Each handler added in OnResume is removed here, so repeated resume and pause cycles
			// never attach a handler twice.
			ServiceHandler.Instance.ErrorHandeler -= SessionExpiredErrorHandlerCenter;
			AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironment_UnhandledExceptionRaiser;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			try
			{
				// Unregistering a receiver that is not registered throws; the exception is caught
				// and logged.
				if (languageChangeReceiver != null)
					this.UnregisterReceiver(languageChangeReceiver);
			}
			catch(System.Exception ex)
			{
				System.Console.WriteLine(ex.ToString());
			}
		}

        public void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            Xamarin.Insights.Report(e.Exception, Xamarin.Insights.Severity.Critical);
            System.Diagnostics.Debug.WriteLine("AndroidEnvironment.UnhandledExceptionRaiser: {0}. IsTerminating: {1}", e.Exception, e.Handled);

            // Marking the exception handled stops the runtime from terminating. The app instead
            // exits with code 0 once the user taps OK.
            e.Handled = true;
            RunOnUiThread(() =>
                {
                    var builder2 = new AlertDialog.Builder(this);
                    builder2.SetCancelable(false);
                    builder2.SetTitle("We have a problem");
                    builder2.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder2.SetMessage("Yikes! We’re sorry, things crashed!");
                    builder2.SetPositiveButton("OK", (ss, ee) =>
                    {
                        System.Environment.Exit(0);
                    });
                    AndHUD.Shared.Dismiss();
                    builder2.Show();
                });
        }

		public void CloseProgressBar()
		{
			if (progressDialog != null && progressDialog.IsShowing)
			{
				// Blocks the calling thread for 250 ms before the dismissal is posted to the UI
				// thread. Progress is reset to 0 before dismissing.
				Thread.Sleep(250);
				Action action = () =>
				{
					progressDialog.Progress = 0;
					progressDialog.Dismiss();
				};
				RunOnUiThread(action);
			}
		}

		public void forceLogout()
		{
			// Clears every global session field and the stored email and password. The date picker
			// position is reset to -1.
			GlobalBundle.session = null;
			GlobalBundle.deviceType = DBEnums.DeviceType.None;
			GlobalBundle.newUser = null;
			GlobalBundle.localUser = null;
			GlobalBundle.datePickerCurrentPosition = -1;
			UserDefaultsHelper.SetUserEmail("");
			UserDefaultsHelper.SetUserPassword("");
			UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(0);
			isShowingExpiredDialog = false;

			Intent intent = new Intent(this, typeof(MainActivity));
			// ReorderToFront brings an existing MainActivity forward instead of creating another,
			// and Finish then removes this activity.
			intent.SetFlags(ActivityFlags.ReorderToFront);
			StartActivity(intent);
			Finish();
		}
	}
}
