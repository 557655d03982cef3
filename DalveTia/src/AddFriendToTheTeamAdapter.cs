/*
 * Binds each friend row to its heading and image, and lets a tap on the row's icon toggle that
 * friend's user id in the hosting activity's friendsToAddToTheTeam list. The items and dbFriends
 * lists are read by the same position, so entry i of each must describe the same person. The
 * context must be an AddFriendsToTeam, because both the row binding and the click handler cast it,
 * and that activity's isRemoveFriends flag decides which colour marks a selection.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using GalriVel;
using DalveTia.HelperClasses.Database.Tables;

namespace DalveTia
{
	public class AddFriendToTheTeamAdapter : BaseAdapter<AddFriendTableItem>
	{
		List<AddFriendTableItem> items;
		Activity context;
		List<DbFriend> dbFriends;
		ImageView addFriend;
		View rootView;
		bool processingClickAddFriend = false;
		public AddFriendToTheTeamAdapter(Activity context, List<AddFriendTableItem> items, List<DbFriend> dbFriends)
		{
			this.context = context;
			this.items = items;
			this.dbFriends = dbFriends;
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override AddFriendTableItem this[int position]
		{
			get { return items[position]; }
		}

		public override int Count
		{
			get { return items.Count; }
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var item = items[position];
			View view = convertView;
			if (view == null)
				view = context.LayoutInflater.Inflate(Resource.Layout.AddFriendRow, null);
			addFriend = view.FindViewById<ImageView>(Resource.Id.addFriendLogo);
			view.FindViewById<TextView>(Resource.Id.headingTextView).Text = item.Heading;
			rootView = view;
			HelperMethods.DisplayImage(item.ImageResource, Resource.Id.userImage, view, false);

			// The position travels in the tag because one handler serves every row, and the
			// handler uses it to pick the user id from dbFriends.
			addFriend.Tag = position;
			processingClickAddFriend = false;

			// In invite mode grey marks an unselected row and blue a selected one; remove mode uses
			// the reverse. The click handler swaps these colours when it toggles a row.
			bool selected = dbFriends != null && ((AddFriendsToTeam)context).friendsToAddToTheTeam.Contains(dbFriends[position].UserId.ToString());
			if (!((AddFriendsToTeam)context).isRemoveFriends)
				addFriend.SetColorFilter(selected ? new Color(90, 200, 250) : new Color(200, 200, 205));
			else
				addFriend.SetColorFilter(selected ? new Color(200, 200, 205) : new Color(90, 200, 250));

			// Every row keeps an enabled icon and the click handler, so a selected friend can be
			// deselected.
			addFriend.Enabled = true;
			// Unsubscribing first stops a recycled row from collecting a second handler, which
			// would toggle the id twice per tap and undo the change.
			addFriend.Click -= AddFriendToTheTeamClick;
			addFriend.Click += AddFriendToTheTeamClick;

			return view;
		}

		void AddFriendToTheTeamClick(object sender, EventArgs e)
		{
			// Each tap flips the id's membership in the shared list and recolours only the tapped
			// icon. For example, a grey icon in invite mode adds the id and turns blue.
			int position = (int)((View)sender).Tag;

			if (!((AddFriendsToTeam)context).isRemoveFriends)
			{
				if (((AddFriendsToTeam)context).friendsToAddToTheTeam.Contains(dbFriends[position].UserId.ToString()))
				{
					((AddFriendsToTeam)context).friendsToAddToTheTeam.Remove(dbFriends[position].UserId.ToString());
					((ImageView)sender).SetColorFilter(new Color(200, 200, 205));
				}
				else
				{
					((AddFriendsToTeam)context).friendsToAddToTheTeam.Add(dbFriends[position].UserId.ToString());
					((ImageView)sender).SetColorFilter(new Color(90, 200, 250));
				}
			}
			else
			{
				if (((AddFriendsToTeam)context).friendsToAddToTheTeam.Contains(dbFriends[position].UserId.ToString()))
				{
					((AddFriendsToTeam)context).friendsToAddToTheTeam.Remove(dbFriends[position].UserId.ToString());
					((ImageView)sender).SetColorFilter(new Color(90, 200, 250));
				}
				else
				{
					((AddFriendsToTeam)context).friendsToAddToTheTeam.Add(dbFriends[position].UserId.ToString());
					((ImageView)sender).SetColorFilter(new Color(200, 200, 205));
				}
			}
		}
	}
}
