/*
 * Backs two Android list views of users: AddFriendAdapter draws rows with a name, a picture and a
 * green add button, and PendingFriendAdapter draws read-only rows with a heading and a subheading.
 * Tapping an add button first checks the network. It then shows a loading overlay and hands the
 * request to a background task, which calls the friend service with the current session and closes
 * the hosting activity when the service reports success. UI work from that task, such as
 * dismissing the overlay or showing an error dialog, is posted back through RunOnUiThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Graphics;
using GalriVel;
using Android.Views.InputMethods;
using System.Threading.Tasks;
using Android.Content;
using AndroidHUD;

namespace DalveTia
{
	/// <summary>
	/// A row position indexes two lists: items supplies what is drawn, and result supplies the user
	/// id sent to the service. The two lists must therefore keep the same order and length.
	/// </summary>
	public class AddFriendAdapter : BaseAdapter<AddFriendTableItem>
	{

		List<AddFriendTableItem> items;
		Activity context;
		List<MiniUser> result ;
		List<int> addedEventPositions;
		bool processingClickAddFriend = false;
		public AddFriendAdapter(Activity context, List<AddFriendTableItem> items,List<MiniUser> result) : base()
		{
			this.context = context;
			this.items = items;
			this.result = result;
			addedEventPositions = new List<int> ();
		}

		public override long GetItemId(int position)
		{
			return position;
		}
		public override AddFriendTableItem this[int position]
		{
			get 
			{ 
				return items[position]; 
			}
		}
		public override int Count
		{
			get { return items.Count; }
		}
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			AddFriendTableItem item = items [position];
			View view = convertView;
			if (view == null) // no view to re-use, create new
				view = context.LayoutInflater.Inflate( Resource.Layout.AddFriendRowView, null);
			view.FindViewById<TextView>(Resource.Id.txtFriendAdd).Text = item.Heading;
			HelperMethods.DisplayImage (item.ImageResource, Resource.Id.imgUserImage, view,false);
			// The position is written to the button on every call because recycled row views come
			// back for other positions; ExecuteAdd reads it back to pick the user.
			view.FindViewById<ImageView>(Resource.Id.imgAddFriend).Tag = position;
			processingClickAddFriend = false;
			// Rows whose request was already sent hide the button, so they cannot start another
			// add.
			if (item.IsRequestSent) {
				view.FindViewById<ImageView> (Resource.Id.imgAddFriend).Visibility = ViewStates.Gone;
			} else {
				view.FindViewById<ImageView> (Resource.Id.imgAddFriend).Visibility = ViewStates.Visible;
				view.FindViewById<ImageView>(Resource.Id.imgAddFriend).SetImageResource(Resource.Drawable.transparentup);
				view.FindViewById<ImageView>(Resource.Id.imgAddFriend).SetColorFilter(new Android.Graphics.Color(61,216,76));
				// Removing the handler before adding it keeps exactly one handler on a recycled
				// button. Without this, each reuse would stack another handler, and one tap would
				// send several requests.
				view.FindViewById<ImageView> (Resource.Id.imgAddFriend).Click -= AddFriendClick;
				view.FindViewById<ImageView> (Resource.Id.imgAddFriend).Click += AddFriendClick;
			}
			return view;
		}


		void AddFriendClick (object sender, EventArgs e)
		{
			// Without a connection, only a dialog is shown and no overlay or request is started.
			if (!HelperMethods.IsNetworkConnectionOn (context, false)) {
				context.RunOnUiThread (() => {
					AlertDialog.Builder builder = new AlertDialog.Builder (context);
					builder.SetTitle ("No Internet connection");
					builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					builder.SetMessage ("Please check your connection and try again");
					builder.SetPositiveButton ("OK", (ss, ee) => {});
					builder.Show ();

				});
				return;
			}
				
			AndHUD.Shared.Show(context, "Loading...",-1,MaskType.Clear);
			// The service call runs off the UI thread, and the overlay stays up until ExecuteAdd
			// dismisses it.
			Task.Factory.StartNew(() => ExecuteAdd(sender)); //to exetute in background
		}

		void ExecuteAdd (object sender)
		{
			try {
				int position = (int)((View)sender).Tag;
				string userId = result [position].UserId.ToString();
				// On a true result the activity is finished before the overlay is dismissed. On
				// false the overlay is simply dismissed and the list stays open.
				var added = ServiceHandler.Instance.AddFriend (GlobalBundle.session.SessionId, userId);
				if(added){
					context.Finish();
				}

				context.RunOnUiThread (()=>{
					AndHUD.Shared.Dismiss();
					});
			} catch (Exception ex) {
				// Any failure ends here, including the Tag cast and the service call; the overlay
				// is dismissed and the exception message is shown in a dialog.
				context.RunOnUiThread (() => {
					AlertDialog.Builder builder = new AlertDialog.Builder(context);
					builder.SetTitle("Unable to add a friend");
					builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
					builder.SetMessage(ex.Message);
					builder.SetPositiveButton("OK", (ss, ee) => {});
					AndHUD.Shared.Dismiss();
					builder.Show();
				});

			}
		}

		/// <summary>
		/// Fetches notifications from one minute before now, takes the first one returned and
		/// stores it in the local database; First throws if the service returns none.
		/// </summary>
		void RefreshNotifications ()
		{
			var filter = new GalriVel.Filters.NotificationsFilter {
				UserId = GlobalBundle.localUser.UserId.Value,
				CallerApp = 1,
				LastSyncTime = DateTime.UtcNow.AddMinutes(-1).ToString(),
				NoWindowFilter = true
			};

			var latestNotification = ServiceHandler.Instance.GetFilteredNotifications (GlobalBundle.session.SessionId, filter).First();
			DatabaseHelper.InsertNotification (Converter.ToDbNotification (latestNotification));
		}

		static EventHandler<DialogClickEventArgs> ask;
	}

	public class PendingFriendAdapter : BaseAdapter<AddFriendTableItem>
	{

		List<AddFriendTableItem> items;
		Activity context;


		public PendingFriendAdapter(Activity context, List<AddFriendTableItem> items) : base()
		{
			this.context = context;
			this.items = items;
		}

		public override long GetItemId(int position)
		{
			return position;
		}
		public override AddFriendTableItem this[int position]
		{
			get 
			{ 
				return items[position]; 
			}
		}
		public override int Count
		{
			get { return items.Count; }
		}
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			AddFriendTableItem item = items [position];
			View view = convertView;
			if (view == null) // no view to re-use, create new
				view = context.LayoutInflater.Inflate( Resource.Layout.PendingFriendchild, null);
			view.FindViewById<TextView>(Resource.Id.txtFriendPend).Text = item.Heading;
			view.FindViewById<TextView>(Resource.Id.txtFriendPend1).Text = item.SubHeading;
			HelperMethods.DisplayImage (item.ImageResource, Resource.Id.imgPend, view,false);
			return view;
		}

	}
}
