/*
 * Handles a broadcast by posting a reminder notification that opens MainActivity, choosing its
 * title and text from a numeric NotificationId extra.
 */
using System;
using Android.Content;
using Android.App;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Views;
using DalveTia;
using GalriVel;
using Android.Widget;
using DalveTia.Activities;
using Android.Net;
using Android.Text;
using Android.Graphics;
using Android.Database.Sqlite;
using Android.Graphics.Pdf;
using Android.Provider;
using Android.Webkit;
using Android.Views.InputMethods;
using Android.Graphics.Drawables;
using Android.Util;
using com.squareup.picasso;
using Java.Net;
using Java.IO;
using Newtonsoft.Json;
using Xamarin;
using Android.Text.Method;
using Com.Nostra13.Universalimageloader.Core;
using Com.Nostra13.Universalimageloader.Core.Assist;
using Com.Nostra13.Universalimageloader.Core.Listener;
using Java.Util;
using Java.Text;

namespace DalveTia
{
	[BroadcastReceiver]
	public class AlarmReceiver  : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			var intent1 = new Intent(context, typeof(MainActivity));
			intent1.SetFlags (ActivityFlags.ClearTop | ActivityFlags.NewTask);
			System.Random random = new System.Random();
			// Random request code from 200 to 199999 for the PendingIntent, so different
			// broadcasts usually get separate PendingIntents instead of one shared record updated
			// in place.
			int NotificationId = random.Next (200, 200000);
			PendingIntent pendingIntent = PendingIntent.GetActivity (context, NotificationId, intent1, PendingIntentFlags.UpdateCurrent);
			string title = "";
			string message = "";
			int intentId = 0;
			// The extra is read as a string; a missing or non-numeric value leaves intentId at 0,
			// and then nothing is posted.
			int.TryParse (intent.GetStringExtra ("NotificationId"), out intentId);
			if (intentId > 0) {
				// A positive id that matches none of the three actions still posts a notification,
				// with an empty title and text.
				switch (intentId) {
				case (int)HelperMethods.NotificationAction.Both:
					title = "Notification";
					message = "Don't forget to track your hydration and weight!";
					break;
				case (int)HelperMethods.NotificationAction.Hydration:
					title = "Hydration Notification";
					message = "Don't forget to track your hydration!";
					break;
				case (int)HelperMethods.NotificationAction.Weight:
					title = "Weight Notification";
					message = "Don't forget to track your weight!";
					break;
				}

				Android.App.Notification.Builder mBuilder = new Android.App.Notification.Builder (context)
					.SetAutoCancel (true)
					.SetContentIntent (pendingIntent)
					.SetContentTitle (title)
					.SetContentText (message)
					.SetSmallIcon (Resource.Drawable.ic_launcher);

				Android.App.Notification notification = mBuilder.Build ();
				NotificationManagerCompat notificationManager = NotificationManagerCompat.From (context);
				// Records that a notification has now been shown.
				UserDefaultsHelper.SetIsFirstNotification ("false");
				// Fixed id 1, so each new notification replaces one still on screen instead of
				// stacking.
				int notificationId = 1;
				notificationManager.Notify (notificationId, notification);
			}
		}
	}
}
