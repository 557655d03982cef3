/*
 * Shows the signed-in user's notifications in a list, refreshing them from the server whenever the
 * activity resumes with a network connection. A Handler built on this activity carries every step:
 * OnResume shows a loading HUD and posts a fetch message, HandleMessage runs the service call on a
 * pool thread, and that thread saves the results to the local database and posts a second message
 * that rebuilds the list from the database. The row items and the notification contracts sit in
 * two lists that share indices, so deleting by position removes from both. Failures and deletions
 * from elsewhere come in through the internal Handle* methods, which also go through the handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Analytics;
using Android.OS;
using Android.Views;
using Android.Widget;

using GalriVel;
using GalriVel.DatabaseObjects;
using static GalriVel.Filters;
using DalveTia.Activities;
using DalveTia.Helpers;
using DalveTia.Services;

using GalriVel.Services;

using Notification = GalriVel.Notification;

namespace DalveTia
{
	[Activity (Label = "Notifications", ScreenOrientation = ScreenOrientation.Portrait )]
	public class NotificationsActivity : BaseActivity,Android.OS.Handler.ICallback
	{
		/// <summary>
		/// Message codes for HandleMessage; each sending method below uses exactly one, and they
		/// only need to differ from each other.
		/// </summary>
		const int MSG_GET_FILTERED_NOTIFICATION = 1000;
		const int MSG_NOTIFICATION_RECEIVED = 1001;
		const int MSG_FAILED_EVENT = 1002;
		const int MSG_DATA_UPDATED = 1003;
		const int MSG_NOTIFICATION_DELETED = 1004;

		ListView currentList;
		/// <summary>
		/// Holds the same rows as itemsCurrent, in the same order, so one position refers to the
		/// same notification in both lists and in the adapter.
		/// </summary>
		List<Notification> notificationsCurrent;
		List<NotificationTableItem> itemsCurrent;
		MyGCMBroadcastReceiver _receiver;
		Handler handler;

		/// <summary>
		/// Holds the last non-null fetch result after conversion; the list on screen is built from
		/// the database, not from this field.
		/// </summary>
		List<DbNotification> notifications = new List<DbNotification> ();

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			// The handler uses this activity as its callback and is created on the thread running
			// OnCreate, so every message and posted action runs on the UI thread.
			handler = new Handler (this);
			SetContentView (Resource.Layout.NotificationsActivityLayout);

			this.ActionBar.SetCustomView (Resource.Layout.CustomActionBarProfile);
			this.ActionBar.SetDisplayOptions (ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
			this.ActionBar.SetHomeButtonEnabled(false);
			this.ActionBar.SetDisplayShowHomeEnabled(false);
			this.ActionBar.SetDisplayShowTitleEnabled(false);

			FindViewById<TextView> (Resource.Id.action_bar_title).Text = "Notifications";

			Button backButton = FindViewById<Button> (Resource.Id.gps_back_button);
			backButton.Click += delegate 
			{				
				Finish();
			};

			// The list fills from whatever the database already holds, so cached notifications
			// show before any fetch has finished.
			InitializeEvents ();

			GoogleAnalyticsHelper.SendAppView (this);
		}

		protected override void OnStart()
		{
			base.OnStart();

			// Shared static flag that is true only between OnStart and OnStop.
			MainActivity.NotificationActivityIsOpen = true;
			GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
		}

		protected override void OnStop()
		{
			base.OnStop();

			MainActivity.NotificationActivityIsOpen = false;
			GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
		}
		
		void InitializeEvents ()
		{
			InitializeComponents ();			
			FillLists ();			
		}

		protected override void OnResume()
		{
			base.OnResume ();
			isVisible = true;

			// With no connection nothing is fetched and the list keeps the database contents
			// loaded in OnCreate.
			if (HelperMethods.IsNetworkConnectionOn (false)) 
			{
				AndroidHUD.AndHUD.Shared.Show(this, "Loading notifications...", -1, AndroidHUD.MaskType.Clear);
				handler.SendEmptyMessage (MSG_GET_FILTERED_NOTIFICATION);		
			}					
		}

		protected override void OnPause()
		{
			base.OnPause ();
			this.isVisible = false;
		}

		void InitializeComponents ()
		{
			currentList = FindViewById <ListView> (Resource.Id.CurrentListView);
			itemsCurrent = new List<NotificationTableItem> ();
			notificationsCurrent = new List<Notification> ();
		}
			
		#region METHODS

		/// <summary>
		/// Runs on a pool thread queued by HandleMessage, so it must not touch views; it only
		/// reaches the UI by sending handler messages.
		/// </summary>
		public void GetFilteredNotifications()
		{			
			var filter = new NotificationsFilter 
			{
				CallerApp = 1,
				UserId = GlobalBundle.session.UserId,
				NoWindowFilter = true,
			};

			try 
			{
				var result = ServiceHandler.Instance.GetFilteredNotifications (GlobalBundle.session.SessionId, filter);

				if (result != null) 
				{
					// A null result leaves the stored notifications as they were; a non-null
					// result, even an empty one, replaces them all.
					notifications = result.Select (item => Converter.ToDbContract (item)).ToList ();
					DatabaseHelper.DeleteAndInsertNotificationsInDB (notifications);
				}
			}
			catch
			{
				HandleFailedEvent("We have a problem", "Unable to get your notifications. Please try again in a moment.");
			}

			// Sent on success and on failure alike, so the HUD is always dismissed and the list
			// rebuilt; after a failure the alert message is queued first.
			handler.SendEmptyMessage (MSG_NOTIFICATION_RECEIVED);
		} 
			
		/// <summary>
		/// Sets the adapter, so it must run on the UI thread; both lists are cleared first, so
		/// calling it again never duplicates rows.
		/// </summary>
		public void FillLists()
		{
			ClearLists ();

			var dbNoticiations = DatabaseHelper.GetNotifications ();
			// Dismissed IDs are stored under a key that ends with the local user's ID, so each
			// user has a separate set.
			string deletedNotificationIds = UserDefaultsHelper.GetStringForKey (UserDefaultsHelper.Delete_Notifications_Key + GlobalBundle.localUser.UserId.ToString ());

			foreach (var item in dbNoticiations) 
			{
				string dateString = item.AddedOn;

				// The dismissed IDs are held as one string, each ID followed by ';', and matched
				// whole, so 12 is not hidden by a dismissed 123.
				if (!deletedNotificationIds.Split (';').Contains (item.NotificationID.ToString ()))
				{
					notificationsCurrent.Add (Converter.ToServiceContract (item));

					itemsCurrent.Add (new NotificationTableItem () 
						{
							Heading = item.Text,
							SubSubHeading = dateString,
							IsFriendAcceptanceNotification = item.NotificationTypeID == 11,
							IsTeamAcceptanceNotification = item.NotificationTypeID == 15,
							IsConfirmMembershipNotification = item.NotificationTypeID == 17,
							ImageResource = item.Thumbnail,							
						});
				}
			}

			// A new adapter is built on each refill instead of notifying the old one.
			currentList.Adapter = new NotificationsAdapter (this, itemsCurrent, notificationsCurrent);
		}			

		private void DeleteAndInsertNotificationsInDB (List<Notification> notifications)
		{			
			List<DbNotification> dbNotifications = new List<DbNotification> ();

			foreach (var notification in notifications) 
			{
				dbNotifications.Add (Converter.ToDbNotification (notification));
			}

			DatabaseHelper.DeleteAndInsertNotificationsInDB (dbNotifications);
		}

		/// <summary>
		/// The position passed for each friend counts up from 0 in the order the service returned
		/// them.
		/// </summary>
		public void RefreshData()
		{
			List <MiniUser> friendsPB = new List<MiniUser>();
			friendsPB = ServiceHandler.Instance.GetFriends (GlobalBundle.session.SessionId);

			int position = 0;
			foreach (var miniUser in friendsPB) 
			{
				var friend = new DbFriend ()
				{
					UserId = miniUser.UserId,
					ProfileName = miniUser.ProfileName,
					UserPicThumbnail = miniUser.UserPicThumbnail,
					About = miniUser.About,
					Score = miniUser.Score,
					RelationshipToUser = miniUser.RelationshipToUser
				};

				DatabaseHelper.InsertOrUpdateFriend (friend, position);
				position++;
			}
		}

		/// <summary>
		/// Any exception is swallowed, so a failure here changes nothing visible.
		/// </summary>
		public void RefreshTeamData()
		{
			try 
			{
				var myMiniGroups = ServiceHandler.Instance.GetMyGroups (GlobalBundle.session.SessionId);
				List<DbMiniGroup> dbMiniGroups = myMiniGroups.Select (team => Converter.ToDbContract (team)).ToList ();

				DatabaseHelper.DeleteTeams ();
				DatabaseHelper.InsertTeams (dbMiniGroups);
			}
			catch
			{
			}
		}

		void ClearLists ()
		{
			itemsCurrent.Clear ();
			notificationsCurrent.Clear ();
		}

		string GetDate (string notificationDate)
		{

			var notificationDateToString = "";

			var timeSpan = DateTime.Now - Convert.ToDateTime (notificationDate);

			if (DateTime.Now.Date == Convert.ToDateTime (notificationDate).Date)
				notificationDateToString = "today";
			else
				if (timeSpan.Days > 1)
					notificationDateToString = timeSpan.Days + " days ago";
				else
					notificationDateToString = "1 day ago";

			return notificationDateToString;
		}

		/// <summary>
		/// The position must be valid in both lists; the adapter is rebuilt from the shortened
		/// lists and the HUD is dismissed.
		/// </summary>
		public void DeleteNotificationOnPosition (int position)
		{			
			itemsCurrent.RemoveAt (position);
			notificationsCurrent.RemoveAt (position);

			currentList.Adapter = new NotificationsAdapter (this, itemsCurrent, notificationsCurrent);

			AndroidHUD.AndHUD.Shared.Dismiss ();
		}

		#endregion

		#region BROADCAST RECEIVER

		private void RegisterBroadcastReceiver()
		{
			IntentFilter filter = new IntentFilter (MyGCMBroadcastReceiver.GCMBROADCAST_STARTED);
			filter.AddCategory (Intent.CategoryDefault);
			_receiver = new MyGCMBroadcastReceiver (this);
			RegisterReceiver (_receiver, filter);
		}

		#endregion

		#region HANDLERS

		internal void HandleNoInternet()
		{
			string title = HelperMethods.ResourceString(Resource.String.no_network_conn);
			string message = HelperMethods.ResourceString(Resource.String.no_internet_please_open_wifi);
			HandleFailedEvent(title, message);
		}

		internal void HandleFailedEvent(string title, string message)
		{
			// Title and message travel together as the message's Obj and are read back by index 0
			// and 1 in HandleMessage.
			var pair = new ObjectWrapper<string[]>(new string[] {title, message});
			handler.ObtainMessage(MSG_FAILED_EVENT, pair).SendToTarget();
		}

		internal void HandleDataUpdated(int position)
		{
			var pos = new ObjectWrapper<int>(position);
			handler.ObtainMessage(MSG_DATA_UPDATED, pos).SendToTarget();
		}

		internal void HandleNotificationDeleted(int position) 
		{
			var pos = new ObjectWrapper<int> (position);
			handler.ObtainMessage (MSG_NOTIFICATION_DELETED, pos).SendToTarget ();
		}
		#endregion

		#region CALLBACK

		/// <summary>
		/// Runs on the UI thread for every message sent to the handler.
		/// </summary>
		public bool HandleMessage(Message msg)
		{
			switch (msg.What) {
			case MSG_GET_FILTERED_NOTIFICATION:
				// The service call is moved off the UI thread here; its result comes back as
				// MSG_NOTIFICATION_RECEIVED.
				ThreadPool.QueueUserWorkItem(o => GetFilteredNotifications());				
				break;
			case MSG_NOTIFICATION_RECEIVED:
				{
					AndroidHUD.AndHUD.Shared.Dismiss();
					FillLists ();
				}
				break;
			case MSG_FAILED_EVENT:
				{
					try
					{
						// A wrong Obj type throws here and the empty catch drops the message
						// without an alert.
						var pair = (ObjectWrapper<string[]>)msg.Obj;
						var title = pair.Value[0];
						var message = pair.Value[1];
						HelperMethods.BuildAlertDialog(this, title, message);
					}
					catch {}
				}
				
				break;
			case MSG_DATA_UPDATED:
				try {
					var pair = (ObjectWrapper<int>)msg.Obj;
					int position = pair.Value;

					// The removal and refresh run later as a separate handler action on the UI
					// thread, after this message finishes.
					handler.Post(() =>
						{	
							DeleteNotificationOnPosition(position);
							RefreshData();
							RefreshTeamData();
						});


					// The HUD is dismissed at once, before the posted action has run.
					AndroidHUD.AndHUD.Shared.Dismiss ();
				}
				catch {}
				break;
			case MSG_NOTIFICATION_DELETED:
				try {
					var pair = (ObjectWrapper<int>)msg.Obj;
					int position = pair.Value;

					handler.Post(() =>
						{
							DeleteNotificationOnPosition(position);				
						});
				}
				catch {}
				break;
			}
			// Returning false lets the Handler's own HandleMessage also see the message.
			return false;
		}
		#endregion
	}

	/// <summary>
	/// Row data for the notification list; FillLists sets the heading, the date text in
	/// SubSubHeading, the image and the three type flags.
	/// </summary>
	public class NotificationTableItem
	{
		string heading;
		string subHeading;
		string subSubHeading;
		string imageResource;
		bool isFriendAcceptanceNotification;
		bool isTeamAcceptanceNotification;
		bool isConfirmMembershipNotification;

		public string Heading { get { return heading; } set { this.heading = value; } }
		public string SubHeading { get { return subHeading; } set { this.subHeading = value; } }
		public string SubSubHeading {get { return subSubHeading; } set {this.subSubHeading = value;}}
		public string ImageResource { get { return imageResource; } set { this.imageResource = value; } }
		public bool IsFriendAcceptanceNotification { get { return isFriendAcceptanceNotification; } set { this.isFriendAcceptanceNotification = value;} }
		public bool IsTeamAcceptanceNotification { get { return isTeamAcceptanceNotification; } set { this.isTeamAcceptanceNotification = value;} }
		public bool IsConfirmMembershipNotification { get { return isConfirmMembershipNotification; } set { this.isConfirmMembershipNotification = value;} }

		public NotificationTableItem(){}
		public NotificationTableItem(string heading) { Heading = heading; }
	}
}
