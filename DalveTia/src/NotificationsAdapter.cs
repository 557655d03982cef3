/*
 * Binds notification rows to card views in an Android list and reacts to the buttons on each card.
 * Two lists are kept side by side: `items` supplies what each card shows, and `itemsCurrent`
 * supplies the service data that the button handlers send. `GetView` stores the row position in
 * each button's Tag and attaches the handlers that fit the row's kind. Each handler checks the
 * network and shows a HUD, then runs service calls on a pool thread. On success it deletes the
 * local database record and tells the hosting `NotificationsActivity` which position changed.
 */
using System;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Android.Graphics;
using GalriVel;
using Android.Content;
using Android.Util;
using System.Threading;
using System.Threading.Tasks;
using Android.Locations;
using Android.OS;
using System.Globalization;
using System.Linq;

namespace DalveTia
{
    /// <summary>
    /// List adapter for the notifications screen; its button handlers cast the hosting activity to
    /// NotificationsActivity, so they only work inside that activity.
    /// </summary>
    public class NotificationsAdapter : BaseAdapter<NotificationTableItem>
    {
        /// <summary>
        /// Rows shown by the list; Count and the indexer read only this list.
        /// </summary>
        readonly List<NotificationTableItem> items;
        readonly Activity activity;
        /// <summary>
        /// Service notifications that run parallel to items: handlers index this list with the row
        /// position, so entry i must describe the same notification as items[i].
        /// </summary>
        readonly List<GalriVel.Notification> itemsCurrent;
        /// <summary>
        /// Position appended each time GetView wires accept/decline handlers; a row that is
        /// rendered again adds its position again, and the list is not cleared here.
        /// </summary>
        readonly List<int> addedEventPositions;

        /// <summary>
        /// The lists are kept by reference, so later changes made by the caller are what GetView
        /// and the handlers see.
        /// </summary>
        public NotificationsAdapter(Activity activity, List<NotificationTableItem> items,
                                 List<GalriVel.Notification> itemsCurrent)
        {
            this.activity = activity;
            this.items = items;
            this.itemsCurrent = itemsCurrent;
            this.addedEventPositions = new List<int>();
        }
        /// <summary>
        /// The id is the row position itself, so it shifts whenever rows before it are removed.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
        public override NotificationTableItem this[int position]
        {
            get { return items[position]; }
        }
        public override int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Builds a fresh card or refills a recycled one: heading, formatted time, image, then
        /// buttons and click handlers chosen by the row's notification kind.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = items[position];
            var view = convertView;
            if (view == null || view.Tag != this) // no view to re-use (a row of an earlier adapter keeps its handlers), create new
                view = activity.LayoutInflater.Inflate(Resource.Layout.CardNotificationDone, null);
            // Marks the view as owned by this adapter so the reuse check above accepts it next
            // time.
            view.Tag = this;
            view.FindViewById<TextView>(Resource.Id.CardNotificationDoneHeading).Text = item.Heading;

