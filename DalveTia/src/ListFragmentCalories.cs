/*
 * Shows one day's calories-burned value and percentage from a FlowerProgress, and opens the
 * calories chart when tapped. NewInstance or resetValues supply the day and progress. OnCreateView
 * binds the two labels and fills them through SetValues.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace DalveTia
{
		public class ListFragmentCalories : Fragment
		{

				DateTime dyOfWeek;
				FlowerProgress progress;
				TextView caloriesListNumber, caloriesListPercentage;


				public override void OnCreate(Bundle savedInstanceState)
				{
						base.OnCreate(savedInstanceState);
						
						// Keeps this instance, and so its day and progress fields, across
						// configuration changes.
						this.RetainInstance = true;
				}

				public static ListFragmentCalories NewInstance(DateTime day, FlowerProgress prog)
				{
						var fragment = new ListFragmentCalories
						{
								dyOfWeek = day,
								progress = prog,
						};
						return fragment;
				}

				/// <summary>
				/// Only stores the new values and does not redraw; SetValues must be called
				/// afterwards to update the labels.
				/// </summary>
				public void resetValues(DateTime day, FlowerProgress prog)
				{
						dyOfWeek = day;
						progress = prog;
				}

				public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
				{
						var view = inflater.Inflate(Resource.Layout.list_fragment_cal, container, false);

						caloriesListNumber = view.FindViewById<TextView>(Resource.Id.cal_list_number);
						caloriesListPercentage = view.FindViewById<TextView>(Resource.Id.cal_list_percentage);

						view.Click += ListFragmentClick;

						SetValues();
					
						return view;
				}

				private void ListFragmentClick(object sender, EventArgs e)
				{
						var chartIntent = new Intent(Activity, typeof(ChartActivity));
						// The chart screen receives the day as its default ToString text, along
						// with the chart name.
						chartIntent.PutExtra("dayOfWeek", dyOfWeek.ToString());
						chartIntent.PutExtra("chartName", "Calories");
						
						StartActivity(chartIntent);
						GoogleAnalyticsHelper.SendUXClickEvent(this.Activity, "ListFragmentCaloriesClick");
				}

				public void SetValues()
				{
					// The labels are bound only in OnCreateView, so a fragment that is not
					// attached is left untouched.
					if( ! IsAdded )
						return;
						
						// When no progress was supplied, falls back to today's progress and also
						// moves the shown day to now.
						if (this.progress == null)
						{
							dyOfWeek = DateTime.Now;
							this.progress = HelperMethods.getProgress(dyOfWeek);
						}

						caloriesListNumber.Text = progress.CaloriesBurnedValue + " Cal";
						caloriesListPercentage.Text = progress.CaloriesPercent.ToString() + "%";
				}
		}
}
