/*
 * Shows one week as seven day buttons and, when a day is clicked, records that date on the host
 * activity and refreshes the host's views for it. A main-screen host gets a rebuilt set of
 * dashboard child fragments; a nutrition host refreshes its own progress, chart and slider.
 * NewInstance stores the week and host and computes the registration date. OnActivityCreated then
 * maps each date to its button, wires the click handler and may click the already-selected day at
 * once. Each render loads goals and daily progress on a background task, cancels an earlier render
 * that is still running, and then on the UI thread creates or resets the child fragments found by
 * tag. A render asked for before the fragment is added is deferred until OnAttach.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Globalization;

using System.Threading;
using System.Threading.Tasks;
using Java.Util;
using Java.Sql;
using Java.Text;

using Android.Net;

using Java.Interop;

using Android.Support.V4.View;

using Android.Locations;
using Java.Lang.Ref;
using Java.Util.Concurrent;

using Android.Gms.Gcm;
using Android.Graphics;
using System.Net.Http;

using System.Net.NetworkInformation;
using System.Diagnostics;
using Activity = Android.App.Activity;
using Android.Content.PM;
using Android.Util;
using Android.Provider;
using PCLBusiness;
using Android;
using DalveTia.Fragments;

namespace DalveTia
{
	public class DatePickerFragment : Android.App.Fragment
	{
		
		const bool IS_SKIP_RELOAD = false; 

		/// <summary>
		/// Together with tokenSource, this is replaced each time RenderDashboardFragments starts a
		/// render, so it belongs to the newest render.
		/// </summary>
		public CancellationToken token;
		public CancellationTokenSource tokenSource = new CancellationTokenSource();
		/// <summary>
		/// The most recent render task; a new render checks it and cancels its source if the task
		/// has not yet finished, faulted or been cancelled.
		/// </summary>
		Task t;
		List<Task> tasks = new List<Task> ();
		
		DatePickerWeek week;
		/// <summary>
		/// Filled in OnActivityCreated with one entry per week day; Add throws ArgumentException if
		/// week.days holds the same date twice.
		/// </summary>
		Dictionary<System.DateTime, Android.Widget.Button> daysAndButtons;
		
		/// <summary>
		/// When set before OnActivityCreated runs, the dashboard is rendered at once for
		/// MeasurementsHelper.selectingDate.
		/// </summary>
		public bool forceRender;
		
		ListFragmentHydration hydrationListFragment = null;
		ListFragmentSteps stepsListFragment = null;
		ListFragmentWght weighttListFragment = null;
		Fragments.FragmentWeightScale fragmentWeightScale = null;
		ListFragmentCalories caloriesListFragment = null;
		ListFragmentActivity activityListFragment = null;
		ListFragmentSleep sleepListFragment = null;
		DashboardFlower flowerFragment = null;
		private ListFragmentLifeTracker lifeTrackerListFragment = null;
        private Handler mHandler = new Handler();
		/// <summary>
		/// Host context, cast to MainScreenActivity or NutritionActivity to match the exact runtime
		/// type of Activity; AddEventsAndDates falls back to Activity when it is null.
		/// </summary>
		Context parent;
		DbDailyProgress dbProgress;
		/// <summary>
		/// Date last clicked or rendered; OnResume reloads progress for it, background sync reads
		/// it and getFragmentDay returns it.
		/// </summary>
		DateTime dyOfWeek;
		/// <summary>
		/// Days before this date, like days after today, are shown disabled and grey.
		/// </summary>
		DateTime registrationDate;
		Button clickedDay;
		/// <summary>
		/// Static, so it is shared by every instance; OnStop resets it to null.
		/// </summary>
		static Button selectingButton;
		/// <summary>
		/// Set when a render is asked for while the fragment is not added; OnAttach repeats the
		/// render and a successful start clears it.
		/// </summary>
		bool isDeferRender = false;
		private ProgressBar spinnerImgSyncing;

		/// <summary>
		/// token is taken from the source before InitData runs; InitData reads
		/// GlobalBundle.localUser, so the user must already be loaded.
		/// </summary>
		public static DatePickerFragment NewInstance (DatePickerWeek dpWeek, Context context)
		{
			var dayDash = new DatePickerFragment { parent = context, week = dpWeek };
			dayDash.token = dayDash.tokenSource.Token;
			dayDash.InitData ();
			return dayDash;
		}

		/// <summary>
		/// Tries an exact invariant-culture parse in the server date format and falls back to
		/// Converter otherwise; both results pass through ToLocalTime. A parsed value with Kind
		/// Unspecified is treated as UTC by ToLocalTime, so midnight parsed in a UTC−5 zone becomes
		/// 19:00 on the previous day, which moves registrationDate.Date back one day.
		/// </summary>
		public void InitData() {
			DateTime registrationDateParsed;
			if(DateTime.TryParseExact(Convert.ToString(GlobalBundle.localUser.RegistrationDate), UserDefaultsHelper.DATE_FORMAT_FROM_SERVER, CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out registrationDateParsed)) {
				registrationDate = registrationDateParsed.ToLocalTime();
			} else {
				registrationDate = Converter.parseDateTimeFromString(Convert.ToString (GlobalBundle.localUser.RegistrationDate));
				registrationDate = registrationDate.ToLocalTime();
			}
		}

		/// <summary>
		/// Inflates the date picker layout
		/// </summary>
		/// <param name="inflater">Inflater.</param>
		/// <param name="container">Container.</param>
		/// <param name="savedInstanceState">Saved instance state.</param>
		public override View OnCreateView (Android.Views.LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// attachToRoot is false because the framework attaches the returned view to the
			// container itself.
			return inflater.Inflate (Resource.Layout.DatePickerDay0, container, false);
		}

		/// <summary>
		/// Calls after inflated view and init data
		/// </summary>
		/// <param name="savedInstanceState">Saved instance state.</param>
		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);
			// Rebuilt each time; with no week supplied, the current week from
			// StartOfWeek(DateTime.Now) is used.
			daysAndButtons = new Dictionary<DateTime, Button>();
			if (week == null)
			{
				week = new DatePickerWeek(DatePickerWeek.StartOfWeek(DateTime.Now));
			}
			// Index 0 goes to the Monday button and index 6 to Sunday, so week.days must hold
			// seven dates in that order.
			daysAndButtons.Add(week.days[0], View.FindViewById<Button>(Resource.Id.Monday));
			daysAndButtons.Add(week.days[1], View.FindViewById<Button>(Resource.Id.Tuesday));
			daysAndButtons.Add(week.days[2], View.FindViewById<Button>(Resource.Id.Wednesday));
			daysAndButtons.Add(week.days[3], View.FindViewById <Button>(Resource.Id.Thursday));
			daysAndButtons.Add(week.days[4], View.FindViewById <Button>(Resource.Id.Friday));
			daysAndButtons.Add(week.days[5], View.FindViewById <Button>(Resource.Id.Saturday));
			daysAndButtons.Add(week.days[6], View.FindViewById <Button>(Resource.Id.Sunday));
			// This may call PerformClick, which runs DatePickerDayClick right away, before
			// spinnerImgSyncing is looked up further down.
			AddEventsAndDates();
			
			if(forceRender) {
				RenderDashboardFragments(MeasurementsHelper.selectingDate);
			}
			spinnerImgSyncing = this.Activity.FindViewById<ProgressBar> (Resource.Id.indicatorSyncing);
		}

		/// <summary>
		/// Invokes when activity resume
		/// </summary>
		public override void OnResume ()
		{
			base.OnResume ();
			// Drops cached culture data so that date and month names built later use the device's
			// current settings.
			System.Globalization.CultureInfo.CurrentCulture.ClearCachedData ();
			// Refreshes only after a render has set hydrationListFragment and while the global
			// flag asks for it; clearing the flag makes this happen once per request.
			if (hydrationListFragment != null && GlobalBundle.shouldBeRefreshed) {
				var goals = DatabaseHelper.GetGoalValuesForDate(dyOfWeek);
				dbProgress = DatabaseHelper.GetDailyProgress(dyOfWeek, goals, null);
				// dbProgress and progress are replaced on the UI thread here, then handed to the
				// hydration and weight fragments.
				progress = new FlowerProgress (dbProgress);
				
				// RenderJustFlower queries the database again for the same date before it updates
				// the flower.
				RenderJustFlower (dyOfWeek);
				hydrationListFragment.SetFlowerProgress(progress);
				
                if(weighttListFragment != null) weighttListFragment.progress = progress;
				
				GlobalBundle.shouldBeRefreshed = false;
			}
		}
		
		public override void OnStop ()
		{
			base.OnStop ();
			selectingButton = null;
		}
		
		public override void OnAttach (Activity activity)
		{	
			base.OnAttach (activity);
			// Replays a render that RenderDashboardFragments deferred; if the fragment is still
			// not added, the flag simply stays set.
			if(isDeferRender) {
				RenderDashboardFragments(MeasurementsHelper.selectingDate);
			}
		}

		/// <summary>
		/// Pick a day and show all of graphs at that day include: goal weight chart, pedometer, flower, graph - swipe view, body weight, weight scale, water intake, calories and daily activity
		/// </summary>
		void AddEventsAndDates ()
		{
			// Without an activity no labels or handlers are set, and this method is not retried
			// later.
			if(this.Activity == null) return;
			foreach (var dictionary in daysAndButtons)
			{
				Button day = dictionary.Value;
				DateTime date = dictionary.Key;
				day.Text = date.Day.ToString();
				// Each call adds another subscription, so wiring the same buttons twice runs
				// DatePickerDayClick twice per click.
				day.Click += DatePickerDayClick;
				// parent is null only when the fragment was built without NewInstance; InitData is
				// then rerun with the activity.
				if(parent == null) {
					parent = this.Activity;
					InitData();
				}
				try {
				// The exact type is compared, so a subclass of either activity matches neither
				// branch and its buttons get only labels and handlers.
				if (this.Activity.GetType() == typeof(MainScreenActivity))
				{
					if (DateTime.Compare(date.Date,((MainScreenActivity)parent).selectedDate.Date) == 0)
					{
						// The click runs the whole selection path at once. Because the disable
						// check is an else-if, the host's selected day stays enabled even when it
						// lies outside the allowed range.
						day.PerformClick();                    
					} else if((date.Date > DateTime.Now.Date) || (date.Date < registrationDate.Date)) {
						day.Enabled = false;
						((TextView)day).SetTextColor(Resources.GetColor (Resource.Color.light_gray_holo));
					}
				} else if (this.Activity.GetType() == typeof(DalveTia.Activities.NutritionActivity))
				{
					if (DateTime.Compare(date.Date,((DalveTia.Activities.NutritionActivity)parent).SelectedDate.Date) == 0)
					{
						day.PerformClick();                    
					} else if((date.Date > DateTime.Now.Date) || (date.Date < registrationDate.Date)) {
						day.Enabled = false;
						((TextView)day).SetTextColor(Resources.GetColor (Resource.Color.light_gray_holo));
					}
				}
				}catch(InvalidCastException) {
				}	
			}
		}

		/// <summary>
		/// Refresh lists in dashboard to select new date. 
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event handler</param>
		void DatePickerDayClick (object sender, EventArgs e) {
			this.clickedDay = (Button) sender;
			GoogleAnalyticsHelper.SendUXClickEvent (this.Activity, "DashboardDatePickerDayClick");
			// Stays at the current time if the button id matches none of the seven cases.
			DateTime weekDaySelected = DateTime.Now;
			// Each case copies the day's date into the local value, the host activity's selected
			// date and dyOfWeek; the cases differ only in the index, 0 for Monday through 6 for
			// Sunday.
			switch(this.clickedDay.Id) {
			case Resource.Id.Monday:
				weekDaySelected = this.week.days[0];
				if (this.Activity.GetType() == typeof(MainScreenActivity))
				{
					((MainScreenActivity)parent).selectedDate = this.week.days[0];                
				} else if (this.Activity.GetType() == typeof(DalveTia.Activities.NutritionActivity))
				{
					((DalveTia.Activities.NutritionActivity)parent).SelectedDate = this.week.days [0];
				}
				dyOfWeek = this.week.days[0];
				break;
				
			case Resource.Id.Tuesday:
				weekDaySelected = this.week.days[1];
				if (this.Activity.GetType() == typeof(MainScreenActivity))
				{
					((MainScreenActivity)parent).selectedDate = this.week.days[1];               
				} else if (this.Activity.GetType() == typeof(DalveTia.Activities.NutritionActivity))
				{
					((DalveTia.Activities.NutritionActivity)parent).SelectedDate = this.week.days [1];
				}
				dyOfWeek = this.week.days[1];
				break;
				
			case Resource.Id.Wednesday:
				weekDaySelected = this.week.days[2];
				if (this.Activity.GetType() == typeof(MainScreenActivity))
				{
					((MainScreenActivity)parent).selectedDate = this.week.days[2];                
				} else if (this.Activity.GetType() == typeof(DalveTia.Activities.NutritionActivity))
				{
					((DalveTia.Activities.NutritionActivity)parent).SelectedDate = this.week.days [2];
				}
				dyOfWeek = this.week.days[2];
				break;
				
			case Resource.Id.Thursday:
				weekDaySelected = this.week.days[3];
				if (this.Activity.GetType() == typeof(MainScreenActivity))
				{
					((MainScreenActivity)parent).selectedDate = this.week.days[3];                
				} else if (this.Activity.GetType() == typeof(DalveTia.Activities.NutritionActivity))
				{
					((DalveTia.Activities.NutritionActivity)parent).SelectedDate = this.week.days [3];
				}
				dyOfWeek = this.week.days[3];
				break;
				
			case Resource.Id.Friday:
				weekDaySelected = this.week.days[4];
				if (this.Activity.GetType() == typeof(MainScreenActivity))
				{
					((MainScreenActivity)parent).selectedDate = this.week.days[4];                
				} else if (this.Activity.GetType() == typeof(DalveTia.Activities.NutritionActivity))
				{
					((DalveTia.Activities.NutritionActivity)parent).SelectedDate = this.week.days [4];
				}
				dyOfWeek = this.week.days[4];
				break;
				
			case Resource.Id.Saturday:
				weekDaySelected = this.week.days[5];
				if (this.Activity.GetType() == typeof(MainScreenActivity))
				{
					((MainScreenActivity)parent).selectedDate = this.week.days[5];                
				} else if (this.Activity.GetType() == typeof(DalveTia.Activities.NutritionActivity))
				{
					((DalveTia.Activities.NutritionActivity)parent).SelectedDate = this.week.days [5];
				}
				dyOfWeek = this.week.days[5];
				break;
				
			case Resource.Id.Sunday:
				weekDaySelected = this.week.days[6];
				if (this.Activity.GetType() == typeof(MainScreenActivity))
				{
					((MainScreenActivity)parent).selectedDate = this.week.days[6];                
				} else if (this.Activity.GetType() == typeof(DalveTia.Activities.NutritionActivity))
				{
					((DalveTia.Activities.NutritionActivity)parent).SelectedDate = this.week.days [6];
				}
				dyOfWeek = this.week.days[6];
				break;
			}
			
			HelperMethods.ShowIndicatorSyncing (this.spinnerImgSyncing);
			// OnActivityCreated with forceRender and OnAttach both render for this shared static
			// date.
			MeasurementsHelper.selectingDate = weekDaySelected;
			
			if (this.Activity.GetType() == typeof(MainScreenActivity))
			{
				// The host's adapter is created on first use and then asked to refresh its click
				// state.
				if (((MainScreenActivity)this.parent).dashboardFragment.dpAdapter == null)
				{
					((MainScreenActivity)this.parent).dashboardFragment.dpAdapter = new DatePickerAdapter(this.Activity.FragmentManager, this.parent);
				}
				((MainScreenActivity)this.parent).dashboardFragment.dpAdapter.refreshClickDay();
                // The render is posted to mHandler about 100 ms later, so the click handler
                // returns before any fragment work starts.
                this.mHandler.PostDelayed(() => RenderDashboardFragments(weekDaySelected), 100);
				
				// Records that a date was clicked and which pager page was showing, for other code
				// to read.
				GlobalBundle.isDateClicked = true;
				if (((MainScreenActivity)this.parent).dashboardFragment._viewPager != null)
					GlobalBundle.datePickerCurrentPosition = ((MainScreenActivity)this.parent).dashboardFragment._viewPager.CurrentItem;

				// The lambda reads this.dyOfWeek when the task runs rather than when it was
				// queued, so a quick second click can change which day is synced. Exceptions are
				// caught and only logged.
				if(UserDefaultsHelper.enableLoadBackground) {
					Task.Factory.StartNew(() => { 
						try
						{
							MeasurementsHelper.AddSyncDay(this.parent, this.dyOfWeek, false);
						} catch (Exception)
						{
							System.Console.WriteLine("SyncTwoWeekDataWithServer fail");
						}
					});
				}
			} else if (this.Activity.GetType() == typeof(DalveTia.Activities.NutritionActivity))
			{
				// For a nutrition host nothing is rendered here; its progress, bar chart and
				// slider are refreshed directly for dyOfWeek.
				if (((DalveTia.Activities.NutritionActivity)this.parent).DpAdapter == null)
				{
					((DalveTia.Activities.NutritionActivity)this.parent).DpAdapter = new DatePickerAdapter(this.Activity.FragmentManager, this.parent);
				}
				((DalveTia.Activities.NutritionActivity)this.parent).DpAdapter.refreshClickDay();
				((DalveTia.Activities.NutritionActivity)this.parent).SetNutritionProgress (dyOfWeek);
				((DalveTia.Activities.NutritionActivity)this.parent).SetupDataForBarChart();
				((DalveTia.Activities.NutritionActivity)this.parent).CheckEnableSlider();

				GlobalBundle.isDateClicked = true;
				if (((DalveTia.Activities.NutritionActivity)parent).ViewPager != null)
					GlobalBundle.datePickerCurrentPosition = ((DalveTia.Activities.NutritionActivity)this.parent).ViewPager.CurrentItem;
				if(UserDefaultsHelper.enableLoadBackground) {
					Task.Factory.StartNew(() => { 
						try
						{
							MeasurementsHelper.AddSyncDay(this.parent, this.dyOfWeek, false);
						} catch (Exception)
						{
							System.Console.WriteLine("SyncTwoWeekDataWithServer fail");
						}
					});
				}
			}
		}

		/// <summary>
		/// Renders the flower for flower sub fragment
		/// </summary>
		/// <param name="date">Date selected</param>
		public void RenderJustFlower(DateTime date)
		{
			// dyOfWeek is updated even when the activity is gone and nothing gets drawn.
			dyOfWeek = date;
			
			if(this.Activity != null && this.Activity.IsFinishing == false && this.Activity.IsDestroyed == false) {
				// The database reads run on the caller's thread; only the fragment update is
				// posted to the UI thread.
				var goals = DatabaseHelper.GetGoalValuesForDate(date);
				dbProgress = DatabaseHelper.GetDailyProgress(date, goals, null);
				Task.Factory.StartNew (() => {
					this.Activity.RunOnUiThread (() => {
						// Built from the dbProgress field at the time the UI callback runs, so a
						// later assignment to that field would be shown instead.
						var localProgress = new FlowerProgress(dbProgress);
						// The flower fragment is created and put into the fragmentGetData
						// container once; later calls only reset its date, progress and picture.
						if(this.flowerFragment == null) {
							this.flowerFragment = new DashboardFlower();
							this.flowerFragment.NewInstance(date, localProgress, GlobalBundle.localUser.UserPic);
							this.FragmentManager.BeginTransaction().Replace(Resource.Id.fragmentGetData, this.flowerFragment).CommitAllowingStateLoss();
						} else {
							this.flowerFragment.resetValues(date, localProgress, GlobalBundle.localUser.UserPic);
						}
					});
				});
			}
		}
		
		/// <summary>
		/// Same path as RenderJustFlower, but it uses the caller's progress and does no database
		/// reads.
		/// </summary>
		public void RenderFlower(DateTime date, FlowerProgress progress) {
			dyOfWeek = date;
			if(this.Activity != null && this.Activity.IsFinishing == false && this.Activity.IsDestroyed == false) {
				Task.Factory.StartNew (() => {
					this.Activity.RunOnUiThread (() => {
						if(this.flowerFragment == null) {
							this.flowerFragment = new DashboardFlower();
							this.flowerFragment.NewInstance(date, progress, GlobalBundle.localUser.UserPic);
							this.FragmentManager.BeginTransaction().Replace(Resource.Id.fragmentGetData, this.flowerFragment).CommitAllowingStateLoss();
						} else {
							this.flowerFragment.resetValues(date, progress, GlobalBundle.localUser.UserPic);
						}
					});
				});
			}
		}
		
		/// <summary>
		/// Latest progress for the rendered date, handed to every child fragment; both OnResume and
		/// render tasks reassign it.
		/// </summary>
		FlowerProgress progress;

		/// <summary>
		/// Renders the dashboard fragments.
		/// </summary>
		/// <param name="date">Date.</param>
		public void RenderDashboardFragments(DateTime date)
		{
			try {
				// Year 1 is the year of default(DateTime), for example when selectingDate was
				// never set, and such a date is replaced by the current time.
				if (date.Year == 1)
				{
					date = DateTime.Now;
				}
				
				// When not added, only the defer flag is set, and OnAttach tries again.
				if (this.IsAdded)
				{
					var v = (TextView)this.Activity.Window.FindViewById(Resource.Id.textView);
					// DayOfWeek.ToString() always gives the English enum name, while "MMM" follows
					// the current culture; 3 March on a Tuesday under an English culture gives
					// "Tuesday, Mar 3".
					v.Text = date.DayOfWeek.ToString() + ", " + date.ToString("MMM") + " " + date.Day.ToString();

					if (t != null)
					{
						if (t.IsCanceled == false && t.IsCompleted == false && t.IsFaulted == false)
						{
							// Passing a token to StartNew only stops a task that has not begun
							// yet; a task already running stops at its own token checks.
							tokenSource.Cancel();
						}
					}

					tokenSource = new CancellationTokenSource();
					token = tokenSource.Token;
					
					// The task body checks its token, so an older render neither stores its
					// progress nor posts its UI update over a newer date.
					var ct = token;
					// The lambdas read the local ct rather than the token field, because the next
					// render overwrites the field while this task may still be running.
					t = Task.Factory.StartNew(() =>
					{
						var goals = DatabaseHelper.GetGoalValuesForDate(date);
						var dailyProgress = DatabaseHelper.GetDailyProgress(date, goals, null);
						if (ct.IsCancellationRequested)
							return;
						// Both fields are written from the background thread once the queries
						// finish.
						this.dbProgress = dailyProgress;
						
						this.progress = new FlowerProgress(this.dbProgress);
						// If the activity is gone, the progress stays stored but nothing is posted
						// to the UI.
						if(this.Activity == null || this.Activity.IsFinishing == true || this.Activity.IsDestroyed == true) {
							
						} else {
							this.Activity.RunOnUiThread(() =>
							{
								// Checked again on the UI thread, because a newer render may start
								// between posting this callback and running it.
								if(this.FragmentManager == null || ct.IsCancellationRequested) return;

								// The flower is not tagged in the committed transaction below, so
								// on later renders it is normally reused through the
								// flowerFragment field.
								Fragment fragment = this.FragmentManager.FindFragmentByTag("DashboardFlower");
								if (fragment != null)
									this.flowerFragment = (DashboardFlower)fragment;

								if (this.flowerFragment == null)
								{
									this.flowerFragment = new DashboardFlower();
									this.flowerFragment.NewInstance(date, this.progress, GlobalBundle.localUser.UserPic);
									this.FragmentManager.BeginTransaction().Add(this.flowerFragment, "DashboardFlower");
								}
								else
								{
									this.flowerFragment.resetValues(date, this.progress, GlobalBundle.localUser.UserPic);
								}

								this.lifeTrackerListFragment = (ListFragmentLifeTracker) this.FragmentManager.FindFragmentByTag ("ListFragmentLifeTracker");
								if (this.lifeTrackerListFragment == null) {
									this.lifeTrackerListFragment = ListFragmentLifeTracker.NewInstance (date, this.progress, this);
									this.FragmentManager.BeginTransaction ().Add (this.lifeTrackerListFragment, "ListFragmentLifeTracker");
								} else {
									this.lifeTrackerListFragment.ResetValues(date, this.progress, this);
								}
					
								this.fragmentWeightScale = (Fragments.FragmentWeightScale) this.FragmentManager.FindFragmentByTag ("FragmentWeightScale");
								if (this.fragmentWeightScale == null) {
									this.fragmentWeightScale = Fragments.FragmentWeightScale.NewInstance (date, this.progress, this);
									this.FragmentManager.BeginTransaction ().Add (this.fragmentWeightScale, "FragmentWeightScale");
								} else {
									this.fragmentWeightScale.ResetValues(date, this.progress, this);
								}
								
								this.hydrationListFragment = (ListFragmentHydration) this.FragmentManager.FindFragmentByTag ("ListFragmentHydration");
								if (this.hydrationListFragment == null) {
									this.hydrationListFragment = ListFragmentHydration.NewInstance (date, this.progress, this);
									this.FragmentManager.BeginTransaction().Add(this.hydrationListFragment, "ListFragmentHydration");
								} else {
									this.hydrationListFragment.resetValues(date, this.progress, this);
								}
								
								this.weighttListFragment = (ListFragmentWght) this.FragmentManager.FindFragmentByTag ("ListFragmentWght");
								if (this.weighttListFragment == null) {
									this.weighttListFragment = ListFragmentWght.NewInstance (date, this.progress, this);
									this.FragmentManager.BeginTransaction().Add(this.weighttListFragment, "ListFragmentWght");
								} else {
									this.weighttListFragment.resetValues(date, this.progress, this);
								}
								
								this.caloriesListFragment = (ListFragmentCalories) this.FragmentManager.FindFragmentByTag ("ListFragmentCalories");
								if (this.caloriesListFragment == null) {
									this.caloriesListFragment = ListFragmentCalories.NewInstance (date, this.progress);
									this.FragmentManager.BeginTransaction().Add(this.caloriesListFragment, "ListFragmentCalories");
								} else {
									this.caloriesListFragment.resetValues(date, this.progress);
									this.caloriesListFragment.SetValues();
								}
								
								this.activityListFragment = (ListFragmentActivity) this.FragmentManager.FindFragmentByTag ("ListFragmentActivity");
								if (this.activityListFragment == null) {
									this.activityListFragment = ListFragmentActivity.NewInstance (date, this.progress);
									this.FragmentManager.BeginTransaction().Add(this.activityListFragment, "ListFragmentActivity");
								} else {
									this.activityListFragment.resetValues(date, this.progress);
									this.activityListFragment.SetValues();
								}
								
								this.sleepListFragment = (ListFragmentSleep) this.FragmentManager.FindFragmentByTag ("ListFragmentSleep");
								if (this.sleepListFragment == null) {
									this.sleepListFragment = ListFragmentSleep.NewInstance (date, this.progress, this.parent);
									this.FragmentManager.BeginTransaction().Add(this.sleepListFragment, "ListFragmentSleep");
								} else {
									this.sleepListFragment.resetValues(date, this.progress, this.parent);
									this.sleepListFragment.SetValues();
								}
								
								// Whether steps was found by tag decides between the first-time
								// path, where one committed transaction places every fragment in
								// its container under its tag, and the reuse path, where steps is
								// only reset.
								this.stepsListFragment = (ListFragmentSteps) this.FragmentManager.FindFragmentByTag ("ListFragmentSteps");
								if (this.stepsListFragment == null) {
									this.stepsListFragment = ListFragmentSteps.NewInstance (date, this.progress);
									this.FragmentManager.BeginTransaction().Add(this.stepsListFragment, "ListFragmentSteps");
									
									// CommitAllowingStateLoss commits even after the activity has
									// saved its state, in which case the change is not kept if
									// that state is restored.
									this.FragmentManager.BeginTransaction().Replace(Resource.Id.fragmentGetData, this.flowerFragment)
										.Replace(Resource.Id.hydrationFragment, this.hydrationListFragment, "ListFragmentHydration")
										.Replace(Resource.Id.bodyWeightFragment, this.weighttListFragment, "ListFragmentWght")
										.Replace(Resource.Id.caloriesFragment, this.caloriesListFragment, "ListFragmentCalories")
										.Replace(Resource.Id.lifeTrackerFragment, this.lifeTrackerListFragment, "ListFragmentLifeTracker")
										.Replace(Resource.Id.weightScaleFragment, this.fragmentWeightScale, "FragmentWeightScale")
										.Replace(Resource.Id.dailyActivityFragment, this.activityListFragment, "ListFragmentActivity")
										.Replace(Resource.Id.sleepFragment, this.sleepListFragment, "ListFragmentSleep")
										.Replace(Resource.Id.stepFragment, this.stepsListFragment, "ListFragmentSteps")
										.CommitAllowingStateLoss();
									
								} else {
									this.stepsListFragment.resetValues(date, this.progress);
									this.stepsListFragment.SetValues();
								}
							});
						}
					}, token);
					// Cleared only after a task is started; the deferred branch below sets it
					// instead.
					isDeferRender = false;
				} else {
					isDeferRender = true;
				}
			} catch (Exception ex){
				// Only exceptions raised while setting up the render are reported here; those
				// thrown later inside the task or the UI callback do not reach this catch.
				Xamarin.Insights.Report (ex);
			}
		}

		/// <summary>
		/// Marks the clicked button blue with white text, then goes through every day. Another
		/// enabled day, or the clicked day when its date no longer matches the host's selected
		/// date, gets a white background and normal text; disabled days keep their grey. In the
		/// mismatch case clickedDay is also cleared, so refreshClickDay does nothing until the next
		/// click.
		/// </summary>
		void SetClickedState(Button clickedButton) {
			clickedButton.Background = Resources.GetDrawable (Resource.Drawable.circleblue);
			((TextView)clickedButton).SetTextColor(Resources.GetColor (Resource.Color.white));
			foreach (var dictionary in daysAndButtons) {
				Button day = dictionary.Value;
				DateTime date = dictionary.Key;
				if (this.Activity.GetType() == typeof(MainScreenActivity))
				{
					if ((day != clickedButton && day.Enabled) || (day == clickedButton && date.Date != ((MainScreenActivity)parent).selectedDate.Date)) {               
						day.Background = Resources.GetDrawable (Resource.Color.white);
						((TextView)day).SetTextColor(Resources.GetColor (Resource.Color.picker_text));
					}
	
					if(day == clickedButton && date.Date != ((MainScreenActivity)parent).selectedDate.Date) { 
						day.Background = Resources.GetDrawable (Resource.Color.white);
						((TextView)day).SetTextColor(Resources.GetColor (Resource.Color.picker_text));
						clickedDay = null;
					}
				}
				else if (this.Activity.GetType() == typeof(DalveTia.Activities.NutritionActivity))
				{
					if ((day != clickedButton && day.Enabled) || (day == clickedButton && date.Date != ((DalveTia.Activities.NutritionActivity)parent).SelectedDate.Date)) { 
						day.Background = Resources.GetDrawable (Resource.Color.white);
						((TextView)day).SetTextColor(Resources.GetColor (Resource.Color.picker_text));
					}
					
					if(day == clickedButton && date.Date != ((DalveTia.Activities.NutritionActivity)parent).SelectedDate.Date) { 
						day.Background = Resources.GetDrawable (Resource.Color.white);
						((TextView)day).SetTextColor(Resources.GetColor (Resource.Color.picker_text));
						clickedDay = null;
					}
				}
				// Applied last, so today's text is green even on the blue selected button.
				if(DateTime.Compare(date.Date, DateTime.Now.Date) == 0) {
					((TextView)day).SetTextColor(Resources.GetColor (Resource.Color.dpGreen));
				}     
			}
		}
		
		/// <summary>
		/// Clicks the button whose date matches newDate, running the full click handling, then
		/// disables days out of range. This method never re-enables a button, and it can disable
		/// the day it has just clicked.
		/// </summary>
		public void refreshWithDate (DateTime newDate) {
			foreach (var dictionary in daysAndButtons)
			{
				Button day = dictionary.Value;
				DateTime date = dictionary.Key;
				if(date.Date == newDate.Date) {
					day.PerformClick();
				} 
				if(date.Date > DateTime.Now.Date || date.Date < registrationDate.Date) {
					day.Enabled = false;
					((TextView)day).SetTextColor(Resources.GetColor (Resource.Color.light_gray_holo));
				}
			}
		}

		public DateTime getFragmentDay() {
			return dyOfWeek;
		}

		/// <summary>
		/// Does nothing until a day has been clicked, or after SetClickedState has cleared
		/// clickedDay.
		/// </summary>
		public void refreshClickDay() {
			if(clickedDay != null) {
				SetClickedState(clickedDay);
			}
		}
		
		/// <summary>
		/// Resets every background to white, which also removes the blue mark from the selected
		/// day, and sets each day enabled or disabled from today and the registration date;
		/// refreshClickDay restores the mark while clickedDay is set.
		/// </summary>
		public void refreshEnableButton() {
			foreach (var dictionary in daysAndButtons)
			{
				Button day = dictionary.Value;
				DateTime date = dictionary.Key;
				day.Background = Resources.GetDrawable (Resource.Color.white);
				if(date.Date > DateTime.Now.Date || date.Date < registrationDate.Date) {
					day.Enabled = false;
					((TextView)day).SetTextColor(Resources.GetColor (Resource.Color.light_gray_holo));
				} else {
					day.Enabled = true;
					((TextView)day).SetTextColor(Resources.GetColor (Resource.Color.picker_text));
				}
			}
		}
	}
}
