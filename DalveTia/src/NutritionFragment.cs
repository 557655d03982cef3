/*
 * Drives a seven-day date strip above the nutrition dashboard. Each day of a DatePickerWeek is
 * tied to one button. Tapping a day stores it as the selected date on the hosting
 * MainScreenActivity and in MeasurementsHelper.selectingDate, then re-renders the dashboard for
 * that date. Rendering reads goal values and daily progress from the database on a background
 * task, then places five food-group card fragments into the layout on the UI thread. Days after
 * today or before the user's registration date are grayed and disabled. OnActivityCreated must run
 * before any refresh method, because it builds the day-to-button map they all iterate.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.App;
using android = Android;
using Android.Widget;
using Android.Graphics.Drawables;
using System.Globalization;
using Android.Views;
using Android.Content.Res;
using Com.Androidquery.Util;
using System.Threading.Tasks;
using Xamarin;

namespace DalveTia
{
	public class NutritionFragment : Fragment
	{
		/// <summary>
		/// Card fragments for the five food groups. Each render rebuilds them, except the grain
		/// card, which is reused when one is found under the FragmentGrain tag.
		/// </summary>
		public FragmentGrain fragmentGrain = null;
		public FragmentFruit fragmentFruit = null;
		public FragmentDairy fragmentDairy = null;
		public FragmentVegatables fragmentVegetables = null;
		public FragmentProtein fragmentProtein = null;
		/// <summary>
		/// When true, a render still loads progress from the database but leaves the card fragments
		/// as they are.
		/// </summary>
		bool isSkipReload = false;
		public DatePickerWeek week;
		/// <summary>
		/// Maps each of the week's seven dates to its button. It is built in OnActivityCreated,
		/// where Add throws if week.days holds the same date twice.
		/// </summary>
		Dictionary<DateTime, Button> daysAndButtons;
		/// <summary>
		/// Set before OnActivityCreated to render for MeasurementsHelper.selectingDate as soon as
		/// the buttons are wired.
		/// </summary>
		public bool forceRender;
		bool isDeferRender = false;
		/// <summary>
		/// Written from the background task in RenderDashboardFragments, not on the UI thread.
		/// </summary>
		DbDailyProgress dbProgress;
		/// <summary>
		/// Last day chosen through a button; stays default(DateTime) until the first click.
		/// </summary>
		DateTime dyOfWeek;
		DateTime registrationDate;
		Android.OS.Handler mHandler = new Handler();
		/// <summary>
		/// Button of the most recent click; SetClickedState clears it when that button's date no
		/// longer matches the selected date.
		/// </summary>
		Button clickedDay;
		ProgressBar spinnerImgSyncing;
		/// <summary>
		/// Host context; every use casts it to MainScreenActivity, so any other host throws
		/// InvalidCastException.
		/// </summary>
		public android.Content.Context parent;
		FlowerProgress progress;

		public static NutritionFragment NewInstance(DatePickerWeek dpWeek, android.Content.Context context)
		{
			NutritionFragment nf = new NutritionFragment();
			nf.parent = context;
			nf.week = dpWeek;
			nf.initData();
			return nf;
		}

		/// <summary>
		/// Tries the server's exact format first and falls back to Converter only on failure.
		/// Either way the result goes through ToLocalTime, which treats an Unspecified value as
		/// UTC, so a stored 23:30 becomes the next calendar day in a zone ahead of UTC.
		/// </summary>
		public void initData()
		{
			// convert to local time registration date
			if (DateTime.TryParseExact(GlobalBundle.localUser.RegistrationDate, UserDefaultsHelper.DATE_FORMAT_FROM_SERVER, CultureInfo.InvariantCulture, DateTimeStyles.None, out registrationDate))
				registrationDate = registrationDate.ToLocalTime();
			else {
				registrationDate = Converter.parseDateTimeFromString(GlobalBundle.localUser.RegistrationDate);
				registrationDate = registrationDate.ToLocalTime();
			}
		}
        
		public override global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, global::Android.OS.Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.nutrition_fragment, container, false);
        }

		public override void OnActivityCreated(global::Android.OS.Bundle savedInstanceState)
        {
			base.OnActivityCreated(savedInstanceState);
			daysAndButtons = new Dictionary<DateTime, Button>();

			// Without a week from NewInstance, falls back to the week that contains today.
			if (week == null)
				week = new DatePickerWeek(DatePickerWeek.StartOfWeek(DateTime.Now));

			// Index 0 goes to datePickDay1 and so on; DatePickerDayClick relies on the same
			// index-to-id pairing.
			daysAndButtons.Add (week.days[0], View.FindViewById<Button> (Resource.Id.datePickDay1));
			daysAndButtons.Add (week.days[1], View.FindViewById<Button> (Resource.Id.datePickDay2));
			daysAndButtons.Add (week.days[2], View.FindViewById<Button> (Resource.Id.datePickDay3));
			daysAndButtons.Add (week.days[3], View.FindViewById<Button> (Resource.Id.datePickDay4));
			daysAndButtons.Add (week.days[4], View.FindViewById<Button> (Resource.Id.datePickDay5));
			daysAndButtons.Add (week.days[5], View.FindViewById<Button> (Resource.Id.datePickDay6));
			daysAndButtons.Add (week.days[6], View.FindViewById<Button> (Resource.Id.datePickDay7));

			AddEventsAndDates();

			if(forceRender)
				RenderDashboardFragments(MeasurementsHelper.selectingDate);

			spinnerImgSyncing = Activity.FindViewById<ProgressBar>(Resource.Id.spinnerImgSyncing);

        }

        public override void OnResume()
        {
            base.OnResume();
            // Drops cached culture and time-zone data so dates shown and converted after resuming
            // follow any system setting changed meanwhile.
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
            
        }
		public override void OnDetach()
		{
			base.OnDetach();
		}

		public override void OnStop()
		{
			base.OnStop();
		}

		public override void OnAttach(Activity activity)
		{
			base.OnAttach(activity);

			// Renders for the shared selecting date when a render was deferred.
			if(isDeferRender)
				RenderDashboardFragments(MeasurementsHelper.selectingDate);
		}

		//RENDER FUNCTIONS
		//-----------------------

		void AddEventsAndDates()
		{
			// Without an activity there are no resources or fallback parent, so the buttons stay
			// unwired.
			if (Activity == null) return;

			//loop through all the buttons and add a click event
			foreach (KeyValuePair<DateTime, Button> pair in daysAndButtons)
			{
				Button btn = pair.Value;
				DateTime dt = pair.Key;
				btn.Text = dt.Day.ToString();
				btn.Click += DatePickerDayClick;

				// On first use without a context from NewInstance, this adopts the activity and
				// re-runs initData.
				if(parent == null)
				{
					parent = Activity;
					initData();
				}
				//default on selected day
				if (DateTime.Compare(dt.Date, ((MainScreenActivity)parent).selectedDate.Date) == 0)
				{
					// Clicking the selected day runs DatePickerDayClick right away, so the day is
					// styled and rendered. Being in this branch also keeps it enabled even when it
					// falls outside the allowed range.
					btn.PerformClick();
				}
					
				//disable button if in the future or past registration date
				else if (dt.Date > DateTime.Now.Date || dt.Date < registrationDate.Date)
				{
					// Example: if today is Wednesday and registration was this Tuesday, Monday and
					// Thursday to Sunday are grayed and disabled.
					btn.Enabled = false;
					btn.SetTextColor(Resources.GetColor(Resource.Color.MidGray));
				}
			}

		}

		/// <summary>
		/// Maps the tapped button's id to its week.days index and publishes that date as the
		/// selection. An unmatched id leaves weekDaySelected at the current time.
		/// </summary>
		void DatePickerDayClick(object sender, EventArgs e)
		{
			//　Send GA event
			clickedDay = (Button) sender;
			GoogleAnalyticsHelper.SendUXClickEvent(Activity, "DashboardDatePickerDayClick");
			DateTime weekDaySelected = DateTime.Now;

			switch(clickedDay.Id)
			{
			case(Resource.Id.datePickDay1):
				weekDaySelected = week.days[0];
				((MainScreenActivity)parent).selectedDate = week.days[0];
				dyOfWeek = week.days[0];
				break;
			case(Resource.Id.datePickDay2):
				weekDaySelected = week.days[1];
				((MainScreenActivity)parent).selectedDate = week.days[1];
				dyOfWeek = week.days[1];
				break;
			case(Resource.Id.datePickDay3):
				weekDaySelected = week.days[2];
				((MainScreenActivity)parent).selectedDate = week.days[2];
				dyOfWeek = week.days[2];
				break;
			case(Resource.Id.datePickDay4):
				weekDaySelected = week.days[3];
				((MainScreenActivity)parent).selectedDate = week.days[3];
				dyOfWeek = week.days[3];
				break;
			case(Resource.Id.datePickDay5):
				weekDaySelected = week.days[4];
				((MainScreenActivity)parent).selectedDate = week.days[4];
				dyOfWeek = week.days[4];
				break;
			case(Resource.Id.datePickDay6):
				weekDaySelected = week.days[5];
				((MainScreenActivity)parent).selectedDate = week.days[5];
				dyOfWeek = week.days[5];
				break;
			case(Resource.Id.datePickDay7):
				weekDaySelected = week.days[6];
				((MainScreenActivity)parent).selectedDate = week.days[6];
				dyOfWeek = week.days[6];
				break;
			}
			HelperMethods.ShowIndicatorSyncing(spinnerImgSyncing);
			// Set global select time
			MeasurementsHelper.selectingDate = weekDaySelected;

			// The date-picker adapter is created lazily, then told to restyle its clicked day.
			if (((MainScreenActivity)parent).dashboardFragment.dpAdapter == null) {
				((MainScreenActivity)parent).dashboardFragment.dpAdapter =  new DatePickerAdapter(Activity.FragmentManager, parent);
			}

			((MainScreenActivity)parent).dashboardFragment.dpAdapter.refreshClickDay();
			// The dashboard render is posted 100 ms later through mHandler instead of running
			// inside the click.
			mHandler.PostDelayed(() => {
				RenderDashboardFragments(weekDaySelected);
			}, 100);

			GlobalBundle.isDateClicked = true;
			if (((MainScreenActivity)parent).dashboardFragment._viewPager != null) GlobalBundle.datePickerCurrentPosition =  ((MainScreenActivity)parent).dashboardFragment._viewPager.CurrentItem;
			// Send sync request
			if (UserDefaultsHelper.enableLoadBackground) {
				// Syncs the chosen day in the background when enabled. The lambda reads the field
				// dyOfWeek when it runs, so a quick second click can make it sync the newer day.
				// Any exception only produces a console line.
				Task.Factory.StartNew(() => {
					try{
					MeasurementsHelper.AddSyncDay(parent, dyOfWeek, false);
					}
					catch (Exception) {
						System.Console.WriteLine("SyncTwoWeekDataWithServer fail");
					}
				});
			}
		}
        
		//load all the fragments that sit on the dashboard
		public void RenderDashboardFragments(DateTime date)
		{
			try	{
				// Year 1 means an unset DateTime, so the current date is used instead.
				if (date.Year == 1)
					date = DateTime.Now;

				// Skips all work while the fragment is not added to an activity.
				if(IsAdded) {
					//place dates on the headers for each fragment card
					TextView tvHeaderDate = Activity.Window.FindViewById<TextView>(Resource.Id.nutritionFragmentDateDetail);
					// Builds text such as "Tuesday, Mar 5": the weekday is the enum's English
					// name, while the month abbreviation follows the current culture.
					tvHeaderDate.Text = date.DayOfWeek.ToString() + ", " + date.ToString("MMM") + " " + date.Day.ToString();
					Task.Factory.StartNew(() => {
						// Database reads run off the UI thread; the fragment transactions are
						// posted back to it.
						DbGoalValues goalValues = DatabaseHelper.GetGoalValuesForDate(date);
						dbProgress = DatabaseHelper.GetDailyProgress(date, goalValues, null);
						progress = new FlowerProgress(dbProgress);
						if(!isSkipReload) {
							// Initialise fragment
							Activity.RunOnUiThread(() => {
								// Reuses a grain card found under the FragmentGrain tag; the other
								// four are new instances on each render.
								fragmentGrain = (FragmentGrain)FragmentManager.FindFragmentByTag("FragmentGrain");
								if (fragmentGrain == null) {
									fragmentGrain = new FragmentGrain();
									FragmentManager.BeginTransaction().Add(fragmentGrain, "FragmentWeightScale");
								}
								// Initialise fragment
								fragmentFruit =  new FragmentFruit();
								fragmentProtein = new FragmentProtein();
								fragmentVegetables = new FragmentVegatables();
								fragmentDairy = new FragmentDairy();
								FragmentManager.BeginTransaction().Add(fragmentGrain, "FragmentWeightScale");
								FragmentManager.BeginTransaction().Add(fragmentFruit, "FragmentWeightScale");
								FragmentManager.BeginTransaction().Add(fragmentVegetables, "FragmentWeightScale");
								FragmentManager.BeginTransaction().Add(fragmentProtein, "FragmentWeightScale");
								// This chained transaction places the five cards into their
								// containers. CommitAllowingStateLoss lets it commit even after
								// the activity has saved its state.
								FragmentManager.BeginTransaction().Replace(Resource.Id.fragment1_dashboard, fragmentGrain).Replace(Resource.Id.fragment2_dashboard, fragmentFruit)
									.Replace(Resource.Id.fragment3_dashboard, fragmentDairy).Replace(Resource.Id.fragment4_dashboard, fragmentVegetables)
										.Replace(Resource.Id.fragment5_dashboard, fragmentProtein).CommitAllowingStateLoss();
							});
						}
					});
				}
			}
			catch (Exception e) {Insights.Report (e);}
		}

		//set day of week button to clicked state
		void SetClickedState(Button clickedButton)
		{
			//change state of the clicked button
			clickedButton.Background = Resources.GetDrawable(Resource.Drawable.DatePickerBlueDots);
			// The clicked button gets the blue dots background and white text first; the loop
			// below may undo it.
			clickedButton.SetTextColor(Resources.GetColor(Resource.Color.White));
			//reset the state of the other buttons
			foreach (KeyValuePair<DateTime, Button> pair in daysAndButtons)
			{
				Button btn = pair.Value;
				DateTime dt = pair.Key;

				//if its not the clicked button && is currently enabled, make bg white
				//and set the text to blue

				if (btn != clickedButton && btn.Enabled || (btn == clickedButton && dt.Date != ((MainScreenActivity)parent).selectedDate.Date))
				{
					// Because && binds tighter than ||, this covers any other enabled button, plus
					// the clicked button when its date is no longer the selected date. Disabled
					// buttons keep their gray look.
					btn.Background = Resources.GetDrawable(Resource.Color.White);
					btn.SetTextColor(Resources.GetColor(Resource.Color.PivotalBlue));
				}

				if(btn == clickedButton && dt.Date != ((MainScreenActivity)parent).selectedDate.Date)
				{
					btn.Background = Resources.GetDrawable(Resource.Color.White);
					btn.SetTextColor(Resources.GetColor(Resource.Color.PivotalBlue));
					// Forgetting the button makes refreshClickDay do nothing until the next click.
					clickedDay = null;
				}

				//set today's button to red text
				if (DateTime.Compare(dt.Date, DateTime.Now.Date) == 0)
				{
					// Runs last, so today's number is red even on the clicked button's blue dots.
					btn.SetTextColor(Resources.GetColor(Resource.Color.ButtonRed));
				}
			}
		}

		public void refreshWithDate(DateTime newDate)
		{
			// Clicks the button for newDate and then applies the range check separately. Unlike
			// AddEventsAndDates, the clicked day can therefore also end up disabled.
			foreach (KeyValuePair<DateTime, Button> pair in daysAndButtons)
			{
				Button btn = pair.Value;
				DateTime dt = pair.Key;
				if (dt.Date == newDate.Date)
				{
					btn.PerformClick();
				}
				//disable button if in the future or past registration date
				if (dt.Date > DateTime.Now.Date || dt.Date < registrationDate.Date)
				{
					btn.Enabled = false;
					btn.SetTextColor(Resources.GetColor(Resource.Color.MidGray));
				}
			}
		}
		public DateTime getFragmentDay()
		{
			// Default DateTime until a day is clicked.
			return dyOfWeek;
		}

		public void refreshClickDay()
		{
			// Nothing to restyle before a click or after SetClickedState has cleared clickedDay.
			if(clickedDay != null)
			{
				SetClickedState(clickedDay);
			}
		}

		public void refreshEnableButton()
		{
			foreach (KeyValuePair<DateTime, Button> pair in daysAndButtons)
			{
				Button btn = pair.Value;
				DateTime dt = pair.Key;
				// Resets every background to white, which removes the clicked style. The branches
				// below also re-enable in-range days that an earlier pass disabled.
				btn.Background = Resources.GetDrawable(Resource.Color.White);
				//disable button if in the future or past registration date
				if (dt.Date > DateTime.Now.Date || dt.Date < registrationDate.Date)
				{
					btn.Enabled = false;
					btn.SetTextColor(Resources.GetColor(Resource.Color.MidGray));
				}
				else
				{
					btn.Enabled = true;
					btn.SetTextColor(Resources.GetColor(Resource.Color.PivotalBlue));
				}
			}
		}
	}
}