            DateTime dt;
            // Tries the exact save format with invariant culture first, then a general parse in
            // the current culture. A time parsed without zone info has Kind Unspecified, and
            // ToLocalTime treats that as UTC, so the stored value is shifted into the device's
            // zone.
            if (DateTime.TryParseExact(item.SubSubHeading, UserDefaultsHelper.DATE_FORMAT_SAVE_TO_LOCAL_DB2, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
            {
                dt = dt.ToLocalTime();
            }
            else if (DateTime.TryParse(item.SubSubHeading, out dt))
            {
                dt = dt.ToLocalTime();
            }
            else
            {
                // Now is already local, so ToLocalTime leaves it unchanged; a row with an
                // unreadable timestamp shows the current time.
                dt = DateTime.Now.ToLocalTime();
            }
            // Produces text such as "Mar 5 @ 3:07 PM"; month names and the AM/PM marker come from
            // the current culture, and '@' is copied literally.
            view.FindViewById<TextView>(Resource.Id.CardNotificationDoneSubSubHeading).Text = dt.ToString ("MMM d @ h:mm tt");

            HelperMethods.DisplayImage(item.ImageResource, Resource.Id.CardNotificationDoneImage, view, false);

            // Rows that need an answer show both buttons, tinted green and red.
            if (item.IsFriendAcceptanceNotification || item.IsTeamAcceptanceNotification || item.IsConfirmMembershipNotification)
            {
                view.FindViewById<ImageView>(Resource.Id.yesButton).Visibility = ViewStates.Visible;
                view.FindViewById<ImageView>(Resource.Id.declineButton).Visibility = ViewStates.Visible;
                view.FindViewById<ImageView>(Resource.Id.yesButton).SetColorFilter(new Color(61,216,76));
                view.FindViewById<ImageView>(Resource.Id.declineButton).SetColorFilter(new Color(255, 0, 0));
                // The position in each button's Tag is how a handler finds its row in
                // itemsCurrent; it is set on every call because a recycled view may carry another
                // row's position.
                view.FindViewById<ImageView>(Resource.Id.yesButton).Tag = position;
                view.FindViewById<ImageView>(Resource.Id.declineButton).Tag = position;
                // The heading is narrowed so it leaves room for both buttons; the plain-row branch
                // widens it again.
                view.FindViewById<TextView>(Resource.Id.CardNotificationDoneHeading).SetWidth(160);
                //handle click events, per view: a reused row first drops the handlers it had
                Unhook(view);
                {
                    // Recorded after Unhook has cleared the old handlers and before the new pair
                    // is attached.
                    addedEventPositions.Add(position);
                    // Exactly one pair is attached, and the flags are tested in order: if several
                    // are true, friend wins over team and team over membership.
                    if (item.IsFriendAcceptanceNotification)
                    {
                        view.FindViewById<ImageView>(Resource.Id.yesButton).Click += AcceptFriend;
                        view.FindViewById<ImageView>(Resource.Id.declineButton).Click += DeclineFriend;
                    }
                    else if (item.IsTeamAcceptanceNotification)
                    {
                        view.FindViewById<ImageView>(Resource.Id.yesButton).Click += AcceptInvitation;
                        view.FindViewById<ImageView>(Resource.Id.declineButton).Click += DeclineInvitation;
                    }
                    else if (item.IsConfirmMembershipNotification)
                    {
                        view.FindViewById<ImageView>(Resource.Id.yesButton).Click += ConfirmMembership;
                        view.FindViewById<ImageView>(Resource.Id.declineButton).Click += DeclineMembership;
                    }
                }
            }
            else
            {
                // Plain rows keep only the decline button, which deletes the notification.
                Unhook(view);
                // Invisible, unlike Gone, keeps the button's space in the layout, so the card does
                // not reflow.
                view.FindViewById<ImageView>(Resource.Id.yesButton).Visibility = ViewStates.Invisible;
                view.FindViewById<ImageView>(Resource.Id.declineButton).Tag = position;
                // Removing before adding keeps at most one DeleteNotification subscription on the
                // button.
                view.FindViewById<ImageView>(Resource.Id.declineButton).Click -= DeleteNotification;
                view.FindViewById<ImageView>(Resource.Id.declineButton).Click += DeleteNotification;
                // Clears any red tint left on a recycled view that last showed an action row.
                view.FindViewById<ImageView>(Resource.Id.declineButton).ClearColorFilter();
                view.FindViewById<TextView>(Resource.Id.CardNotificationDoneHeading).SetWidth(230);
            }
            return view;
        }

        /// <summary>
        /// Detaches every handler this adapter can attach, so a clicked recycled row never fires
        /// its previous row's action as well. Removing a handler that is not attached does nothing.
        /// Matching is by delegate equality with this instance's methods, so handlers from another
        /// adapter instance stay attached; that is why GetView inflates a fresh view when the Tag
        /// is not this adapter.
        /// </summary>
        void Unhook(View view)
        {
            var yes = view.FindViewById<ImageView>(Resource.Id.yesButton);
            var no = view.FindViewById<ImageView>(Resource.Id.declineButton);
            yes.Click -= AcceptFriend;
            yes.Click -= AcceptInvitation;
            yes.Click -= ConfirmMembership;
            no.Click -= DeclineFriend;
            no.Click -= DeclineInvitation;
            no.Click -= DeclineMembership;
            no.Click -= DeleteNotification;
        }

        /// <summary>
        /// Accepts a friend request. The steps are: the service accept, then the server-side
        /// deletion of the notification, then local DB removal, then a list update through the
        /// activity.
        /// </summary>
        void AcceptFriend(object sender, EventArgs e)
        {
            NotificationsActivity notifyActivity = (NotificationsActivity)this.activity;
            if (!HelperMethods.IsNetworkConnectionOn())
            {
                notifyActivity.HandleNoInternet();
            }
            else
            {
                // The black mask blocks input while the background work runs.
                AndroidHUD.AndHUD.Shared.Show(activity, "Loading...", maskType: AndroidHUD.MaskType.Black);

                // The position is read from the tapped button's Tag before the task starts.
                int position = (int)((View)sender).Tag;
                Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            // Keeps the text after the first colon, e.g. "user:42" gives "42"; a
                            // value with no colon throws IndexOutOfRangeException, which the catch
                            // below reports.
                            String callbackParams = this.itemsCurrent[position].CallbackParams.Split(':')[1];
                            // NotificationID is nullable; Value throws when it is null, and the
                            // catch handles that too.
                            var notID = this.itemsCurrent[position].NotificationID.Value;
                            var targetType = this.itemsCurrent[position].NotificationTypeID;

                            // A blocking service call, made here on a thread-pool thread rather
                            // than the UI thread.
                            var friendAccepted = ServiceHandler.Instance.AcceptFriend(GlobalBundle.session.SessionId, callbackParams);

                            if (friendAccepted)
                            {
                                // The server copy is deleted only after the accept succeeds; the
                                // result of the delete is not checked.
                                ServiceHandler.Instance.DeleteNotification(GlobalBundle.session.SessionId, notID.ToString());
                            }
                            else
                            {
                                notifyActivity.HandleFailedEvent("Could not accept friend request", "Could not accept friend request!");
                            }

                            if (friendAccepted)
                            {
                                // The local DB delete runs on its own thread, so HandleDataUpdated
                                // can run before the record is gone from the database.
                                new Thread(new System.Threading.ThreadStart(() =>
                                {
                                    DatabaseHelper.DeleteNotificationWithServiceId(notID);
                                })).Start();
                            }

                            if (friendAccepted)
                            {
                                notifyActivity.HandleDataUpdated(position);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // Any exception in the steps above, including parsing and service
                            // errors, is reported with its message.
                            notifyActivity.HandleFailedEvent("Could not accept friend request", ex.Message);
                        }
                    });
            }
        }

