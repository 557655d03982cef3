/*
 * Shared static helpers used across activities: connectivity checks, date parsing and formatting,
 * profile image display through the universal image loader, bitmap subsampling and resizing,
 * step-goal arithmetic and a re-login that refreshes global session state. Most methods stand
 * alone. Shared state lives in GlobalBundle: tryRelogin writes session, localUser and loginReturn,
 * and SaveAutoWeightScaleToServer reads session and localUser, so it needs a successful login
 * first. The image helpers build URLs from GlobalBundle.PROFILE_PICTURE_URL, and the date and goal
 * helpers read preferences and goals from UserDefaultsHelper and DatabaseHelper.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Java.Lang;
using Java.IO;
using System.Net;
using Android.Util;
using System.Globalization;
using Com.Nostra13.Universalimageloader.Core;
using Android.Views;
using Android.Widget;
using Com.Nostra13.Universalimageloader.Cache.Disc;
using Com.Nostra13.Universalimageloader.Utils;
using Android.Graphics;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Content.PM;
using GalriVel;
using AndroidHUD;
using System.Text;
using Android.Graphics.Drawables;

namespace DalveTia
{
	/*
	 * This class contain functionalities that is needed by all activities and are usefull during the development
	 */
	public static class HelperMethods
    {
		/// <summary>Which daily reminder the alarm posts (the "NotificationId" extra).</summary>
		public enum NotificationAction { Hydration = 100, Weight = 101, Both = 102 }

		public static bool isExit=false;
		/**
		 * Detect the availability of the internet connection
		 */
		public static bool IsNetworkAvailable(Activity context, bool isShowAlert = false)
		{
			ConnectivityManager cm = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
			NetworkInfo ni = cm.ActiveNetworkInfo;
			// Only a non-null active network that reports IsConnected counts as online; a network
			// that is still connecting returns false.
			if (ni != null && ni.IsConnected)
			{
				return true;
			}
			else
			{
				if (isShowAlert)
				{
					// The alert is posted to the UI thread so the check can run from background
					// work; the method returns false without waiting for the dialog.
					context.RunOnUiThread (()=>{
						AlertDialog.Builder builder = new AlertDialog.Builder(context);
						builder.SetTitle("No Internet connection");
						builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
						builder.SetMessage("Please check your connection and try again");
						builder.SetPositiveButton("OK",(ss,ee)=>{}
						);
						builder.Show();
					});
				}
				return false;
			}
		}


		public static bool IsNetworkConnectionOn(bool isShowAlert = false)
		{
			// Uses the application context, so no activity is needed; the overload it calls
			// ignores isShowAlert, so no alert is ever shown.
			return IsNetworkConnectionOn(global::Android.App.Application.Context.ApplicationContext, isShowAlert);
		}


		public static bool IsNetworkConnectionOn(this Context context, bool isShowAlert = false)
		{
			ConnectivityManager cm = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
			NetworkInfo ni = cm.ActiveNetworkInfo;
			if (ni != null && ni.IsConnected)
				return true;
			else
				return false;
		}


		public static bool IsNetworkReachable()
		{
			try
			{
				// Runs a one-packet shell ping and treats exit code 0 as reachable. WaitFor blocks
				// the calling thread until ping ends, so call this off the UI thread.
				Java.Lang.Process p = Runtime.GetRuntime().Exec("ping -c 1 www.google.com");
				int val = p.WaitFor();
				bool reachable = (val == 0);
				return reachable;
			}
			catch (System.Exception ex)
			{
			}
			// Any exception while starting or waiting for the process yields false.
			return false;
		}

		/// <summary>
		/// Whole years since the date of birth; a birthday later this year is not counted yet.
		/// </summary>
		public static int GetAge(System.DateTime dateOfBirth)
		{
			var today = System.DateTime.Today;
			int age = today.Year - dateOfBirth.Year;
			// Example: if the birthday falls in August and today is in March, age starts at 24,
			// today minus 24 years is earlier than the birth date, so 23 is returned.
			return dateOfBirth.Date > today.AddYears(-age) ? age - 1 : age;
		}

		public static System.DateTime StringToDateTime(string date)
		{
			try{
				// Tries culture-dependent Convert.ToDateTime first, then the two local-database
				// formats with invariant culture. If all three fail, the last ParseExact exception
				// propagates. A null date also ends in an exception, because Trim throws in every
				// attempt.
				return Convert.ToDateTime(date.Trim()); 
			}
			catch(System.Exception ex){
				try{
					return DateTime.ParseExact(date.Trim(),UserDefaultsHelper.DATE_FORMAT_SAVE_TO_LOCAL_DB1,CultureInfo.InvariantCulture);
				}
				catch(System.Exception ex2){
					return DateTime.ParseExact(date.Trim(),UserDefaultsHelper.DATE_FORMAT_SAVE_TO_LOCAL_DB2,CultureInfo.InvariantCulture);
				}
			}
		}

		private static string GetUrl(string guid) {
			// The name is appended to the base URL with a .jpg suffix, e.g. 'abc' gives base +
			// 'abc.jpg'.
			return GlobalBundle.PROFILE_PICTURE_URL + guid + ".jpg";
		}

		public static void DisplayImage(string imageName, int imageResourceId, View parent, bool clearCache = false)
		{
			if (parent != null)
			{
				try
				{
					// View lookup and loader errors are swallowed, so a missing view or bad name
					// just shows nothing.
					ImageView ImageViewToDisplayPhoto = parent.FindViewById<ImageView>(imageResourceId);
					DisplayImage(imageName, ImageViewToDisplayPhoto, clearCache);
				}
				catch
				{
				}
			}
		}

		public static void DisplayImage(string imageName, ImageView imageView, bool clearCache = false)
		{
			if (!string.IsNullOrEmpty(imageName))
			{
				try
				{					
					var url = GetUrl(imageName);

					// Removing the URL from both the memory and the disk cache forces a fresh
					// download when the picture behind the same URL has changed.
					if (clearCache)
					{
						MemoryCacheUtils.RemoveFromCache(url, ImageLoader.Instance.MemoryCache);
						DiskCacheUtils.RemoveFromCache(url, ImageLoader.Instance.DiskCache);
					}

					ImageLoader.Instance.DisplayImage(url, imageView);
				}
				catch
				{
				}
			}
		}
		public static Android.Graphics.Bitmap GetBitmap(string filename)
		{
			Android.Graphics.Bitmap Image = null; 
			var url = GetUrl (filename);
			// DownloadData blocks until the download finishes and throws on network or HTTP
			// errors, which are not caught here.
			using (var wc = new System.Net.WebClient ()) 
			{
				var imageBytes = wc.DownloadData(url);
				if (imageBytes != null && imageBytes.Length > 0)
				{   
					// DecodeByteArray returns null for bytes that are not an image, so callers get
					// null for both empty and undecodable data.
					Image = Android.Graphics.BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
				}
			}
			return Image;
		}

		public static bool IsKitKatWithStepCounter(PackageManager pm)
		{
			int sdkVersion = ((int)global::Android.OS.Build.VERSION.SdkInt);
			// API 19 is the minimum here, and both the step counter and step detector features
			// must be present.
			return sdkVersion >= 19
			&& pm.HasSystemFeature(Android.Content.PM.PackageManager.FeatureSensorStepCounter)
			&& pm.HasSystemFeature(Android.Content.PM.PackageManager.FeatureSensorStepDetector);
		}

		public static string DateString
		{
			get {
				string weekDay = CultureInfo.CurrentCulture.DateTimeFormat.GetDayName (DateTime.Now.DayOfWeek);
				string monthName = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName (DateTime.Now.Month);
				int day = DateTime.Now.Day;
				// Any unit other than 'Imperial' puts the day before the month, e.g. 'Monday 5
				// March' versus 'Monday March 5'.
				if (UserDefaultsHelper.GetMeasurementUnit () != "Imperial") { // metric unit
					return weekDay + " " + day + " " + monthName;
				} else {
					return weekDay + " " + monthName + " " + day;
				}
			}
		}

		public static string GetDateStaring(DateTime date)
		{
			// Same ordering rule as DateString, but with abbreviated day and month names from the
			// given date, e.g. 'Mon 5 Mar' or 'Mon Mar 5'.
			string weekDay = date.ToString ("ddd");
			string monthName = date.ToString ("MMM");
			int day = date.Day;
			if (UserDefaultsHelper.GetMeasurementUnit () != "Imperial") { // metric unit
				return weekDay + " " + day + " " + monthName;
			} else {
				return weekDay + " " + monthName + " " + day;
			}
		}


		public static string FormatSteps(long steps){
			// N0 adds the current culture's group separators and no decimals, e.g. 12345 becomes
			// '12,345' in en-US.
			return steps.ToString ("N0");
		}
		public static string encode(string text)
		{
			// Base64 of the UTF-8 bytes; a null text throws.
			byte[] encbuff = System.Text.Encoding.UTF8.GetBytes(text);
			string encodedText = System.Convert.ToBase64String(encbuff);
			return encodedText;
		}


		public static bool isSameDay(DateTime date1, DateTime date2)
		{
			// Comparing year and day of year ignores the time of day.
			return date1.Year == date2.Year && date1.DayOfYear == date2.DayOfYear;
		}

		public static float GetNumberRepresentation(string realNumber)
		{
			if (string.IsNullOrEmpty (realNumber))
				return 0f;

			float val;
			// A failed parse leaves val at 0, so unparseable text and empty input both give 0. The
			// current culture's decimal separator applies.
			float.TryParse (realNumber, out val );
			return val;
		}

		public static bool tryRelogin()
		{
			try{
				// Rebuilds the login request from the stored current user, copying its Password
				// into OtherTruth, with caller app "1" and device type 2.
				DBUser loggedInUser = DatabaseHelper.GetCurrentUser ();
				Login loginInfo = new Login ();
				loginInfo.Email = loggedInUser.Email;
				loginInfo.OtherTruth = loggedInUser.Password;
				loginInfo.CallerApp = 1.ToString ();
				loginInfo.AppAccessDeviceType = Convert.ToByte (2);
				string deviceTkn = UserDefaultsHelper.GetDeviceToken();
				// The device token is sent only when a non-empty one has been stored.
				if(deviceTkn!=string.Empty) loginInfo.AppAccessDeviceToken=deviceTkn;
				LoginReturn loginResult = ServiceHandler.Instance.Login (loginInfo);

				// Only a result that has both a session and a user replaces the global session,
				// user and login result.
				if (loginResult.Session != null && loginResult.User != null) {
					GlobalBundle.session = loginResult.Session;
					GlobalBundle.localUser = loginResult.User;
					GlobalBundle.loginReturn=loginResult;

					List<Device> devices= loginResult.User.Devices;
					// Local devices are cleared before the server list is inserted, so the table
					// mirrors the server and stays empty when the server sends none.
					DatabaseHelper.DeleteAllDevices();
					if (devices != null && devices.Count> 0) {
						foreach (var device in devices.Select(device => device.ToDBContract())) {
							DatabaseHelper.InsertOrUpdateDevice (device);
						}
					}
					return true;
				}else{
					return false;
				}
			}
			catch(System.Exception ex){
				// Any failure, such as a missing stored user or a network error, is logged and
				// reported as false.
				System.Console.WriteLine (ex.ToString ());
			}
			return false;

		}


		public static void ShowIndicatorSyncing(ProgressBar spinnerImgSyncing)
		{
			if (spinnerImgSyncing != null) {
				spinnerImgSyncing.Visibility = ViewStates.Visible;
			}
		}

		public static void HideIndicatorSyncing(ProgressBar spinnerImgSyncing)
		{
			if (spinnerImgSyncing != null) {
				// Gone rather than Invisible, so the hidden spinner takes no layout space.
				spinnerImgSyncing.Visibility = ViewStates.Gone;
			}
		}

		public static int calculateStepDistance(int height)
		{
			// Maps height to a step length by bands, e.g. 170 falls in 165–179 and gives 65. No
			// int value reaches the final else.
			if (height < 145) {
				return 45;
			} else if (height >= 145 && height < 165) {
				return 55;
			} else if (height >= 165 && height < 180) {
				return 65;
			} else if (height >= 180 && height < 195) {
				return 75;
			} else if (height >= 195) {
				return 85;
			} else {
				return 65;
			}
		}

		public static int getStepGoal()
		{
			int stepGoal = 0;
			DbGoalSettings goalSettings = DatabaseHelper.GetGoalSettings ();
			// Returns 0 when the steps goal is switched off.
			if (goalSettings.IsStepsGoalOn) {
				DbGoal stepsGoal= DatabaseHelper.GetGoals (DBEnums.GoalType.Steps);
				List<float> weekStepsGoal= new List<float>{ stepsGoal.MondayValue, stepsGoal.TuesdayValue, stepsGoal.WednesdayValue,
					stepsGoal.ThursdayValue, stepsGoal.FridayValue, stepsGoal.SaturdayValue, stepsGoal.SundayValue};
				// Uses the largest daily goal of the week, not today's goal.
				int maxStepsOnWeek= (int)weekStepsGoal.Max ();
				int userHeight=	(int)DatabaseHelper.GetCurrentUser().Height;
				int stepDistance=calculateStepDistance (userHeight);
				// Steps times step length divided by 10000, rounded half up. Example: 7000 steps
				// at height 150 gives step length 55 and 38.5, which rounds to 39.
				float distance = ((float)maxStepsOnWeek * stepDistance / 10000);
				stepGoal = (int)distance;
				float t = (float)(distance - stepGoal);
				if (t >= 0.5)  stepGoal++;
			}
			return stepGoal;
		}

		public static FlowerProgress getProgress(DateTime date)
		{
			// Builds the day's progress from that date's goal values and wraps it for the flower
			// display.
			DbGoalValues goalValues = DatabaseHelper.GetGoalValuesForDate (date);
			DbDailyProgress dailyProgress= DatabaseHelper.GetDailyProgress(date, goalValues, null);
			FlowerProgress flowerProgress = new FlowerProgress (dailyProgress);
			return flowerProgress;
		}

		/// <summary>
		/// Decodes a picked image subsampled by powers of two, keeping at least maxSize on its
		/// longer side, so a large photo is never decoded at full size.
		/// </summary>
		public static Android.Graphics.Bitmap DecodeSubsampled (ContentResolver resolver, Android.Net.Uri uri, int maxSize) {
			// The first pass reads only the image dimensions and allocates no pixels.
			var opts = new BitmapFactory.Options { InJustDecodeBounds = true };
			using (var boundsStream = resolver.OpenInputStream (uri))
				BitmapFactory.DecodeStream (boundsStream, null, opts);
			int sample = 1;
			// Doubles the sample while the halved side still reaches maxSize. Example: longest
			// side 4000 with maxSize 1000 gives 4000/2=2000 (sample 2), 4000/4=1000 (sample 4),
			// then 4000/8=500 stops, so the image decodes at 1000.
			while (System.Math.Max (opts.OutWidth, opts.OutHeight) / (sample * 2) >= maxSize)
				sample *= 2;
			opts.InJustDecodeBounds = false;
			opts.InSampleSize = sample;
			// A new stream is opened because the bounds stream was read and disposed.
			return BitmapFactory.DecodeStream (resolver.OpenInputStream (uri), null, opts);
		}

		public static Android.Graphics.Bitmap getResizedBitmap (Android.Graphics.Bitmap bm, int maxSize) {
			int width = bm.Width;
			int height = bm.Height;
			float ratio = 1;
			// Scales the longer side down to maxSize and keeps the aspect ratio; smaller images
			// keep ratio 1 and their size. Example: 2000x1000 with maxSize 500 gives ratio 0.25
			// and 500x250. Square images take the height branch.
			if (width > height) {
				if (width > maxSize) {
					ratio = (float) maxSize / (float) width;
				}
			} else {
				if (height > maxSize) ratio = (float) maxSize / (float) height;
			}

			return Android.Graphics.Bitmap.CreateScaledBitmap (bm, (int) (width*ratio), (int) (height*ratio), false);
		}

		public static string ByteArrayToString(byte[] ba)
		{
			if (ba != null)
			{
				// Writes two lowercase hex digits per byte, e.g. {0x0A, 0xFF} gives '0aff'.
				System.Text.StringBuilder hex = new System.Text.StringBuilder(ba.Length * 2);
				foreach (byte b in ba)
				{
					hex.AppendFormat("{0:x2}", b);
				}
				return hex.ToString();
			}
			else
				return null;
		}

		public static string ResourceString(int resourceId){
			string value=string.Empty;
			try
			{
				// A missing resource yields an empty string instead of an exception.
				value=Application.Context.ApplicationContext.Resources.GetString (resourceId);
			}
			catch
			{				
			}
			return value;
		}

		public static AlertDialog BuildAlertDialog(Activity activity,string title,string message)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(activity);
			builder.SetTitle(title);
			builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
			builder.SetMessage(message);
			builder.SetPositiveButton("OK",(ss,ee)=>{}
			);
			// Any shared AndHUD progress overlay is dismissed before the dialog is shown.
			AndHUD.Shared.Dismiss ();
			return builder.Show();
		}

		public static void SaveAutoWeightScaleToServer()
		{
			DateTime startDate = MeasurementsHelper.GetStartTime(DateTime.Now);
			DateTime endDate = MeasurementsHelper.GetEndTime(DateTime.Now);
			// Picks the user's last scale device; its code tags the local weight entry, or null if
			// there is none.
			var tempScale = GlobalBundle.localUser.Devices.LastOrDefault(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Scale);
			List<Measurement> PBLmeasurements = new List<Measurement>();

			// Without a WeightMetric, nothing is stored locally and an empty list is still sent to
			// the server.
			if (GlobalBundle.localUser.WeightMetric != null)
			{
				// The weight is stored locally for today's start–end window. A separate
				// measurement is converted to the service contract and stamped with the session's
				// user id.
				MeasurementsHelper.InsertWeightWithSubtype(Convert.ToDecimal(GlobalBundle.localUser.WeightMetric), startDate, endDate, 0, tempScale != null ? tempScale.DeviceCode : null, DBEnums.MeasureSubtype.Scale);
				DbMeasurement localmeasurements = MeasurementsHelper.CreateWeightMeasurement((float)GlobalBundle.localUser.WeightMetric, DateTime.Now, DateTime.Now, DBEnums.MeasureSubtype.Scale, null, null);
				Measurement PBLMeasurement = localmeasurements.ToServiceContract();
				PBLMeasurement.UserId = GlobalBundle.session.UserId;
				PBLmeasurements.Add(PBLMeasurement);
			}
			if (ServiceHandler.Instance.RegisterMultipleMeasurements(GlobalBundle.session.SessionId, PBLmeasurements)) {
			}
		}

		public static DateTime ParseDateTimeForSync(string stringDate)
		{
			// A null string returns the current time; a string that fails to parse returns today
			// at midnight.
			DateTime tempDate = DateTime.Now;

			if (stringDate != null)
			{
				try
				{
					tempDate = DateTime.Parse(stringDate);
				}
				catch(System.Exception)
				{
					tempDate = new DateTime(tempDate.Year, tempDate.Month, tempDate.Day, 0, 0, 0);
				}
			}

			return tempDate;
		}

		public static float ConvertDpToPixels(int dpValue, Context context)
		{
			// Multiplies by display density and truncates, e.g. 10 dp at density 2.625 gives 26;
			// the integer is returned as a float.
			var px = (int)(dpValue * context.Resources.DisplayMetrics.Density);
			return px;
		}
    }
}
