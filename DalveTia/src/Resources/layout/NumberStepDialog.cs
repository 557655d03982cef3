/*
 * Dialog fragment that lets the user choose a weight or height from a NumberPicker of labelled
 * steps in kg, lbs, cm, or feet and inches. The constructor stores the target TextView, the unit
 * flags, a starting value and a callback. OnCreateDialog inflates the layout and calls
 * InitializeVariablesAndEvents, which builds valueList, sizes the picker to it and preselects an
 * entry. On Done, the chosen label is parsed back into a number, written to the TextView and
 * passed to the callback. The picker value is an index into valueList, so the list and the picker
 * range must match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Text.Format;
using Android.Views;
using Android.Widget;

namespace DalveTia.Resources.layout
{
	public class NumberStepDialog : DialogFragment
	{
		Context context;
		private View rootView;
		private NumberPicker numberPicker;
		private Button cancelButton;
		private Button doneButton;

		private bool isWeight;
		private bool isImperial;
		private TextView editTextToEdit;
		private EventHandler<float> updateHandler;
		/// <summary>
		/// For heights this is in centimetres, since the imperial branch divides it by 2.54; for
		/// imperial weight it is first passed through GetImperialWeightNumber.
		/// </summary>
		private float currentValue;
		private List<string> valueList;

		public NumberStepDialog(Context context, TextView textView, bool isWeight, bool isImperial, float currentValue, EventHandler<float> updateHandler)
		{
			this.context = context;
			this.editTextToEdit = textView;
			this.updateHandler = updateHandler;
			this.isImperial = isImperial;
			this.isWeight = isWeight;
			this.currentValue = currentValue;
		}

		public override Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState)
		{
			LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
			View view = inflater.Inflate(Resource.Layout.NumberStepDialog, null);
			rootView = view;
			InitializeVariablesAndEvents();
			AlertDialog.Builder alertDialogBuilder = new AlertDialog.Builder(context);
			alertDialogBuilder.SetTitle("");
			alertDialogBuilder.SetView(view);
			return alertDialogBuilder.Create();
		}

		private void InitializeVariablesAndEvents()
		{
			numberPicker = rootView.FindViewById<NumberPicker>(Resource.Id.numberPicker);
			cancelButton = rootView.FindViewById<Button>(Resource.Id.cancelButton);
			doneButton = rootView.FindViewById<Button>(Resource.Id.doneButton);
			valueList = new List<string>();
			numberPicker.MinValue = 0;
			// A negative or out-of-range starting value leaves the picker at index 0.
			var defaultPosition = 0;
			if (isWeight) {
				if (isImperial) {
					for (int i = 0; i <= MeasurementsHelper.MAX_IMPERIAL_WEIGHT; i++) {
						valueList.Add(string.Format("{0} lbs", i));
					}
					currentValue = MeasurementsHelper.GetImperialWeightNumber(currentValue);
					if (currentValue >= 0 && currentValue <= MeasurementsHelper.MAX_IMPERIAL_WEIGHT) {
						// Adding 0.5 before truncating rounds to the nearest pound, so 150.6
						// becomes 151.
						defaultPosition = (int)(currentValue + 0.5F);
					}
				} else {
					for (int i = 0; i <= MeasurementsHelper.MAX_METRIC_WEIGHT; i++) {
						valueList.Add(string.Format("{0} kg", i));
					}
					if (currentValue >= 0 && currentValue <= MeasurementsHelper.MAX_METRIC_WEIGHT) {
						// Truncates rather than rounds, so 72.9 kg selects 72.
						defaultPosition = (int)currentValue;
					}
				}
			} else {
				if (isImperial) {
					// Each entry is one inch, so the index equals total inches and the list holds
					// MAX_IMPERIAL_HEIGHT times 12 entries.
					for (int foot = 0; foot < MeasurementsHelper.MAX_IMPERIAL_HEIGHT; foot++) {
						for (int inch = 0; inch < 12; inch++) {
							valueList.Add(string.Format("{0}' {1}\"", foot, inch));
						}
					}
					// Centimetres map to a foot and inch index by rounding to the nearest whole
					// inch. For example, 180 cm is about 70.87 inches, which rounds to 71, so the
					// index is 71, labelled 5' 11".
					if (currentValue >= 0 && currentValue <= MeasurementsHelper.MAX_METRIC_HEIGHT) {
						defaultPosition = (int)Math.Round(currentValue / 2.54F);
					}
				} else {
					for (int i = 0; i <= MeasurementsHelper.MAX_METRIC_HEIGHT; i++) {
						valueList.Add(string.Format("{0} cm", i));
					}
					if (currentValue >= 0 && currentValue <= MeasurementsHelper.MAX_METRIC_HEIGHT) {
						defaultPosition = (int)currentValue;
					}
				}
			}

			// MaxValue is set to the last index before the labels are applied, because
			// NumberPicker needs at least as many labels as values in its range; Value is set last
			// so it is checked against the new range.
			numberPicker.MaxValue = valueList.Count - 1;
			numberPicker.SetDisplayedValues(valueList.ToArray());
			numberPicker.Value = defaultPosition;

			cancelButton.Click += delegate {
				Dismiss();
			};
			doneButton.Click += OnDoneButtonClick;
		}

		private void OnDoneButtonClick(object sender, EventArgs e)
		{
			// The picker value is an index, so the label is read back from valueList.
			var selectedValueString = valueList[numberPicker.Value];
			var value = 0f;
			if (isWeight) {
				if (isImperial) {
					// For a label like "150 lbs" the text before the space is the number.
					var sizeSplit = selectedValueString.Split(' ');
					var lbsString = sizeSplit[0];
					value = MeasurementsHelper.GetMetricWeightNumber(float.Parse(lbsString));
				} else {
					var sizeSplit = selectedValueString.Split(' ');
					var kgString = sizeSplit[0];
					if (!string.IsNullOrEmpty(kgString))
						value = float.Parse(kgString);
				}
			} else {
				if (isImperial) {
					// The label "5' 11\"" splits into "5'" and "11\"", giving 5 × 30.48 + 11 ×
					// 2.54 = 180.34 cm.
					var sizeSplit = selectedValueString.Split(' ');
					var feetString = sizeSplit[0].Replace("'", string.Empty);
					var inchString = sizeSplit[1].Replace("\"", string.Empty);
					value = float.Parse(feetString) * 30.48F + float.Parse(inchString) * 2.54F;
				} else {
					var sizeSplit = selectedValueString.Split(' ');
					var cmString = sizeSplit[0];
					if (!string.IsNullOrEmpty(cmString))
						value = float.Parse(cmString);
				}
			}
			// Spaces are removed for display, so "72 kg" shows as "72kg".
			editTextToEdit.Text = selectedValueString.Replace(" ", string.Empty);
			// The callback runs before the dialog is dismissed.
			updateHandler(this, value);
			Dismiss();
		}



	}
}
