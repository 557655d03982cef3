/*
 * Shows the user's inbox in a swipe list. On each resume a background task fetches messages from
 * the service, writes them to the local database, reads them back into InboxModel items held in
 * listAllData, and then binds a new InboxAdapter on the UI thread. Opening a row with a right
 * swipe marks it read. Opening a row with a left swipe shrinks it with HeightAnimation and removes
 * it from both the adapter and listAllData. The Edit button toggles a selection mode whose bottom
 * buttons mark or delete the selected items off the UI thread. The All/Unread buttons filter
 * listAllData, and btnUnread.Tag records which filter is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using DalvaNix.SwipeListView;
using DalveTia.Adapters;
using Android.Graphics;
using Java.Util;
using GalriVel;
using System.Threading.Tasks;
using AndroidHUD;
using DalveTia.Models;
using Java.Lang;
using ObbeTec;
using Android.Views.Animations;
using Boolean = System.Boolean;
using Console = System.Console;
using Exception = System.Exception;
using String = System.String;


namespace DalveTia.Activities
{
    [Activity(Label = "InboxActivity", Theme = "@style/NoActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class InboxActivity : BaseActivity
    {
        /// <summary>
        /// Set to true whenever OnItemClick starts the message details screen; nothing in this
        /// class sets it back to false.
        /// </summary>
        public static bool OpenInboxActivity = false;

        /// <summary>
        /// Rows read back from the local database. If the service call fails, LoadDataInbox
        /// rebuilds listAllData from whatever this list held before, which is empty on the first
        /// load.
        /// </summary>
        private List<DbNotificationMessage> messages = new List<DbNotificationMessage>();
        /// <summary>
        /// Full, unfiltered inbox; the filters pass either this list or a subset of it to the
        /// adapter. It stays null until the first LoadDataInbox task runs.
        /// </summary>
        private List<InboxModel> listAllData;
        private SwipeListView inboxListView;
        private Button backBtn;
        private Button editInbox;
        private InboxAdapter adapter;
        /// <summary>
        /// True while selection mode is on, meaning the bottom buttons are shown and row taps are
        /// ignored.
        /// </summary>
        private Boolean toggle = false;
        /// <summary>
        /// Direction of the most recently started swipe. HandleItemStartOpened sets it, and
        /// OnMovedItem and HandleItemOpened read it.
        /// </summary>
        private Boolean isSwipeToRight = true;
        private TextView markButton, delButton;
        private RelativeLayout bottomBtns;
        private RelativeLayout filterMessLayout;
        private Button btnAll, btnUnread;
        /// <summary>
        /// Row view of the swipe in progress, which OnMovedItem recolours as the row moves.
        /// </summary>
        private View currentItem;

        private void BackToDashboard(object sender, EventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// Maps an adapter position to a row view. For an on-screen position it returns the list's
        /// existing child, e.g. first visible 10 and pos 12 gives child index 2.
        /// </summary>
        public View GetViewByPosition(int pos, ListView listView)
        {
            int firstListItemPosition = listView.FirstVisiblePosition;
            int lastListItemPosition = firstListItemPosition + listView.ChildCount;

            // This check matches the logic in the SwipeListView meaning unmatching could open an unexpected close 
            if (pos < firstListItemPosition || pos > lastListItemPosition)
            {
                // Off-screen positions have no child, so the adapter is asked to build a view for
                // the position with nothing to reuse.
                return listView.Adapter.GetView(pos, null, listView);
            }
            else
            {
                int childIndex = pos - firstListItemPosition;
                return listView.GetChildAt(childIndex);
            }
        }

        /// <summary>
        /// Flips selection mode, but a null sender forces it off; OnResume and the mark/delete
        /// callbacks use that to always leave selection mode.
        /// </summary>
        private void ToggleBottomButtons(object sender, EventArgs e)
        {
            toggle = !toggle;

            if (sender == null)
                toggle = false;

            bottomBtns.Visibility = toggle ? ViewStates.Visible : ViewStates.Gone;
            editInbox.Text = toggle ? "Cancel" : "Edit";

            filterMessLayout.Visibility = toggle ? ViewStates.Gone : ViewStates.Visible;

            if (adapter != null)
            {
                adapter.ChangeModeInboxList(toggle);
                // Switching modes also restores the All button's selected look.
                ResetDefaultButtons();
            }
        }

        /// <summary>
        /// Only finds views and wires handlers. The adapter is created later by LoadDataInbox
        /// (called from OnResume), which is why the handlers check it for null.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.InboxLayout);
            inboxListView = FindViewById<SwipeListView>(Resource.Id.inboxListView);
            backBtn = (Button)FindViewById(Resource.Id.backButton);
            backBtn.Click += BackToDashboard;
            editInbox = (Button)FindViewById(Resource.Id.edit);
            editInbox.Click += ToggleBottomButtons;

            inboxListView.DividerHeight = 0;
            inboxListView.ItemOpened += HandleItemOpened;
            inboxListView.FrontViewClicked += OnItemClick;
            inboxListView.ItemCloseStarted += HandleItemStartClosed;
            inboxListView.ItemOpenStarted += HandleItemStartOpened;
            inboxListView.Moved += OnMovedItem;
            inboxListView.SwipeActionLeft = 0;
            inboxListView.LongClickable = false;

            markButton = (TextView)FindViewById(Resource.Id.deduct_button);
            delButton = (TextView)FindViewById(Resource.Id.add_button);
            bottomBtns = (RelativeLayout)FindViewById(Resource.Id.bottom_btns);
            markButton.Click += MarkButtonOnClick;
            delButton.Click += DelButtonOnClick;

            inboxListView.ItemCloseStarted += HandleItemStartClosed;

            filterMessLayout = (RelativeLayout)FindViewById(Resource.Id.filterMessLayout);

            btnAll = (Button)FindViewById(Resource.Id.btnAll);
            btnUnread = (Button)FindViewById(Resource.Id.btnUnread);
            // Starts with the All filter styled as selected.
            ResetDefaultButtons();
            btnAll.Click += OnBtnAllClick;
            btnUnread.Click += OnBtnUnreadClick;
        }

        private void ResetDefaultButtons()
        {
            btnAll.SetBackgroundColor(Resources.GetColor(Resource.Color.colorButton));
            btnAll.SetTextColor(Color.White);

            btnUnread.SetBackgroundColor(Resources.GetColor(Resource.Color.colorWhite));
            btnUnread.SetTextColor(Resources.GetColor(Resource.Color.colorButton));
        }

        /// <summary>
        /// Restyles the buttons before the connection check, so the All look changes even offline
        /// while the list itself stays as it was.
        /// </summary>
        private void OnBtnAllClick(object sender, EventArgs e)
        {
            btnAll.SetBackgroundColor(Resources.GetColor(Resource.Color.colorButton));
            btnAll.SetTextColor(Color.White);

            btnUnread.SetBackgroundColor(Resources.GetColor(Resource.Color.colorWhite));
            btnUnread.SetTextColor(Resources.GetColor(Resource.Color.colorButton));

            // Set tag unchecked
            btnUnread.Tag = "unchecked";

            if (!CheckInternetConnection())
                return;
            if(adapter!=null)
                adapter.SetData(listAllData);
        }

        private void OnBtnUnreadClick(object sender, EventArgs e)
        {
            btnUnread.SetBackgroundColor(Resources.GetColor(Resource.Color.colorButton));
            btnUnread.SetTextColor(Color.White);

            btnAll.SetBackgroundColor(Resources.GetColor(Resource.Color.colorWhite));
            btnAll.SetTextColor(Resources.GetColor(Resource.Color.colorButton));

            // set tag checked
            btnUnread.Tag = "checked";

            if (!CheckInternetConnection())
                return;
            if (adapter != null)
                adapter.SetData(listAllData.Where(c => c.IsRead == false).ToList());
        }

        /// <summary>
        /// Records the swipe direction and prepares the row's back layer: a right swipe shows
        /// removeView on blue, and a left swipe shows markView on red.
        /// </summary>
        void HandleItemStartOpened(object sender, SwipeListViewOpenStartedEventArgs e)
        {
            isSwipeToRight = e.Right;

            currentItem = GetViewByPosition(e.Position, inboxListView);
            var removeView = currentItem.FindViewById<RelativeLayout>(Resource.Id.removeView);
            var markView = currentItem.FindViewById<RelativeLayout>(Resource.Id.markView);
            var viewMsg = currentItem.FindViewById<LinearLayout>(Resource.Id.viewMsg);
            if (!e.Right)
            {
                removeView.Visibility = ViewStates.Gone;
                markView.Visibility = ViewStates.Visible;

                viewMsg.SetBackgroundColor(Color.Red);
            }
            else
            {
                viewMsg.SetBackgroundColor(Color.Blue);
                
                removeView.Visibility = ViewStates.Visible;
                markView.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Depends on currentItem having been set by HandleItemStartOpened. It whitens the row when
        /// the offset points against the started direction. For example, after a right swipe
        /// starts, X = -20 turns the row white and X = 30 uses inbox_message_bg_item.
        /// </summary>
        void OnMovedItem(object sender, SwipeListViewMovedEventArgs e)
        {
            var viewMsg = currentItem.FindViewById<LinearLayout>(Resource.Id.viewMsg);

            if (isSwipeToRight)
            {
                if (e.X < 0)
                {
                    viewMsg.SetBackgroundColor(Color.White);
                }
                else
                {
                    viewMsg.SetBackgroundResource(Resource.Color.inbox_message_bg_item);
                }
            }
            if (!isSwipeToRight)
            {
                if (e.X > 0)
                {
                    viewMsg.SetBackgroundColor(Color.White);
                }
                else
                {
                    viewMsg.SetBackgroundResource(Resource.Color.inbox_message_bg_item_selected);
                }
            }
        }

        /// <summary>
        /// Posts the close animation for the row to the UI thread.
        /// </summary>
        void HandleItemStartClosed(object sender, SwipeListViewCloseStartedEventArgs e)
        {
            RunOnUiThread(() =>
            {
                inboxListView.CloseAnimate(e.Position);
            });
        }

        /// <summary>
        /// Switch-driven form of the same filter: checked shows only unread items and unchecked
        /// shows all of them, applied only when online and the adapter exists.
        /// </summary>
        private void FilterMessOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            Switch s = (Switch)sender;

            if (!CheckInternetConnection())
                return;

            if (adapter != null)
            {
                if (s.Checked)
                {
                    adapter.SetData(listAllData.Where(c => c.IsRead == false).ToList());
                }
                else
                {
                    adapter.SetData(listAllData);
                }
            }
        }

        private void DelButtonOnClick(object sender, EventArgs eventArgs)
        {
            if (adapter == null)
                return;
            // The selection is captured on the UI thread before the background task starts using
            // it.
            var selectedItems = adapter.GetSelectedItems();
            // Deletes each selected message from the local database off the UI thread. The UI
            // thread then reloads the inbox, which rebuilds the adapter, and leaves selection
            // mode.
            Task.Factory.StartNew(() =>
            {
                foreach (var model in selectedItems)
                {
                    DatabaseHelper.DeleteNotificationMessage(model.NotificationId);
                    model.IsSelected = false;
                }

                RunOnUiThread(() =>
                {
                    LoadDataInbox();
                    ToggleBottomButtons(null,null);
                });
            });
        }

        /// <summary>
        /// Inverts the read state of each selected item in both the database and the model, so
        /// unread items become read and read items become unread. It then leaves selection mode and
        /// redraws without reloading.
        /// </summary>
        private void MarkButtonOnClick(object sender, EventArgs eventArgs)
        {
            if (adapter == null)
                return;
            var selectedItems = adapter.GetSelectedItems();
            Task.Factory.StartNew(() =>
            {
                foreach (var model in selectedItems)
                {
                    // Example: an item with IsRead false is stored as true, and the model is then
                    // flipped to true as well.
                    DatabaseHelper.UpdateNotificationMessage(model.NotificationId, !model.IsRead);
                    model.IsRead = !model.IsRead;
                    model.IsSelected = false;
                }

                RunOnUiThread(() =>
                {
                    ToggleBottomButtons(null, null);
                    adapter.NotifyDataSetChanged();
                });
            });
        }

        /// <summary>
        /// Reloads the list on every resume, including when returning from MessageDetailsActivity,
        /// and forces selection mode off.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            RunOnUiThread(() => {
                LoadDataInbox();
                ToggleBottomButtons(null, null);
            });
        }
         
        /// <summary>
        /// Fires when a swipe fully opens a row, using the direction recorded when the swipe
        /// started.
        /// </summary>
        void HandleItemOpened(object sender, SwipeListViewOpenedEventArgs e)
        {
            // If swipe from left to right, we don't delete message. We just simply mark it as read
            if (isSwipeToRight)
            {
                RunOnUiThread(() =>
                {
                    inboxListView.CloseAnimate(e.Position);
                });

                adapter.MarkAsReadItem(e.Position);

                var currentChild = GetViewByPosition(e.Position, inboxListView);
                // Tags the row view so it is recognisable as read.
                if (currentChild.Tag == null || currentChild.Tag.ToString() != "Read")
                {
                    currentChild.Tag = "Read";
                }

                // While the Unread filter is active, the list is rebuilt so the newly read message
                // drops out.
                if (btnUnread.Tag != null && btnUnread.Tag.Equals((Java.Lang.Object)"checked"))
                    adapter.SetData(listAllData.Where(c => c.IsRead == false).ToList());
            }
            else
				{
					/***
					 * 
					 * Animate the delete item.
					 * */
					var child = GetViewByPosition(e.Position, inboxListView);
					// The row is collapsed to zero height over 200 ms, and the removal happens
					// only after the animation ends.
					child.TranslationY = 0;

					// The original height is saved so the row view can be restored after removal,
					// because ListView reuses row views for other items.
					var height = child.Height;
					var animation = new HeightAnimation(child, child.Height, 0);
					animation.Duration = 200;
					animation.AnimationEnd += (param0, param1) => {
						// Shortening the animation time to 1 makes CloseOpenedItems snap shut
						// without a visible animation. It is set back to 300 at the end of this
						// handler.
						inboxListView.SetAnimationTime(1);
						inboxListView.CloseOpenedItems();
						Java.Lang.Thread.Sleep(5);
						// The model is fetched before RemoveView so the same object can also be
						// removed from listAllData, keeping later All/Unread filtering consistent.
						var removed = adapter.GetItemAtPosition(e.Position);
						adapter.RemoveView(e.Position);
						listAllData.Remove(removed);

						child.LayoutParameters.Height = height;
						child.RequestLayout();
						inboxListView.SetAnimationTime(300);
					};

					child.StartAnimation(animation);
				}
        }

        /// <summary>
        /// In selection mode a tap does nothing beyond the item lookup. Otherwise it opens
        /// MessageDetailsActivity, passing the message fields as extras.
        /// </summary>
        public void OnItemClick(object sender, SwipeListViewClickedEventArgs e)
        {
            InboxModel selectedMessage = ((InboxAdapter)inboxListView.Adapter).GetItemAtPosition(e.Position);
            if (toggle)
                return;

            Intent intent = new Intent(this, typeof(MessageDetailsActivity));
            intent.PutExtra("notificationId",selectedMessage.NotificationId);
            intent.PutExtra("title",selectedMessage.Title);
            intent.PutExtra("messageType",selectedMessage.MessageType);
            intent.PutExtra("body",selectedMessage.Body);
            intent.PutExtra("time",selectedMessage.TimeString);
            StartActivity(intent);
            OpenInboxActivity = true;
        }

        /// <summary>
        /// Does nothing while offline; otherwise it shows a loading HUD and does the work on a
        /// background task. Only the final UI-thread step dismisses the HUD and binds a fresh
        /// adapter.
        /// </summary>
        private void LoadDataInbox()
        {
            if (!CheckInternetConnection())
                return;
            AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear);
            Task.Factory.StartNew(() =>
            {
                // listAllData is replaced on the background thread. Filters that run before the
                // new adapter is bound therefore read this partly built list.
                listAllData = new List<InboxModel>();
                var interMessages = ServiceHandler.Instance.GetInboxMessages(GlobalBundle.session.SessionId);
                // On a failed fetch an error dialog is shown, but loading continues with the
                // previous messages so the list still gets rebound.
                if (interMessages == null)
                {
                    RunOnUiThread(() =>
                    {
                        var alert = new AlertDialog.Builder(this);
                        alert.SetTitle("Failed to retrieve message");
                        alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        alert.SetMessage("Failed to retrieve inbox message list!");
                        alert.SetPositiveButton("OK", (ss, ee) =>
                        {
                        });
                        // The dialog is skipped once the activity is finishing.
                        if (!IsFinishing)
                        {
                            alert.Show();
                        }
                    });
                }
                else
                {
                    // Service results are stored first and then read back, so items reflect the
                    // database rows, including their stored read state.
                    DatabaseHelper.InsertNotificationMessages(interMessages.Select(m => m.ToDbContract()).ToList());
                    messages = DatabaseHelper.GetNotificationMessages();
                }
                        
                if (messages != null)
                {
                    InboxModel msg;
                    foreach (var message in messages)
                    {
                        // Messages without a NotificationID are left out, because the models need
                        // a concrete id for database updates and deletes.
                        if (message.NotificationID.HasValue)
                        {
                            // A missing title falls back to GlobalConverter.NotificationTitle(),
                            // and a missing read flag counts as unread.
                            msg = new InboxModel
                            {
                                Body = message.Text,
                                MessageType = message.NotificationTypeID,
                                TimeString = message.AddedOn,
                                Id = message.NotificationID,
                                NotificationId = message.NotificationID.Value,
                                Title = message.Title ?? GlobalConverter.NotificationTitle(),
                                IsRead = message.IsRead ?? false
                            };

                            listAllData.Add(msg);
                        }
                    }
                }

                RunOnUiThread(() =>
                {
                    AndHUD.Shared.Dismiss();
                    adapter = new InboxAdapter(this,listAllData);
                    inboxListView.Adapter = adapter;
                });
            });
        }

        /// <summary>
        /// Returns false and shows a dialog when there is no network. The dialog is posted with
        /// RunOnUiThread, so this check also works from the background task in LoadDataInbox.
        /// </summary>
        private bool CheckInternetConnection()
        {
            if (!HelperMethods.IsNetworkConnectionOn(this, false))
            {
                RunOnUiThread(() =>
                {
                    var alert = new AlertDialog.Builder(this);
                    alert.SetTitle("No Internet connection");
                    alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    alert.SetMessage("Please check your connection and try again");
                    alert.SetPositiveButton("OK", (ss, ee) =>
                    {
                    });
                    alert.Show();
                });
                return false;
                }
            return true;
        }
    }
}
