/*
 * Searches groups by name through ServiceHandler.SearchGroups and lets the user open or join one
 * from the results. AddTeamActivity starts background searches from text changes, the Enter key
 * and a load-more link, then passes each result back to the UI thread with RunOnUiThread, where
 * UpdateList either replaces the rows or appends to them. The activity keeps two parallel lists,
 * itemsSearch for display and resultSearch for the raw groups. They must stay index-aligned,
 * because OnListItemClick and AddTeamAdapter both find a group by its row position. AddTeamAdapter
 * draws the rows and runs the join request; PendingTeamAdapter draws the same row data in another
 * layout and wires no actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using GalriVel;
using static GalriVel.Filters;
using System.Threading.Tasks;
using AndroidHUD;
using DalveTia.Activities;
using Android.App;
using Android.Gms.Analytics;
using GoalType = DBEnums.GoalType;


namespace DalveTia
{
	[Activity (Label = "AddTeamActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]			
	public class AddTeamActivity : BaseActivity
	{
		private EditText searchEditText;
		private ListView listViewSearch;
		/// <summary>
		/// Stays null until the first UpdateList call; OnResume may pass this null to the adapter,
		/// and OnListItemClick checks for null before indexing.
		/// </summary>
		private List<MiniGroup> resultSearch = null;
		private Button cancelSearchButton;
		private LinearLayout loadMoreLinearLayout;
		private ImageView searchSpinner;
		Animation spinnerAnimation;
		private TextView loadMoreTextView;
		private RelativeLayout loadingRelativeLayout;

		private TextView searchResultsText;
		private View line;
		/// <summary>
		/// Row models kept at the same indexes as resultSearch; UpdateList clears and fills both
		/// together.
		/// </summary>
		private List<AddTeamTableItem> itemsSearch;

		/// <summary>
		/// Sent as WindowOffset. It is reset to 0 on new text, raised by 1 per load-more tap, and
		/// lowered again when a load-more request fails.
		/// </summary>
		private int offset = 0;
		/// <summary>
		/// Page size sent with each request; UpdateList shows the load-more link when a page holds
		/// at least 10 groups.
		/// </summary>
		private int windowSize = 10;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			// Create your application here
			SetContentView (Resource.Layout.AddTeamLayout);
			ActionBar.Hide ();

			SetVariablesAndEvents ();

			GoogleAnalyticsHelper.SendAppView (this);
		}

		protected override void OnStart ()
		{
			base.OnStart ();

			// Google Analytics tracker
			GoogleAnalytics.GetInstance (this).ReportActivityStart (this);
		}

		protected override void OnStop ()
		{
			base.OnStop ();

			// Google Analytics tracker
			GoogleAnalytics.GetInstance (this).ReportActivityStop (this);
		}

		protected override void OnResume ()
		{
			// Each resume installs an adapter with no rows, so the list shows empty on return from
			// TeamDetailsActivity even though resultSearch still holds the earlier groups.
			base.OnResume ();
			// Making sure that the listview is loaded, even if there is no information on it
			listViewSearch.Adapter = new AddTeamAdapter (this, new List<AddTeamTableItem> (), resultSearch);
			if (loadMoreLinearLayout != null)
				loadMoreLinearLayout.Visibility = ViewStates.Gone;
			if (line != null)
				line.Visibility = ViewStates.Gone;
			if (searchResultsText != null)
				searchResultsText.Visibility = ViewStates.Gone;
			isVisible = true;
		}

		protected override void OnPause ()
		{
			base.OnPause ();
			isVisible = false;
		}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.actitvity_add_team, menu);
			return true; // return true so that the menu pops up.
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			// Only action_cancel closes the screen, but every item is reported as handled.
			if (item.ItemId == Resource.Id.action_cancel) {
				Finish ();
			}
			return true;
		}

		/// <summary>
		/// Must run after SetContentView, since every FindViewById here reads the inflated layout;
		/// OnResume later relies on listViewSearch being assigned.
		/// </summary>
		private void SetVariablesAndEvents ()
		{
			searchSpinner = FindViewById<ImageView> (Resource.Id.searchSpinnerGroup);
			spinnerAnimation = AnimationUtils.LoadAnimation (this, Resource.Animation.spinner_animation);
			searchEditText = FindViewById<EditText> (Resource.Id.searchTeamEditText);
			searchEditText.AfterTextChanged += AfterTextChanged;
			loadingRelativeLayout = FindViewById<RelativeLayout> (Resource.Id.relativeLayoutLoadingAddTeamItem);
			loadingRelativeLayout.Visibility = ViewStates.Gone;
			searchResultsText = FindViewById<TextView> (Resource.Id.textViewSearchResultsTeam);
			searchResultsText.Visibility = ViewStates.Gone;
			loadMoreLinearLayout = FindViewById<LinearLayout> (Resource.Id.loadMoreTeamLayout);
			loadMoreTextView = FindViewById<TextView> (Resource.Id.loadMoreTeamTextView);
			loadMoreTextView.Click += LoadMoreClick;
			loadMoreLinearLayout.Visibility = ViewStates.Gone;
			line = FindViewById<View> (Resource.Id.loadMoreLine2);
			line.Visibility = ViewStates.Gone;

			itemsSearch = new List<AddTeamTableItem> ();

			listViewSearch = FindViewById<ListView> (Resource.Id.addTeamListView);
			// Removing the handler before adding it keeps a single subscription if this method
			// runs again.
			listViewSearch.ItemClick -= OnListItemClick;
			listViewSearch.ItemClick += OnListItemClick;

			cancelSearchButton = FindViewById<Button> (Resource.Id.cancelButtonTeamSearch);
			cancelSearchButton.Click += (sender, e) => {
				Finish ();
			};

			// Fires for every key, so any keystroke shows the spinner and resets offset, but only
			// an Enter key-down starts a search. Leaving Handled false for other keys lets them
			// reach the EditText, so typing still works.
			searchEditText.KeyPress += (sender, e) => {
				TurnSpinnerOn ();
				offset = 0;
				e.Handled = false;
				if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Enter) {
					e.Handled = true;
					if (searchEditText.Text != string.Empty) {
						// Unlike SearchTeams, this path does not compare the query with the
						// current text before applying the result, and it always replaces the
						// list; on an exception it only stops the spinner.
						Task.Factory.StartNew (() => {
							try {
								GroupFilter filter = new GroupFilter ();
								filter.TheString = this.searchEditText.Text;
								filter.CallerApp = (byte)GlobalBundle.CallerApp;
								filter.WindowOffset = this.offset;
								filter.WindowSize = this.windowSize;
								filter.IsPublic = 2;
								var resultSearchTemp = ServiceHandler.Instance.SearchGroups (GlobalBundle.session.SessionId, filter);
								if (resultSearchTemp != null) {
									RunOnUiThread (() => {
										UpdateList (resultSearchTemp, true, true);
									});
								}
							} catch (Exception) {
								RunOnUiThread (() => {
									TurnSpinnerOff ();
								});

							}
						});
					} else {
						// Empty text installs an empty adapter instead of searching.
						listViewSearch.Adapter = new AddTeamAdapter (this, new List<AddTeamTableItem> (), resultSearch);
						TurnSpinnerOff ();
					}
				}
			};
		}

		/// <summary>
		/// Shared by AfterTextChanged (sender is the EditText) and LoadMoreClick (sender is the
		/// load-more TextView). The query is captured before the background task starts, so a late
		/// response can be matched against the text shown when it arrives.
		/// </summary>
		private void SearchTeams (object sender, EventArgs e) {
			if (searchEditText.Text != string.Empty) {
				string query = searchEditText.Text;
				Task.Factory.StartNew (() => {
					try {
						GroupFilter filter = new GroupFilter ();
						filter.TheString = query;
						filter.CallerApp = (byte)GlobalBundle.CallerApp;
						filter.WindowOffset = this.offset;
						filter.WindowSize = this.windowSize;
						filter.IsPublic = 2;
						var resultSearchTemp = ServiceHandler.Instance.SearchGroups (GlobalBundle.session.SessionId, filter);
						if (resultSearchTemp != null) {
							RunOnUiThread (() => {
								// Drops stale responses: if "ab" was sent and the user has since
								// typed "abc", the "ab" result arrives, fails this check and is
								// ignored.
								if (query != searchEditText.Text)
									return;
								// An exact type match on EditText picks a new search, which clears
								// the rows and skips scrolling; any other sender appends a page
								// and scrolls to the end.
								if (sender.GetType () == typeof(EditText)) {
									UpdateList (resultSearchTemp, true, true);
								} else {
									UpdateList (resultSearchTemp, false);
								}
							});
						}
					} catch (Exception) {
						RunOnUiThread (() => {
							// Undoes LoadMoreClick's increment after a failed page, so the next
							// tap asks for the same window again; the link is re-enabled here
							// because UpdateList is never reached.
							if (sender.GetType () != typeof(EditText))
								offset--;
							loadMoreTextView.Enabled = true;
							TurnSpinnerOff ();
						});

					}
				});
			} else {
				// Empty text also hides the results label that TurnSpinnerOn showed.
				listViewSearch.Adapter = new AddTeamAdapter (this, new List<AddTeamTableItem> (), resultSearch);
				TurnSpinnerOff ();
				searchResultsText.Visibility = ViewStates.Gone;
			}
		}

		/// <summary>
		/// Runs on the UI thread. With clearList set, both lists are emptied together, and each
		/// group is added to both at the same index, which keeps the row-to-group mapping intact.
		/// </summary>
		private void UpdateList (List<MiniGroup> list, bool clearList, bool first = false)
		{
			if (resultSearch == null) {
				resultSearch = new List<MiniGroup> ();
			}
			if (clearList) {
				itemsSearch.Clear ();
				this.resultSearch.Clear ();
			}

			foreach (MiniGroup group in list) {

				// The add button shows only when the status matches none of the listed
				// memberships; for example, a Requested status hides it. A null UsersStatus makes
				// every comparison false, so the button shows.
				bool shouldAddButtonAppear = !(group.UsersStatus == (byte)DBEnums.MembershipStatus.Confirmed || group.UsersStatus == (byte)DBEnums.MembershipStatus.Banned || group.UsersStatus == (byte)DBEnums.MembershipStatus.Banned || group.UsersStatus == (byte)DBEnums.MembershipStatus.Requested
				                             || group.UsersStatus == (byte)DBEnums.MembershipStatus.Invited || group.UsersStatus == (byte)DBEnums.MembershipStatus.Admin || group.UsersStatus == (byte)DBEnums.MembershipStatus.Creator
				                             || group.UsersStatus == (byte)DBEnums.MembershipStatus.Invited);
				
				itemsSearch.Add (new AddTeamTableItem () {
					Heading = group.Name,
					ImageResource = group.GroupPicThumbnail,
					GoalSettings = group.GoalTypes,
					ShouldAddButtonBeSeen = shouldAddButtonAppear,
				});
				resultSearch.Add (group);
			}
			// If the text was cleared before the response came back, the rows are left unchanged,
			// but the spinner still stops and the link is re-enabled below. The load-more link is
			// only made visible here: a page of 10 shows it, while a page of 7 leaves it as it
			// was.
			if (searchEditText.Text.Length > 0) {
				if (list.Count >= 10) {
					loadMoreLinearLayout.Visibility = ViewStates.Visible;
					line.Visibility = ViewStates.Visible;
				}
				// A new adapter over the full lists is built on every update, so appended pages
				// appear only through this rebuild.
				listViewSearch.Adapter = new AddTeamAdapter (this, itemsSearch, resultSearch);
				if (!first) {
					// End of list
					listViewSearch.Post (() => {
						listViewSearch.SetSelection (listViewSearch.Count - 1);
					});
				}
			}
			// Re-enables the link that LoadMoreClick disabled.
			loadMoreTextView.Enabled = true;
			TurnSpinnerOff ();
		}

		private void OnListItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
			Intent intent = new Intent (this, typeof (TeamDetailsActivity));
			// Checks the position against resultSearch, since the list may be showing the empty
			// adapter installed by OnResume.
			if (resultSearch != null && e.Position < resultSearch.Count) {
				intent.PutExtra ("groupId", resultSearch [e.Position].GroupId);
				intent.PutExtra ("isMsgBoardLocked", resultSearch [e.Position].MsgBoardLocked);
				intent.PutExtra ("adminId", resultSearch [e.Position].Leader.UserId);
				intent.PutExtra ("groupName", resultSearch [e.Position].Name);
				// UsersStatus.Value throws InvalidOperationException when the status is null, and
				// Leader must be non-null for the line above.
				intent.PutExtra ("usersStatus", (int)resultSearch [e.Position].UsersStatus.Value);
				intent.PutExtra ("isPublic", resultSearch [e.Position].IsPublic);
				base.StartActivity (intent);
			}
		}

		void AfterTextChanged (object sender, AfterTextChangedEventArgs e)
		{
			// Every edit starts again from the first window and hides load-more until the new
			// result decides.
			loadMoreLinearLayout.Visibility = ViewStates.Gone;
			line.Visibility = ViewStates.Gone;
			TurnSpinnerOn ();
			offset = 0;
			SearchTeams (sender, e);
		}

		void LoadMoreClick (object sender, EventArgs e)
		{
			TurnSpinnerOn ();
			offset++;
			// Disabled so a second tap cannot send another page while one is pending; UpdateList
			// or the failure path in SearchTeams turns it back on.
			loadMoreTextView.Enabled = false;
			SearchTeams (sender, e);
		}

		void TurnSpinnerOn ()
		{
			loadingRelativeLayout.Visibility = ViewStates.Visible;
			// Also shows the results label; TurnSpinnerOff hides only the loading layout, so the
			// label stays visible.
			searchResultsText.Visibility = ViewStates.Visible;
			searchSpinner.StartAnimation (spinnerAnimation);
		}

		void TurnSpinnerOff ()
		{
			searchSpinner.ClearAnimation ();
			loadingRelativeLayout.Visibility = ViewStates.Gone;
		}



	}

	/// <summary>
	/// Row model for both adapters; GoalSettings holds GoalType values as bytes, and the adapters
	/// use them to choose icons.
	/// </summary>
	public class AddTeamTableItem
	{
		public string Heading { get; set; }

		public string ImageResource { get; set; }

		public List<byte> GoalSettings { get; set; }

		public bool ShouldAddButtonBeSeen { get; set; }

		public AddTeamTableItem ()
		{
		}

		public AddTeamTableItem (string heading)
		{
			Heading = heading;
		}
	}


	/// <summary>
	/// Draws search rows from items and uses result, at the same indexes, to find the group behind
	/// each add button.
	/// </summary>
	public class AddTeamAdapter : BaseAdapter<AddTeamTableItem>
	{
		List<AddTeamTableItem> items;
		Activity context;
		List<MiniGroup> result;

		bool processingClickAddFriend = false;


		List<int> addedEventPositions;

		public AddTeamAdapter (Activity context, List<AddTeamTableItem> items, List<MiniGroup> result) : base ()
		{
			this.context = context;
			this.items = items;
			this.result = result;
			addedEventPositions = new List<int> ();
		}

		public override long GetItemId (int position)
		{
			return position;
		}

		public override AddTeamTableItem this [int position] {
			get { return items [position]; }
		}

		public override int Count {
			get { return items.Count; }
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			// Rows are recycled through convertView, so every icon is cleared and the click
			// handler is re-subscribed on each bind, so nothing from the previous row remains.
			AddTeamTableItem item = items [position];
			View view = convertView;
			if (view == null)
				view = context.LayoutInflater.Inflate (Resource.Layout.AddTableItem, null);

			view.FindViewById<TextView> (Resource.Id.textViewAddTeamItem).Text = item.Heading;


			HelperMethods.DisplayImage (item.ImageResource, Resource.Id.teamImageItemSearch, view, false);

			// set the icons depending on the types of goals the team has 
			view.FindViewById<ImageView> (Resource.Id.imageTimeAddTeamItem).SetImageDrawable (null);
			view.FindViewById<ImageView> (Resource.Id.imageSmileyFaceAddTeamItem).SetImageDrawable (null);
			view.FindViewById<ImageView> (Resource.Id.imageSponsorAddTeamItem).SetImageDrawable (null);
			view.FindViewById<ImageView> (Resource.Id.imageRecurringAddTeamItem).SetImageDrawable (null);
			view.FindViewById<ImageView> (Resource.Id.imageDonationAddTeamItem).SetImageDrawable (null);
			view.FindViewById<ImageView> (Resource.Id.imageLiveAddTeamItem).SetImageDrawable (null);
			if (item.GoalSettings != null) {
				if (item.GoalSettings.Contains ((byte)GoalType.Time)) {
					view.FindViewById<ImageView> (Resource.Id.imageTimeAddTeamItem).SetImageResource (Resource.Drawable.StopWatch);
				}
				if (item.GoalSettings.Contains ((byte)GoalType.Event)) {
					view.FindViewById<ImageView> (Resource.Id.imageSmileyFaceAddTeamItem).SetImageResource (Resource.Drawable.ic_event_oneicon);
				}
				if (item.GoalSettings.Contains ((byte)GoalType.Sponsor)) {
					view.FindViewById<ImageView> (Resource.Id.imageSponsorAddTeamItem).SetImageResource (Resource.Drawable.ic_sponsor_oneicon);
				}
				if (item.GoalSettings.Contains ((byte)GoalType.Recurring)) {
					view.FindViewById<ImageView> (Resource.Id.imageRecurringAddTeamItem).SetImageResource (Resource.Drawable.ic_recurring_oneicon);
				}
				if (item.GoalSettings.Contains ((byte)GoalType.Donation)) {
					view.FindViewById<ImageView> (Resource.Id.imageDonationAddTeamItem).SetImageResource (Resource.Drawable.cash_flowee22_x72);
				}
				if (item.GoalSettings.Contains ((byte)GoalType.Basic)) {
					view.FindViewById<ImageView> (Resource.Id.imageLiveAddTeamItem).SetImageResource (Resource.Drawable.Bolt72);
				}
			}
			// Stores the position on the button so AddTeamClick can find the matching group in
			// result; it is rewritten on each bind because views are reused.
			view.FindViewById<ImageView> (Resource.Id.addTeamItemButton).Tag = position;
			processingClickAddFriend = false;
			if (item.ShouldAddButtonBeSeen) {
				view.FindViewById<ImageView> (Resource.Id.addTeamItemButton).Visibility = ViewStates.Visible;
				// remove if it was set before avoiding multiple set of the same event to the same button
				view.FindViewById<ImageView> (Resource.Id.addTeamItemButton).Click -= AddTeamClick;
				view.FindViewById<ImageView> (Resource.Id.addTeamItemButton).Click += AddTeamClick;
				view.FindViewById<ImageView> (Resource.Id.addTeamItemButton).SetColorFilter (new Android.Graphics.Color (61, 216, 76));  // green if enabled
			} else
				view.FindViewById<ImageView> (Resource.Id.addTeamItemButton).Visibility = ViewStates.Gone; // this hides the button

			return view;
		}


		/// <summary>
		/// The add team button is the one at the right of each team
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void AddTeamClick (object sender, EventArgs e)
		{
			// Shows a HUD with an indefinite duration while JoinGroup runs on a background thread;
			// the button's Tag position selects the group.
			AndHUD.Shared.Show (context, "Loading...", -1, MaskType.Clear, null);
			Task.Factory.StartNew (() => {
				try {
					int pos = (int)((View)sender).Tag;
					string groupId = result [pos].GroupId.ToString ();
					bool isAdded = ServiceHandler.Instance.JoinGroup (GlobalBundle.session.SessionId, GlobalBundle.localUser.UserId.ToString (), groupId);
					// On success the group is saved to the local database and the host activity
					// finishes. When JoinGroup returns false, the HUD is dismissed and no message
					// is shown.
					if (isAdded) {
						DbMiniGroup teamRelation = Converter.ToDbContract (result [pos]);

						DatabaseHelper.InsertTeam (teamRelation);

						context.Finish ();
					} 

					context.RunOnUiThread (() => {
						AndHUD.Shared.Dismiss ();
					});
				} catch (Exception ex) {
					// Any exception, including one from the Tag cast or the index lookup, is shown
					// as an alert with its message after the HUD closes.
					context.RunOnUiThread (() => {
						AlertDialog.Builder alert = new AlertDialog.Builder (context);
						alert.SetTitle ("Unable to join to the team");
						alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
						alert.SetMessage (ex.Message);
						alert.SetPositiveButton ("OK", (ss, ee) => { });
						AndHUD.Shared.Dismiss ();
						alert.Show ();
					});
				}
			}
			);
		}

		/// <summary>
		/// Requests notifications for the local user since one minute before now, without a window,
		/// and stores only the first one; First throws InvalidOperationException if the service
		/// returns none.
		/// </summary>
		void RefreshNotifications ()
		{
			NotificationsFilter filterRequest = new NotificationsFilter () {
				UserId = GlobalBundle.localUser.UserId.Value,
				CallerApp = (byte)GlobalBundle.CallerApp,
				LastSyncTime = DateTime.UtcNow.AddMinutes (-1).ToString (),
				NoWindowFilter = true
			};

			GalriVel.Notification notification = ServiceHandler.Instance.GetFilteredNotifications (GlobalBundle.session.SessionId, filterRequest).First ();

			DatabaseHelper.InsertNotification (Converter.ToDbNotification (notification));
		}
	}

	/// <summary>
	/// Draws the same row model in the pending-team layout, with no click handling.
	/// </summary>
	public class PendingTeamAdapter : BaseAdapter<AddTeamTableItem>
	{
		List<AddTeamTableItem> items;
		Activity context;

		public PendingTeamAdapter (Activity context, List<AddTeamTableItem> items) : base ()
		{
			this.context = context;
			this.items = items;
		}

		public override long GetItemId (int position)
		{
			return position;
		}

		public override AddTeamTableItem this [int position] {
			get { return items [position]; }
		}

		public override int Count {
			get { return items.Count; }
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			AddTeamTableItem item = items [position];
			View view = convertView;
			if (view == null)
				view = context.LayoutInflater.Inflate (Resource.Layout.PendingTeamAdapter, null);

			view.FindViewById<TextView> (Resource.Id.pendingTeamItemHeadingTextView).Text = item.Heading;
			HelperMethods.DisplayImage (item.ImageResource, Resource.Id.pendingTeamItemImageView, view, false);


			// GoalSettings must be non-null here, since this adapter has no null check. Invisible
			// keeps each icon's space, so icons line up across rows.
			view.FindViewById<ImageView> (Resource.Id.pendingTeamImageViewTime).Visibility = item.GoalSettings.Contains ((byte)GoalType.Time) ? ViewStates.Visible : ViewStates.Invisible;
			view.FindViewById<ImageView> (Resource.Id.pendingTeamImageViewEvent).Visibility = item.GoalSettings.Contains ((byte)GoalType.Event) ? ViewStates.Visible : ViewStates.Invisible;
			view.FindViewById<ImageView> (Resource.Id.pendingTeamImageViewSponsor).Visibility = item.GoalSettings.Contains ((byte)GoalType.Sponsor) ? ViewStates.Visible : ViewStates.Invisible;
			view.FindViewById<ImageView> (Resource.Id.pendingTeamImageViewLive).Visibility = item.GoalSettings.Contains ((byte)GoalType.Basic) ? ViewStates.Visible : ViewStates.Invisible;
			view.FindViewById<ImageView> (Resource.Id.pendingTeamImageViewRecurring).Visibility = item.GoalSettings.Contains ((byte)GoalType.Recurring) ? ViewStates.Visible : ViewStates.Invisible;
			view.FindViewById<ImageView> (Resource.Id.pendingTeamImageViewPledge).Visibility = item.GoalSettings.Contains ((byte)GoalType.Donation) ? ViewStates.Visible : ViewStates.Invisible;

			return view;
		}
	}



}
