/*
 * Binds a list of InboxModel to inbox rows. Each row shows a title, body, message-type label and
 * icon, a time label, and a blue dot and bold title when unread. ChangeModeInboxList switches edit
 * mode, which shows a checkbox on every row and makes rows non-clickable. A checkbox click writes
 * IsSelected back to the model at the position stored in the checkbox's Tag, and GetSelectedItems
 * collects those models. RemoveView and MarkAsReadItem change both the list and the database, then
 * call NotifyDataSetChanged so all rows rebind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DalveTia.Models;
using Android.OS;
using System.Threading.Tasks;
using GalriVel;
using System.Globalization;
using Newtonsoft.Json;

namespace DalveTia.Adapters
{
    /// <summary>
    /// Holds the row's views. The constructor's color argument is not used.
    /// </summary>
    class InboxHolder : Java.Lang.Object
    {
        public TextView TitleTextView;
        public TextView DetailTextView;
        public TextView MessageItem;
        public ImageView BlueDotItem;
        public ImageView ImageItem;
        public TextView TimeTextView;
        public CheckBox CheckBoxEdit;

        public InboxHolder(Color bgColor) : base()
        {
           
        }
    }

    public class InboxAdapter : BaseAdapter
    {
        private IList<InboxModel> items;
        private Activity context;
        /// <summary>
        /// This is replaced on every GetView call, so it only refers to the row bound most
        /// recently.
        /// </summary>
        private InboxHolder  viewHolder;
        private int padding = 0;
        private int initialx = 0;
        private int currentx = 0;
        private bool isEditting = false;

        public InboxAdapter(Activity context, IList<InboxModel> items)
        {
            this.context = context;
            this.items = items;


        }

        public void SetData(IList<InboxModel> items)
        {
            this.items = items;
            NotifyDataSetChanged();
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // Returns the position itself, converted to a Java object, not the model. Use
            // GetItemAtPosition to get the InboxModel.
            return position;
        }

        public InboxModel GetItemAtPosition(int position)
        {
            return items[position];
        }

        public override int Count
        {
            get
            {
                return items.Count;
            }
        }


        public override View GetView(int position, View convertView, ViewGroup parent)
        {
           
            var item = items[position];
            var view = convertView;
           
            if (view == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.InboxItem, null);
            }

            // A fresh holder is created and its views are looked up on every bind, including for
            // recycled rows.
            viewHolder = new InboxHolder(context.Resources.GetColor(Resource.Color.divider));

            try
            {
                view.Tag = viewHolder;
            }catch(Java.Lang.IllegalArgumentException)
            {
            }

            viewHolder.TitleTextView = view.FindViewById<TextView>(Resource.Id.titleMessageItem);
            viewHolder.ImageItem = view.FindViewById<ImageView>(Resource.Id.imageMessageItem);
            viewHolder.BlueDotItem = view.FindViewById<ImageView>(Resource.Id.blueDotItem);
            viewHolder.MessageItem = view.FindViewById<TextView>(Resource.Id.messageItem);
            viewHolder.DetailTextView = view.FindViewById<TextView>(Resource.Id.detailMessageItem);
            viewHolder.TimeTextView = view.FindViewById<TextView>(Resource.Id.timeMessageItem);


            viewHolder.CheckBoxEdit = view.FindViewById<CheckBox>(Resource.Id.itemInboxEditBox);


            DateTime parsedTime = DateTime.Now;
            // If parsing fails, the out value becomes DateTime.MinValue rather than the Now
            // assigned above, so the row falls to the short-date branch.
            DateTime.TryParseExact(item.TimeString, UserDefaultsHelper.DATE_FORMAT_FROM_SERVER, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedTime);

            // This is midnight on Monday of the current week.
            var startWeek = StartOfWeek(DateTime.Now, DayOfWeek.Monday);

            string strTime = String.Empty;
            // Today shows the hour format. Later than Monday this week shows the English day name.
            // Anything else shows the short date. For example, on a Wednesday a Tuesday message
            // shows "Tuesday", but a Monday message shows the short date, because its date equals
            // startWeek rather than exceeding it.
            if (parsedTime.Date == DateTime.Now.Date)
            {
                strTime = parsedTime.ToString(UserDefaultsHelper.HOUR_FORMAT_SHORT_VIEW_LOCAL);
            }
            else if (parsedTime.Date > startWeek)
            {
                strTime = parsedTime.DayOfWeek.ToString();
            }
            else
            {
                strTime = parsedTime.ToString(UserDefaultsHelper.DATE_FORMAT_SHORT_VIEW_LOCAL);
            }
           
            viewHolder.TimeTextView.Text = strTime;
            viewHolder.TitleTextView.Text = item.Title;
            switch (item.MessageType)
            {
                case -1: // a notification made on the phone (GlobalConverter.ConvertMessageType)
                    viewHolder.ImageItem.SetImageResource(Resource.Drawable.glIconNotification);
                    break;
                default:
                    viewHolder.ImageItem.SetImageResource(Resource.Drawable.seniorLifeWayICon22);
                    break;
            }
            viewHolder.MessageItem.Text = GlobalConverter.ConvertMessageType(item.MessageType);
            viewHolder.DetailTextView.Text = item.Body;

            // From here View.Tag ends up as the string "Read" for read items and null for unread
            // ones, replacing the holder stored above.
            if (item.IsRead == true)
            {
                viewHolder.BlueDotItem.Visibility = ViewStates.Gone;
                viewHolder.TitleTextView.SetTypeface(null, TypefaceStyle.Normal);
                if (view.Tag == null || view.Tag.ToString() != "Read")
                {
                    view.Tag = "Read";
                }

            }
            else
            {
                viewHolder.BlueDotItem.Visibility = ViewStates.Visible;
                viewHolder.TitleTextView.SetTypeface(null, TypefaceStyle.Bold);
                view.Tag = null;
            }



            // In edit mode the checkbox appears and the row is made non-clickable.
            if(!isEditting)
            {
                viewHolder.CheckBoxEdit.Visibility = ViewStates.Gone;
                view.Clickable = true;

            }
            else
            {
                viewHolder.CheckBoxEdit.Visibility = ViewStates.Visible;
                view.Clickable = false;
            }

            // The checked state comes from the model because rows are recycled. The position goes
            // in the Tag so the click handler can find the model again.
            viewHolder.CheckBoxEdit.Checked = item.IsSelected;
            viewHolder.CheckBoxEdit.Tag = position;

            viewHolder.CheckBoxEdit.Click += CheckBoxEdit_Click;

            return view;
        }

        /// <summary>
        /// This uses the position stored during binding and copies the checkbox's current state
        /// into that model's IsSelected. A checkbox with no Tag is ignored.
        /// </summary>
        void CheckBoxEdit_Click(object sender, EventArgs e)
        {
            var checkbox = (CheckBox)sender;

            if (checkbox.Tag != null)
            {
                int position = (int)checkbox.Tag;

                var data = items[position];

                data.IsSelected = checkbox.Checked;
            }
        }

        /// <summary>
        /// Positions out of range are ignored. The item is captured before removal, and its
        /// database delete runs on a background task that is not awaited, while the list and view
        /// update at once.
        /// </summary>
        public void RemoveView(int position)
        {
            if (position >= 0 && position < items.Count)
            {
                var item = items[position];

                Task.Factory.StartNew(() => DatabaseHelper.DeleteNotificationMessage(item.NotificationId));

                items.RemoveAt(position);
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// There is no bounds check, so a bad position throws from the list. The database update
        /// runs synchronously on the calling thread before the refresh.
        /// </summary>
        public void MarkAsReadItem(int position)
        {
            var inboxModel = items[position];

            inboxModel.IsRead = true;
            DatabaseHelper.MarkReadNotificationMessage(inboxModel.NotificationId);

           

            NotifyDataSetChanged();
        }
        public static DateTime StartOfWeek(DateTime dt, DayOfWeek startOfWeek)
        {
            // DayOfWeek numbers Sunday as 0 and Monday as 1. On a Sunday the difference is -1,
            // which becomes 6, so the result steps back six days to the previous Monday.
            int diff = dt.DayOfWeek - startOfWeek;
            if (diff < 0)
            {
                diff += 7;
            }

            // Date drops the time of day, so comparisons against this value are by calendar day.
            return dt.AddDays(-1 * diff).Date;
        }

        public void ChangeModeInboxList(bool isEdit)
        {
            // Setting the flag alone would change nothing on screen; the refresh rebinds every row
            // so checkboxes and clickability follow the new mode.
            isEditting = isEdit;
            NotifyDataSetChanged();
        }

        public IList<InboxModel> GetSelectedItems()
        {
            // Returns a new list, but the InboxModel objects in it are the same ones the adapter
            // holds.
            var data = items;
            return data.Where(c => c.IsSelected).ToList();
        }
    }
}
