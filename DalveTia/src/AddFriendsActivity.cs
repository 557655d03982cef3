/*
 * Lets the signed-in user search other profiles by name and open one. Typing in the search box, or
 * pressing Enter, starts a background ServiceHandler search that excludes the local user and asks
 * for windowSize results at window offset offset. Replies come back on the UI thread through
 * UpdateList, which rebuilds the row list and sets a new AddFriendAdapter. Tapping load more
 * raises offset and appends the next window, and a failed load-more lowers offset again. The
 * searchVersion counter drops late replies to superseded text searches, and tapping a row opens
 * FriendDetailsActivity with that profile's data.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Graphics;
using Android.Content.PM;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Gms.Analytics;
using Android.Text;
using Android.Views.Animations;
using Android.Views;
using static GalriVel.Filters;
using GalriVel;
using DalvaNix.SwipeListViewLib;
using DalveTia.Activities;
using System;
using AndroidHUD;

namespace DalveTia
{
    /// <summary>
    /// Portrait-only screen; OnCreate hides the action bar, while the menu handlers below close the
    /// screen on the cross item.
    /// </summary>
    [Activity(Label = "AddFriendsActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class AddFriendsActivity : BaseActivity
    {
        /// <summary>
        /// Profiles behind the rows on screen, kept in the same order as itemsSearch so that a row
        /// position picks its profile in OnListItemClick; stays null until the first UpdateList.
        /// </summary>
        private List<MiniUser> resultSearch = null;
        private EditText searchEditText;
        private ListView listViewSearch;
        private Android.Widget.Button cancelSearchButton;
        /// <summary>
        /// Window offset sent with each search: reset to 0 on new text or any key press, raised by
        /// one for each load-more tap, and lowered by one again by SearchFailed when a load-more
        /// fails.
        /// </summary>
        private int offset = 0;
        /// <summary>
        /// Raised once for each text search that SearchProfiles starts; a reply is applied only if
        /// its captured number still equals this. E.g. typing "ab" then "abc" gives versions 1 and
        /// 2, and if reply 1 arrives last then 1 != 2 and it is dropped.
        /// </summary>
        private int searchVersion = 0;
        private LinearLayout loadMoreLinearLayout;
        private TextView loadMoreTextView;
        private ImageView searchSpinner;
        /// <summary>
        /// Number of profiles requested per search.
        /// </summary>
        private int windowSize = 10;
        private Animation spinnerAnimation;
        private RelativeLayout loadingRelativeLayout;
        private TextView searchResultsText;
        private View line;
        /// <summary>
        /// Display rows handed to AddFriendAdapter, index-aligned with resultSearch.
        /// </summary>
        private List<AddFriendTableItem> itemsSearch;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.AddFriendsActivity);
            ActionBar.Hide();
            // Views are looked up and wired here before OnResume reads listViewSearch and the
            // other views.
            SetVariablesAndEvents();
            GoogleAnalyticsHelper.SendAppView(this);
        }

        protected override void OnStart()
        {
            base.OnStart();
            GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
        }

        protected override void OnStop()
        {
            base.OnStop();
            GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Each resume starts from a fresh adapter with no rows, while resultSearch keeps the
            // profiles from before.
            listViewSearch.Adapter = new AddFriendAdapter(this, new List<AddFriendTableItem>(), resultSearch);

            // Hides the load-more row, the divider line and the results label until a new search
            // fills the list.
            if (loadMoreLinearLayout != null) loadMoreLinearLayout.Visibility = ViewStates.Gone;
            if (line!=null) line.Visibility = ViewStates.Gone;
            if (searchResultsText!=null) searchResultsText.Visibility = ViewStates.Gone;

            // isVisible comes from BaseActivity; it is set true here and false in OnPause.
            isVisible = true;
        }

        /// <summary>
        /// Android lifecycle method
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            isVisible = false;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.addfriends_menu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Every item is reported as handled, but only the cross item closes the screen.
            if (item.ItemId == Resource.Id.crossMenuItem) this.Finish();
            return true;
        }

        /// <summary>
        /// Private method that sets the variables and events for the widgets in this activity
        /// </summary>
        private void SetVariablesAndEvents()
        {
            searchSpinner = FindViewById<ImageView>(Resource.Id.searchSpinnerImageView);

            // Loaded once and reused by TurnSpinnerOn for every search.
            spinnerAnimation = Android.Views.Animations.AnimationUtils.LoadAnimation(this, Resource.Animation.spinner_animation_anticlockwise_activity);

            loadingRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.loadingMiniUsersRelativeLayout);
            // The loading indicator, results label, load-more row and divider all start hidden;
            // TurnSpinnerOn and UpdateList show them as searches run.
            loadingRelativeLayout.Visibility = ViewStates.Gone;

            searchResultsText = FindViewById<TextView>(Resource.Id.searchedResultsTextView);
            searchResultsText.Visibility = ViewStates.Gone;

            loadMoreLinearLayout = FindViewById<LinearLayout>(Resource.Id.loadMoreLinearLayout);
            loadMoreTextView = FindViewById<TextView>(Resource.Id.loadMoreTextView);
            loadMoreTextView.Click += LoadMoreClick;
            loadMoreLinearLayout.Visibility = ViewStates.Gone;
            line = FindViewById<View>(Resource.Id.view1);
            line.Visibility = ViewStates.Gone;

            searchEditText = FindViewById<EditText>(Resource.Id.searchEditText);
            // Each text change runs a search through AfterTextChanged, so the list updates while
            // typing, in addition to the Enter handling below.
            searchEditText.AfterTextChanged += AfterTextChanged;

            itemsSearch = new List<AddFriendTableItem>();

            cancelSearchButton = FindViewById<Android.Widget.Button>(Resource.Id.cancelSearchButton);
            
            listViewSearch = FindViewById<ListView>(Resource.Id.searchListView);
            // Removing the handler before adding it keeps a single subscription if this method
            // runs again for the same list.
            listViewSearch.ItemClick -= OnListItemClick;
            listViewSearch.ItemClick += OnListItemClick;

            // Every key press shows the spinner and resets offset; only Enter on key-down is
            // consumed and starts a search, while other keys reach the EditText because Handled
            // stays false.
            searchEditText.KeyPress += (object sender, View.KeyEventArgs e) =>
            {
                TurnSpinnerOn();
                offset = 0;
                e.Handled = false;
                if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Enter)
                {
                    e.Handled = true;
                    if (searchEditText.Text != string.Empty)
                    {
                        // This Enter search does not use searchVersion, so its reply always
                        // replaces the list; if the request throws, only the spinner stops.
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                            ProfileFilter resultFilter = new ProfileFilter()
                            {
                                ExcludedUserID = GlobalBundle.localUser.UserId.Value,
                                TheString = searchEditText.Text,
                                CallerApp = 1,
                                WindowSize = windowSize,
                                WindowOffset = offset
                            };

                            var resultSearchTemp = ServiceHandler.Instance.SearchProfiles(GlobalBundle.session.SessionId, resultFilter);
                            if (resultSearchTemp != null)
                                RunOnUiThread(() => UpdateList(resultSearchTemp, true, true));
                            }
                            catch (Exception){
                                RunOnUiThread(() => TurnSpinnerOff());
                            }
                        }); 
                    }
                    else
                    {
                        // Enter on an empty box clears the rows and stops the spinner.
                        listViewSearch.Adapter = new AddFriendAdapter(this, new List<AddFriendTableItem>(), resultSearch);
                        TurnSpinnerOff();
                    }
                }
            };

            cancelSearchButton.Click += delegate
            {
                this.Finish();
            };

        }

        /// <summary>
        /// Search profiles that contain the same string as the user has typed in the searchEditText
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="args">event args parameters</param>
        private void SearchProfiles(object sender, System.EventArgs args)
        {

            // With no network, the spinner that the caller started is stopped and a dialog is
            // shown.
            if (!HelperMethods.IsNetworkConnectionOn(this))
            {
                // SearchFailed also takes back the offset raise when the sender is the load-more
                // text rather than the search box.
                SearchFailed(sender);
                RunOnUiThread(() =>
                   {
                       Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(this);
                       dialog.SetTitle("No Internet connection");
                       dialog.SetIcon(global::Android.Resource.Drawable.IcDialogAlert);
                       dialog.SetMessage("Please check your connection and try again");
                       dialog.SetPositiveButton("OK", (ss, ee) =>
                       {

                       });
                       dialog.Show();
                   });
            }
            else
            {
                if (searchEditText.Text != string.Empty)
                {
                    // The version and query text are captured on the UI thread before the task
                    // starts, so the request and the later version check use the values from this
                    // moment.
                    int version = ++searchVersion;
                    string query = searchEditText.Text;
                    Task.Factory.StartNew(() =>
                   {
                       try
                       {
                           ProfileFilter resultFilter = new ProfileFilter()
                           {
                               ExcludedUserID = GlobalBundle.localUser.UserId.Value,
                               TheString = query,
                               CallerApp = 1,
                               WindowSize = windowSize,
                               WindowOffset = offset
                           };

                           // The sender's exact runtime type picks the mode: an EditText replaces
                           // the list as a first page, and any other sender (the load-more text)
                           // appends and scrolls to the end.
                           var resultSearchTemp = ServiceHandler.Instance.SearchProfiles(GlobalBundle.session.SessionId, resultFilter);
                           if (resultSearchTemp != null)
                               if(sender.GetType() == typeof(EditText))
                                   RunOnUiThread(() => { if (version == searchVersion) UpdateList(resultSearchTemp, true, true); });
                               else RunOnUiThread(() => { if (version == searchVersion) UpdateList(resultSearchTemp, false, false); });
                       }
                       catch (Exception)
                       {
                           // A failure is reported only for the newest search, so a stale failure
                           // cannot stop the spinner of a running search or change offset.
                           RunOnUiThread(() => { if (version == searchVersion) SearchFailed(sender); });
                       }
                   });
                }
                else
                {
                    // Clearing the box empties the rows and hides the spinner and the results
                    // label; resultSearch keeps its old content.
                    listViewSearch.Adapter = new AddFriendAdapter(this, new List<AddFriendTableItem>(), resultSearch);
                    TurnSpinnerOff();
                    searchResultsText.Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// Update the information in the AddFriendActivity ListView
        /// </summary>
        /// <param name="list">the list of MiniUser objects with whom to update the found profiles</param>
        /// <param name="clearList">whether or not to clear the list of profiles. Parameter received for loadMore function</param>
        /// <param name="first">if this is the first update</param>
        private void UpdateList(List<MiniUser> list, bool clearList, bool first = false)
        {
            // Created on the first reply.
            if (resultSearch == null)
            {
                resultSearch = new List<MiniUser>();
            }
            // Both lists are cleared together so they stay index-aligned.
            if (clearList)
            {
                itemsSearch.Clear();
                resultSearch.Clear();
            }

            foreach (var item in list)
            {
                // RelationshipToUser 0 or 3 marks the row as having no sent request; any other
                // value marks it as sent.
                itemsSearch.Add(new AddFriendTableItem()
                {
                    Heading = item.ProfileName,
                    ImageResource = item.UserPicThumbnail,
                    IsRequestSent = item.RelationshipToUser == 0 || item.RelationshipToUser == 3 ? false : true
                }); 
                resultSearch.Add(item);
            }

            // If the box was emptied while the request ran, the rows are built but the adapter is
            // not replaced.
            if (searchEditText.Text.Length > 0)
            {
                // A full page of ten suggests more profiles may exist, so the load-more row and
                // divider are shown; a shorter page leaves them as they were.
                if (list.Count >= 10)
                {
                    loadMoreLinearLayout.Visibility = ViewStates.Visible;
                    line.Visibility = ViewStates.Visible;

                }
                // A new adapter over the whole accumulated list is set each time.
                listViewSearch.Adapter = new AddFriendAdapter(this, itemsSearch, resultSearch);
                // After a load-more page, the scroll is posted so it runs once the list has laid
                // out the new rows, landing on the last row.
                if (!first)
                    this.listViewSearch.Post(new Java.Lang.Runnable(() => { this.listViewSearch.SetSelection(listViewSearch.Count - 1); }));
            }
            loadMoreTextView.Enabled = true;
            TurnSpinnerOff();
        }

        /// <summary>
        /// Goes to the FriendDetailsActivity upon selecting an item in the list.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event args for the list control</param>
        private void OnListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var net_check = HelperMethods.IsNetworkConnectionOn(this);
            if (!net_check)
            {
                this.RunOnUiThread(() =>
                {
                    this.net_con_frend();
                });
            }
            else
            {
                var intent = new Intent(this, typeof(FriendDetailsActivity));
                // The row position indexes resultSearch directly, relying on the rows being in the
                // same order as the profiles.
                intent.PutExtra("friendId", resultSearch[e.Position].UserId);
                intent.PutExtra("friendName", resultSearch[e.Position].ProfileName);
                intent.PutExtra("relationshipToUser", (int)resultSearch[e.Position].RelationshipToUser);
                intent.PutExtra("userPicThumbnail", resultSearch[e.Position].UserPicThumbnail);
                // Score is sent only when present and non-zero; otherwise the intent carries no
                // score extra.
                if (resultSearch[e.Position].Score != null && resultSearch[e.Position].Score != 0)
                    intent.PutExtra("score", (double)resultSearch[e.Position].Score);
                this.StartActivity(intent);
            }

        }
        private void net_con_frend()
        {
            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(this);
            dialog.SetTitle("No Internet connection");
            dialog.SetIcon(global::Android.Resource.Drawable.IcDialogAlert);
            dialog.SetMessage("Please check your connection and try again");
            dialog.SetPositiveButton("OK", (ss, ee) =>
            {

            });
                    // Dismisses any AndHUD progress overlay before the dialog shows.
                    AndHUD.Shared.Dismiss(null);
            dialog.Show();
        }
        private void net_con()
        {
            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(this);
            dialog.SetTitle("No Internet connection");
            dialog.SetIcon(global::Android.Resource.Drawable.IcDialogAlert);
            dialog.SetMessage("Please check your connection and try again");
            dialog.SetPositiveButton("OK", (ss, ee) =>
            {

            });
            dialog.Show();
        }
        private void AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            // New text means a new result set, so load-more is hidden and offset is reset so that
            // the search asks for the first window.
            loadMoreLinearLayout.Visibility = ViewStates.Gone;
            line.Visibility = ViewStates.Gone;
            TurnSpinnerOn();
            offset = 0;
            SearchProfiles(sender, e);
        }
        private void LoadMoreClick(object sender, System.EventArgs e)
        {
            TurnSpinnerOn();
            // Asks for the next window; SearchFailed lowers offset again if this request fails.
            offset++;
            // Disabled until UpdateList runs, so repeated taps cannot request the same page twice.
            // A failed request enables it again.
            loadMoreTextView.Enabled = false;
            SearchProfiles(sender, e);
        }
        private void TurnSpinnerOn()
        {
            loadingRelativeLayout.Visibility = ViewStates.Visible;
            searchResultsText.Visibility = ViewStates.Visible;
            searchSpinner.StartAnimation(spinnerAnimation);
        }
        private void TurnSpinnerOff()
        {
            // Only the loading block is hidden; searchResultsText stays as it was.
            searchSpinner.ClearAnimation();
            loadingRelativeLayout.Visibility = ViewStates.Gone;
        }
        private void SearchFailed(object sender)
        {
            // Only a load-more failure, where the sender is not exactly an EditText, takes back
            // its offset raise; failures while typing keep offset at 0.
            if (sender.GetType() != typeof(EditText)) offset--;
            loadMoreTextView.Enabled = true;
            TurnSpinnerOff();
        }

    }
    /// <summary>
    /// Display row for one search result; UpdateList fills Heading, ImageResource and IsRequestSent
    /// and leaves SubHeading unset.
    /// </summary>
    public class AddFriendTableItem
    {
        private string heading;
        private string subHeading;
        private string imageResource;
        private Boolean isRequestSent;

        public string Heading { get { return heading; } set { heading = value; } }
        public string SubHeading { get { return subHeading; } set { subHeading = value; } }
        public string ImageResource { get { return imageResource; } set { imageResource = value; } }
        public Boolean IsRequestSent { get { return isRequestSent; } set { isRequestSent = value; } }

        public AddFriendTableItem() { }

        public AddFriendTableItem(string heading)
        {
            Heading = heading;
        }
    }
}
