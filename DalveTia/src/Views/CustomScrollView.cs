/*
 * A ScrollView that forwards each scroll position change to one optional listener, after the base
 * ScrollView has handled it.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace DalveTia.Views
{
	public class CustomScrollView : ScrollView
	{

		/// <summary>
		/// Only one listener is held; setting another replaces it, and null stops the forwarding.
		/// </summary>
		private ScrollViewListener scrollViewListener = null;

		public CustomScrollView(Context context)
			: base(context)
		{
		}

		public CustomScrollView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
		}

		public CustomScrollView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
		}

		public void setOnScrollViewListener(ScrollViewListener scrollViewListener)
		{
			this.scrollViewListener = scrollViewListener;
		}

		protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
		{
			base.OnScrollChanged(l, t, oldl, oldt);
			if (scrollViewListener != null)
			{
				scrollViewListener.OnScrollChanged(this, l, t, oldl, oldt);
			}
		}

		/// <summary>
		/// l and t are the new horizontal and vertical scroll offsets, and oldl and oldt are the
		/// previous ones.
		/// </summary>
		public interface ScrollViewListener
		{

			void OnScrollChanged(CustomScrollView v, int l, int t, int oldl, int oldt);

		}

	}
}
