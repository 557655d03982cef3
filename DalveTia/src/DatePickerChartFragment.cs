/*
 * Shows one week of day buttons above a chart and swaps in the chart fragment for the chosen day.
 * OnActivityCreated pairs the seven dates of week.days with the Sunday to Saturday buttons.
 * AddEventsAndDates then labels them, disables days after today or before the registration date,
 * and clicks the currently selected day. A click stores the date in the parent ChartActivity, in
 * MeasurementsHelper.selectingDate and in dyOfWeek. RenderChartFragments then reloads the week's
 * data on a background task and posts a fragment matching the activity's chart name, cancelling
 * any unfinished earlier render so only the latest reaches the screen.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using GalriVel.common;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using Xamarin;
using DalveTia.Fragments;

namespace DalveTia
{
    public class DatePickerChartFragment : Fragment
    {
        public DatePickerWeek week;
        public CancellationTokenSource tokenSource = new CancellationTokenSource ();
        public CancellationToken token;
        private System.Threading.Tasks.Task t;
        /// <summary>
        /// Keys come from week.days, and Dictionary.Add throws ArgumentException on a repeated key,
        /// so the seven dates must be distinct.
        /// </summary>
        private Dictionary<DateTime, Button> daysAndButtons;
        /// <summary>
        /// When this is set before OnActivityCreated runs, the chart is drawn at once for
        /// MeasurementsHelper.selectingDate, in addition to any click that AddEventsAndDates
        /// performs.
        /// </summary>
        public bool forceRender;
        /// <summary>
        /// Holds the date of the last clicked day, and stays at DateTime.MinValue until a click;
        /// OnResume re-renders this date and the edit screen receives it.
        /// </summary>
        private DateTime dyOfWeek;
        private DateTime registrationDate;
        private Button clickedDay;
        private TextView chartNameView;
        /// <summary>
        /// Every member that uses this casts it to ChartActivity, so the context passed in must be
        /// one.
        /// </summary>
        public Context parent;			

        private WeeklyDisplayData weekDisplayData;
        private Intent editOnChart;
        private ProgressBar spinnerImgSyncing;

        /// <summary>
        /// Leaves week, parent and token unset, while the lifecycle methods read week and parent;
        /// the two-argument constructor is what prepares the fragment.
        /// </summary>
        public DatePickerChartFragment ()
        {
        }

        public DatePickerChartFragment (DatePickerWeek dpWeek, Context context)
        {
            token = tokenSource.Token;
            parent = context;
            week = dpWeek;
            // The server's exact format with the invariant culture is tried first, and
            // Converter.parseDateTimeFromString only if that fails. ToLocalTime treats a value of
            // Kind Unspecified or Utc as UTC, so at UTC+2 a stored 23:30 becomes 01:30 of the next
            // day, which moves the first enabled day.
            if (DateTime.TryParseExact (GlobalBundle.localUser.RegistrationDate, UserDefaultsHelper.DATE_FORMAT_FROM_SERVER, CultureInfo.InvariantCulture, DateTimeStyles.None, out registrationDate)) {				
                registrationDate = registrationDate.ToLocalTime ();
            } else {				
                registrationDate = Converter.parseDateTimeFromString(GlobalBundle.localUser.RegistrationDate);
                registrationDate = registrationDate.ToLocalTime ();
            }
        }

        public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var v = inflater.Inflate (Resource.Layout.fragment_datepicker_chart, container, false);

            return v;
        }

        public override void OnActivityCreated (Bundle savedInstanceState)
        {
            base.OnActivityCreated (savedInstanceState);
            chartNameView = ((ChartActivity)parent).FindViewById<TextView> (Resource.Id.textChartName);

            // Index 0 goes to the Sunday button through index 6 to Saturday, the same pairing
            // DatePickerDayClick uses to turn a button id back into a date.
            daysAndButtons = new Dictionary<DateTime, Button> ();
            daysAndButtons.Add (week.days [0], View.FindViewById<Button> (Resource.Id.dmsChartSunday));
            daysAndButtons.Add (week.days [1], View.FindViewById<Button> (Resource.Id.dmsChartMonday));
            daysAndButtons.Add (week.days [2], View.FindViewById<Button> (Resource.Id.dmsChartTuesday));
            daysAndButtons.Add (week.days [3], View.FindViewById<Button> (Resource.Id.dmsChartWednesday));
            daysAndButtons.Add (week.days [4], View.FindViewById<Button> (Resource.Id.dmsChartThursday));
            daysAndButtons.Add (week.days [5], View.FindViewById<Button> (Resource.Id.dmsChartFriday));
            daysAndButtons.Add (week.days [6], View.FindViewById<Button> (Resource.Id.dmsChartSaturday));

            // This can already click a button, running DatePickerDayClick and
            // RenderChartFragments, so chartNameView and daysAndButtons must be set first.
            AddEventsAndDates ();

            if (forceRender) {
                RenderChartFragments(MeasurementsHelper.selectingDate);
            }

            spinnerImgSyncing = Activity.FindViewById<ProgressBar> (Resource.Id.imgSyncingIcon);
        }

        public override void OnResume ()
        {
            base.OnResume();

            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
            // The shared flag is consumed here. The week is reloaded and the last clicked day
            // redrawn, then the flag is cleared so later resumes skip the reload until something
            // sets it again.
            if(GlobalBundle.shouldBeRefreshed) {
                weekDisplayData = DatabaseHelper.GetWeeklyDisplayData(week.days[0]);
                RenderChartFragments(dyOfWeek);
                GlobalBundle.shouldBeRefreshed = false;
            }
        }

        private void AddEventsAndDates()
        {
            // The selected day is clicked, which highlights it and draws its chart, and is never
            // disabled here because the range check is an else branch. With registration on the
            // 10th and today the 15th, days 9 and 16 are disabled and greyed while 10 to 15 stay
            // enabled.
            foreach (var dayAndButton in daysAndButtons) {
                var button = dayAndButton.Value;
                var date = dayAndButton.Key;
                button.Text = date.Day.ToString ();
                button.Click += DatePickerDayClick;	
                if(DateTime.Compare(date.Date, ((ChartActivity)parent).selectedDate.Date) == 0) {					
                    button.PerformClick();
                } else if(date.Date > DateTime.Now.Date || date.Date < registrationDate.Date) {
                    button.Enabled =  false;
                    button.SetTextColor (Resources.GetColor(Resource.Color.text_soft_grey));
                }
            }
        }

        private void DatePickerDayClick (object sender, EventArgs e) {
            clickedDay = (Button)sender;
            GoogleAnalyticsHelper.SendUXClickEvent (Activity, "DashboardDatePickerDayClick");

            // Stays at the current time only if the sender's id matches none of the seven cases.
            var clickedDate = DateTime.Now;
            switch (clickedDay.Id) {
                case Resource.Id.dmsChartSunday:
                    clickedDate = week.days[0];
                    ((ChartActivity)parent).selectedDate = week.days[0];
                    dyOfWeek = week.days[0];
                    break;	
                case Resource.Id.dmsChartMonday:
                    clickedDate = week.days[1];
                    ((ChartActivity)parent).selectedDate = week.days[1];
                    dyOfWeek = week.days[1];
                    break;	
                case Resource.Id.dmsChartTuesday:
                    clickedDate = week.days[2];
                    ((ChartActivity)parent).selectedDate = week.days[2];
                    dyOfWeek = week.days[2];
                    break;	
                case Resource.Id.dmsChartWednesday:
                    clickedDate = week.days[3];
                    ((ChartActivity)parent).selectedDate = week.days[3];
                    dyOfWeek = week.days[3];
                    break;	
                case Resource.Id.dmsChartThursday:
                    clickedDate = week.days[4];
                    ((ChartActivity)parent).selectedDate = week.days[4];
                    dyOfWeek = week.days[4];
                    break;	
                case Resource.Id.dmsChartFriday:
                    clickedDate = week.days[5];
                    ((ChartActivity)parent).selectedDate = week.days[5];
                    dyOfWeek = week.days[5];
                    break;	
                case Resource.Id.dmsChartSaturday:
                    clickedDate = week.days[6];
                    ((ChartActivity)parent).selectedDate = week.days[6];
                    dyOfWeek = week.days[6];
                    break;
            }
            HelperMethods.ShowIndicatorSyncing (spinnerImgSyncing);
            // This value is shared with other screens and is read again by the forceRender path in
            // OnActivityCreated.
            MeasurementsHelper.selectingDate = clickedDate;
            ((ChartActivity)parent).chartMainFragment.dpAdapter.refreshClickDay ();
            RenderChartFragments (clickedDate);

            GlobalBundle.isDateClicked = true;
            GlobalBundle.datePickerCurrentPosition = ((ChartActivity)parent).chartMainFragment._viewPager.CurrentItem;

            // The sync for the clicked day runs in the background without being awaited. Any
            // exception is caught and only written to the console, leaving the chart as rendered.
            if (UserDefaultsHelper.enableLoadBackground)
                Task.Factory.StartNew (() => {
                    try {
                        MeasurementsHelper.AddSyncDay (parent, dyOfWeek, false);
                    } catch(Exception ex){
                        Console.WriteLine("SyncTwoWeekDataWithServer fail");
                    }
                }); 
        }

        private void RenderChartFragments(DateTime date) {
            // Read once on the UI thread and captured by the task, so the switch below uses the
            // name current at this call.
            var chartName = ((ChartActivity)parent).chartNameFromExtra;
            chartNameView.Text = chartName;

            // A render still in progress gets its token cancelled before a new source replaces it.
            // The task body checks its token, so the older task neither stores its data nor posts
            // its own chart.
            if (t != null 
                && !t.IsCanceled 
                && !t.IsCompleted 
                && !t.IsFaulted) {
                tokenSource.Cancel();
            }
            tokenSource = new CancellationTokenSource ();
            token = tokenSource.Token;
            // The task captures this local copy so it keeps checking its own token after a later
            // call replaces the field.
            var ct = token;

            t = Task.Factory.StartNew (() => {
                try {
                    // If a newer render cancelled this one during the read, the result is dropped
                    // before it can overwrite weekDisplayData.
                    var data = DatabaseHelper.GetWeeklyDisplayData(week.days[0]);
                    if (ct.IsCancellationRequested)
                        return;
                    weekDisplayData = data;
                    if (Activity != null && !Activity.IsFinishing && !Activity.IsDestroyed)
                        Activity.RunOnUiThread (() => {
                            // Checked again because a newer render may cancel this one while the
                            // posted action waits in the UI queue.
                            if (ct.IsCancellationRequested)
                                return;
                            // A chart name matching no case leaves the chart area unchanged, with
                            // only the title updated.
                            switch (chartName) {
                                case "Activity":
                                    DisplayChart (ActivityChartFragment.NewInstance (date, weekDisplayData));
                                    break;	
                                case "Hydration":                                                         
                                    // The edit control shows only when the rendered day is today.
                                    // Removing the handler before adding it keeps a single
                                    // subscription across repeated renders.
                                    if (date.Date == DateTime.Now.Date) {
                                        ((ChartActivity)parent).chartMainFragment.editOnChart.Visibility = ViewStates.Visible;
                                        ((ChartActivity)parent).chartMainFragment.editOnChart.Click -= OnEditChartClick;
                                        ((ChartActivity)parent).chartMainFragment.editOnChart.Click += OnEditChartClick;
                                    } else {
                                        ((ChartActivity)parent).chartMainFragment.editOnChart.Visibility = ViewStates.Invisible;
                                        ((ChartActivity)parent).chartMainFragment.editOnChart.Click -= OnEditChartClick;
                                    }
                                    DisplayChart (HydrationChartFragment.NewInstance (date, weekDisplayData));
                                    break;	
                                case "Weight":
                                    DisplayChart (WeightChartFragment.NewInstance (date, weekDisplayData));
                                    break;	
                                case "Sleep":
                                    // Sleep values come from a separate weekly query for the
                                    // rendered date and are copied into weekDisplayData before the
                                    // fragment is built.
                                    var weeklyProgress = DatabaseHelper.GetWeeklyProgress (date, DBEnums.MeasurementType.Sleep);
                                    SetDataWeeklyProgressToWeekDisplay (weeklyProgress, weekDisplayData);
                                    DisplayChart (SleepChartFragment.NewInstance (date, weeklyProgress, weekDisplayData));
                                    break;	
                                case "Steps":
                                    DisplayChart (StepsChartFragment.NewInstance (date, weekDisplayData));
                                    break;	
                                case "Calories":
                                    DisplayChart (CaloriesChartFragment.NewInstance (date, weekDisplayData));
                                    break;
                            }
                        });
                } catch(System.Exception ex) {
                    Android.Util.Log.Debug("Exception", ex.Message + ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Replaces whatever occupies chartArea. CommitAllowingStateLoss lets the commit proceed
        /// even after the activity's state was saved, and exceptions are reported through Insights
        /// rather than thrown.
        /// </summary>
        private void DisplayChart (Fragment chartFragment) {
            try {
                if (Activity != null && !Activity.IsFinishing && !Activity.IsDestroyed) {
                    if(FragmentManager != null) {
                        FragmentManager.BeginTransaction().Replace(Resource.Id.chartArea, chartFragment).CommitAllowingStateLoss();
                    }
                } else {
                    Android.Util.Log.Debug("Finished", "Activity finish");
                }
            } catch (Exception ex) {
                Insights.Report (ex);
            }
        }

        /// <summary>
        /// Saves nothing: the base method is not called and outState is not written.
        /// </summary>
        public override void OnSaveInstanceState (Bundle outState)
        {
        }

        /// <summary>
        /// Entry i of weeklyProgress goes into DisplayData[i].Sleep, so both must share the same
        /// day order and DisplayData needs at least as many entries; an empty list changes nothing.
        /// </summary>
        public void SetDataWeeklyProgressToWeekDisplay(List<DbDailyMeasurement> weeklyProgress, WeeklyDisplayData weeklyDisplayData) {
            if (weeklyProgress.Count > 0) {
                for(int i=0; i < weeklyProgress.Count; i++) {
                    weeklyDisplayData.DisplayData[i].Sleep.MeasurementValue = weeklyProgress[i].Value;
                }
            }
        }

        /// <summary>
        /// The intent is created on the first tap and then reused, and each tap overwrites the
        /// clickedDate extra with dyOfWeek formatted in the current culture.
        /// </summary>
        private void OnEditChartClick (object sender, EventArgs e)
        {
            if (editOnChart == null) {
                editOnChart = new Intent (((ChartActivity)parent), typeof(EditMeasurementsActivity));
            }
            editOnChart.PutExtra ("clickedDate", dyOfWeek.ToString ());
            editOnChart.SetFlags (ActivityFlags.SingleTop | ActivityFlags.NoHistory);
            ((ChartActivity)parent).StartActivity (editOnChart);
        }

        /// <summary>
        /// Other enabled buttons, and the clicked one when its date differs from selectedDate, get
        /// a white background with cyan text. Today's button always ends with blue text, so
        /// clicking today shows the highlight background with blue rather than white text.
        /// </summary>
        private void SetClickedState(Button clickedButton) {
            clickedButton.Background = Resources.GetDrawable (Resource.Drawable.round_chart_day_bg_clicked);
            clickedButton.SetTextColor (Resources.GetColor (Resource.Color.text_white));

            foreach (var dayAndButton in daysAndButtons) {
                var button = dayAndButton.Value;
                var date = dayAndButton.Key;
                if ((button != clickedButton && button.Enabled) || (button == clickedButton && date.Date != ((ChartActivity)parent).selectedDate.Date)) {
                    button.Background = Resources.GetDrawable (Resource.Color.text_white);
                    button.SetTextColor (Resources.GetColor (Resource.Color.text_cyan));
                }

                if(DateTime.Compare(date.Date, DateTime.Now.Date) == 0) {
                    button.SetTextColor (Resources.GetColor (Resource.Color.tab_blue));
                }
            }
        }

        /// <summary>
        /// Unlike AddEventsAndDates, the range check here is not an else branch, so a clicked day
        /// outside the range is clicked and then disabled.
        /// </summary>
        public void refreshWithDate (DateTime newDate) {
            foreach (var dayAndButton in daysAndButtons) {
                var button = dayAndButton.Value;
                var date = dayAndButton.Key;
                if(date.Date == newDate.Date) {
                    button.PerformClick();
                }

                if(date.Date > DateTime.Now.Date || date.Date < registrationDate.Date) {
                    button.Enabled =  false;
                    button.SetTextColor (Resources.GetColor(Resource.Color.text_soft_grey));
                }
            }
        }

        public DateTime getFragmentDay() {
            return dyOfWeek;
        }

        public void refreshClickDay() {
            if(clickedDay != null)
                SetClickedState (clickedDay);
        }
    }
}
