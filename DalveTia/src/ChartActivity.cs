/*
 * Shows one chart screen. ChartActivity reads a date and a chart name from its launch intent,
 * builds the week that contains that date and hosts a ChartFragment in the container view.
 * ScrollPicker is a separate view that paints a fixed pattern of strokes. OnCreate builds the
 * fragment the first time; later calls to LoadDataForChartFragment come from MessageReceiver when
 * a sync ends and push new data into the existing fragment. The receiver is registered in OnResume
 * and unregistered in OnPause, so sync broadcasts are handled only while the activity is resumed,
 * and isInForeground guards the reload.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Gms.Analytics;
using Android.Views.InputMethods;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Pivotal.Core.Constants;
using Pivotal.Core.GlobalBundle;
using GalriVel.Core.DataManager;
using GalriVel.Core.DataModels;
using GalriVel.Core.DataRequester;
using GalriVel.Core.DataSource;
using GalriVel.Core.Helper;
using GalriVel.Core.ServicesManager;
using GalriVel.Core.ServicesManager.Data_Sync_Services;
using GalriVel.Core.SystemBusiness;
using Java.Lang;
using Pivotal.Core.SystemControl;
using Android.Support.V4.View;
using GalriVel.Core.Helper.SampleMeasures;
using DalveTia.ViewsController;
using DalveTia.Activities;
using GalriVel.Core.Helper.Icon;
using GalriVel.Core.SystemBusiness.Tables.CalculatedMeasure;

namespace DalveTia
{
	/// <summary>
	/// A stateless view that draws the same group of vertical strokes ten times in a row across its
	/// width.
	/// </summary>
	public class ScrollPicker : View
	{
		public ScrollPicker(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		/// <summary>
		/// The measure specs are decoded to pixel sizes before being passed to
		/// SetMeasuredDimension.
		/// </summary>
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			// The spec mode is ignored, so the view takes the size in the spec whether the parent
			// sent EXACTLY or AT_MOST.
			SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
		}

		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);
			// Horizontal offset of the current group. It grows by 61.5 px per pass, so the ten
			// groups start at x = 0, 61.5, … 553.5, in raw pixels with no density scaling.
			float curWidth = 0;
			for (int i=0; i < 10; i++) {
				// Each stroke gets its own Paint and Path, which are disposed right after drawing
				// so their Java-side handles are released within the same frame.
				Paint paint = new Paint();
				paint.SetStyle(Paint.Style.Stroke);
				paint.StrokeCap = (Paint.Cap.Round);
				paint.StrokeWidth = 3f;
				paint.AntiAlias = (true);
				Path path = new Path();
				path.MoveTo(1.5f + curWidth, 32);
				// The control point has the same x as both ends, so the quadratic curve is a
				// straight vertical segment, here from y 32 to y 36 and centered on y 34.
				path.QuadTo((1.5f + curWidth + 1.5f + curWidth) / 2, 34, 1.5f + curWidth, 36);
				canvas.DrawPath(path, paint);
				path.Dispose();
				paint.Dispose();

				Paint paint2 = new Paint();
				paint2.SetStyle(Paint.Style.Stroke);
				paint2.StrokeCap = (Paint.Cap.Round);
				paint2.StrokeWidth = 3f;
				paint2.AntiAlias = (true);
				Path path2 = new Path();
				path2.MoveTo(7.5f + curWidth, 31.5f);
				path2.QuadTo((7.5f + curWidth + 7.5f + curWidth) / 2, 34, 7.5f + curWidth, 36.5f);
				canvas.DrawPath(path2, paint2);
				path2.Dispose();
				paint2.Dispose();

				Paint paint3 = new Paint();
				paint3.SetStyle(Paint.Style.Stroke);
				paint3.StrokeCap = (Paint.Cap.Round);
				paint3.StrokeWidth = 3f;
				paint3.AntiAlias = (true);
				Path path3 = new Path();
				path3.MoveTo(13.5f + curWidth, 37);
				// This stroke is drawn from bottom to top (y 37 to y 31); the direction does not
				// change the rendered line.
				path3.QuadTo((13.5f + curWidth + 13.5f + curWidth) / 2, 34, 13.5f + curWidth, 31);
				canvas.DrawPath(path3, paint3);
				path3.Dispose();
				paint3.Dispose();


				Paint paint6 = new Paint();
				paint6.SetStyle(Paint.Style.Stroke);
				paint6.StrokeCap = (Paint.Cap.Round);
				paint6.StrokeWidth = 3f;
				paint6.AntiAlias = (true);
				Path path6 = new Path();
				path6.MoveTo(19.5f + curWidth, 29.5f);
				path6.QuadTo((19.5f + curWidth + 19.5f + curWidth) / 2, 34, 19.5f + curWidth, 38.5f);
				canvas.DrawPath(path6, paint6);
				path6.Dispose();
				paint6.Dispose();

				Paint paint7 = new Paint();
				paint7.SetStyle(Paint.Style.Stroke);
				paint7.StrokeCap = (Paint.Cap.Round);
				paint7.StrokeWidth = 3f;
				paint7.AntiAlias = (true);
				Path path7 = new Path();
				// Within a group the ten strokes sit 6 px apart (x offsets 1.5 through 55.5) and
				// grow taller from left to right: 4, 5, 6, 9, 12, 16, 20, 26, 35 and 48 px.
				path7.MoveTo(25.5f + curWidth, 28);
				path7.QuadTo((25.5f + curWidth + 25.5f + curWidth) / 2, 34, 25.5f + curWidth, 40);
				canvas.DrawPath(path7, paint7);
				path7.Dispose();
				paint7.Dispose();

				Paint paint8 = new Paint();
				paint8.SetStyle(Paint.Style.Stroke);
				paint8.StrokeCap = (Paint.Cap.Round);
				paint8.StrokeWidth = 3f;
				paint8.AntiAlias = (true);
				Path path8 = new Path();
				path8.MoveTo(31.5f + curWidth, 26);
				path8.QuadTo((31.5f + curWidth + 31.5f + curWidth) / 2, 34, 31.5f + curWidth, 42);
				canvas.DrawPath(path8, paint8);
				path8.Dispose();
				paint8.Dispose();

				Paint paint9 = new Paint();
				paint9.SetStyle(Paint.Style.Stroke);
				paint9.StrokeCap = (Paint.Cap.Round);
				paint9.StrokeWidth = 3f;
				paint9.AntiAlias = (true);
				Path path9 = new Path();
				path9.MoveTo(37.5f + curWidth, 24.5f);
				path9.QuadTo((37.5f + curWidth + 37.5f + curWidth) / 2, 34.5f, 37.5f + curWidth, 44.5f);
				canvas.DrawPath(path9, paint9);
				path9.Dispose();
				paint9.Dispose();

				Paint paint10 = new Paint();
				paint10.SetStyle(Paint.Style.Stroke);
				paint10.StrokeCap = (Paint.Cap.Round);
				paint10.StrokeWidth = 3f;
				paint10.AntiAlias = (true);
				Path path10 = new Path();
				path10.MoveTo(43.5f + curWidth, 21);
				path10.QuadTo((43.5f + curWidth + 43.5f + curWidth) / 2, 34, 43.5f + curWidth, 47);
				canvas.DrawPath(path10, paint10);
				path10.Dispose();
				paint10.Dispose();


				Paint paint12 = new Paint();
				paint12.SetStyle(Paint.Style.Stroke);
				paint12.StrokeCap = (Paint.Cap.Round);
				paint12.StrokeWidth = 3f;
				paint12.AntiAlias = (true);
				Path path12 = new Path();
				path12.MoveTo(49.5f + curWidth, 16.5f);
				path12.QuadTo((49.5f + curWidth + 49.5f + curWidth) / 2, 34, 49.5f + curWidth, 51.5f);
				canvas.DrawPath(path12, paint12);
				path12.Dispose();
				paint12.Dispose();

				Paint paint13 = new Paint();
				paint13.SetStyle(Paint.Style.Stroke);
				paint13.StrokeCap = (Paint.Cap.Round);
				paint13.StrokeWidth = 3f;
				paint13.AntiAlias = (true);
				Path path13 = new Path();
				path13.MoveTo(55.5f + curWidth, 10.5f);
				// This is the tallest stroke, running from y 10.5 to y 58.5, so the view needs
				// about 59 px of height to show it without clipping.
				path13.QuadTo((55.5f + curWidth + 55.5f + curWidth) / 2, 34.5f, 55.5f + curWidth, 58.5f);
				canvas.DrawPath(path13, paint13);
				path13.Dispose();
				paint13.Dispose();

				// A step of 61.5 leaves a 7.5 px gap between the last stroke of one group (x 55.5)
				// and the first stroke of the next (x 63). The final stroke lands at x 609.
				curWidth += 61.5f;
			}
		}
	}


	[Activity(Label = "ChartActivity", Theme = "@style/NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
	[IntentFilter(new[] { "android.intent.action.MAIN" })]
	public class ChartActivity : Activities.BaseActivity
	{
		private DatePickerWeek week;
		// Set from MeasurementsHelper.selectingDate at the end of every LoadDataForChartFragment
		// call, not from the intent date.
		public DateTime selectedDate;
		public string chartNameFromExtra;
		// Null until the first LoadDataForChartFragment call. Whether it is null decides if that
		// method creates the fragment or updates it.
		public ChartFragment chartMainFragment;

		// Our receiver for sync data

		private IntentFilter intentFilter;
		private MessageReceiver messageReceiver;

		// True only between OnResume and OnPause/OnStop; the receiver reloads chart data only
		// while it is set.
		public bool isInForeground = false;

		// Routes sync broadcasts to the activity. It shows the progress indicator when a sync
		// starts, hides it when a sync ends or finishes, and reloads chart data only on a plain
		// sync end.
		public class MessageReceiver : BroadcastReceiver
		{
			private readonly ChartActivity activity;

			public MessageReceiver(ChartActivity activity)
			{
				this.activity = activity;
			}

			public override void OnReceive(Context context, Intent intent)
			{
				var msg = intent.GetStringExtra(UserDefaultsHelper.MessageLoadDataNotification);
				// Looked up on every broadcast. It is null when the current layout has no view
				// with this id, which each branch checks before use.
				ProgressBar indicatorProgress = (ProgressBar)activity.FindViewById(Resource.Id.progressIndicator);

				// The empty-string test passes only when the message extra is present and empty. A
				// missing extra reads as null and skips these first two branches, and so does a
				// non-empty message.
				if (intent.Action == UserDefaultsHelper.UIServiceSyncStartedNotification && msg == "")
				{
					if (indicatorProgress != null)
					{
						HelperMethods.ShowIndicatorSyncing(indicatorProgress);
					}

				}
				else if (intent.Action == UserDefaultsHelper.UIServiceSyncEndedNotification && msg == "")
				{
					if (indicatorProgress != null)
					{
						HelperMethods.HideIndicatorSyncing(indicatorProgress);
					}

					if (activity != null && activity.isInForeground)
					{
						activity.LoadDataForChartFragment();
					}
				}
				else if (intent.Action == UserDefaultsHelper.UIServiceSyncEndedNotification || intent.Action == UserDefaultsHelper.UIFinishSyncingNotification)
				{
					if (indicatorProgress != null)
					{
						HelperMethods.HideIndicatorSyncing(indicatorProgress);
					}
				}
			}
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.chart_main_fragment);

			// Runs before the receiver exists, and chartMainFragment is still null on a new
			// activity, so this first call takes the create-fragment path.
			LoadDataForChartFragment();

			// Setting long for Google Analytical
			GoogleAnalyticsHelper.SendAppView(this);

			/* Update Sync status */
			intentFilter = new IntentFilter();
			intentFilter.AddAction(UserDefaultsHelper.UIFinishSyncingNotification);
			intentFilter.AddAction(UserDefaultsHelper.UIServiceSyncStartedNotification);
			intentFilter.AddAction(UserDefaultsHelper.UIServiceSyncEndedNotification);
			intentFilter.AddAction(UserDefaultsHelper.UIServiceUpdateDataEndedNotification);

			// Only created here. Registration waits for OnResume, so broadcasts arrive only while
			// the activity is resumed.
			messageReceiver = new MessageReceiver(this);
		}

		public void LoadDataForChartFragment()
		{
			// The extra must be a date string that DateTime.Parse accepts; a missing or malformed
			// value throws here, before any fragment work.
			string unixDateString = Intent.GetStringExtra("dayOfWeek");

			DateTime dateTime = DateTime.Parse(unixDateString);
			// Any day of the same week gives the same StartOfWeek date, so the week depends only
			// on which week the intent date falls in.
			week = new DatePickerWeek(DatePickerWeek.StartOfWeek(dateTime));

			chartNameFromExtra = Intent.GetStringExtra("chartName");

			// Check if we having "chartMainFragment" null
			if (chartMainFragment == null)
			{
				chartMainFragment = ChartFragment.NewInstance(week, dateTime, chartNameFromExtra);
				// CommitAllowingStateLoss lets the replace go through even after the activity has
				// saved its state, at the cost that the transaction may be lost on restore.
				FragmentManager.BeginTransaction().Replace(Resource.Id.container, chartMainFragment).CommitAllowingStateLoss();
			}
			else
			{
				// This branch relies on the fragment having already run OnActivityCreated, because
				// UpdateData uses dpAdapter and the next lines use _viewPager, and both are
				// assigned there.
				chartMainFragment.UpdateData(week, dateTime, chartNameFromExtra);
				int pos = chartMainFragment._viewPager.CurrentItem;
				DatePickerChartFragment dpChartFragmentAtFirst = chartMainFragment.dpAdapter.getFragment(pos);
				// Only the page currently shown is refreshed, and it uses the shared
				// MeasurementsHelper.selectingDate rather than the intent date.
				dpChartFragmentAtFirst.refreshWithDate(MeasurementsHelper.selectingDate);
			}
			selectedDate = MeasurementsHelper.selectingDate;
		}

		protected override void OnStart()
		{
			base.OnStart();
			GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
		}

		protected override void OnStop()
		{
			base.OnStop();
			isInForeground = false;

			GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
		}

		protected override void OnPause()
		{
			base.OnPause();

			isVisible = false;
			isInForeground = false;

			// hack! Only try unregister if not null else java proxy will create exception
			try 
			{
				// UnregisterReceiver throws if the receiver is not currently registered. The
				// exception is only written to the console, so the pause still completes.
				if (messageReceiver != null) 
					this.UnregisterReceiver(messageReceiver);
			} 
			catch (System.Exception e)
			{
				Console.WriteLine(e.ToString());
			}
		}

		protected override void OnResume()
		{
			base.OnResume();

			isVisible = true;
			isInForeground = true;

			// Pairs with the unregister in OnPause: each resume registers the receiver again for
			// the four actions in intentFilter.
			this.RegisterReceiver(messageReceiver, intentFilter);
		}
	}
}
