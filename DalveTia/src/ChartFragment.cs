/*
 * Hosts a date-picker ViewPager for one chart. NewInstance or UpdateData store the clicked date,
 * the chart name, the week and the user's registration date, and OnActivityCreated wires the pager
 * to a DatePickerChartAdapter. NewInstance only sets fields and can run before the view exists.
 * UpdateData also refreshes the adapter, so OnActivityCreated must have run first. On resume the
 * pager moves to the position kept in GlobalBundle, and the back button finishes the hosting
 * activity.
 */
using System;
using System.Globalization;
using Android.App;
using Android.OS;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Util.Concurrent.Atomic;
using Pivotal.Core.GlobalBundle;
using Pivotal.Core.SystemControl;
using GalriVel.Core.DataSource;
using DalveTia.Adapters;
using GalriVel.Core.DataManager;
using GalriVel.Core.Helper;
using GalriVel.Core.Helper.SampleMeasures;
using GalriVel.Core.SystemBusiness;
using Android.Runtime;
using Android.Graphics;
using DalveTia.ViewsController;
using AlertDialog = Android.App.AlertDialog;
using GalriVel.Core.Helper.Icon;
using GalriVel.Core.SystemBusiness.Tables.CalculatedMeasure;

namespace DalveTia
{
	public class ChartFragment : Fragment, ViewPager.IOnPageChangeListener
	{
		/*==========================================================================
		 Date picker feature
		==========================================================================*/
		private DateTime clickedDate; // Date is clicked at first
		private DatePickerWeek week;
		private DateTime currentClickedDate; //Date is coming after swipe or click DPW fragment
		private TextView chartNameView;
		private string chartName;
		private Button backToDashboard;
		public Button editOnChart;
		private DateTime registrationDate;

		public ViewPager _viewPager;
		public DatePickerChartAdapter dpAdapter;
		public Activity mActivity;

		/// <summary>
		/// Does the same field setup as NewInstance on an existing instance, then refreshes the
		/// adapter so the pages redraw for the new week.
		/// </summary>
		public void UpdateData(DatePickerWeek dpWeek, DateTime inputClickedDay, string chartNameExtra)
		{
			clickedDate = (DateTime)inputClickedDay;
			chartName = chartNameExtra;
			week = dpWeek;

			// The server format is tried first with the invariant culture. If that fails,
			// Converter.parseDateTimeFromString handles the string, and either result is then
			// passed through ToLocalTime.
			if (DateTime.TryParseExact(GlobalBundle.localUser.RegistrationDate
			                           , UserDefaultsHelper.DATE_FORMAT_FROM_SERVER
			                           , CultureInfo.InvariantCulture
			                           , DateTimeStyles.None
			                           , out registrationDate))
			{
				// ToLocalTime treats a value of Unspecified kind as UTC, so a time parsed without
				// zone information is shifted by the device's offset.
				registrationDate = registrationDate.ToLocalTime();
			}
			else
			{
				registrationDate = Converter.parseDateTimeFromString(GlobalBundle.localUser.RegistrationDate);
				registrationDate = registrationDate.ToLocalTime();
			}

			// The current date is reset to the clicked date each time new data arrives.
			currentClickedDate = clickedDate;

			dpAdapter.Refresh();
		}

		/// <summary>
		/// Creates the fragment and fills its fields directly. No adapter exists yet, so unlike
		/// UpdateData it does not refresh anything.
		/// </summary>
		public static ChartFragment NewInstance(DatePickerWeek dpWeek, DateTime inputClickedDay, string chartNameExtra)
		{
			ChartFragment chartFragment = new ChartFragment();
			chartFragment.clickedDate = (DateTime)inputClickedDay;
			chartFragment.chartName = chartNameExtra;
			chartFragment.week = dpWeek;

			if (DateTime.TryParseExact(GlobalBundle.localUser.RegistrationDate
			                           , UserDefaultsHelper.DATE_FORMAT_FROM_SERVER
			                           , CultureInfo.InvariantCulture
			                           , DateTimeStyles.None
			                           , out chartFragment.registrationDate))
			{
				chartFragment.registrationDate = chartFragment.registrationDate.ToLocalTime();
			}
			else
			{
				chartFragment.registrationDate = Converter.parseDateTimeFromString(GlobalBundle.localUser.RegistrationDate);
				chartFragment.registrationDate = chartFragment.registrationDate.ToLocalTime();
			}

			chartFragment.currentClickedDate = chartFragment.clickedDate;

			return chartFragment;
		}

		public override void OnAttach(Activity activity)
		{
			base.OnAttach(activity);
			mActivity = activity;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.chart_fragment_main, container, attachToRoot: false);
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			/* Setup dataSources */
			editOnChart = (Button)View.FindViewById(Resource.Id.editButtonOnChart);
			_viewPager = View.FindViewById<ViewPager>(Resource.Id.chartPager);

			// The adapter gets the activity's FragmentManager and mActivity, which OnAttach has
			// already set because attach runs before OnActivityCreated.
			dpAdapter = new DatePickerChartAdapter(Activity.FragmentManager, mActivity);
			_viewPager.Adapter = dpAdapter;
			_viewPager.SetOnPageChangeListener(this);

			chartNameView = (TextView)View.FindViewById(Resource.Id.chartName);
			backToDashboard = (Button)View.FindViewById(Resource.Id.back_to_dashboard);
		}

		public override void OnResume()
		{
			base.OnResume();
			AddEventsAndDates();

			// The pager jumps to the saved position when that position is negative, or when it is
			// non-negative and a date was clicked. A non-negative position with no click leaves
			// the pager where it is.
			if (GlobalBundle.datePickerCurrentPosition < 0)
			{
				_viewPager.SetCurrentItem(GlobalBundle.datePickerCurrentPosition, true);
			}
			else if (GlobalBundle.datePickerCurrentPosition >= 0 && GlobalBundle.isDateClicked)
			{
				_viewPager.SetCurrentItem(GlobalBundle.datePickerCurrentPosition, true);
			}
		}

		void AddEventsAndDates()
		{
			backToDashboard.Click += BackToDashboard;
		}

		void BackToDashboard(object sender, EventArgs e)
		{
			// Back navigation just finishes the hosting activity.
			Activity.Finish();
		}

		void ViewPager.IOnPageChangeListener.OnPageScrollStateChanged(int state)
		{
		}

		void ViewPager.IOnPageChangeListener.OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
		{
		}

		/// <summary>
		/// All three page callbacks are empty, so swiping between pages changes none of this
		/// fragment's fields.
		/// </summary>
		void ViewPager.IOnPageChangeListener.OnPageSelected(int position)
		{
		}
	}
}
