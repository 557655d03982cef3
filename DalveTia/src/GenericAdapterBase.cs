/*
 * Adapts an IList<T> for Android list views. The base class answers count, item lookup and ids
 * from the list, and GenericObjectAdapter inflates the given layout resource and shows each item's
 * ToString() in its Text1 view.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.App;

namespace DalveTia
{
	public abstract class GenericAdapterBase<T> : BaseAdapter<T>
	{
		protected Activity context;
		protected int resource;
		protected IList<T> items;

		/// <summary>
		/// Returns the list instance the adapter holds, not a copy, so Count and the indexer
		/// reflect any changes made through it.
		/// </summary>
		public IList<T> Items 
		{
			get{
				return items;
			}
		}

		public GenericAdapterBase (Activity context, int resource, IList<T> items) : base()
		{
			this.context = context;
			this.items = items;
			this.resource = resource;
		}

		public override long GetItemId (int position)
		{
			// The id is just the position, so an item's id changes when items before it are added
			// or removed.
			return position;
		}

		public override T this[int position]
		{
			get { return items[position]; }
		}

		public override int Count {
			get { return items.Count; }
		}
	}

	public class GenericObjectAdapter<T> : GenericAdapterBase<T>{
		public GenericObjectAdapter(Activity context, int resource, IList<T> items) : base(context, resource, items)
		{
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			View view = convertView;

			// A recycled convertView is reused to avoid inflating again; either way the layout
			// must contain a TextView with Android.Resource.Id.Text1.
			if (view == null) // no view to re-use, create new
				view = context.LayoutInflater.Inflate(resource, null);

			view.FindViewById<TextView> (Android.Resource.Id.Text1).Text = items [position].ToString ();

			return view;
		}
	}
}
