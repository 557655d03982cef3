/*
 * Shows one inbox notification whose fields arrive as Intent extras, then stores it locally and
 * marks it read. OnCreate binds the views and click handlers once, while OnResume rebuilds
 * inboxModel from the Intent on every resume. For message types 1 and 33 it fills the views, picks
 * an icon and writes the message to the database. Any other type opens MainScreenActivity and
 * closes this screen. Back and delete both rely on the model built by the last OnResume.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using System;
using DalveTia.Models;
using GalriVel;

namespace DalveTia.Activities
{
	[Activity(Label = "MessageDetailsActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@style/NoActionBar")]
	public class MessageDetailsActivity : BaseActivity
	{
		private TextView inboxTitleItem;
		private TextView inboxMessageItem;
		private TextView inboxDate;
		private TextView inboxContent;
		private Button backButton;
		private ImageView deleteButton;
		private ImageView  messageIcon;
		private InboxModel inboxModel;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.NotificationDetails);

			inboxTitleItem = FindViewById<TextView>(Resource.Id.inboxTitleItem);
			inboxMessageItem = FindViewById<TextView>(Resource.Id.inboxMessageItem);
			inboxDate = FindViewById<TextView>(Resource.Id.inboxDate);
			inboxContent = FindViewById<TextView>(Resource.Id.inboxContent);
			backButton = FindViewById<Button>(Resource.Id.backButton);
			deleteButton = FindViewById<ImageView>(Resource.Id.deleteButton);
			messageIcon = FindViewById<ImageView>(Resource.Id.messageIcon);

			backButton.Click += OnBackClick;
			deleteButton.Click += OnDeleteNotificationClick;
		}

		protected override void OnResume()
		{
			base.OnResume();

			// Missing extras give null strings and -1 for the type and id, so inboxModel stays
			// null until the first resume.
			inboxModel = new InboxModel
			{
				Title = Intent.GetStringExtra("title"),
				MessageType = Intent.GetIntExtra("messageType", -1),
				Body = Intent.GetStringExtra("body"),
				TimeString = Intent.GetStringExtra("time"),
				NotificationId = Intent.GetLongExtra("notificationId", -1)
			};

			// A missing type arrives as -1 and takes the redirect branch like any other
			// unsupported type.
			if (inboxModel.MessageType == 1 || inboxModel.MessageType == 33)
			{
				ShowDetailsMessage();
				switch (inboxModel.MessageType)
				{
					case 33:
						messageIcon.SetBackgroundResource(Resource.Drawable.home_message_reward);
						break;
					default:
						messageIcon.SetBackgroundResource(Resource.Drawable.home_messag_default);
						break;
				}

				// The table must exist before the insert, and the read mark is applied to the id
				// just inserted.
				DatabaseHelper.CreateTableNotificationMessageIfNotExists();
				DatabaseHelper.InsertNotificationMessage(new ObbeTec.DbNotificationMessage()
					{
						Text = inboxModel.Body,
						NotificationTypeID = inboxModel.MessageType,
						AddedOn = inboxModel.TimeString,
						NotificationID = inboxModel.NotificationId,
						Title = inboxModel.Title
					});
				DatabaseHelper.MarkReadNotificationMessage(inboxModel.NotificationId);
			}
			else
			{
				Intent intent = new Intent(this, typeof(MainScreenActivity));
				StartActivity(intent);
				Finish();
			}
		}

		#region Events
		/// <summary>
		/// A set static flag on InboxActivity means the inbox is already beneath this screen, so
		/// the flag is only cleared; otherwise a new inbox is started before finishing.
		/// </summary>
		private void OnBackClick(object sender, EventArgs e)
		{
			if (InboxActivity.OpenInboxActivity)
			{
				InboxActivity.OpenInboxActivity = false;
			}
			else
			{
				Intent intent = new Intent(this, typeof(InboxActivity));
				StartActivity(intent);
			}
			Finish();
		}

		private void OnDeleteNotificationClick(object sender, EventArgs e)
		{
			// Deletes by the id read from the Intent on the last resume, then closes without
			// reopening the inbox.
			DatabaseHelper.DeleteNotificationMessage(inboxModel.NotificationId);
			Finish();
		}
		#endregion

		private void ShowDetailsMessage()
		{
			RunOnUiThread(() =>
				{
					// A null or empty time shows the current time; other text is parsed by
					// Convert.ToDateTime with the current culture, which throws on text it cannot
					// read.
					inboxDate.Text = string.IsNullOrEmpty(inboxModel.TimeString) ? GlobalConverter.FormatDateTimeNotification(DateTime.Now)
					: GlobalConverter.FormatDateTimeNotification(Convert.ToDateTime(inboxModel.TimeString));
					// Only a null title gets the default text; an empty title is shown as empty.
					inboxTitleItem.Text = inboxModel.Title != null ? inboxModel.Title : GlobalConverter.NotificationTitle();
					inboxMessageItem.Text = GlobalConverter.ConvertMessageType(inboxModel.MessageType);
					inboxContent.Text = inboxModel.Body;
				}
			);
		}

	}
}
