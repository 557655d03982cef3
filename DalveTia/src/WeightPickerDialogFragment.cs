namespace DalveTia
{
	using System;

	using Android.App;
	using Android.Content;
	using Android.OS;
	using Android.Runtime;
	using Android.Views;
	using Android.Widget;
	using DalveTia;

    public class WeightPickerDialogFragment : DialogFragment
    {
        /// <summary>
        /// Context of Calling activity
        /// </summary>
        private Context context;

        /// <summary>
        /// Fragment's root view
        /// </summary>
        private View rootView;

        /// <summary>
        /// Gain loss value picker
        /// </summary>
        private NumberPicker loseGainPicker;

        /// <summary>
        /// Weight value picker
        /// </summary>
        private NumberPicker weightPicker;

        /// <summary>
        /// Cancel Button
        /// </summary>
        private Button cancelButton;

        /// <summary>
        /// Done Button
        /// </summary>
        private Button doneButton;

        /// <summary>
        /// Indicates whether number picker is for goal settings or team goal settings
        /// </summary>
        bool isGoalSettings = false;

        /// <summary>
        /// Initializes a new instance of WeightPickerDialogFragment
        /// </summary>
        /// <param name="context">Context of Calling activity</param>
        /// <param name="isGoalSettings">Indicates whether number picker is for goal settings or team goal settings</param>
        public WeightPickerDialogFragment(Context context,bool isGoalSettings)
        {
            // Kept for the cast in OnDoneButtonClick; after recreation it is null and
            // OnCreateDialog falls back to Activity.
            this.context = context;
            this.isGoalSettings = isGoalSettings;
            var args = new Bundle();
            // Stored in Arguments so the flag survives recreation through the parameterless
            // constructor.
            args.PutBoolean("isGoalSettings", isGoalSettings);
            Arguments = args;
        }

        /// <summary>
        /// Initializes a new instance of WeightPickerDialogFragment when recreated by the framework
        /// </summary>
        public WeightPickerDialogFragment()
        {
        }
        /// <summary>
        /// Creates New dialog fragment
        /// </summary>
        /// <param name="savedInstanceState">Saved Instance State of fragment</param>
        /// <returns>Created Dialog</returns>
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            if (context == null)
                context = Activity;
            // The stored argument overrides the field, and the field serves as the default when
            // the key is absent.
            if (Arguments != null)
                isGoalSettings = Arguments.GetBoolean("isGoalSettings", isGoalSettings);
            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            var rootView = inflater.Inflate(Resource.Layout.fragment_weight_loss_picker, null);
            this.rootView = rootView;
            InitializeVariablesAndEvents();
            var builder = new Android.App.AlertDialog.Builder(context);
            builder.SetTitle("");
            builder.SetView(rootView);
            return builder.Create();
        }

        /// <summary>
        /// iInnitializes variables of fragment and binds events
        /// </summary>
        private void InitializeVariablesAndEvents()
        {
            loseGainPicker = rootView.FindViewById<NumberPicker>(Resource.Id.loseGainPicker);
            weightPicker = rootView.FindViewById<NumberPicker>(Resource.Id.weightPicker);
            cancelButton = rootView.FindViewById<Button>(Resource.Id.cancelButton);
            doneButton = rootView.FindViewById<Button>(Resource.Id.doneButton);

            // Index 0 is "lose" and 1 is "gain", matching the displayed values below.
            loseGainPicker.MinValue =0;
            loseGainPicker.MaxValue = 1;
            weightPicker.MinValue = 0;
            weightPicker.MaxValue = 99;
            loseGainPicker.SetDisplayedValues(new string[] { "lose", "gain" });
            // Picker index i shows i + 1, so index 4 shows "5 kg" or "5 lbs"; the callback
            // receives the index, not the displayed number.
            var str = new string[100];
            var lbsKg = UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? " lbs" : " kg";
            for (int i = 0; i < 100; i++)
                str[i] = (i + 1).ToString()+lbsKg;
            weightPicker.SetDisplayedValues(str);
            cancelButton.Click += (object sender, EventArgs e) => { Dismiss(); };
            doneButton.Click += this.OnDoneButtonClick;
        }

        private void OnDoneButtonClick(object sender, EventArgs e)
        {
           // The host must be a GoalSettingsActivity when the flag is true and a
           // SettingTeamGoalsActivity otherwise, or the cast throws InvalidCastException.
           if(isGoalSettings)
                ((GoalSettingsActivity)context).UpdateWeightGoalSettings(loseGainPicker.Value, weightPicker.Value);
            else
                ((SettingTeamGoalsActivity)context).UpdateWeightGoalSettings(loseGainPicker.Value, weightPicker.Value);
            // Runs only after the callback returns, so an exception there leaves the dialog open.
            Dismiss();
        }

    }
}
