/*
 * Binds a list of NavItem to drawer rows inflated from NavDrawerItem, each showing the item's
 * title and icon. Recycled rows passed in as convertView are reused instead of inflated again.
 * GetItem returns null, so callers work from the position, which also serves as the item id.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using DalveTia.Models;

namespace DalveTia.Adapters
{
    class DrawerListAdapter : BaseAdapter
    {

        private Context mContext;
        private List<NavItem> mNavItems;

        public DrawerListAdapter(Context context, List<NavItem> navItems)
        {
            mContext = context;
            mNavItems = navItems;
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // This always returns null. Code handling a row click has to look up the NavItem by
            // position itself.
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view;

            // A recycled row is reused as is. The title and icon below are overwritten on every
            // call, so no stale content remains.
            if (convertView == null)
            {
                LayoutInflater layoutInflater = (LayoutInflater)mContext
                        .GetSystemService(Context.LayoutInflaterService);

                view = layoutInflater.Inflate(Resource.Layout.NavDrawerItem, null);
            }
            else
            {
                view = convertView;
            }

            TextView titleView = (TextView)view.FindViewById(Resource.Id.title);
            ImageView iconView = (ImageView)view.FindViewById(Resource.Id.drawerIcon);

            // ElementAt on a List indexes directly. A position outside mNavItems throws.
            titleView.Text = mNavItems.ElementAt(position).mTitle;
            iconView.SetImageResource(mNavItems.ElementAt(position).mIcon);

            return view;
        }

        public override int Count
        {
            get { return mNavItems.Count; }
        }
    }
}
