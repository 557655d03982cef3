/*
 * An Android screen that lists friends or teams handed over by the activity that starts it.
 * OnCreate reads a flag and a parcelable list from the intent extras and shows a loading panel
 * with a spinning image. It then either hides the panel and binds the list to GenericAdapter, or
 * turns the panel into an empty-list message. GenericTableItem and GenericTableItemCreator let
 * each item travel between activities as a Parcel. The adapter fills one row per item with its
 * heading and image. Analytics are reported on create, start and stop.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Com.Pivotal.Arogyha.Arogyasdk.Plat;
using ObbeTecBusiness.Utilities;
using Android.Gms.Analytics;
using Android.Content;
using Android.Runtime;
using Android.Content.PM;
using Java.Interop;

namespace DalveTia

{
	[Activity (Label = "GenericListActivity", ScreenOrientation = ScreenOrientation.Portrait)]			
	public class GenericListActivity : DalveTia.Activities.BaseActivity
	{
		/// <summary>
		/// Set from the "isFriendLayout" extra; it only switches the texts between friend and team
		/// wording.
		/// </summary>
		private bool isFriendsActivity;
		private ListView friendsteamsListView;
		List<GenericTableItem> tableItems;
		private RelativeLayout loadingFriendsRelativeLayout;
		private TextView loadingTextView;
		private ImageView spinnerImageView;
		private Animation spinnerAnimation;

		protected override void OnCreate (Bundle bundle)
		{
			
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.GenericList);

			ActionBar.SetCustomView (Resource.Layout.ActionBarWithSettings);
			ActionBar.SetDisplayOptions (ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
			ActionBar.SetDisplayHomeAsUpEnabled (true);

			tableItems = new List<GenericTableItem> ();
			Bundle extras = Intent.Extras;
			// Without extras the list stays empty and the screen falls through to the "No ...
			// found" message.
			if (extras != null) {
				isFriendsActivity = extras.GetBoolean ("isFriendLayout");
				System.Collections.IList tableItems2 = extras.GetParcelableArrayList ("tableItems");
				// Each parcelled entry arrives as a Java object and is cast back to
				// GenericTableItem.
				foreach (Java.Lang.Object tableItem in tableItems2) {
					tableItems.Add ((GenericTableItem)tableItem);
				}
			}

			loadingFriendsRelativeLayout = FindViewById<RelativeLayout> (Resource.Id.generic_loader_holder);
			loadingFriendsRelativeLayout.Visibility = ViewStates.Visible;

			loadingTextView = FindViewById<TextView> (Resource.Id.loading_text);
			loadingTextView.Text = isFriendsActivity ? "Loading friends..." : "Loading teams...";
			FindViewById<TextView> (Resource.Id.txtDailyTitle).Text = isFriendsActivity ? "Friends" : "Teams";
			FindViewById<LinearLayout> (Resource.Id.layout_nutritionData).Visibility = ViewStates.Gone;

			spinnerImageView = FindViewById<ImageView> (Resource.Id.spinner);
			spinnerAnimation = AnimationUtils.LoadAnimation (this, Resource.Animation.cycle);
			spinnerImageView.StartAnimation (spinnerAnimation);

			friendsteamsListView = FindViewById <ListView>(Resource.Id.generic_list);

			// The items come with the intent, so nothing is loaded here. Both branches hide the
			// spinner: the first hides the whole holder, and the second hides only the image and
			// keeps the text as a black empty-list message.
			if (tableItems.Count > 0) {
				loadingFriendsRelativeLayout.Visibility = ViewStates.Gone;
				friendsteamsListView.Adapter = new GenericAdapter (this, tableItems);
			} else {
				spinnerImageView.Visibility = ViewStates.Gone;
				loadingTextView.Text = isFriendsActivity ? "No friend found." : "No team found.";
				loadingTextView.SetTextColor (this.Resources.GetColor (Android.Resource.Color.Black));
			}


			GoogleAnalyticsHelper.SendAppView (this);					
		}


		protected override void OnStart ()
		{
			base.OnStart ();
			// Paired with ReportActivityStop in OnStop, so analytics records when this screen is
			// visible.
			GoogleAnalytics.GetInstance (this).ReportActivityStart (this);
		}

		protected override void OnStop ()
		{
			base.OnStop ();
			GoogleAnalytics.GetInstance (this).ReportActivityStop (this);
		}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.actionbar_with_settings_menu, menu);          
			return true;
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			// Every menu item closes the screen, including the up arrow enabled in OnCreate.
			// Returning true marks the selection as handled.
			Finish ();
			return true;
		}
	}

	//The type of object we'll be displaying in our custom list view
	// Parcelable - used when sending this object to another activity
	public class GenericTableItem : Java.Lang.Object, IParcelable
	{
		//used for sending this object to a different activity
		[ExportField ("CREATOR")]
		public static GenericTableItemCreator InitializeCreator()
		{
			// Android looks for a static CREATOR field to rebuild parcelled objects, and
			// ExportField exposes this method's result under that name.
			return new GenericTableItemCreator();
		}

		//region Variables

		public string Heading { get; set; }

		public string ImageResource {get; set;}

		//endregion
		public GenericTableItem (string heading, string imageResource) 
		{
			Heading = heading;
			ImageResource = imageResource;
		}

		// Can be used to write compound items to the Parcel
		public void WriteToParcel (Parcel dest, ParcelableWriteFlags flags) 
		{
			// The write order must match CreateFromParcel, which reads the heading first and the
			// image second.
			dest.WriteString(Heading);
			dest.WriteString (ImageResource);
		}

		public int DescribeContents()
		{
			// 0 means the parcel holds no file descriptors.
			return 0;
		}

	}
	//used for sending this Obj to another Activity
	public class GenericTableItemCreator : Java.Lang.Object, IParcelableCreator
	{
		public Java.Lang.Object CreateFromParcel (Parcel source) {  
			// C# evaluates arguments left to right, so the first ReadString becomes the heading,
			// matching WriteToParcel.
			return new GenericTableItem (source.ReadString(), source.ReadString());
		}

		public Java.Lang.Object[] NewArray(int size)
		{
			// Android calls this to size arrays of items; every slot starts out null.
			return new Java.Lang.Object[size];
		}
	}

	//Custom adapter - we are using it to display images and not just text in the list view.
	public class GenericAdapter : BaseAdapter<GenericTableItem> 
	{	
		List<GenericTableItem> items;
		Activity context;
		public GenericAdapter(Activity context, List<GenericTableItem> items): base()
		{
			this.context = context;
			// Keeps a reference to the caller's list, so Count and the indexer see later changes
			// made to it.
			this.items = items;
		}
		public override long GetItemId(int position)
		{
			// The position doubles as the id, so ids change if the list is reordered.
			return position;
		}

		public override GenericTableItem this[int position]
		{
			get { return items[position]; }
		}

		public override int Count
		{
			get { return items.Count; }
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			GenericTableItem item = items[position];
			View view = convertView;
			// A recycled row already has the row layout, so only its text and image are reset
			// below.
			if (view == null) // no view to re-use, create new
				view = context.LayoutInflater.Inflate(Resource.Layout.GenericListRow, null);

			view.FindViewById<TextView>(Resource.Id.heading).Text = item.Heading;
			// The image is set through a helper that gets the item's image string and the id of
			// the row's image view.
			HelperMethods.DisplayImage (item.ImageResource, Resource.Id.imageButton, view, false);
			return view;
		}
	}
}
