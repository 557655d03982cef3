/*
 * Builds an alert dialog around the TimePickerDialog layout, with hour and minute pickers preset
 * from the TextView being edited. Done passes the two values as unpadded strings to the activity
 * the fragment was created with, cast to the goal-settings or team-goals screen according to
 * isGoalScreen, and then closes; Cancel only closes.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace DalveTia.Controls.TimePicker
{
    /// <summary>
    /// Dialog for picking a duration in hours and minutes. Done passes both back to the goal
    /// screen that opened it, which writes them into the clicked TextView as "XhY".
    /// </summary>
    public class TimePickerDialogFragment : DialogFragment
    {
        Context context;
        View rootView;

        NumberPicker hourPicker;
        NumberPicker minutePicker;
        Button cancelButton;
        Button doneButton;
        bool isGoalScreen;
        TextView timeToEdit;

        /// <summary>
        /// The context inflates the layout and receives the Done call; it must be a
        /// GoalSettingsActivity when isGoalScreen is true and a SettingTeamGoalsActivity otherwise,
        /// or the cast on Done throws.
        /// </summary>
        public TimePickerDialogFragment(Context context, TextView timeToEdit, bool isGoalScreen)
        {
            this.context = context;
            this.timeToEdit = timeToEdit;
            this.isGoalScreen = isGoalScreen;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            LayoutInflater layoutInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            rootView = layoutInflater.Inflate(Resource.Layout.TimePickerDialog, null);

            InitializeVariablesAndEvents();

            AlertDialog.Builder dialogBuilder = new AlertDialog.Builder(context);
            dialogBuilder.SetTitle("");
            dialogBuilder.SetView(rootView);
            return dialogBuilder.Create();
        }

        private void InitializeVariablesAndEvents()
        {
            hourPicker = rootView.FindViewById<NumberPicker>(Resource.Id.hoursPicker);
            minutePicker = rootView.FindViewById<NumberPicker>(Resource.Id.minutesPicker);
            cancelButton = rootView.FindViewById<Button>(Resource.Id.cancelButton);
            doneButton = rootView.FindViewById<Button>(Resource.Id.doneButton);

            // The ranges are set before the values below because NumberPicker clamps Value to its
            // current range.
            hourPicker.MinValue = 0;
            hourPicker.MaxValue = 23;
            minutePicker.MinValue = 0;
            minutePicker.MaxValue = 59;

            // The pickers start at the value the TextView shows ("7h30" gives 7 and 30).
            int minutes = MeasurementsHelper.GetMinutesFromTimeString(timeToEdit.Text);
            // For 450 minutes this gives 450 / 60 = 7 and 450 % 60 = 30; a total of 24 hours or
            // more is clamped to 23 by the hour picker.
            hourPicker.Value = minutes / 60;
            minutePicker.Value = minutes % 60;

            cancelButton.Click += (object sender, EventArgs e) => { Dismiss(); };
            doneButton.Click += OnDoneButtonClick;
        }

        void OnDoneButtonClick(object sender, EventArgs e)
        {
            // Both values are plain integer strings, so 7 hours 5 minutes is passed as "7" and
            // "5".
            if (isGoalScreen)
                ((GoalSettingsActivity)context).UpdateTimeGoalSettings(hourPicker.Value.ToString(), minutePicker.Value.ToString(), timeToEdit);
            else
                ((SettingTeamGoalsActivity)context).SetTeamTimeSettings(hourPicker.Value.ToString(), minutePicker.Value.ToString(), timeToEdit);
            Dismiss();
        }
    }
}
