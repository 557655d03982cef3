/*
 * Draws a 24-bar chart inside an inflated view. Each bar's inner layout is resized in proportion
 * to its synced value, and a small optional marker per bar shows a second, phone-side value. The
 * constructor looks up the 24 bar and marker layouts once and records the scale.
 * UpdateSmallBarChart puts new values on those same layouts, and Show applies the values as pixel
 * heights and margins. MaxBarHeight, MaxStepsPerHour and PhoneMeasurements are shared between
 * these steps, so Show must run after one of the other two has set them.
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
	/// <summary>
	/// Holds the bar layouts and scaling state for one chart. The parameterless constructor leaves
	/// BarCharts and the root view null, so Show and UpdateSmallBarChart need the other
	/// constructor.
	/// </summary>
	public class SmallBarChart
	{

		/// <summary>
		/// Pixel height of a completely full bar, read from the chart container's layout height.
		/// </summary>
		public float MaxBarHeight;
		public List<SmallOneBarChart> BarCharts;
		public List<float> Measurements;
		public List<float> PhoneMeasurements;
		/// <summary>
		/// Scale for the phone markers. It starts at 1 and is only replaced by a peak above 1, so
		/// it never falls below 1 and the divisions in Show never divide by zero.
		/// </summary>
		public float MaxStepsPerHour = 1;

		/// <summary>
		/// Root of the inflated chart, kept so UpdateSmallBarChart can look the container up again.
		/// </summary>
		private View rootView;

		public SmallBarChart ()
		{
		}

		/// <summary>
		/// The root view must contain the chart container and all 24 pairs of bar layouts.
		/// Measurements must be empty or hold at least 24 values, and a non-null PhoneMeasur must
		/// hold at least 24, or the indexing below throws.
		/// </summary>
		public SmallBarChart(View rootView, List<float> Measurements, List<float> PhoneMeasur = null)
		{
			this.rootView = rootView;
			// A missing phone list becomes 24 zeros, which keeps the indexing valid and hides
			// every marker in Show.
			if (PhoneMeasur == null) {
				PhoneMeasurements = Enumerable.Repeat (0f, 24).ToList ();
			} else {
				PhoneMeasurements = PhoneMeasur;
			}
			var chartParent = rootView.FindViewById<RelativeLayout> (Resource.Id.b1HydrationChart);
			// Uses the container's declared height, so that height has to be a fixed pixel size;
			// Android's match-parent and wrap-content constants are negative.
			MaxBarHeight = chartParent.LayoutParameters.Height;
			// Max is only called when the list is non-empty, because Enumerable.Max throws on an
			// empty sequence.
			float syncedMax = Measurements.Count > 0 ? Measurements.Max () : 0;
			float phoneMax = PhoneMeasurements.Count > 0 ? PhoneMeasurements.Max () : 0;
			// The scale is the larger of the two peaks. For example, a synced peak of 800 and a
			// phone peak of 950 give 950, while peaks of 0 and 0.5 leave the default of 1.
			float maxStepsFromLists = syncedMax > phoneMax ? syncedMax : phoneMax;
			if (maxStepsFromLists > 1)
				MaxStepsPerHour = maxStepsFromLists;

			// Bar i is bound to the layouts numbered i + 1 and to index i of both lists, so
			// BarCharts follows the order of the input lists.
			BarCharts = new List<SmallOneBarChart>();
			// An empty Measurements list gives every bar a value of 0 instead of indexing into the
			// list; the phone list is always indexed.
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout =  rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph1InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[0] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph1InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[0]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph2InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[1] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph2InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[1]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph3InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[2] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph3InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[2]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph4InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[3] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph4InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[3]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph5InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[4] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph5InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[4]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph6InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[5] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph6InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[5]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph7InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[6] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph7InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[6]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph8InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[7] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph8InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[7]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph9InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[8] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph9InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[8]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph10InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[9] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph10InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[9]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph11InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[10] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph11InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[10]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph12InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[11] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph12InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[11]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph13InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[12] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph13InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[12]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph14InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[13] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph14InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[13]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph15InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[14] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph15InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[14]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph16InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[15] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph16InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[15]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph17InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[16] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph17InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[16]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph18InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[17] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph18InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[17]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph19InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[18] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph19InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[18]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph20InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[19] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph20InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[19]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph21InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[20] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph21InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[20]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph22InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[21] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph22InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[21]
			});
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph23InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[22] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph23InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[22]
			});
			// Last pair. BarCharts now holds exactly 24 entries, which bounds the loops in
			// UpdateSmallBarChart and Show.
			BarCharts.Add(new SmallOneBarChart{
				PercentageLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph24InnerBarChartId),
				PercentageValue = Measurements.Any() ? Measurements[23] : 0,
				PhoneDataLayout = rootView.FindViewById<LinearLayout>(Resource.Id.HydrationGraph24InnerBarChartRightId),
				PhoneDataValue = PhoneMeasurements[23]
			});
		}

		/// <summary>
		/// Reuses the layouts found by the constructor and only replaces values and scale. The null
		/// phone list rule and the peak calculation are the same as in the constructor.
		/// </summary>
		public void UpdateSmallBarChart(List<float> Measurements, List<float> PhoneMeasur = null)
		{
			if (PhoneMeasur == null) {
				PhoneMeasurements = Enumerable.Repeat (0f, 24).ToList ();
			} else {
				PhoneMeasurements = PhoneMeasur;
			}
			var chartParent = rootView.FindViewById<RelativeLayout> (Resource.Id.b1HydrationChart);
			// Read again on every update, so a changed container height is picked up.
			MaxBarHeight = chartParent.LayoutParameters.Height;

			float syncedMax = Measurements.Count > 0 ? Measurements.Max () : 0;
			float phoneMax = PhoneMeasurements.Count > 0 ? PhoneMeasurements.Max () : 0;
			float maxStepsFromLists = syncedMax > phoneMax ? syncedMax : phoneMax;
			// If the new peak is 1 or less, the scale from the earlier call stays in place instead
			// of going back to 1.
			if (maxStepsFromLists > 1)
				MaxStepsPerHour = maxStepsFromLists;

			// Any exception, such as an index past the end of a list shorter than 24, is caught
			// and discarded. Bars already reached keep their new values, later bars keep their old
			// ones, and Show is skipped.
			try
			{
				for (int i = 0; i < BarCharts.Count; i++)
				{
					// Values are only stored here; the pixel sizes they lead to are set by Show.
					BarCharts[i].PercentageValue = Measurements.Any() ? Measurements[i] : 0;
					BarCharts[i].PhoneDataValue = PhoneMeasurements[i];
					// RequestLayout asks Android to measure the bar again once Show has changed
					// its layout parameters.
					BarCharts[i].PercentageLayout.RequestLayout();
					BarCharts[i].PhoneDataLayout.RequestLayout();
				}

				Show();
			}
			catch (Exception) {
			}
		}

		/// <summary>
		/// Turns the stored values into layout sizes. Every bar's inner layout gets a height, and
		/// each bar whose phone value is positive gets a 15 by 15 marker placed by its top margin.
		/// </summary>
		public void Show()
		{
			// Walks PhoneMeasurements in step with the bars and advances only when the marker
			// branch runs.
			var ctr = 0;
			foreach (var chart in BarCharts)
			{
                // Divides the value by ChartHelper.GetMaxChartValue of the rounded scale,
                // multiplies by the full pixel height and rounds to an int.
                chart.PercentageLayout.LayoutParameters.Height = Convert.ToInt32((chart.PercentageValue / ChartHelper.GetMaxChartValue(Convert.ToInt32(MaxStepsPerHour))) * MaxBarHeight);
				// Bars with no phone layout get no marker handling at all.
				if (PhoneMeasurements != null && chart.PhoneDataLayout != null) {
					// A phone value of 0 or less hides the marker with Gone, so it takes up no
					// space in the layout.
					if (PhoneMeasurements [ctr++] > 0) {
						// A new 15 by 15 pixel parameter object replaces the marker's parameters
						// on every call.
						var rParams = new RelativeLayout.LayoutParams (15, 15);

						// When the phone value is below the bar value and the bar is shorter than
						// full height, the margin is taken from 10 pixels above the chart bottom.
						// Example: height 200, scale 1000 and phone 400 give a scaled 80 and a
						// margin of |190 - 80| = 110. A full-height bar measures from its own
						// height instead.
						if (chart.PhoneDataValue < chart.PercentageValue)
							rParams.TopMargin = (chart.PercentageLayout.LayoutParameters.Height < MaxBarHeight) ? 
							Math.Abs ((Convert.ToInt32 (MaxBarHeight) - 10) - Convert.ToInt32 (chart.PhoneDataValue / MaxStepsPerHour  * MaxBarHeight)) : Math.Abs (chart.PercentageLayout.LayoutParameters.Height - Convert.ToInt32 (chart.PhoneDataValue / MaxStepsPerHour * MaxBarHeight));
						else {
							// When the phone value is at or above the bar value, the same
							// bottom-based formula applies. Example: height 200, scale 1000 and
							// phone 1000 give |190 - 200| = 10, and Math.Abs keeps the margin from
							// going negative.
							rParams.TopMargin = Math.Abs ((Convert.ToInt32 (MaxBarHeight) - 10) - Convert.ToInt32 (chart.PhoneDataValue / MaxStepsPerHour  * MaxBarHeight));
						}

						// Assigning new layout parameters makes Android lay the marker out again.
						chart.PhoneDataLayout.LayoutParameters = rParams;
						chart.PhoneDataLayout.Visibility = ViewStates.Visible;
					}
					else {
						chart.PhoneDataLayout.Visibility = ViewStates.Gone;
					}
				}
            }
		}

	}

	/// <summary>
	/// Plain holder linking one bar's two layouts to the values last given to them. Show reads the
	/// values and writes the computed sizes into the layouts.
	/// </summary>
	public class SmallOneBarChart
	{
		public LinearLayout PercentageLayout;
		public LinearLayout PhoneDataLayout;
		/// <summary>
		/// Raw value; Show divides it by the chart maximum to get the bar height.
		/// </summary>
		public float PercentageValue;
		/// <summary>
		/// Raw phone-side value; it is scaled by MaxStepsPerHour when the marker margin is worked
		/// out.
		/// </summary>
		public float PhoneDataValue;
	}
}
