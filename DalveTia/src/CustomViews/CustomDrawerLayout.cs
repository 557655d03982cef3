/*
 * Subclasses DrawerLayout without adding behaviour. Every constructor calls the empty InitDrawer,
 * and every constructor except the JNI-handle one stores the Context in mContext, so mContext
 * stays null when the runtime wraps an existing object.
 */
using System;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Support.V4.View;
using Android.Support.V4.Widget;

namespace DalveTia.CustomViews
{
	class CustomDrawerLayout : DrawerLayout
	{
		private Context mContext;
		/// <summary>
		/// Set to false and never read within this class.
		/// </summary>
		private bool isShowingDrawer = false;

		#region initialization
		protected CustomDrawerLayout (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
			InitDrawer ();
		}
		public CustomDrawerLayout (Context context, IAttributeSet attrs, int defStyle) :
			base (context, attrs, defStyle)
		{
			mContext = context;
			InitDrawer ();
		}

		public CustomDrawerLayout (Context context, IAttributeSet attrs) : 
			base (context, attrs) 
		{
			mContext = context;
			InitDrawer ();
		}

		public CustomDrawerLayout (Context context) : 
			base (context)
		{
			mContext = context;
			InitDrawer ();
		}
		#endregion initialization
		private void InitDrawer()
		{
		}
	}
}
