/*
 * Serves as the launcher screen: it pins the server certificate, starts and binds the
 * communication service, wires the login and register buttons, sets up the image loader, requests
 * push registration and reschedules the daily reminder alarms. On each start it tries to resume a
 * saved user. If the local database user matches the stored email and password, it either goes
 * straight to MainScreenActivity when a valid local login exists, or logs in against the server on
 * a background task. A successful server login asks the bound service to log in too; if the
 * binding has not connected yet, a flag defers that call to OnServiceConnected. Notification
 * extras from the launching intent are copied into static fields on every create and start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using GalriVel;
using AndroidHUD;
using Android.Gms.Common;
using Android.Gms.Analytics;
using System.IO;
using Pivotal.Core.Droid.Constants;
using UnivImageLoaderIoNostraNet = Com.Nostra13.Universalimageloader.Core;
using UnivImageLoaderIoNostraNetDownload = Com.Nostra13.Universalimageloader.Core.Download;
using UnivImageLoaderIoNostraNetCacheDiscNaming = Com.Nostra13.Universalimageloader.Cache.Disc.Naming;
using UnivImageLoaderIoNostraNetCoreAssist = Com.Nostra13.Universalimageloader.Core.Assist;
using UnivImageLoaderIoNostraNetUtils = Com.Nostra13.Universalimageloader.Utils;
using UnivImageLoaderIoNostraNetCoreDecode = Com.Nostra13.Universalimageloader.Core.Decode;
using UnivImageLoaderIoNostraNetCacheMemory = Com.Nostra13.Universalimageloader.Cache.Memory;
using UnivImageLoaderIoNostraNetCacheMemoryImpl = Com.Nostra13.Universalimageloader.Cache.Memory.Impl;
using UnivImageLoaderIoNostraNetCacheDisc = Com.Nostra13.Universalimageloader.Cache.Disc;
using UnivImageLoaderIoNostraNetCacheDiscImpl = Com.Nostra13.Universalimageloader.Cache.Disc.Impl;
using Android.Support.V4.App;
using Java.Util;
using CalreLin.DalveTia;
using Android.Content.PM;
using Mindscape.Raygun4Net;
using Pivotal.Mobile.SharedCommunication;
using Android.Net;
using Org.Json;
using Android.Locations;
using Mindscape.Raygun4Net.Xamarin.Droid;
using System.Net;
using System.Security.Cryptography;

namespace DalveTia
{
	/// <summary>
	/// MainLauncher makes this the app's entry activity, and the screen is locked to portrait.
	/// </summary>
	[Activity(Label = "ObbeTec", 
		MainLauncher = true, 
		Icon = "@drawable/icon",
		ScreenOrientation = ScreenOrientation.Portrait,
		Theme = "@style/NoActionBar")]
	public class MainActivity : Activity
	{
		Button loginButton;
		Button registerButton;

		/// <summary>
		/// The connection is created once in InitServiceConnection and reused for UnbindService;
		/// the binder stays null until OnServiceConnected supplies it.
		/// </summary>
		CommunicationServiceConnection commSvcConn = null;
		CommunicationServiceBinder commSvcBinder = null;

		/// <summary>
		/// These statics are refilled from the launching intent's extras in both OnCreate and
		/// OnStart; a missing extra gives false, -1 or 0, and the two strings become null.
		/// </summary>
		public static bool NotificationActivityIsOpen = false;
		public static bool NeedShowNotificationActivity = false;
		public static string NotificationMessage = string.Empty;
		public static string NotificationTitle = string.Empty;
		public static long NotificationId = -1;
		public static int MessageType = 0;

		/// <summary>
		/// Passed as the "sender" extra of the push registration intent in GetDeviceToken.
		/// </summary>
		const string SENDERS = "YOUR_GCM_SENDER_ID";

		/// <summary>
		/// Set true only when OnServiceConnected receives the expected binder type, and back to
		/// false on unbind or disconnect, so UnbindService is only called while a binding exists.
		/// </summary>
		public bool IsBound { get; set; }
		/// <summary>
		/// Written on the login worker task and read in the service connection callback on the UI
		/// thread, hence volatile.
		/// </summary>
		volatile bool pendingServiceLogin = false;
		/// <summary>
		/// Static because the validation callback is static and is installed process-wide on
		/// ServicePointManager, so it can only reach a static field.
		/// </summary>
		static X509Certificate2 x509CertificateClient;
		/// <summary>
		/// A new receiver instance is created and registered on every OnResume.
		/// </summary>
		private MyGCMBroadcastReceiver receiver;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			NeedShowNotificationActivity = Intent.GetBooleanExtra("NeedOpenNotificationActivity", false);
			NotificationId = Intent.GetLongExtra("notificationId", -1);
			NotificationMessage = Intent.GetStringExtra("body");
			NotificationTitle = Intent.GetStringExtra("title");
			MessageType = Intent.GetIntExtra("messageType", 0);

			Xamarin.Insights.Initialize("YOUR_INSIGHTS_API_KEY", Android.App.Application.Context.ApplicationContext);

			//Hook event for erverCertificateValidation (it needs be before initService)
			ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;
			// This empty certificate is replaced on the next line by the one read from the app's
			// assets.
			x509CertificateClient = new X509Certificate2();
			x509CertificateClient = ReadCertFile();

			// Cleared here so that OnStart, which finishes the activity when the flag is set, does
			// not close a freshly created screen.
			HelperMethods.isExit = false;

			Resource.UpdateIdValues();

			// Set our view from the "main" layout resource
			SetContentView(Resource.Layout.Main);

			//Init Service
			InitServiceConnection();

			//Init Events
			InitComponents();

			//Init GoogleAnalytics
			GoogleAnalyticsHelper.SendAppView(this);

			// Resets the shared date selection to today and marks the date picker as having no
			// chosen position (-1).
			MeasurementsHelper.selectingDate = DateTime.Now;
			GlobalBundle.datePickerCurrentPosition = -1;

			// Alarms are only rescheduled when MainScreenActivity has already set up its alarm
			// manager and pending intent. The stored option becomes 102 when both flags are
			// "true", 100 for hydration only and 101 for weight only; when both are "false"
			// nothing is set. In each case, a first-notification flag of "false" starts the repeat
			// at the next-day trigger time and any other value starts it at the normal trigger
			// time, and the alarm then repeats once a day on the wall clock (RTC, which does not
			// wake the device).
			if (MainScreenActivity.alarmManager != null)
			{
				if (UserDefaultsHelper.GetIsDailyHydrationNotification() == "true" && UserDefaultsHelper.GetIsDailyWeightNotification() == "true")
				{
					UserDefaultsHelper.SetNotificationOption(102.ToString());
					if (UserDefaultsHelper.GetIsFirstNotification() == "false")
					{
						MainScreenActivity.alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNextDayNotification().TimeInMillis, AlarmManager.IntervalDay, MainScreenActivity.pendingIntent);
					}
					else
					{
						MainScreenActivity.alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNotification().TimeInMillis, AlarmManager.IntervalDay, MainScreenActivity.pendingIntent);
					}
				}
				else if (UserDefaultsHelper.GetIsDailyHydrationNotification() == "true" && UserDefaultsHelper.GetIsDailyWeightNotification() == "false")
				{
					UserDefaultsHelper.SetNotificationOption(100.ToString());
					if (UserDefaultsHelper.GetIsFirstNotification() == "false")
					{
						MainScreenActivity.alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNextDayNotification().TimeInMillis, AlarmManager.IntervalDay, MainScreenActivity.pendingIntent);
					}
					else
					{
						MainScreenActivity.alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNotification().TimeInMillis, AlarmManager.IntervalDay, MainScreenActivity.pendingIntent);
					}
				}
				else if (UserDefaultsHelper.GetIsDailyHydrationNotification() == "false" && UserDefaultsHelper.GetIsDailyWeightNotification() == "true")
				{
					UserDefaultsHelper.SetNotificationOption(101.ToString());
					if (UserDefaultsHelper.GetIsFirstNotification() == "false")
					{
						MainScreenActivity.alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNextDayNotification().TimeInMillis, AlarmManager.IntervalDay, MainScreenActivity.pendingIntent);
					}
					else
					{
						MainScreenActivity.alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNotification().TimeInMillis, AlarmManager.IntervalDay, MainScreenActivity.pendingIntent);
					}
				}
			}
		}

		/// <summary>
		/// Loads the bundled certificate used by CertificateValidationCallBack for comparison. The
		/// asset stream is disposed by the using block once the bytes are copied out.
		/// </summary>
		private X509Certificate2 ReadCertFile()
		{
			using (Stream input = Assets.Open("pivotalservice.cer"))
			{
				byte[] cert = ReadFully(input);

				//1. Create X509CERT from file
				var certificate = new X509Certificate2(cert);

				return certificate;
			}
		}

		/// <summary>
		/// Copies a stream to a byte array in 16 KB chunks until Read returns 0. For example, a
		/// 40000-byte stream is read as 16384, 16384 and 7232 bytes.
		/// </summary>
		public static byte[] ReadFully(Stream input)
		{
			byte[] buffer = new byte[16384];

			using (MemoryStream ms = new MemoryStream())
			{
				int read;
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					ms.Write(buffer, 0, read);
				}

				return ms.ToArray();
			}
		}

		/// <summary>
		/// Accepts any certificate that passes normal validation. Otherwise it accepts the server
		/// certificate only if it equals the asset certificate and has the same thumbprint, and
		/// returns false for everything else.
		/// </summary>
		private static bool CertificateValidationCallBack(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			if (sslPolicyErrors == SslPolicyErrors.None)
			{
				return true;
			}

			// Wrapped as X509Certificate2 so its Thumbprint can be compared with the asset
			// certificate's.
			var certificateFromServer = new X509Certificate2(certificate);

			//2. Compare server's cert with Local cert
			if (x509CertificateClient.Equals(certificateFromServer) && x509CertificateClient.Thumbprint == certificateFromServer.Thumbprint)
			{
				//3. If both match then return true
				return true;
			}

			return false;
		}

		protected override void OnStart()
		{
			base.OnStart();

			// Reread here as well as in OnCreate because OnStart also runs when the activity
			// returns to the foreground without being recreated.
			NeedShowNotificationActivity = Intent.GetBooleanExtra("NeedOpenNotificationActivity", false);
			NotificationId = Intent.GetLongExtra("notificationId", -1);
			NotificationMessage = Intent.GetStringExtra("body");
			NotificationTitle = Intent.GetStringExtra("title");
			MessageType = Intent.GetIntExtra("messageType", 0);

			// Another screen can set this flag to make the launcher close itself when it is shown
			// again, so the auto-login below is skipped.
			if (HelperMethods.isExit)
			{
				Finish();
				return;
			}

			LoginIfExistingUser();

			//Init GoogleAnalytics
			GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
		}

        protected override void OnResume()
        {
            base.OnResume();
            // Paired with the unregister in OnPause, so the push broadcast receiver only listens
            // while this screen is in the foreground.
            RegisterBroadcastReceiver();
        }

        protected override void OnPause()
        {
            base.OnPause();

            try
            {
                // Any exception from unregistering is swallowed, for example when registration
                // never happened.
                UnregisterReceiver(receiver);
            }
            catch { }
        }

        private void RegisterBroadcastReceiver()
        {
            // Only broadcasts with this action and the default category reach the receiver.
            var intentFilter = new IntentFilter(MyGCMBroadcastReceiver.GCMBROADCAST_STARTED);

            intentFilter.AddCategory(Intent.CategoryDefault);

            receiver = new MyGCMBroadcastReceiver(this);

            RegisterReceiver(receiver, intentFilter);
        }

		protected override void OnStop()
		{
			base.OnStop();

			//Unregister communitacion with service
			if (IsBound)
			{
				// Only the binding is released here. The service was also started with
				// StartService, so it can keep running after the unbind.
				UnbindService(commSvcConn);
				IsBound = false;
			}

			GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			//Unregister communitacion with service
			if (IsBound)
			{
                try
                {
                    UnbindService(commSvcConn);
                    IsBound = false;
                }
                catch { }
			}

            // The receiver was normally unregistered already in OnPause, and Android throws when
            // unregistering a receiver that is not registered; the empty catch absorbs that.
            try
            {
                if (receiver != null)
                {
                    UnregisterReceiver(receiver);
                }
            }
            catch { }
		}

		public override void OnBackPressed()
		{
			// Finishes the activity directly instead of using the default back handling.
			Finish();
		}

		void InitComponents()
		{
			InitializeEvents();    //initialize all controls

			InitImageLoader();

			// Runs after the buttons and image loader are set up, so a connectivity alert raised
			// here does not stop the rest of initialisation.
			GetDeviceToken();
		}

		void InitializeEvents()
		{
			loginButton = FindViewById<Button>(Resource.Id.btnLogin);
			loginButton.Click += LoginButtonOnClickEvent;

			registerButton = FindViewById<Button>(Resource.Id.btnNotAMember);
			registerButton.Click += RegisterButtonOnClickEvent;
		}

		void InitServiceConnection()
		{
			// The service is both started and bound. AutoCreate creates it if needed, and the
			// connection callback delivers the binder later, asynchronously.
			Intent commSvcIntent = new Intent(this, typeof(CommunicationService));
			commSvcConn = new CommunicationServiceConnection(this);
			StartService(commSvcIntent);
			BindService(commSvcIntent, commSvcConn, Bind.AutoCreate);
		}
 
         /// <summary>
         /// Does nothing when no user is stored locally or the stored credentials do not match that
         /// user. Otherwise it disables both buttons and either opens the main screen from local
         /// data or logs in against the server.
         /// </summary>
         void LoginIfExistingUser()
 		{
 			DBUser dbUser = DatabaseHelper.GetCurrentUser();
 			if (dbUser == null)
 				return;
 
 			//check if network connection off
 			if (!HelperMethods.IsNetworkConnectionOn(this, isShowAlert: false))
 			{
 				// Shown only when the activity is not finishing, since showing a dialog for a
 				// finishing activity can fail.
 				RunOnUiThread(() =>
 				{
 					AlertDialog.Builder alert = new AlertDialog.Builder(this);
 					alert.SetTitle("No Internet connection");
 					alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
 					alert.SetMessage("Please check your connection and try again");
 					alert.SetPositiveButton("OK", (ss, ee) => { });
 
 					if (!IsFinishing)
 						alert.Show();
 				});
 
 				return;
 			}
 
 			var userEmail = UserDefaultsHelper.GetUserEmail();
 			var userPassword = UserDefaultsHelper.GetUserPassword();
 
 			// The password travels in the OtherTruth field. The device token is attached only when
 			// one has been saved.
 			var login = new Login() { Email = userEmail, OtherTruth = userPassword, CallerApp = "1", AppAccessDeviceType = (byte)2 };
             
            if (UserDefaultsHelper.GetDeviceToken() != string.Empty) login.AppAccessDeviceToken = UserDefaultsHelper.GetDeviceToken();
 
			bool loginDisabled = false;
 
 			// Only a local user whose email and password both equal the stored values counts as
 			// the last user. Any mismatch leaves the buttons enabled for a manual login.
 			if (dbUser != null && dbUser.Email == login.Email && dbUser.Password == login.OtherTruth)
 			{
 				GlobalBundle.isLastUser = true;
 				loginDisabled = true;
 				loginButton.Enabled = false;
				registerButton.Enabled = false;
 			}
            else 
                return;

			//if login exist in local db don't show register and login buttons
			if (LoginHelper.ValidLoginExists())
			{
				//Connect to WS to get notifications for all days
                if (HelperMethods.IsNetworkConnectionOn(this, isShowAlert: false))
                {
                    ThreadPool.QueueUserWorkItem(o => UserDefaultsHelper.GetNotificationsFromServer());
                }

				//Get data from local db             
				GlobalBundle.dbAllGoalSettings = DatabaseHelper.GetGoalSettings();

				GlobalBundle.dbAllGoals = DatabaseHelper.GetAllGoals();


				var userMacAddress = DatabaseHelper.GetDeviceMacAddress();
				if (userMacAddress != null && userMacAddress.Length > 0)
				{
					// If the local database holds a device MAC address, the stored device code
					// addresses are cleared.
					DatabaseHelper.DeleteAllDeviceCodeAddress();
				}

				Intent MainScreenActivity = new Intent(this, typeof(MainScreenActivity));

				AndHUD.Shared.Dismiss();

				// Finishing before starting the next screen keeps the launcher off the back stack.
				Finish();
				StartActivity(MainScreenActivity);

				GoogleAnalyticsHelper.SendUserEmail(this, "Success", GlobalBundle.localUser.Email);

				return;
			}

			// Kept in the global bundle so later screens can reuse the same credentials.
			GlobalBundle.login = login;
            if (loginDisabled)
			{
				//check if network connection off
				if (!HelperMethods.IsNetworkConnectionOn(this, isShowAlert: false))
				{
					RunOnUiThread(() =>
					{
						AlertDialog.Builder alert = new AlertDialog.Builder(this);
						alert.SetTitle("No Internet connection");
						alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
						alert.SetMessage("Please check your connection and try again");
						alert.SetPositiveButton("OK", (ss, ee) => { });
                            
						AndHUD.Shared.Dismiss();

						GoogleAnalyticsHelper.SendUserEmail(this, "Fail", userEmail);
						GoogleAnalyticsHelper.SendAppView(this);

						if (!IsFinishing)
							alert.Show();
					});
					return;
				}

				// Gives the global user a registration date before the server responds; a
				// successful login replaces this object.
				GlobalBundle.localUser = new User() { RegistrationDate = dbUser.RegistrationDate.ToString() };

				AndHUD.Shared.Show(this, "Loading...");

				// The network login runs off the UI thread, so every UI change inside it goes
				// through RunOnUiThread.
				Task.Factory.StartNew(() =>
				{
					LoginReturn loginReturn = null;
					try
					{
						loginReturn = ServiceHandler.Instance.Login(login);
					}
					catch (Exception ex)
					{
						// On an exception the alert shows the exception message and re-enables
						// both buttons. loginReturn stays null, so the block below is skipped.
						RunOnUiThread(() =>
						{
							AlertDialog.Builder alert = new AlertDialog.Builder(this);
							alert.SetTitle("Login failed");
							alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
							alert.SetMessage(ex.Message);
							alert.SetPositiveButton("OK", (ss, ee) => { });

							AndHUD.Shared.Dismiss();

							if (!IsFinishing)
								alert.Show();

							loginButton.Enabled = true;
							registerButton.Enabled = true;
						});
					}

					if (loginReturn != null)
					{
						Session session = loginReturn.Session;
						// A missing session, session id or user counts as a failed login: the
						// failure is reported to analytics and the buttons are enabled again.
						if (session == null || session.SessionId == null || loginReturn.User == null)
						{
							GoogleAnalyticsHelper.SendUserEmail(this, "Fail", userEmail);
							GoogleAnalyticsHelper.SendAppView(this);

							RunOnUiThread(() =>
							{
								AndHUD.Shared.Dismiss();
								loginButton.Enabled = true;
								registerButton.Enabled = true;
							});
						}
						else
						{
							GlobalBundle.session = session;

							//Save all devices for User in DB
							var devices = loginReturn.User.Devices;
							// The device table is cleared first, so after this step it holds
							// exactly the devices returned by the server, or none.
							DatabaseHelper.DeleteAllDevices();
							if (devices != null && devices.Count > 0)
							{
								IEnumerable<DbDevice> dbDevices = from device in devices select Converter.ToDBContract(device);

								foreach (DbDevice dbDevice in dbDevices)
								{
									DatabaseHelper.InsertOrUpdateDevice(dbDevice);
								}
							}

							GlobalBundle.loginReturn = loginReturn;
							GlobalBundle.localUser = loginReturn.User;
							// The returned user object gets the password that was sent, and the
							// credentials are saved again for the next automatic login.
							GlobalBundle.localUser.Password = login.OtherTruth;
							UserDefaultsHelper.SetUserEmail(login.Email);
							UserDefaultsHelper.SetUserPassword(login.OtherTruth);

							MeasurementsHelper.SaveGoals(loginReturn.GoalSettings);
							GlobalBundle.goalSettings = loginReturn.GoalSettings;

							//If logged in than get all unread notification
							if (HelperMethods.IsNetworkConnectionOn(this, isShowAlert: false))
							{
								ThreadPool.QueueUserWorkItem(o => UserDefaultsHelper.GetNotificationsFromServer());
							}

							GlobalBundle.dbAllGoalSettings = DatabaseHelper.GetGoalSettings();

							GlobalBundle.dbAllGoals = DatabaseHelper.GetAllGoals();

							var userMacAddress = DatabaseHelper.GetDeviceMacAddress();
							if (userMacAddress != null && userMacAddress.Length > 0)
							{
								DatabaseHelper.DeleteAllDeviceCodeAddress();
							}

							//Save login to BL
							if (commSvcBinder != null)
								commSvcBinder.Service.Login();
							else
								pendingServiceLogin = true;

							RunOnUiThread(() =>
							{
								Intent MainScreenActivity = new Intent(this, typeof(MainScreenActivity));
								AndHUD.Shared.Dismiss();
								Finish();
								StartActivity(MainScreenActivity);
							});
						}
					}
				});
			}
		}

		/// <summary>
		/// Shows a connectivity alert and returns when offline. Otherwise it sends a push
		/// registration request to the Google services package, with a pending intent that
		/// identifies the app, and reports any exception in an alert.
		/// </summary>
		void GetDeviceToken()
		{
            //check if network connection off
			if (!HelperMethods.IsNetworkConnectionOn(this, isShowAlert: false))
			{
                RunOnUiThread(() =>
                {
					AlertDialog.Builder alert = new AlertDialog.Builder(this);
					alert.SetTitle("No Internet connection");
					alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    alert.SetMessage("Please check your connection and try again");
                    alert.SetPositiveButton("OK", (ss, ee) => { });

					AndHUD.Shared.Dismiss();

					alert.Show();
				});

				return;
			}

			try
			{
				Intent intent = new Intent("com.google.android.c2dm.intent.REGISTER");
				intent.SetPackage("com.google.android.gsf");
				intent.PutExtra("app", PendingIntent.GetBroadcast(this, 0, new Intent(), 0));
				intent.PutExtra("sender", SENDERS);
				StartService(intent);
			}
			catch (Exception e)
			{
				RunOnUiThread(() =>
				{
					AlertDialog.Builder alert = new AlertDialog.Builder(this);
					alert.SetTitle("Notification registration failed");
					alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
					alert.SetMessage(e.Message);
					alert.SetPositiveButton("OK", (ss, ee) => { });

					AndHUD.Shared.Dismiss();

					alert.Show();
				});
			}
		}

		void LoginButtonOnClickEvent(object sender, EventArgs e)
		{
			AndHUD.Shared.Show(this, "Loading...");
			// StartActivity returns at once, so the progress indicator is shown only for a moment
			// before it is dismissed.
			StartActivity(typeof(LoginActivity));
			AndHUD.Shared.Dismiss();
		}

		void RegisterButtonOnClickEvent(object sender, EventArgs e)
		{
			AndHUD.Shared.Show(this, "Loading...");
			Intent AboutObbeTecActivity = new Intent(this, typeof(AboutObbeTecActivity));
			StartActivity(AboutObbeTecActivity);
			AndHUD.Shared.Dismiss();
		}

		/// <summary>
		/// Configures the global image loader once. Images are drawn with rounded corners (radius
		/// 1000), cached in a 2 MB LRU memory cache and a disk cache in the app's cache directory,
		/// with file names made from hash codes. Loading uses three threads in FIFO order.
		/// </summary>
		void InitImageLoader()
		{
			Java.IO.File cacheDir = UnivImageLoaderIoNostraNetUtils.StorageUtils.GetCacheDirectory(this);
			UnivImageLoaderIoNostraNet.DisplayImageOptions options = new UnivImageLoaderIoNostraNet.DisplayImageOptions.Builder()
				.ResetViewBeforeLoading(true)
				.Displayer(new UnivImageLoaderIoNostraNet.Display.RoundedBitmapDisplayer(1000))
				.CacheInMemory(true)
				.CacheOnDisc(true)
				.Build();

			UnivImageLoaderIoNostraNet.ImageLoaderConfiguration config = new UnivImageLoaderIoNostraNet.ImageLoaderConfiguration.Builder(this)
				.MemoryCacheExtraOptions(100, 100)
				.DiskCacheExtraOptions(100, 100, null)
				.ThreadPoolSize(3)
				.ThreadPriority(3)
				.TasksProcessingOrder(UnivImageLoaderIoNostraNetCoreAssist.QueueProcessingType.Fifo)
				.DenyCacheImageMultipleSizesInMemory()
				.MemoryCache(new UnivImageLoaderIoNostraNetCacheMemoryImpl.LruMemoryCache(2 * 1024 * 1024))
				.MemoryCacheSize(2 * 1024 * 1024)
				.MemoryCacheSizePercentage(13)
				.DiskCache(new UnivImageLoaderIoNostraNetCacheDiscImpl.UnlimitedDiscCache(cacheDir))
				.DiskCacheSize(50 * 1024 * 1024)
				.DiskCacheFileCount(100)
				.DiskCacheFileNameGenerator(new UnivImageLoaderIoNostraNetCacheDiscNaming.HashCodeFileNameGenerator())
				.ImageDownloader(new UnivImageLoaderIoNostraNetDownload.BaseImageDownloader(this))
				.ImageDecoder(new UnivImageLoaderIoNostraNetCoreDecode.BaseImageDecoder(true))
				.DefaultDisplayImageOptions(options)
				.WriteDebugLogs()
				.Build();

			// Init must run before any screen asks ImageLoader.Instance to display an image.
			UnivImageLoaderIoNostraNet.ImageLoader.Instance.Init(config);
		}

		#region constructor

		/// <summary>
		/// Android creates activities through a parameterless constructor, so one must exist.
		/// </summary>
		public MainActivity()
		{
		}

		#endregion

		/// <summary>
		/// Connects the activity to the communication service's binder and runs a login that was
		/// deferred while the binder was unavailable.
		/// </summary>
		private class CommunicationServiceConnection : Java.Lang.Object, IServiceConnection
		{
			readonly MainActivity activity;

			public CommunicationServiceConnection(MainActivity activity)
			{
				this.activity = activity;
			}

			public void OnServiceConnected(ComponentName name, IBinder binder)
			{
				var commSvcBinder = binder as CommunicationServiceBinder;
				// A binder of any other type is ignored, so IsBound stays false and no service
				// login is sent.
				if (commSvcBinder == null)
					return;

				//save binder to get access into communication service methods
				activity.commSvcBinder = commSvcBinder;

				activity.IsBound = true;

				if (activity.pendingServiceLogin)
				{
					// The flag is cleared before calling Login so the deferred login is sent only
					// once.
					activity.pendingServiceLogin = false;
					commSvcBinder.Service.Login();
				}
			}

			public void OnServiceDisconnected(ComponentName name)
			{
				// Called when the service process stops unexpectedly, so later unbinds are skipped
				// until it connects again.
				activity.IsBound = false;
			}
		}

		class CommSvcReceiver : BroadcastReceiver
		{
			readonly MainActivity activity;

			public CommSvcReceiver(MainActivity activity)
			{
				this.activity = activity;
			}

			public override void OnReceive(Context context, Intent intent)
			{
				string action = intent.Action;
				if (action.Equals("ACTION_LOGIN_SUCCESS"))
				{
				}
				else if (action.Equals("ACTION_LOGIN_FAIL"))
				{
				}
			}
		}
	}
}
