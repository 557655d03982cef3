/*
 * Fragment that loads one day's hydration measurements, converts them to imperial units when that
 * setting is chosen, and shows them in a SmallBarChart. NewInstance sets the date and loads the
 * data before any view exists, and OnActivityCreated later builds the chart over the inflated
 * layout.
 */
using System;
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using System.Linq;
using Com.Obbetec.Android.Ble;
using Android.Widget;

namespace DalveTia
{
	public class SmallHydrationChartFragment : Android.App.Fragment
	{
		DateTime date;

		List<float> hydrationLevels;
		public int MaxHydrationPerHour;

		public static SmallHydrationChartFragment NewInstance (DateTime dt)
		{
			var fragment = new SmallHydrationChartFragment ();
			fragment.date = dt;
			fragment.InitializeComponents ();
			return fragment;
		}

		public void InitializeComponents ()
		{
			// Each returned measurement becomes one bar in order, so SmallBarChart needs either
			// none of them or at least 24.
			var measurements = DatabaseHelper.GetDailyBasedMeasurements ((int)DBEnums.MeasurementType.Hydration, date);

			hydrationLevels = new List<float>();
			foreach (var d in measurements)
			{
				// The unit setting is read again for every measurement.
				if(UserDefaultsHelper.GetMeasurementUnit() == "Imperial")
				{
					hydrationLevels.Add (MeasurementsHelper.GetImperialHydrationNumber(d.Value));
				}
				else
				{
					hydrationLevels.Add (d.Value);
				}
			}
			// Rounded peak of the converted values, or 0 when the day has no measurements.
			MaxHydrationPerHour = hydrationLevels.Any () ? (int)Math.Round (hydrationLevels.Max ()) : 0;

		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate (Resource.Layout.SmallHydrationChart, container, false);
		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);

			// A null phone list makes SmallBarChart fill 24 zeros, so no phone markers are shown.
			var smallBarChart = new SmallBarChart (View, hydrationLevels, null);
			AnimationHelper.AnimateSmallBarCharts(Activity, smallBarChart);
			// Show runs after the chart has been handed to the animation helper.
			smallBarChart.Show ();
		}
	}
}
