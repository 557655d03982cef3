/*
 * Drives the dashboard screen. It inflates the layout and hooks up a week-based date pager, the
 * sync and drawer buttons, and a custom scroll view. The scroll view's callbacks pulse the
 * hydration and weight pickers when they scroll into view while showing today. After the activity
 * is created, it seeds the stored initial weight from the last weight measured on the user's
 * registration date. OnTouch turns a leftward swipe over the flower frame into opening the
 * nutrition screen. The instance is retained across configuration changes, so fields such as
 * parent and the pulse flags survive them.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using DalveTia.Activities;
using Android.Content.PM;
using Android.Telephony;
using Pivotal.Core;

using GalriVel;
using Android.Support.V4.View;
using DalveTia.Views;
using System.Globalization;
using Android.Views.Animations;



namespace DalveTia
{
	public class DashboardFragment : Fragment, View.IOnTouchListener, CustomScrollView.ScrollViewListener, ViewPager.IOnPageChangeListener
	{
            private static int MIN_DISTANCE = 400;
            /// <summary>
            /// Largest vertical drift, in pixels, that a swipe may have and still open the
            /// nutrition screen.
            /// </summary>
            private static int MIN_Y_DISTANCE = 300;
			/// <summary>
			/// Coordinates of the last Down and Up events; OnTouch pairs them to measure a swipe.
			/// </summary>
			private float downX, downY, upX, upY;
            public ViewPager _viewPager;
			public Button syncDeviceBtn;
			public ImageView icDrawer;
			public DatePickerAdapter dpAdapter;
			public bool isSyncing;
            public CustomScrollView scrollView1;
			private FrameLayout dashboardFlowerFrame;
			public View rootView;
			/// <summary>
			/// Set false after a pulse so the animation plays once per entry into the trigger zone,
			/// and set true again when the picker leaves it.
			/// </summary>
			private bool canPulseHydration = true;
			private bool canPulseWeight = true;
			/// <summary>
			/// Reused buffer for GetLocationOnScreen, which writes x into [0] and y into [1].
			/// </summary>
			private int[] location = new int[2];

			public Context parent;

        /// <summary>
        /// Bottom edge of the pulse trigger zone, computed in the hydration branch and reused for
        /// the weight picker.
        /// </summary>
        private int yTop;

     
        public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			// Retaining keeps this instance, including the parent context set by NewInstance,
			// across activity re-creation.
			RetainInstance = true;
		}

		public static DashboardFragment NewInstance(Context context)
		{
			DashboardFragment fragment = new DashboardFragment();
			// Gives the adapter and animations a context; OnActivityCreated falls back to the
			// hosting activity when this was never set.
			fragment.parent = context;
			return fragment;
		}



		public override void OnAttach(Activity activity)
		{
			base.OnAttach (activity);
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Inflate the layout for this fragment
			rootView = inflater.Inflate (Resource.Layout.DashboardView, container, false);
			return rootView;
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);
			if (parent == null) {
				parent = Activity;
			}
			scrollView1 = (CustomScrollView)View.FindViewById(Resource.Id.dashScrollView);
			dashboardFlowerFrame = View.FindViewById<FrameLayout>(Resource.Id.dashboardFlowerFrame);
			scrollView1.setOnScrollViewListener(this);

			_viewPager = rootView.FindViewById<ViewPager> (Resource.Id.chooseDateViewPager);
			dpAdapter = new DatePickerAdapter(Activity.FragmentManager, parent);
			_viewPager.Adapter = dpAdapter; 
			_viewPager.SetOnPageChangeListener (this);

			syncDeviceBtn = (Button)View.FindViewById(Resource.Id.syncButton);
			syncDeviceBtn.Click += SyncDeviceButtonOnClickEvent;

			icDrawer = (ImageView)View.FindViewById(Resource.Id.drawer);
			icDrawer.Click += DrawerButtonOnClickEvent;

            // The initial weight is seeded only while nothing is stored. If no weight exists for
            // the registration date, nothing is stored and the lookup runs again next time.
            if (UserDefaultsHelper.GetInitialWeight() == null || UserDefaultsHelper.GetInitialWeight() == string.Empty)
            {
                 DateTime regDate;
                // The registration date is parsed first in the server format with the invariant
                // culture, and any other format goes through Converter. Either result is converted
                // to local time before the lookup.
                if(!DateTime.TryParseExact(GlobalBundle.localUser.RegistrationDate,UserDefaultsHelper.DATE_FORMAT_FROM_SERVER,CultureInfo.InvariantCulture,DateTimeStyles.None,out regDate))
                {
                     regDate = Converter.parseDateTimeFromString (GlobalBundle.localUser.RegistrationDate);
                     regDate = regDate.ToLocalTime ();
                }
                else
                    regDate=regDate.ToLocalTime ();
                DbMeasurement lastWeight = DatabaseHelper.GetLastWeightForDate(regDate);
                if (lastWeight != null)
                {
                     float weightValue = (float)lastWeight.Value;
                     // The stored value is the imperial number from MeasurementsHelper, kept as a
                     // string.
                     string weightStringValue = MeasurementsHelper.GetImperialWeightNumber (weightValue).ToString ();
                     UserDefaultsHelper.SetInitialWeight (weightStringValue);
                }
            }
		}


		public override void OnResume()
		{
			base.OnResume ();

			// A negative position (set to -1 at logout) means no week was chosen, so the pager
			// jumps to the last page, e.g. index 9 when numberOfWeeks is 10. A saved position is
			// restored only when it is above 0 and a date was clicked; position 0 leaves the pager
			// where it is.
			if (GlobalBundle.datePickerCurrentPosition < 0) {
				
				_viewPager.SetCurrentItem (dpAdapter.numberOfWeeks - 1, true);
			} else if (GlobalBundle.datePickerCurrentPosition > 0 && GlobalBundle.isDateClicked){
				if (_viewPager != null)
					_viewPager.SetCurrentItem (GlobalBundle.datePickerCurrentPosition, true);
			}

		}


		public override void OnHiddenChanged(bool hidden)
		{
			base.OnHiddenChanged (hidden);

			// On becoming visible again, both horizontal pickers scroll to their right end. Post
			// queues each scroll on the view's message queue instead of running it inside this
			// callback.
			if (!hidden) {
				MyHorizontalScrollView hydrationScrollView = rootView.FindViewById(Resource.Id.hydrationLayout).FindViewById<MyHorizontalScrollView> (Resource.Id.chooseHydrationHScrollView);
				MyHorizontalScrollView weightScrollView = rootView.FindViewById(Resource.Id.weightLayout).FindViewById<MyHorizontalScrollView> (Resource.Id.chooseWeightHScrollView);


				if (hydrationScrollView != null) {
					hydrationScrollView.Post (new Java.Lang.Runnable (() => {
						hydrationScrollView.FullScroll (FocusSearchDirection.Right);
					}));
				}

				if (weightScrollView != null) {
					weightScrollView.Post (new Java.Lang.Runnable (() => {
						weightScrollView.FullScroll (FocusSearchDirection.Right);
					}));
				}
			}
		}




		private void DrawerButtonOnClickEvent(object sender, EventArgs e)
		{
			// Exact type match: the drawer opens only when the host is MainScreenActivity itself,
			// not a subclass.
			if (Activity.GetType () == typeof(MainScreenActivity)) {
				((MainScreenActivity)Activity).OpenDrawer ();
			}
		}
 
		private void SyncDeviceButtonOnClickEvent(object sender, EventArgs e)
		{
			// Repeat taps are ignored while isSyncing is true. This handler sets it but never
			// clears it, so another tap syncs only after the public field is reset to false.
			if (isSyncing)
				return;
			isSyncing = true;

			// Sync is requested by handing the current time, formatted in the dashboard format, to
			// the host activity.
			if (Activity.GetType () == typeof(MainScreenActivity)) {
				((MainScreenActivity)Activity).SaveSyncDate (DateTime.Now.ToString (UserDefaultsHelper.DATA_FORMAT_IN_DASHBOADD), true);
			}
		}

		public bool OnTouch(View v, MotionEvent e)
		{
			switch (e.Action) {
			case MotionEventActions.Down:
				{
					downX = e.GetX ();
					downY = e.GetY ();

					break;
				}
			case MotionEventActions.Up:
				{
					upX = e.GetX ();
					upY = e.GetY ();

					// A positive deltaX means the finger moved left. A swipe needs horizontal
					// travel above one eighth of the view width (over 135 px on a 1080 px view)
					// and vertical drift under MIN_Y_DISTANCE.
					float deltaX = downX - upX;
					float deltaY = downY - upY;

					if (Math.Abs (deltaX) > v.Width /8) {
						if (deltaX > 0) {
							if (Math.Abs (deltaY) < MIN_Y_DISTANCE) {
								// Adding ScrollY turns the touch Y into scrolled-content
								// coordinates so it can be compared with the frame's Top and
								// Bottom; e.g. upY 200 with ScrollY 500 gives 700.
								if (upY + scrollView1.ScrollY >= dashboardFlowerFrame.Top && upY + scrollView1.ScrollY <= dashboardFlowerFrame.Bottom) {
									Intent nutritionIntent = new Intent (Activity, typeof(NutritionActivity));
									Activity.StartActivity (nutritionIntent);
									// Returning true consumes the Up event once the nutrition
									// screen has been started.
									return true;
								}
							}
						}
					}

					return false;
				}
			default:
				break;
			}
			return false;
		}


		/// <summary>
		/// Runs on every scroll, and both pickers are looked up again each time.
		/// </summary>
		public void OnScrollChanged(CustomScrollView scrollView, int l, int t, int oldl, int oldt)
		{
			DisplayMetrics metrics = Resources.DisplayMetrics;

			int screenHeight = metrics.HeightPixels;

			MyHorizontalScrollView hydrationScrollView = rootView.FindViewById(Resource.Id.hydrationLayout).FindViewById<MyHorizontalScrollView> (Resource.Id.chooseHydrationHScrollView);
			MyHorizontalScrollView weightScrollView = rootView.FindViewById(Resource.Id.weightLayout).FindViewById<MyHorizontalScrollView> (Resource.Id.chooseWeightHScrollView);

 
			if (hydrationScrollView != null) {
				// The trigger zone ends half a picker below the scroll view's height, e.g. 1500 +
				// 200/2 = 1600 px.
				yTop = scrollView.Height + hydrationScrollView.LayoutParameters.Height/2;
				hydrationScrollView.GetLocationOnScreen (location);

				// A picker pulses only when its top is on screen (y above 0) and within the zone,
				// it shows today, and it has not pulsed since entering.
				if (location [1] > 0 && location [1] <= yTop) {


					if (canPulseHydration) {
						if (hydrationScrollView.GetIsToday ()) {
							Animation scaleAnimation = AnimationUtils.LoadAnimation (parent, Resource.Animation.pulse_animation);
							hydrationScrollView.StartAnimation (scaleAnimation);
							canPulseHydration = false;
						}
					}
				} else {
					canPulseHydration = true;
				}
			}
			if (weightScrollView != null) {
				weightScrollView.GetLocationOnScreen (location);

				// Reuses yTop from the hydration branch; without a hydration picker it keeps its
				// previous value, which is 0 until first set.
				if (location [1] > 0 && location [1] <= yTop) {
					if (canPulseWeight) {
						if (weightScrollView.GetIsToday ()) {
							Animation scaleAnimation = AnimationUtils.LoadAnimation (parent, Resource.Animation.pulse_animation);
							weightScrollView.StartAnimation (scaleAnimation);
							canPulseWeight = false;
						}
					}
				} else {
					canPulseWeight = true;
				}
			}
		}




		/// <summary>
		/// These three callbacks satisfy ViewPager.IOnPageChangeListener; page changes trigger
		/// nothing here.
		/// </summary>
		public void OnPageScrollStateChanged (int state)
		{
		}

		public void OnPageScrolled (int position, float positionOffset, int positionOffsetPixels)
		{
		}

		public void OnPageSelected (int position)
		{
		}
	}
}
