/*
 * Binds message-board rows to an Android list view, inflating or reusing one row layout per
 * position and filling in the poster's name with a local-time stamp, the message text and a
 * picture. Rows are tagged with the adapter that inflated them, so only rows already wired to this
 * adapter's remove handler are reused. The remove label carries its row position in its tag. A
 * click looks up that row's board message id and passes it to the owning fragment's
 * RemoveBoardMessage on a thread-pool worker.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System.Threading;

namespace DalveTia
{
	/// <summary>
	/// One board post as a row: PostedOn is date text parsed only at display time, and isEnabled
	/// decides whether the remove label shows.
	/// </summary>
	public class MessageTableItem
	{
		public string SubHeading { get; set; }
		public string ImageResource { get; set; }
		public bool isEnabled {get; set;}

		public long BoardMsgId { get; set; }
		public string ProfileName { get; set; }
		public string PostedOn { get; set; }

	}


	public class MessagesAdapter : BaseAdapter<MessageTableItem>
	{
		List<MessageTableItem> items;
		Activity context;

		TeamMessagesFragment teamMessagesFragment;

		public MessagesAdapter (Activity context, List<MessageTableItem> items,TeamMessagesFragment teamMessagesFragment) : base ()
		{
			this.context = context;
			this.items = items;
			this.teamMessagesFragment = teamMessagesFragment;
		}

		public override long GetItemId (int position)
		{
			// The row position serves as the item id, so ids change whenever the backing list is
			// replaced.
			return position;
		}

		public override MessageTableItem this [int position]
		{
			get { return items [position]; }
		}

		public override int Count
		{
			get { return items.Count; }
		}

		public void updateMessageList (List<MessageTableItem> items)
		{
			// Swaps the list reference, and NotifyDataSetChanged makes the list view rebind its
			// visible rows through GetView.
			this.items = items;
			NotifyDataSetChanged ();

		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			MessageTableItem item = items [position];
			View view = convertView;
			TextView textView;

			if (view == null || view.Tag != this)
				// no view to re-use (a row of an earlier adapter keeps its handler), create new
			{
				view = context.LayoutInflater.Inflate (Resource.Layout.Team_Chat_List_Item, null);

				textView = view.FindViewById<TextView> (Resource.Id.removeMessage);

				// The handler is attached once per inflated row and stays on reused rows, so the
				// clicked position must come from the tag, which each bind resets.
				textView.Click += OnRemoveMessageClick;
				view.Tag = this;
			}
			else
				// Reuse the view 
			{
				textView = view.FindViewById<TextView> (Resource.Id.removeMessage);
			}

			// fill in your items
			textView.Tag = new Integer (position);

			// Text that Convert cannot parse falls back to the current time rather than failing
			// the row; a parsed value is shown like "Mar 5 @ 3:07 PM".
			DateTime dt;
			try{
				dt = Convert.ToDateTime(item.PostedOn).ToLocalTime();
			}
			catch(System.Exception){
				dt = System.DateTime.Now;
			}
			view.FindViewById<TextView> (Resource.Id.personName).Text = item.ProfileName + " on " + dt.ToString ("MMM d @ h:mm tt");
			view.FindViewById<TextView> (Resource.Id.personUpdate).Text = item.SubHeading;

			HelperMethods.DisplayImage (item.ImageResource, Resource.Id.personPic, view);

			// Gone rather than Invisible, so a hidden label takes no space in the row.
			if (!item.isEnabled)
				textView.Visibility = ViewStates.Gone;
			else
				textView.Visibility = ViewStates.Visible;

			return view;
		}


		void OnRemoveMessageClick (object sender, EventArgs e)
		{
			var btn = (TextView)sender;
			// The position comes from the tag set by this row's latest GetView bind.
			var position = (int)btn.Tag;

			var id = items [position].BoardMsgId;

			// The delete goes to a worker because RemoveBoardMessage calls the service
			// synchronously.
			ThreadPool.QueueUserWorkItem (v => teamMessagesFragment.RemoveBoardMessage (id));
		}
	}
}
