/*
 * Shows the user's friends from the local database and refreshes them from the server in the
 * background. OnResume reads the cached friends, then either starts GetFriendsFromServer or draws
 * the cache at once. The server path replaces the stored rows, reads them back, and redraws on the
 * UI thread through refreshListFriend. refreshListFriend turns `friends` into display rows for a
 * FriendsFragmentAdapter. Clicks look up `friends` by row position, so rows and `friends` must
 * keep the same order. A static reference set in OnActivityCreated lets other code reach the live
 * fragment through GetInstance and call UpdateFriends.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Content;
using GalriVel;
using DalveTia.Controls;
using System.Linq;
using AndroidHUD;
using System.Threading.Tasks;
using SQLite;
using Android.Graphics;
using Android.Graphics.Drawables;


namespace DalveTia
{
	public class FriendsFragment : Android.App.Fragment
	{
		private ListView listView;
		/// <summary>
		/// Holds the last fragment whose OnActivityCreated ran. It stays null until then, so
		/// GetInstance callers must check it.
		/// </summary>
		private static FriendsFragment friendsFragment = null;
		private List<FriendsTableItem> items;
		private RelativeLayout loadingFriendsRelativeLayout;
		private ImageView spinnerImageView;
		private Activity mActivity;
		private Android.Views.Animations.Animation spinnerAnimation;
		/// <summary>
		/// This list feeds both the rows built in refreshListFriend and the lookup in OnItemClick.
		/// It is replaced as a whole on each read, never edited in place.
		/// </summary>
		List<DbFriend> friends = new List<DbFriend> ();
		/// <summary>
		/// Stops overlapping server fetches. It is set before the task starts and cleared only in
		/// the continuation on the UI thread.
		/// </summary>
		private bool isGettingData = false;

		public static FriendsFragment NewInstance ()
		{
			var frag1 = new FriendsFragment ();
			return frag1;
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate (Resource.Layout.friends_fragment, container, false);
		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);


			listView = View.FindViewById<ListView> (Resource.Id.listView1);
			loadingFriendsRelativeLayout = View.FindViewById<RelativeLayout> (Resource.Id.LoadingFriendsRelLayout);
			spinnerImageView = View.FindViewById<ImageView> (Resource.Id.spinnerImage);

			// mActivity is set in OnAttach, which runs before OnActivityCreated, so it is already
			// available here.
			spinnerAnimation = Android.Views.Animations.AnimationUtils.LoadAnimation (mActivity, Resource.Animation.spin_animation);
			spinnerImageView.StartAnimation (spinnerAnimation);

			EditText friendEntrySubmit = View.FindViewById<EditText> (Resource.Id.addFriendEditView);

			//Start add Friends activity
			friendEntrySubmit.Touch += (sender, e) => {
				if (e.Event.Action == MotionEventActions.Up) {
					var addFriendsIntent = new Intent (Activity, typeof(AddFriendsActivity));
					StartActivity (addFriendsIntent);
				}
			};

			friendsFragment = this;
		}

		public override void OnAttach (Activity activity)
		{
			base.OnAttach (activity);
			mActivity = activity;
		}
	
		/// <summary>
		/// Without a connection it shows a dialog and opens nothing. With a connection it passes
		/// the chosen friend's data to FriendDetailsActivity. The analytics event is sent in every
		/// case.
		/// </summary>
		private void OnItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
			if (!HelperMethods.IsNetworkConnectionOn (Activity, false)) {
				Activity.RunOnUiThread (() => {
					var builder = new AlertDialog.Builder (Activity);
					builder.SetTitle ("No Internet connection");
					builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					builder.SetMessage ("Please check your connection and try again");

					builder.SetPositiveButton ("OK", (ss, ee) => {

					});
					// Closes any progress overlay still showing before the dialog appears.
					AndHUD.Shared.Dismiss ();      
					builder.Show ();
				});
			} else {	
				try {
					var friendDetailsIntent = new Intent (Activity, typeof(FriendDetailsActivity));
                    
					friendDetailsIntent.PutExtra ("friendId", friends [e.Position].UserId);
					friendDetailsIntent.PutExtra ("friendName", friends [e.Position].ProfileName);
					// Value throws if RelationshipToUser is null; the empty catch then drops the
					// click without opening anything. A missing score is sent as 0.
					friendDetailsIntent.PutExtra ("relationshipToUser", (int)friends [e.Position].RelationshipToUser.Value);
					friendDetailsIntent.PutExtra ("userPicThumbnail", friends [e.Position].UserPicThumbnail);
					friendDetailsIntent.PutExtra ("score", (double)(friends [e.Position].Score ?? 0));
					StartActivity (friendDetailsIntent);
				} catch {
				}
			}

			// This runs after both branches, even when the details intent failed and the catch
			// swallowed the error.
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "FriendsListViewClick");
		}

		public static FriendsFragment GetInstance ()
		{
			return friendsFragment;
		}

		/// <summary>
		/// The server call runs on a background task, and the list is redrawn afterwards on the UI
		/// thread. A second call while one is running returns at once.
		/// </summary>
		public void GetFriendsFromServer ()
		{
            if(isGettingData)
            {
                return;
            }
            isGettingData = true;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    List<MiniUser> faArray = ServiceHandler.Instance.GetFriends(GlobalBundle.session.SessionId);
                    List<DbFriend> dbFriends = faArray.Select(friend => new DbFriend()
                    {
                        UserId = friend.UserId,
                        ProfileName = friend.ProfileName,
                        UserPicThumbnail = friend.UserPicThumbnail,
                        About = friend.About,
                        Score = friend.Score,
                        RelationshipToUser = friend.RelationshipToUser
                    }).ToList();
                    // The database is replaced first and then read back, so `friends` matches what
                    // is stored rather than the raw server reply.
                    DatabaseHelper.DeleteAndInsertFriendsInDB(dbFriends);
                    friends = DatabaseHelper.GetFriends();
                }
                catch
                {
                    // On failure `friends` keeps its earlier value, and the warning is shown only
                    // while the activity is still alive.
                    if (mActivity != null && !mActivity.IsFinishing)
                    {
                        mActivity.RunOnUiThread(() =>
                        {
                            var builder = new AlertDialog.Builder(mActivity);
                            builder.SetTitle("Warning");
                            builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            builder.SetMessage("Get friend list failed, please try again later.");

                            builder.SetPositiveButton("OK", (ss, ee) =>
                            {

                            });
                            builder.Show();
                        });
                    }
                }
            }).ContinueWith(task => mActivity.RunOnUiThread(() =>
            {
                // The continuation runs after success and after failure alike, so the list is
                // always redrawn and the flag always cleared.
                refreshListFriend();
                isGettingData = false;
            }));
		}
	
		public override void OnResume ()
		{
			base.OnResume ();

			items = new List<FriendsTableItem> ();
			friends = DatabaseHelper.GetFriends ();

			// When NetworkingFragment.isFromNetworkTab is set, the server fetch is skipped once
			// and the flag is reset. Offline, the cached friends are drawn.
			if (HelperMethods.IsNetworkConnectionOn (Activity, false) && !NetworkingFragment.isFromNetworkTab) {
				GetFriendsFromServer ();
			} else {
				NetworkingFragment.isFromNetworkTab = false;
				refreshListFriend ();
			}
		}

		public void UpdateFriends ()
		{
			try
			{
				friends = DatabaseHelper.GetFriends ();
				refreshListFriend();
			}catch{
			}
		}

		/// <summary>
		/// A null `friends` leaves the screen as it is. An empty list hides both the list and the
		/// loading layout. Otherwise each friend becomes a row. Percent is Score × 100, rounded to
		/// even on midpoints: 0.736 becomes "74%", 0.725 becomes 72.5 and rounds to "72%", and a
		/// null score gives "".
		/// </summary>
		private void refreshListFriend()
		{
			if(friends == null)
				return;

			if (friends.Count > 0) {

				if (items == null) {
					items = new List<FriendsTableItem> ();
				} else {
					items.Clear ();
				}

				foreach (DbFriend friend in friends) {

					items.Add (new FriendsTableItem () {
						Heading = friend.ProfileName,
						SubHeading = friend.About,
						ImageResource = friend.UserPicThumbnail,
						Percent = friend.Score.HasValue ? Math.Round (((decimal)friend.Score.Value * 100), 0).ToString () + "%" : ""
					});
				}

				if (items.Count > 0) {
					listView.Visibility = ViewStates.Visible;
					loadingFriendsRelativeLayout.Visibility = ViewStates.Gone;
					// A new adapter is built on every refresh rather than updating the old one.
					listView.Adapter = new FriendsFragmentAdapter (Activity, items);
					listView.ItemClick -= OnItemClick;
					// Removing the handler before adding it keeps one click handler, however many
					// times the list is refreshed.
					listView.ItemClick += OnItemClick;
				}
			} else {
				listView.Visibility = ViewStates.Gone;
				loadingFriendsRelativeLayout.Visibility = ViewStates.Gone;
			}
		}

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

		}

	}

	/// <summary>
	/// Display-only row data built from a DbFriend. Percent is already formatted text.
	/// </summary>
	public class FriendsTableItem
	{
		public string Heading {
			get;
			set;
		}

		public string SubHeading {
			get;
			set;
		}

		public string ImageResource {
			get;
			set;
		}
		public string Percent {
			get;
			set;
		}

		public FriendsTableItem ()
		{
		}

		public FriendsTableItem (string heading)
		{
			Heading = heading;
		}
	}

	/// <summary>
	/// Draws FriendsTableItem rows from the list it was given. The item id is simply the row
	/// position.
	/// </summary>
	public class FriendsFragmentAdapter : BaseAdapter<FriendsTableItem>
	{
		List<FriendsTableItem> items;
		Activity context;

		public FriendsFragmentAdapter (Activity context, List<FriendsTableItem> items) : base ()
		{
			this.context = context;
			this.items = items;
		}

		public override long GetItemId (int position)
		{
			return position;
		}

		public override FriendsTableItem this [int position] {  
			get { return items [position]; }
		}

		public override int Count {
			get { return items.Count; }
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			FriendsTableItem item = items [position];
			View view = convertView;
			// A recycled row view is reused when given. Only new rows are inflated, with no
			// parent.
			if (view == null)
				view = context.LayoutInflater.Inflate (Resource.Layout.friend_list_item, null);

			view.FindViewById<TextView> (Resource.Id.heading).Text = item.Heading;
			view.FindViewById<TextView> (Resource.Id.subheading).Text = item.SubHeading;
			view.FindViewById<TextView> (Resource.Id.percentFriend).Text = item.Percent;

			HelperMethods.DisplayImage (item.ImageResource, Resource.Id.image, view, false);

			return view;
		}
	}
}
