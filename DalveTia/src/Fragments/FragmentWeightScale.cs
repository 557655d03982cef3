/*
 * Shows the weight card and runs a Bluetooth scale sync. A tap checks Bluetooth and the network,
 * marks the main activity as syncing, and starts a read from the user's scale. Status updates
 * arrive in ReadScaleDataCallback. It switches between six status panels and shows live readings
 * on the flower. On success it stores weight and fat, sends settings back to the scale and uploads
 * pending measurements. Outcome panels clear after 5 seconds through ResetUI, which also drops the
 * activity's isSyncing flag shared with the rest of the screen. OnAttach must run before
 * OnActivityCreated, because the latter uses the stored activity to find the dashboard fragment
 * that owns the weight label.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Bluetooth;
using Android.Content;
using System.Globalization;
using DalveTia.Helpers;
using System.Threading.Tasks;
using Pivotal.Core;
using System.Linq;
using GalriVel;

namespace DalveTia.Fragments
{
    public class FragmentWeightScale : Fragment, Handler.ICallback
    {
        /// <summary>
        /// Request code sent with the system intent that asks the user to turn Bluetooth on.
        /// </summary>
        private const int REQUEST_ENABLE_BT = 2;
        /// <summary>
        /// The day's progress drawn on the flower. WeightValue holds display-unit text with one
        /// decimal, which SetValues parses back into a float.
        /// </summary>
        public FlowerProgress Progress;
        /// <summary>
        /// The selected day. SetNewWeightValue uses it for goal and daily progress lookups, even
        /// though new readings are stamped with the current time.
        /// </summary>
        private DateTime dayOfWeek;
        /// <summary>
        /// Date picker fragment whose RenderFlower is called after every change to the shown
        /// weight.
        /// </summary>
        private DatePickerFragment fragment;

        private ImageButton buttonSynWeightScale;

        /// <summary>
        /// Six status panels. Callers run ResetStates before showing one, so one panel is shown at
        /// a time through these paths.
        /// </summary>
        private RelativeLayout messageStandOnScale, messageScanForScale,
        messageConnectingToScale, messageWeighingNow,
        messageWeightRecorded, messageWeightNotRecorded;

        private TextView scaleLabel;
        /// <summary>
        /// Created in OnAttach and used only to post the delayed ResetUI after an outcome panel
        /// appears.
        /// </summary>
        private Handler mHandler;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Keeps this instance and its fields, such as Progress and fragment, across
            // configuration changes.
            RetainInstance = true;
        }

        public static FragmentWeightScale NewInstance(DateTime day, FlowerProgress prog, DatePickerFragment frag)
        {
            // Fields are set directly on the new instance. ResetValues can later replace the same
            // three.
            FragmentWeightScale weightScaleFragment = new FragmentWeightScale { dayOfWeek = day, Progress = prog, fragment = frag };

            return weightScaleFragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment framework adds the returned view to the
            // container itself.
            var view = inflater.Inflate(DalveTia.Resource.Layout.card_weight_scale, container, false);


            return view;
        }

        private Activity mActivity;

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            buttonSynWeightScale = View.FindViewById<ImageButton>(Resource.Id.buttonSynWeightScale);

            buttonSynWeightScale.Click += OnSynScale;

            messageStandOnScale = View.FindViewById<RelativeLayout>(Resource.Id.message_standOnScale);
            messageScanForScale = View.FindViewById<RelativeLayout>(Resource.Id.message_scanningForScale);
            messageConnectingToScale = View.FindViewById<RelativeLayout>(Resource.Id.message_connectingToScale);
            messageWeighingNow = View.FindViewById<RelativeLayout>(Resource.Id.message_weighingNow);
            messageWeightRecorded = View.FindViewById<RelativeLayout>(Resource.Id.message_weightRecorded);
            messageWeightNotRecorded = View.FindViewById<RelativeLayout>(Resource.Id.message_weightNotRecorded);

            scaleLabel = View.FindViewById<TextView>(Resource.Id.scaleLabel);

            // Precondition: mActivity was stored by OnAttach, and a fragment tagged
            // DashboardFragment already exists with its rootView built.
            var DashboardFrame = ((DashboardFragment)mActivity.FragmentManager
                                .FindFragmentByTag("DashboardFragment"));

            var rootView = DashboardFrame.rootView.FindViewById<FrameLayout>(Resource.Id.frame_weight);

            // The weight number label lives in the dashboard's frame_weight, not in this
            // fragment's layout. SetValues, MessageWeightScaleNotRecord and SetNewWeightValue
            // write to it.
            wghtListNumber = rootView.FindViewById<TextView>(Resource.Id.wghtListNumber);
        }

        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);
            mActivity = activity;

            // Created during OnAttach, so it is bound to the UI thread's looper; this fragment is
            // its callback.
            mHandler = new Handler(this);
        }

        private TextView wghtListNumber;

        private void SetValues()
        {
            // With no progress given, today is used, and dayOfWeek is replaced as well.
            if (Progress == null)
            {
                dayOfWeek = DateTime.Now;
                Progress = HelperMethods.getProgress(dayOfWeek);
            }

            // Parses with the current culture the one-decimal text that other methods wrote with
            // string.Format, for example "72.4".
            weightValue = float.Parse(Progress.WeightValue);


            // Any unit other than "Imperial" shows kg. The suffix has a leading space, so 72.36 is
            // shown as "72.4 kg".
            measurementUnit = UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? " lbs" : " kg";
            wghtListNumber.Text = string.Format("{0:0.0}", weightValue) + measurementUnit;
        }

        public void ResetValues(DateTime day, FlowerProgress prog, DatePickerFragment frag)
        {
            // When the fragment is not attached, the method returns before storing anything, so
            // the new values are dropped.
            if (!IsAdded)
                return;
            this.dayOfWeek = day;
            this.Progress = prog;
            this.fragment = frag;

            SetValues();
        }

        public override void OnResume()
        {
            base.OnResume();

            // Stops any scan still running, keeping the connection, so that a sync started here
            // begins from a known state. A sync still running on the dashboard is left to finish.
            if (!(mActivity is MainScreenActivity) || !((MainScreenActivity)mActivity).isSyncing)
            {
                BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                ResetUI();
            }

            // Refreshes cached culture data so the parse and format in SetValues follow current
            // system settings.
            CultureInfo.CurrentCulture.ClearCachedData();

            SetValues();

            //Check if user bought scale
            if (!HasScale())
            {
                buttonSynWeightScale.Enabled = false;
                buttonSynWeightScale.Alpha = 0.5f;
                scaleLabel.Text = "No Scale";
            }
            else
            {
                buttonSynWeightScale.Enabled = true;
                buttonSynWeightScale.Alpha = 1;
                scaleLabel.Text = "Scale";
            }
        }

        private bool CheckBluetoothEnable()
        {
            var ba = BluetoothAdapter.DefaultAdapter;

            // The device has no Bluetooth adapter, so no sync can start.
            if (ba == null)
            {
                Toast.MakeText(Activity, "Bluetooth is not available", ToastLength.Long).Show();

                return false;
            }
            else if (!ba.IsEnabled)
            {
                // Asks the system to turn Bluetooth on. This still returns false, so the sync does
                // not continue and the user taps sync again.
                var enableBT = new Intent(BluetoothAdapter.ActionRequestEnable);

                StartActivityForResult(enableBT, REQUEST_ENABLE_BT);

                return false;
            }
            else if (ba.IsEnabled)
                return true;

            return false;
        }

        private float weightValue;

        private string measurementUnit;

        private void OnSynScale(object sender, EventArgs e)
        {
            try
            {
                // A running sync blocks a new one. The cast sits in a try, so an activity of
                // another type just skips this guard.
                if (mActivity != null)
                {
                    // check if sync then do not sync
                    if (((MainScreenActivity)mActivity).isSyncing)
                        return;
                }
            }
            catch (Exception exception)
            {
               exception=null;
            }

            // The order is Bluetooth, then network, then the flag. A failing check returns before
            // isSyncing is set.
            if (!CheckBluetoothEnable())
                return;

            if (!CheckInternetConnection())
                return;

            try
            {
                // Cleared again by the SUCCESS branch of ReadScaleDataCallback or by ResetUI.
                if (mActivity != null)
                {
                    ((MainScreenActivity)mActivity).isSyncing = true;
                }
            }
            catch (Exception exception)
            {
                exception=null;
            }

            try
            {
                ResetStates();

                // The scanning panel stays until a callback status replaces it.
                messageScanForScale.Visibility = ViewStates.Visible;

                // SyncScale is started on the thread pool, but it posts all its work back to the
                // UI thread.
                Task.Factory.StartNew(() => SyncScale());
            }
            catch (Exception exception)
            {
                // If starting fails, the not-recorded panel is shown; it also resets the UI after
                // 5 seconds.
                MessageWeightScaleNotRecord();

                Console.WriteLine(exception.ToString());
            }
        }

        private bool CheckInternetConnection()
        {
            if (HelperMethods.IsNetworkConnectionOn(Activity, false) == false)
            {
                // The dialog is built on the UI thread. Its OK button only dismisses it.
                mActivity.RunOnUiThread(() =>
                                        {
                AlertDialog.Builder alert = new AlertDialog.Builder(Activity);
                                        alert.SetTitle("No Internet connection");
                                        alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                        alert.SetMessage("Please check your connection and try again");
                                        alert.SetPositiveButton("OK",
                                        (ss, ee) =>
                                        {
                });

                                        alert.Show();
            });

                return false;
            }

            return true;
        }

        private void SyncScale()
        {
            mActivity.RunOnUiThread(() =>
                                    {
                // Uses the last scale in the login device list. Without one, nothing is sent to a
                // device.
                var device = GlobalBundle.loginReturn.User.Devices.LastOrDefault(c => c.DeviceTypeId == (int)DBEnums.DeviceType.Scale);

                if (device != null)
                {
                    var currentUser = GlobalBundle.localUser;

                    // Age stays 1 when the birth date is missing or will not parse. A birthday
                    // later this year is not counted yet.
                    var age = 1;

                    if (!string.IsNullOrEmpty(currentUser.DateOfBirth))
                    {
                        DateTime birthdayDate;
                        // A failed TryParse leaves DateTime.MinValue, whose year is 1, so the
                        // check below keeps age at 1.
                        DateTime.TryParse(currentUser.DateOfBirth, out birthdayDate);

                        if (birthdayDate.Year > 1)
                        {
                            age = HelperMethods.GetAge(birthdayDate);
                        }
                    }

                    // True for any unit other than "Imperial".
                    var isMetric = UserDefaultsHelper.GetMeasurementUnit() != "Imperial";

                    // Profile metric height, truncated to int. It is replaced below by the local
                    // database user's Height when that is positive.
                    var height = (int)currentUser.HeightMetric;

                    // The weight is sent in hundredths, for example 72.35 becomes 7235. Today's
                    // last reading is used, or the profile weight when that is 0 (0 when the
                    // profile has none).
                    var weight = (int)(DatabaseHelper.GetLastWeightForDate(DateTime.Now).Value * 100);

                    // Fallback example: a WeightMetric of 80.5 gives 8050; a null WeightMetric
                    // gives 0.
                    if (weight == 0)
                    {
                        weight = (int)((GlobalBundle.loginReturn.User.WeightMetric ?? 0) * 100);
                    }

                    var localUser = DatabaseHelper.GetCurrentUser();

                    if (localUser != null)
                    {
                        if (localUser.Height > 0)
                        {
                            height = (int)(localUser.Height);
                        }
                    }

                    // Builds the scale setup payload from user id, height, gender, age, two fixed
                    // values, weight in hundredths and the unit flag.
                    var dataToSend = CommonBusiness.GetDataToSetupScale(currentUser.UserId.Value, height, currentUser.Gender.Value, age, 60, 95, weight, isMetric);

                    // DeviceId must be set before the read so the manager targets this scale.
                    // Every status update then comes to ReadScaleDataCallback.
                    BluetoothHelper.GlobalBandBluetoothManager.DeviceId = device.DeviceCode;
                    BluetoothHelper.GlobalBandBluetoothManager.ReadValueFromDevice(ReadScaleDataCallback, BluetoothConstant.BluetoothProgress.READ_WEIGHT_VALUE, dataToSend);
                }
            });
        }

        /// <summary>
        /// weightValue is in hundredths. Unlike SyncScale, the loop takes the first scale in the
        /// list and stops at it.
        /// </summary>
        public void SetSettingforScale(int weightValue)
        {
            mActivity.RunOnUiThread(() =>
                                    {
                var listDevice = GlobalBundle.loginReturn.User.Devices;

                if (listDevice != null && listDevice.Count > 0)
                    foreach (var device in listDevice)
                        if (device != null && device.DeviceTypeId == (int)DBEnums.DeviceType.Scale)
                        {
                            var currentUser = GlobalBundle.localUser;

                            var age = 1;

                            if (!string.IsNullOrEmpty(currentUser.DateOfBirth))
                            {
                                DateTime birthdayDate;
                                DateTime.TryParse(currentUser.DateOfBirth,
                                out birthdayDate);

                                if (birthdayDate.Year > 1)
                                {
                                    age = HelperMethods.GetAge(birthdayDate);
                                }
                            }

                            var isMetric = UserDefaultsHelper.GetMeasurementUnit() != "Imperial";

                            var height = (int)currentUser.HeightMetric;

                            var weight = weightValue;

                            if (weight == 0)
                            {
                                // A zero weight falls back to the profile weight in hundredths.
                                weight = (int)((GlobalBundle.loginReturn.User.WeightMetric) * 100);
                            }

                            var localUser = DatabaseHelper.GetCurrentUser();

                            if (localUser != null)
                            {
                                if (localUser.Height > 0)
                                {
                                    height = (int)(localUser.Height);
                                }
                            }

                            // Same payload as in SyncScale but with a different fixed pair. The
                            // null callback means no response is handled here.
                            var dataToSend = CommonBusiness.GetDataToSetupScale(currentUser.UserId.Value, height, currentUser.Gender.Value, age, 90, 90, weight, isMetric);

                            BluetoothHelper.GlobalBandBluetoothManager.DeviceId = device.DeviceCode;
                            BluetoothHelper.GlobalBandBluetoothManager.SetSettingOnScale(dataToSend, null);

                            break;
                        }
            });
        }

        private void ReadScaleDataCallback(BluetoothResponse response)
        {
            // A missing response is treated like a failed reading.
            if (response == null)
            {
                MessageWeightScaleNotRecord();
                return;
            }

            switch (response.StatusCode)
            {
                case BluetoothConstant.BluetoothStatus.SUCCESS:

                    // Only the first measurement record is used.
                    var measurementRecord = response.MeasurementData != null ? response.MeasurementData.FirstOrDefault() : null;

                    if (measurementRecord != null)
                    {
                        
                        mActivity.RunOnUiThread(() =>
                                                {
                            // Posted 100 ms later on a Handler created on the UI thread, then
                            // flashes the dashboard's weight circle if both views are found.
                            new Handler().PostDelayed(() =>
                                                      {
                                var dashboardFragment = ((DashboardFragment)mActivity.FragmentManager
                                                         .FindFragmentByTag("DashboardFragment"));

                                if (dashboardFragment != null)
                                {
                                    var progressBar = dashboardFragment.rootView
                                    .FindViewById<ProgressCircleSmall>(Resource.Id.circle_weight);

                                    if (progressBar != null)
                                    {
                                        progressBar.SetProgressFlash();
                                    }
                                }
                            }, 100);
                        });

                        MessageWeightScaleRecorded();

                        // Sends the measured weight back in hundredths, for example 72.5 becomes
                        // 7250.
                        SetSettingforScale((int)(measurementRecord.ScaleValue * 100));

                        // Storage and upload run off the UI thread. SetNewWeightValue posts its
                        // own UI updates.
                        Task.Factory.StartNew(() =>
                                              {
                            // Fat is kept in GlobalBundle and stored with the current time as both
                            // start and end.
                            GlobalBundle.FatValue = measurementRecord.fat;

                            Console.WriteLine("Scale value:" +
                                              measurementRecord.ScaleValue);

                            MeasurementsHelper.InsertFat(measurementRecord.fat,
                                                         DateTime.Now,
                                                         DateTime.Now);

                            SetNewWeightValue(measurementRecord.ScaleValue);

                            try
                            {
                                // Uploads every pending measurement, not only this one. Errors are
                                // only logged.
                                var measurementsToRegister =
                                MeasurementsHelper.GetAllMeasurementToSync();

                                if (ServiceHandler.Instance.RegisterMultipleMeasurements(GlobalBundle.session.SessionId,
                                                                                         measurementsToRegister))
                                {
                                    var scaleDevice =
                                    GlobalBundle.loginReturn.User.Devices.LastOrDefault(d => d.DeviceTypeId == (int)DBEnums.DeviceType.Scale);

                                    // The sync date is written only when the upload returns true
                                    // and no scale device is listed.
                                    if (scaleDevice == null)
                                    {
                                        UserDefaultsHelper.SetServiceSyncDate(DateTime.Now.ToString(UserDefaultsHelper.DATA_FORMAT_IN_DASHBOADD));
                                    }
                                }

                            }
                            catch (Exception exception)
                            {
                                Console.WriteLine(exception.ToString());
                            }

                        });
                    }
                    else
                    {
                        MessageWeightScaleNotRecord();
                    }

                    // The flag is cleared on SUCCESS whether or not a record arrived.
                    try
                    {
                        if (mActivity != null)
                        {
                            ((MainScreenActivity)mActivity).isSyncing = false;
                        }
                    }
                    catch (Exception exception)
                    {
                        exception=null;
                    }

                    break;
                case BluetoothConstant.BluetoothStatus.FAILED:
                    {
                        // On FAILED the flag stays set until ResetUI runs, 5 seconds after the
                        // panel is shown.
                        MessageWeightScaleNotRecord();
                    }
                    break;
                case BluetoothConstant.BluetoothStatus.STATE_CHANGE:
                    // Messages are matched by exact text. Any other state text is ignored.
                    switch (response.StringMessage)
                    {
                        case "Scale found":

                            mActivity.RunOnUiThread(() =>
                                                    {
                                ResetStates();

                                messageConnectingToScale.Visibility = ViewStates.Visible;

                            });

                            break;

                        case "Connected device":

                            mActivity.RunOnUiThread(() =>
                                                    {
                                ResetStates();

                                messageStandOnScale.Visibility = ViewStates.Visible;

                            });

                            break;
                    }

                    break;

                case BluetoothConstant.BluetoothStatus.VALUE_CHANGE:
                    {
                        var newValue = response.Value;

                        // A live reading during weighing. Zero or negative values are ignored.
                        if (newValue > 0)
                        {
                            // Only an exact "Metric" skips the conversion, so any other unit
                            // setting shows the imperial number.
                            var displayValue = UserDefaultsHelper.GetMeasurementUnit() == "Metric" ? newValue : MeasurementsHelper.GetImperialWeightNumber(newValue);

                            mActivity.RunOnUiThread(() =>
                                                    {
                                ResetStates();

                                messageWeighingNow.Visibility = ViewStates.Visible;

                                // The live value only updates the flower and is not stored.
                                // MessageWeightScaleNotRecord or SetNewWeightValue later overwrite
                                // it.
                                Progress.WeightValue = string.Format("{0:0.0}", displayValue);

                                fragment.RenderFlower(DateTime.Now, Progress);
                            });
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returning false lets the Handler's default handling run. Actions posted with PostDelayed
        /// do not pass through this method.
        /// </summary>
        public bool HandleMessage(Message msg)
        {
            return false;
        }

        private void ResetUI()
        {
            try
            {
                // Clears the activity's shared sync flag before hiding the panels. The cast is in
                // a try, so other activity types only get the panels hidden.
                if (mActivity != null)
                {
                    ((MainScreenActivity)mActivity).isSyncing = false;
                }
            }
            catch (Exception exception)
            {
                exception=null;
            }

            ResetStates();
        }

        private void ResetStates()
        {
            // Invisible, unlike Gone, keeps each panel's space in the layout.
            messageStandOnScale.Visibility = ViewStates.Invisible;
            messageScanForScale.Visibility = ViewStates.Invisible;
            messageConnectingToScale.Visibility = ViewStates.Invisible;
            messageWeighingNow.Visibility = ViewStates.Invisible;
            messageWeightNotRecorded.Visibility = ViewStates.Invisible;
            messageWeightRecorded.Visibility = ViewStates.Invisible;
        }

        private void MessageWeightScaleNotRecord()
        {
            mActivity.RunOnUiThread(() =>
                                    {
                ResetStates();

                messageWeightNotRecorded.Visibility = ViewStates.Visible;

                // ResetUI runs 5000 ms later; it clears the sync flag and hides this panel.
                mHandler.PostDelayed(ResetUI, 5000);

                // Goes back to the last stored weight for the selected date. A date with no weight
                // gives the profile weight or 0, never null.
                var value = (float)DatabaseHelper.GetLastWeightForDate(MeasurementsHelper.selectingDate).Value;

                var displayValue = UserDefaultsHelper.GetMeasurementUnit() == "Metric" ? value : MeasurementsHelper.GetImperialWeightNumber(value);

                Progress.WeightValue = string.Format("{0:0.0}", displayValue);

                // measurementUnit comes from the last SetValues run.
                wghtListNumber.Text = string.Format("{0:0.0}", displayValue) + measurementUnit;

                fragment.RenderFlower(DateTime.Now, Progress);
            });
        }

        private void MessageWeightScaleRecorded()
        {
            mActivity.RunOnUiThread(() =>
                                    {
                ResetStates();

                messageWeightRecorded.Visibility = ViewStates.Visible;

                // As with the failure panel, ResetUI clears the flag and panel after 5 seconds.
                mHandler.PostDelayed(ResetUI, 5000);
            });
        }

        /// <summary>
        /// Holds the new weight in the display unit: it is converted to imperial unless the setting
        /// is exactly "Metric".
        /// </summary>
        private double newValueInMetric;

        public void SetNewWeightValue(float newWeightValue)
        {
            newValueInMetric = (UserDefaultsHelper.GetMeasurementUnit() == "Metric" ? newWeightValue : MeasurementsHelper.GetImperialWeightNumber(newWeightValue));

            DateTime start = DateTime.Now;
            // The stored measurement spans one second, from now to now plus one second.
            DateTime end = DateTime.Now.AddSeconds(1);

            var device = GlobalBundle.localUser.Devices.LastOrDefault(d => d.DeviceTypeId == (int)DBEnums.DeviceType.Scale);

            // Goals are read for the selected day, not for today.
            goals = DatabaseHelper.GetGoalValuesForDate(dayOfWeek);

            // Updates only when this call's start and end equal the previous call's exactly.
            // Otherwise a new weight is inserted. The first call compares against
            // DateTime.MinValue and so inserts.
            if ((start - startTemp).TotalSeconds == 0 && (end - endTemp).TotalSeconds == 0)
            {
                MeasurementsHelper.UpdateWeightWithSubtype((decimal)newWeightValue, start, end, 0, device != null ? device.DeviceCode : null, DBEnums.MeasureSubtype.Scale);

                // Daily progress is recomputed after the write, so WeightPercent includes the new
                // weight.
                dailyProgress = DatabaseHelper.GetDailyProgress(dayOfWeek, goals, null);

                mActivity.RunOnUiThread(() =>
                                        {
                    Progress.WeightPercent = dailyProgress.WeightPercent;
                    
                    wghtListNumber.Text = string.Format("{0:0.0}", newValueInMetric) + measurementUnit;

                    // The local user keeps the raw value as metric and its imperial conversion,
                    // and both are then saved to the database.
                    GlobalBundle.localUser.WeightMetric = (decimal)newWeightValue;
                    GlobalBundle.localUser.WeightImperial = (decimal)MeasurementsHelper.GetImperialWeightNumber((float)newWeightValue);
                    Progress.WeightValue = string.Format("{0:0.0}", newValueInMetric);
                    
                    fragment.RenderFlower(DateTime.Now, Progress);

                    var dbUser = Converter.ToDBContract(GlobalBundle.localUser);

                    try
                    {
                        DatabaseHelper.InsertOrUpdateUser(dbUser);
                    }
                    catch (Exception exception)
                    {
                        Console.WriteLine(exception.ToString());
                    }

                });
            }
            else
            {
                // Insert path. The UI steps that follow are the same as in the update path.
                MeasurementsHelper.InsertWeightWithSubtype((decimal)newWeightValue, start, end, 0, device != null ? device.DeviceCode : null, DBEnums.MeasureSubtype.Scale);

                dailyProgress = DatabaseHelper.GetDailyProgress(dayOfWeek, goals, null);

                mActivity.RunOnUiThread(() =>
                                        {
                    Progress.WeightPercent = dailyProgress.WeightPercent;
                    
                    wghtListNumber.Text = string.Format("{0:0.0}", newValueInMetric) + measurementUnit;

                    GlobalBundle.localUser.WeightMetric = (decimal)newWeightValue;
                    GlobalBundle.localUser.WeightImperial = (decimal)MeasurementsHelper.GetImperialWeightNumber((float)newWeightValue);
                    Progress.WeightValue = string.Format("{0:0.0}", newValueInMetric);
                    
                    fragment.RenderFlower(DateTime.Now, Progress);

                    var dbUser = Converter.ToDBContract(GlobalBundle.localUser);

                    try
                    {
                        DatabaseHelper.InsertOrUpdateUser(dbUser);
                    }
                    catch (Exception exception)
                    {
                        Console.WriteLine(exception.ToString());
                    }
                });
            }
            // Stored for the comparison on the next call.
            startTemp = start;
            endTemp = end;
        }

        /// <summary>
        /// Both start at DateTime.MinValue until the first SetNewWeightValue.
        /// </summary>
        private DateTime startTemp;
        private DateTime endTemp;
        private  DbGoalValues goals;
        private DbDailyProgress dailyProgress;
        /// <summary>
        /// True when any device in the login device list has the scale type.
        /// </summary>
        private bool HasScale()
        {
            var listDevice = GlobalBundle.loginReturn.User.Devices;

            return listDevice.Any(device => device.DeviceTypeId == (int)DBEnums.DeviceType.Scale);
        }
    }
}
