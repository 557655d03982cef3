/*
 * Shows a dialog with two number pickers: a whole number from 0 to 99 and a half step shown as
 * ".0" or ".5". Done dismisses the dialog. When isGoalSettings is set, it first casts the context
 * to GoalSettingsActivity and passes the whole number, the fraction text and the target TextView
 * to UpdateNutritionGoalSettings. Cancel only dismisses.
 */
using System;
using Android.Widget;
using Android.Content;
using Android.App;
using Android.Views;
using Android.OS;

namespace DalveTia
{
    public class NutritionPickerDialogFragment : DialogFragment
    {
        Context context;
        View rootView;

        NumberPicker loseGainPicker;
        NumberPicker weightPicker;
        Button cancelButton;
        Button doneButton;
        bool isGoalSettings;
        TextView editTextToEdit;
        string[] weights;
        string[] nums;

        /// <summary>
        /// When isGoalSettings is true, the context must be a GoalSettingsActivity, because the
        /// Done handler casts it.
        /// </summary>
        public NutritionPickerDialogFragment(Context context, TextView timeToRefresh, bool isGoalSettings)
        {
            this.context = context;
            this.editTextToEdit = timeToRefresh;
            this.isGoalSettings = isGoalSettings;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            LayoutInflater layoutInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            var view = layoutInflater.Inflate(Resource.Layout.NutritionDateTimePicker, null);
            rootView = view;

            // This runs after rootView is set, because every view lookup inside goes through
            // rootView.
            InitializeVariablesAndEvents();

            AlertDialog.Builder dialogBuilder = new AlertDialog.Builder(context);
            dialogBuilder.SetTitle("");
            dialogBuilder.SetView(view);


            return dialogBuilder.Create();
        }

        private void InitializeVariablesAndEvents()
        {
            loseGainPicker = rootView.FindViewById<NumberPicker>(Resource.Id.loseGainPicker);
            weightPicker = rootView.FindViewById<NumberPicker>(Resource.Id.weightPicker);
            cancelButton = rootView.FindViewById<Button>(Resource.Id.cancelButton);
            doneButton = rootView.FindViewById<Button>(Resource.Id.doneButton);

            weightPicker.MinValue = 0;
            // The two values are indexes into nums, so the picker's value selects ".0" or ".5".
            weightPicker.MaxValue = 1;

            loseGainPicker.MinValue = 0;
            loseGainPicker.MaxValue = 99;


            nums = new string[]{ ".0", ".5" };
            weightPicker.SetDisplayedValues(nums);


            // SetDisplayedValues needs at least MaxValue − MinValue + 1 entries, which is 100
            // here, one per value from 0 to 99.
            weights = new string[100];
            for(int i = 0; i <= 99; i++)
                weights[i] = i.ToString();

            loseGainPicker.SetDisplayedValues(weights);

            cancelButton.Click += (object sender, EventArgs e) =>
            {
                this.Dismiss();
            };

            doneButton.Click += OnDoneButtonClick;
        }

        void OnDoneButtonClick(object sender, EventArgs e)
        {
            // Example: whole picker at 12 and fraction picker at index 1 send "12" and ".5". When
            // isGoalSettings is false, Done only dismisses.
            if (isGoalSettings)
                ((GoalSettingsActivity)context).UpdateNutritionGoalSettings(loseGainPicker.Value.ToString(), nums[weightPicker.Value], editTextToEdit);

            this.Dismiss();
        }
    }
}
