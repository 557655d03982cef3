/*
 * Drives a Bluetooth scan for a band in two modes, chosen by the callback's isSearchForOtherBands
 * flag. In replacement mode it looks for a new band and skips known device codes. In current mode
 * it reconnects to the band already stored for the user. SetListener must run first to bind the
 * activity, reset the shared static state and load the exclusion list. ScanningDevice or
 * ScanningForCurrentDevice starts a scan, handelPivotalTracker arms a 20-second watchdog, and
 * FoundDevice handles each result through a verification dialog or by saving the band.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DalveTia;
using GalriVel;
using System.Timers;
using Com.Obbetec.Android.Ble;
using System.Threading;
using Android.App;
using Android.Widget;
using Android.Media;
using Android.Hardware;
using Android.Content.PM;
using Android.OS;
using Pivotal.Core.Android;
using Android.Content;
using Xamarin;
using Newtonsoft.Json;
using AndroidHUD;
using ObbeTecShared;

namespace DalveTia
{
    /// <summary>
    /// All state is static, so each SetListener call replaces the previous activity and listener,
    /// and only one scan is tracked per process.
    /// </summary>
    public static class SyncBandHelper
    {
        /// <summary>
        /// Timer ticks without a connection that count as one timeout; with 1, every 20-second tick
        /// that finds no band is a timeout.
        /// </summary>
        private const int timeOut = 1;
        public static int pivotalTrackerTimeCount = 0;
        /// <summary>
        /// Set by FoundDevice once a band is taken for handling, so the next tick stops the
        /// watchdog; handelPivotalTracker clears it.
        /// </summary>
        public static bool isPivotalTrackerConnected = false;
        /// <summary>
        /// Timeouts already reported as warnings. Ticks at 20 s and 40 s raise it to 1 and 2, and
        /// the tick at 60 s gives up and resets it to 0.
        /// </summary>
        public static int retryCount = 0;
        public static System.Timers.Timer timerScanBand;
        public static PivotalTrackerIdentifier pivotalTrackerIdentifier;
        /// <summary>
        /// System ids that FoundDevice skips in replacement mode: the pedometer codes loaded by
        /// SetListener plus any band the user rejects with No.
        /// </summary>
        public static List<string> listOfWrongDevices = new List<string>();
        public static IOnScanBandListener callback;
        public static TrackerIdentifierCallbackMain identCallback;
        public static Activity mActivity;
        /// <summary>
        /// Values passed to ReplaceBandActivity; null after SetListener, set when a band is found,
        /// and empty strings after No or Cancel.
        /// </summary>
        public static string deviceCodeString = null;
        public static string bluetoothAddressString = null;
        public static void SetListener(Activity activity)
        {
            // The cast throws InvalidCastException unless the activity implements
            // IOnScanBandListener.
            callback = (IOnScanBandListener)activity;
            mActivity = activity;
            pivotalTrackerTimeCount = 0;
            isPivotalTrackerConnected = false;
            retryCount = 0;
            pivotalTrackerIdentifier = null;
            identCallback = null;
            // A fresh list replaces the old one, so ids rejected in an earlier session are
            // forgotten and only the stored pedometer devices start out excluded.
            listOfWrongDevices = new List<string>();
            List<DbDevice> deviceList = DatabaseHelper.GetPedometerDevices();
            foreach (DbDevice device in deviceList)
            {
                listOfWrongDevices.Add(device.DeviceCode);
            }
            deviceCodeString = null;
            bluetoothAddressString = null;
        }

        public static void handelPivotalTracker()
        {
            // Any earlier watchdog is disposed first so two timers never tick against the same
            // counters.
            if (timerScanBand != null)
            {
                timerScanBand.Dispose();
                timerScanBand = null;
            }
            pivotalTrackerTimeCount = 0;
            isPivotalTrackerConnected = false;
            timerScanBand = new System.Timers.Timer();
            // Milliseconds; AutoReset keeps its default of true, so Elapsed repeats every 20
            // seconds on a thread-pool thread until the timer is disposed.
            timerScanBand.Interval = 20000;
            timerScanBand.Elapsed += new ElapsedEventHandler(OnTimedEventReplaceBand);
            timerScanBand.Enabled = true;
            retryCount = 0;
        }
        /// <summary>
        /// Implemented by the activity given to SetListener. SetValuesForBand is called after a
        /// current-mode band is saved, and ScaningTimedOut is called on the UI thread when the
        /// watchdog gives up.
        /// </summary>
        public interface IOnScanBandListener
        {
            void SetValuesForBand(string alternativeAddress, String systemId);
            void ScaningTimedOut();
        }
        /// <summary>
        /// Watchdog tick. It runs off the UI thread, so toasts, HUD changes and the listener call
        /// are posted through RunOnUiThread.
        /// </summary>
        public static void OnTimedEventReplaceBand(Object sender, ElapsedEventArgs e)
        {
            pivotalTrackerTimeCount++;
            if (isPivotalTrackerConnected)
            {
                retryCount = 0;
                timerScanBand.Dispose();
                timerScanBand = null;
                pivotalTrackerTimeCount = 0;
            }
            else
            {
                if (pivotalTrackerTimeCount >= timeOut)
                {
                    System.Console.WriteLine("timed out ");
                    // With no identifier nothing is reported, and the counter keeps growing on
                    // every tick.
                    if (pivotalTrackerIdentifier != null)
                    {
                        System.Console.WriteLine(" close pivotalTrackerIdentifier");

                        // The first two timeouts only warn and leave the scan running; zeroing the
                        // counter puts the next timeout one full tick later.
                        if (retryCount < 2)
                        {
                            retryCount++;
                            pivotalTrackerTimeCount = 0;
                            mActivity.RunOnUiThread(() =>
                            {
                                Toast.MakeText(mActivity, "Band not found! Please make sure that Band is on by pressing the button.", ToastLength.Long).Show();
                                AndroidHUD.AndHUD.Shared.Show(mActivity, "Scanning for device", -1, MaskType.Clear);
                            });
                        }
                        else
                        {
                            retryCount = 0;
                            mActivity.RunOnUiThread(() =>
                            {
                                if (timerScanBand != null)
                                {
                                    timerScanBand.Dispose();
                                    timerScanBand = null;
                                }

                                Toast.MakeText(mActivity, "No band found. Please try again.", ToastLength.Long).Show();
                                if (callback != null)
                                {
                                    callback.ScaningTimedOut();
                                }

                                AndroidHUD.AndHUD.Shared.Dismiss();
                            });
                            // The scan is torn down on the timer thread, outside the posted block.
                            // If a call throws, the error is only logged and the identifier stays
                            // set.
                            try
                            {
                                pivotalTrackerIdentifier.StopScanning();
                                pivotalTrackerIdentifier.Disconnect();
                                pivotalTrackerIdentifier.Close();
                                pivotalTrackerIdentifier = null;
                            }
                            catch (System.Exception ex)
                            {
                                System.Console.WriteLine(ex.ToString());
                            }
                        }
                    }
                }
            }
            System.Console.WriteLine("OnTimedEvent " + pivotalTrackerTimeCount);
        }

        /// <summary>
        /// Starts or resumes a replacement-mode scan. A new callback and identifier are built when
        /// none exists or the current callback is in current mode; otherwise the existing
        /// identifier restarts scanning on the UI thread.
        /// </summary>
        public static void ScanningDevice()
        {
            try
            {
                if (pivotalTrackerIdentifier == null || !identCallback.isSearchForOtherBands)
                {
                    identCallback = new TrackerIdentifierCallbackMain(mActivity);
                    identCallback.isSearchForOtherBands = true;
                    pivotalTrackerIdentifier = new PivotalTrackerIdentifier(mActivity, identCallback, null);
                    if (pivotalTrackerIdentifier.Initialize())
                    {
                        // Auto-disconnect is turned off only on this replacement path;
                        // ScanningForCurrentDevice leaves the identifier's default.
                        pivotalTrackerIdentifier.SetAutoDisconnect(false);
                        AndHUD.Shared.Show(mActivity, "Scanning for device", -1, MaskType.Clear);
                        mActivity.RunOnUiThread(() => pivotalTrackerIdentifier.StartScanning());
                    }
                    else
                    {
                        mActivity.RunOnUiThread(() =>
                        {
                            Toast.MakeText(mActivity, "Unexpected error! Please try again.", ToastLength.Long).Show();
                        });
                    }
                }
                else
                {
                    mActivity.RunOnUiThread(() =>
                    {
                        if (pivotalTrackerIdentifier != null)
                            pivotalTrackerIdentifier.StartScanning();
                    });
                }
            }
            catch (System.Exception)
            {
                mActivity.RunOnUiThread(() =>
                {
                    Toast.MakeText(mActivity, "Unexpected error! Please make sure your bluetood is turning on and try again.", ToastLength.Long).Show();
                });
            }
        }

        /// <summary>
        /// Current-mode counterpart of ScanningDevice. It returns false only when Initialize fails
        /// or an exception is thrown; true means a scan was requested, not that a band was found.
        /// </summary>
        public static bool ScanningForCurrentDevice()
        {
            bool scanState = true;
            try
            {
                if (pivotalTrackerIdentifier == null || identCallback.isSearchForOtherBands)
                {
                    // The flag on this callback is not set here, so its default decides which
                    // branch FoundDevice later takes.
                    identCallback = new TrackerIdentifierCallbackMain(mActivity);
                    pivotalTrackerIdentifier = new PivotalTrackerIdentifier(mActivity, identCallback, null);
                    if (pivotalTrackerIdentifier.Initialize())
                    {
                        AndHUD.Shared.Show(mActivity, "Scanning for device", -1, MaskType.Clear);
                        mActivity.RunOnUiThread(() => pivotalTrackerIdentifier.StartScanning());
                    }
                    else
                    {
                        mActivity.RunOnUiThread(() =>
                        {
                            Toast.MakeText(mActivity, "Unexpected error! Please try again.", ToastLength.Long).Show();
                        });
                        scanState = false;
                    }
                }
                else
                {
                    mActivity.RunOnUiThread(() =>
                    {
                        if (pivotalTrackerIdentifier != null)
                            pivotalTrackerIdentifier.StartScanning();
                    });
                }
            }
            catch (System.Exception)
            {
                scanState = false;
            }

            return scanState;
        }

        /// <summary>
        /// Handles a scan result by the current callback's mode: replacement mode checks the
        /// exclusion list and asks the user to verify the band, and current mode saves the band for
        /// the user.
        /// </summary>
        public static void FoundDevice(String alternativeAddress, String systemId)
        {
            if (identCallback.isSearchForOtherBands)
            {
                if (!listOfWrongDevices.Contains(systemId))
                {
                    if (pivotalTrackerIdentifier != null)
                    {
                        try
                        {
                            // Scanning stops before the dialog so no more results arrive while the
                            // user decides; a failure is logged and handling continues.
                            pivotalTrackerIdentifier.StopScanning();

                        }
                        catch (System.Exception ex)
                        {
                            System.Console.WriteLine(ex.ToString());
                        }
                    }



                    // The result is dropped only when both values are missing. The identifier is
                    // still set, so ScanningDevice reuses it and scans again.
                    if (alternativeAddress == null && systemId == null)
                    {
                        mActivity.RunOnUiThread(() => { Toast.MakeText(mActivity, UserDefaultsHelper.COULD_NOT_CONNECT_TO_DEVICE, ToastLength.Long).Show(); });
                        ScanningDevice();
                        return;
                    }

                    // Disposes the watchdog without nulling the field; a later
                    // handelPivotalTracker disposes it again before creating a new timer.
                    isPivotalTrackerConnected = true;
                    if (timerScanBand != null)
                        timerScanBand.Dispose();
                    mActivity.RunOnUiThread(() =>
                    {
                        AndHUD.Shared.Dismiss();
                        deviceCodeString = systemId;
                        bluetoothAddressString = alternativeAddress;
                        Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(mActivity);
                        alert.SetTitle("Band Verification");
                        alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        alert.SetMessage("Please tap the button on your band and confirm Yes if you see the bluetooth icon on your Band. If not, please select No so that we will look for another Band or Cancel to go back to Settings screen?");
                        // Not cancelable, so the dialog closes only through its three buttons, and
                        // each of them releases the identifier.
                        alert.SetCancelable(false);
                        // The negative button is labelled Yes. It keeps the found values, clears
                        // the exclusion list and opens ReplaceBandActivity with them.
                        alert.SetNegativeButton("Yes", (ss, ee) =>
                        {
                            deviceCodeString = systemId;
                            bluetoothAddressString = alternativeAddress;
                            if (pivotalTrackerIdentifier != null)
                            {
                                pivotalTrackerIdentifier.Disconnect();
                                pivotalTrackerIdentifier.Close();
                                pivotalTrackerIdentifier = null;
                            }
                            listOfWrongDevices.Clear();
                            moveToReplaceBandActivity();

                        });
                        // Rejects this band: its id joins the exclusion list, handelPivotalTracker
                        // restarts the watchdog, and ScanningDevice builds a new identifier
                        // because the old one was just released.
                        alert.SetNeutralButton("NO", (ss, ee) =>
                        {
                            deviceCodeString = "";
                            bluetoothAddressString = "";
                            if (pivotalTrackerIdentifier != null)
                            {
                                pivotalTrackerIdentifier.Disconnect();
                                pivotalTrackerIdentifier.Close();
                                pivotalTrackerIdentifier = null;
                            }
                            listOfWrongDevices.Add(systemId);
                            handelPivotalTracker();
                            ScanningDevice();
                        });
                        // Cancel ends the search with no rescan or timer. Clearing the list also
                        // drops the pedometer codes, so SetListener must run again before the next
                        // search.
                        alert.SetPositiveButton("Cancel", (ss, ee) =>
                        {
                            deviceCodeString = "";
                            bluetoothAddressString = "";
                            if (pivotalTrackerIdentifier != null)
                            {
                                pivotalTrackerIdentifier.Disconnect();
                                pivotalTrackerIdentifier.Close();
                                pivotalTrackerIdentifier = null;
                            }
                            listOfWrongDevices.Clear();
                        });
                        alert.Show();
                    });
                }
                else
                {
                    // An excluded band: the connection is dropped and the scan restarts. The
                    // identifier is released, so ScanningDevice builds a new one and scans on it.
                    if (pivotalTrackerIdentifier != null)
                    {
                        try
                        {
                            pivotalTrackerIdentifier.StopScanning();
                            pivotalTrackerIdentifier.Disconnect();
                            pivotalTrackerIdentifier.Close();
                            pivotalTrackerIdentifier = null;
                            ScanningDevice();
                        }
                        catch (System.Exception ex)
                        {
                            System.Console.WriteLine(ex.ToString());
                        }
                    }
                }
            }
            else
            {
                // Current mode releases the identifier first, so any rescan below builds a new one
                // through ScanningForCurrentDevice.
                if (pivotalTrackerIdentifier != null)
                {
                    try
                    {
                        pivotalTrackerIdentifier.StopScanning();
                        pivotalTrackerIdentifier.Disconnect();
                        pivotalTrackerIdentifier.Close();
                        pivotalTrackerIdentifier = null;
                    }
                    catch (System.Exception ex)
                    {
                        System.Console.WriteLine(ex.ToString());
                    }
                }
                // Unlike replacement mode, one missing value is enough to reject the result.
                if (alternativeAddress == null || systemId == null)
                {
                    mActivity.RunOnUiThread(() => { Toast.MakeText(mActivity, UserDefaultsHelper.COULD_NOT_CONNECT_TO_DEVICE, ToastLength.Long).Show(); });
                    ScanningForCurrentDevice();
                    return;
                }
                // If the user already has devices, a band matching none of their codes is skipped
                // silently and scanning resumes; with a null or empty list, any band is accepted.
                if ((GlobalBundle.localUser.Devices != null && GlobalBundle.localUser.Devices.Count > 0 && GlobalBundle.localUser.Devices.FirstOrDefault(item => item.DeviceCode == systemId) == null))
                {
                    ScanningForCurrentDevice();
                    return;
                }

                isPivotalTrackerConnected = true;
                if (timerScanBand != null)
                    timerScanBand.Dispose();

                Device devices = null;
                List<Device> devicesLst = GlobalBundle.localUser.Devices;
                if (devicesLst != null && devicesLst.Count > 0)
                {
                    // The last Band-type entry is updated in place; if there is none, a new Device
                    // with id 0 is made below.
                    devices = devicesLst.LastOrDefault((i => { return i.DeviceTypeId == (int)DBEnums.DeviceType.Band; }));
                    if (devices != null)
                    {
                        devices.DeviceCode = systemId;
                        devices.bluetoothAddress = alternativeAddress;
                    }
                }
                if (devices == null)
                {
                    devices = new Device()
                    {
                        DeviceId = 0,
                        DeviceCode = systemId,
                        bluetoothAddress = alternativeAddress
                    };
                }
                List<Device> device = new List<Device>();
                device.Add(devices);
                // The user's device list is replaced by this single entry, so any other devices
                // are dropped from GlobalBundle.localUser.
                GlobalBundle.localUser.Devices = device;
                DatabaseHelper.InsertOrUpdateDevice(devices.ToDBContract(), alternativeAddress);
                // The listener is called only when the stored MAC reads back non-empty, and it
                // gets the values passed in, not the value read back.
                var AalternativeAddress = DatabaseHelper.GetDeviceMacAddress();
                if (AalternativeAddress != null && AalternativeAddress.Length > 0 && callback != null)
                {
                    callback.SetValuesForBand(alternativeAddress, systemId);

                }

            }
        }

        /// <summary>
        /// Sends the static deviceCodeString and bluetoothAddressString as extras, so they must be
        /// set before the call, as the Yes button does.
        /// </summary>
        public static void moveToReplaceBandActivity()
        {
            Android.Content.Intent findingToLoadingIntent = new Android.Content.Intent(mActivity, typeof(ReplaceBandActivity));
            findingToLoadingIntent.PutExtra("deviceCodeString", deviceCodeString);
            findingToLoadingIntent.PutExtra("bluetoothAddressString", bluetoothAddressString);
            mActivity.StartActivity(findingToLoadingIntent);
        }
    }
}