        /// <summary>
        /// Works like AcceptFriend but calls the decline service; here the position is read from
        /// the Tag inside the background task.
        /// </summary>
        void DeclineFriend(object sender, EventArgs e)
        {
            NotificationsActivity notifyActivity = (NotificationsActivity)this.activity;
            if (!HelperMethods.IsNetworkConnectionOn())
            {
                notifyActivity.HandleNoInternet();
            }
            else
            {
                AndroidHUD.AndHUD.Shared.Show(activity, "Loading...", maskType: AndroidHUD.MaskType.Black);

                Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            int position = (int)((View)sender).Tag;
                            var notID = this.itemsCurrent[position].NotificationID.Value;
                            var targetType = this.itemsCurrent[position].NotificationTypeID;

                            var callbackParams = this.itemsCurrent[position].CallbackParams.Split(':')[1];

                            var friendAccepted = ServiceHandler.Instance.DeclineFriend(GlobalBundle.session.SessionId, callbackParams);

                            if (friendAccepted)
                            {
                                ServiceHandler.Instance.DeleteNotification(GlobalBundle.session.SessionId, notID.ToString());
                            }
                            else
                            {
                                notifyActivity.HandleFailedEvent("Could not decline friend request", "Could not decline friend request!");
                            }

                            if (friendAccepted)
                            {
                                new Thread(new System.Threading.ThreadStart(() =>
                                {
                                    DatabaseHelper.DeleteNotificationWithServiceId(notID);
                                })).Start();
                            }

                            if (friendAccepted)
                            {
                                notifyActivity.HandleDataUpdated(position);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            notifyActivity.HandleFailedEvent("Could not decline friend request", ex.Message);
                        }
                    });
            }
        }

        /// <summary>
        /// Accepts a group invitation, using the same sequence as the friend handlers but with a
        /// two-part callback string.
        /// </summary>
        void AcceptInvitation(object sender, EventArgs e)
        {
            NotificationsActivity notifyActivity = (NotificationsActivity)this.activity;
            if (!HelperMethods.IsNetworkConnectionOn())
            {
                notifyActivity.HandleNoInternet();
            }
            else
            {
                AndroidHUD.AndHUD.Shared.Show(activity, "Loading...", maskType: AndroidHUD.MaskType.Black);

                Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            int position = (int)((View)sender).Tag;
                            var notID = this.itemsCurrent[position].NotificationID.Value;
                            var targetType = this.itemsCurrent[position].NotificationTypeID;

                            // Takes the value of the second ';'-separated part, e.g. "a:1;b:2" →
                            // "b:2" → "2"; fewer than two parts, or a part with no colon, throws
                            // and is caught below.
                            var callbackParams = this.itemsCurrent[position].CallbackParams.Split(';')[1].Split(':')[1];
                            var invitationAccepted = ServiceHandler.Instance.AcceptInvitation(GlobalBundle.session.SessionId, callbackParams);

                            if (invitationAccepted)
                            {
                                ServiceHandler.Instance.DeleteNotification(GlobalBundle.session.SessionId, notID.ToString());
                            }
                            else
                            {
                                notifyActivity.HandleFailedEvent("Could not accept group invitation", "Could not accept group invitation!");
                            }

                            if (invitationAccepted)
                            {
                                new Thread(new System.Threading.ThreadStart(() =>
                                {
                                    DatabaseHelper.DeleteNotificationWithServiceId(notID);
                                })).Start();
                            }

                            if (invitationAccepted)
                            {
                                notifyActivity.HandleDataUpdated(position);
                            }

                            // The HUD is dismissed on both the success and the false-result paths;
                            // on an exception only HandleFailedEvent runs.
                            AndroidHUD.AndHUD.Shared.Dismiss(null);
                        }
                        catch (System.Exception ex)
                        {
                            notifyActivity.HandleFailedEvent("Could not accept group invitation", ex.Message);
                        }
                    });


            }
        }

        /// <summary>
        /// Declines a group invitation, parsing the callback string the same way as
        /// AcceptInvitation.
        /// </summary>
        void DeclineInvitation(object sender, EventArgs e)
        {
            NotificationsActivity notifyActivity = (NotificationsActivity)this.activity;
            if (!HelperMethods.IsNetworkConnectionOn())
            {
                notifyActivity.HandleNoInternet();
            }
            else
            {
                AndroidHUD.AndHUD.Shared.Show(activity, "Loading...", maskType: AndroidHUD.MaskType.Black);

                Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            int position = (int)((View)sender).Tag;
                            var notID = this.itemsCurrent[position].NotificationID.Value;
                            var targetType = this.itemsCurrent[position].NotificationTypeID;

                            var callbackParams = this.itemsCurrent[position].CallbackParams.Split(';')[1].Split(':')[1];
                            var invitationAccepted = ServiceHandler.Instance.DeclineInvitation(GlobalBundle.session.SessionId, callbackParams);

                            if (invitationAccepted)
                            {
                                ServiceHandler.Instance.DeleteNotification(GlobalBundle.session.SessionId, notID.ToString());
                            }
                            else
                            {
                                notifyActivity.HandleFailedEvent("Could not decline group invitation", "Could not decline group invitation!");
                            }

                            if (invitationAccepted)
                            {
                                new Thread(new System.Threading.ThreadStart(() =>
                                {
                                    DatabaseHelper.DeleteNotificationWithServiceId(notID);
                                })).Start();
                            }

                            if (invitationAccepted)
                            {
                                notifyActivity.HandleDataUpdated(position);
                            }

                            AndroidHUD.AndHUD.Shared.Dismiss(null);
                        }
                        catch (System.Exception ex)
                        {
                            notifyActivity.HandleFailedEvent("Could not decline group invitation", ex.Message);
                        }
                    });
            }
        }

        /// <summary>
        /// Confirms membership, sending both callback values to the service.
        /// </summary>
        void ConfirmMembership(object sender, EventArgs e)
        {
            NotificationsActivity notifyActivity = (NotificationsActivity)this.activity;
            if (!HelperMethods.IsNetworkConnectionOn())
            {
                notifyActivity.HandleNoInternet();
            }
            else
            {
                AndroidHUD.AndHUD.Shared.Show(activity, "Loading...", maskType: AndroidHUD.MaskType.Black);

                Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            int position = (int)((View)sender).Tag;
                            var notID = this.itemsCurrent[position].NotificationID.Value;
                            var targetType = this.itemsCurrent[position].NotificationTypeID;

                            // For "a:1;b:2" this gives callbackParams1 = "1" and callbackParams2 =
                            // "2".
                            var callbackParams1 = this.itemsCurrent[position].CallbackParams.Split(';')[0].Split(':')[1];
                            var callbackParams2 = this.itemsCurrent[position].CallbackParams.Split(';')[1].Split(':')[1];
                            var membershipConfirmed = ServiceHandler.Instance.ConfirmMembership(GlobalBundle.session.SessionId, callbackParams1, callbackParams2);

                            // The service returns a string, and only an exact, case-sensitive
                            // "True" counts as success; "true" takes the failure branch.
                            if (membershipConfirmed == "True")
                            {
                                ServiceHandler.Instance.DeleteNotification(GlobalBundle.session.SessionId, notID.ToString());
                            }
                            else
                            {
                                notifyActivity.HandleFailedEvent("Could not confirm membership", "Could not confirm membership!");
                            }

                            if (membershipConfirmed == "True")
                            {
                                new Thread(new System.Threading.ThreadStart(() =>
                                {
                                    DatabaseHelper.DeleteNotificationWithServiceId(notID);
                                })).Start();
                            }

                            if (membershipConfirmed == "True")
                            {
                                notifyActivity.HandleDataUpdated(position);
                            }

                            AndroidHUD.AndHUD.Shared.Dismiss(null);
                        }
                        catch (System.Exception ex)
                        {
                            notifyActivity.HandleFailedEvent("Could not confirm membership", ex.Message);
                        }
                    });

            }
        }
        /// <summary>
        /// Declines membership, with the same parsing and the same "True" check as
        /// ConfirmMembership.
        /// </summary>
        void DeclineMembership(object sender, EventArgs e)
        {
            NotificationsActivity notifyActivity = (NotificationsActivity)this.activity;
            if (!HelperMethods.IsNetworkConnectionOn())
            {
                notifyActivity.HandleNoInternet();
            }
            else
            {
                AndroidHUD.AndHUD.Shared.Show(activity, "Loading...", maskType: AndroidHUD.MaskType.Black);

                Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            int position = (int)((View)sender).Tag;
                            var notID = this.itemsCurrent[position].NotificationID.Value;
                            var targetType = this.itemsCurrent[position].NotificationTypeID;

                            var callbackParams1 = this.itemsCurrent[position].CallbackParams.Split(';')[0].Split(':')[1];
                            var callbackParams2 = this.itemsCurrent[position].CallbackParams.Split(';')[1].Split(':')[1];
                            var membershipConfirmed = ServiceHandler.Instance.DeclineMembership(GlobalBundle.session.SessionId, callbackParams1, callbackParams2);

                            if (membershipConfirmed == "True")
                            {
                                ServiceHandler.Instance.DeleteNotification(GlobalBundle.session.SessionId, notID.ToString());
                            }
                            else
                            {
                                notifyActivity.HandleFailedEvent("Could not decline membership", "Could not decline membership!");
                            }

                            if (membershipConfirmed == "True")
                            {
                                new Thread(new System.Threading.ThreadStart(() =>
                                {
                                    DatabaseHelper.DeleteNotificationWithServiceId(notID);
                                })).Start();
                            }

                            if (membershipConfirmed == "True")
                            {
                                notifyActivity.HandleDataUpdated(position);
                            }

                            AndroidHUD.AndHUD.Shared.Dismiss(null);
                        }
                        catch (System.Exception ex)
                        {
                            notifyActivity.HandleFailedEvent("Could not decline membership", ex.Message);
                        }
                    });

            }
        }
        /// <summary>
        /// Deletes a plain notification in one of three ways, depending on its type and target.
        /// </summary>
        void DeleteNotification(object sender, EventArgs e)
        {
            NotificationsActivity notifyActivity = (NotificationsActivity)this.activity;
            if (!HelperMethods.IsNetworkConnectionOn())
            {
                notifyActivity.HandleNoInternet();
            }
            else
            {
                AndroidHUD.AndHUD.Shared.Show(activity, "Loading...", maskType: AndroidHUD.MaskType.Black);

                Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            int position = (int)((View)sender).Tag;
                            long notID = this.itemsCurrent[position].NotificationID.Value;
                            var notificationTargetType = this.itemsCurrent[position].NotificationTypeID;

                            // For these three type IDs the notification is removed from the list
                            // and the DB only, with no service call.
                            if (notificationTargetType == 1 || notificationTargetType == 33 || notificationTargetType == -1)
                            {
                                this.DeleteNotificationFromLocalDB(position, notID);
                                AndroidHUD.AndHUD.Shared.Dismiss(null);
                                return;
                            }

                            // A notification aimed at a population rather than a user is hidden
                            // now and queued for deletion later.
                            if(this.itemsCurrent[position].TargetUserID == null && this.itemsCurrent[position].TargetPopulationID != null)
                            {
                                this.MarkDeleteNotification(position, notID);
                                AndroidHUD.AndHUD.Shared.Dismiss(null);
                                return;
                            }

                            // In every other case the server delete comes first; the local removal
                            // happens only if it reports success, and on false the row stays with
                            // no message.
                            var deleteSuccessful = ServiceHandler.Instance.DeleteNotification(GlobalBundle.session.SessionId, notID.ToString());

                            if (deleteSuccessful)
                            {
                                DeleteNotificationFromLocalDB(position, notID);
                            }
                            AndroidHUD.AndHUD.Shared.Dismiss(null);
                        }
                        catch (System.Exception ex)
                        {
                            notifyActivity.HandleFailedEvent("Could not delete notification", ex.Message);
                        }
                    });
            }

        }
        /// <summary>
        /// Removes the row from the activity's list first and then the local DB record, both on the
        /// calling thread, which here is the delete task's pool thread.
        /// </summary>
        public void DeleteNotificationFromLocalDB(int positionOnListView, long notificationId)
        {
            ((NotificationsActivity)this.activity).HandleNotificationDeleted(positionOnListView);
            DatabaseHelper.DeleteNotificationWithServiceId(notificationId);
        }
        /// <summary>
        /// Hides the row now and records its id in user defaults, so the deletion can be sent
        /// later.
        /// </summary>
        public void MarkDeleteNotification(int positionOnListView, long notificationId)
        {
            ((NotificationsActivity)this.activity).HandleNotificationDeleted(positionOnListView);
            //user has not accepted to join event/population, try again next time he is online
            var notificationTobeDeleted = UserDefaultsHelper.GetStringForKey(UserDefaultsHelper.Delete_Notifications_Key + GlobalBundle.localUser.UserId);
            // The id is appended with a trailing ';', e.g. "12;" plus 34 gives "12;34;"; a null
            // stored string counts as empty in C# concatenation, giving "34;".
            notificationTobeDeleted += notificationId + ";";
            // The key includes the local user's id, so each user on the device keeps a separate
            // pending list.
            UserDefaultsHelper.SetStringForKey(UserDefaultsHelper.Delete_Notifications_Key + GlobalBundle.localUser.UserId, notificationTobeDeleted);

        }
    }
}
