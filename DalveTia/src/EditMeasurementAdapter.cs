/*
 * Lists hydration measurements, one row each, with a red remove icon per row. Row texts come from
 * the display items, while deletes read the measurement at the same index, so the two lists must
 * stay parallel. Tapping remove checks the network, then sends the measurement to the web service
 * on a pool thread. On success it deletes the measurement locally and asks the owning
 * EditMeasurementsActivity to drop the row, which rebuilds this adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using GalriVel;
using DalvaNix.SwipeListView;
using System.Threading;
using DalveTia.Helpers;

namespace DalveTia
{
    public class EditMeasurementAdapter : BaseAdapter<EditMeasurementTableItem>
    {
        /// <summary>
        /// Row texts shown in the list; index i here describes measurements[i].
        /// </summary>
        private List<EditMeasurementTableItem> items;
        /// <summary>
        /// Must be an EditMeasurementsActivity, since a successful delete casts it to one to remove
        /// the row.
        /// </summary>
        private Activity context;

        private List<DbMeasurement> measurements;

        public EditMeasurementAdapter(Activity context, List<EditMeasurementTableItem> items, List<DbMeasurement> measurements)
        {
            this.context = context;
            this.items = items;
            this.measurements = measurements;

        }

        #region implemented abstract members of BaseAdapter

        public override long GetItemId(int position)
        {
            return position;
        }

        public override EditMeasurementTableItem this[int position]
        {
            get { return items[position]; }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            EditMeasurementTableItem item = items[position];
            
            // A recycled row keeps its old text, tag and handler, so every field below is reset
            // for the new position.
            View view = convertView;
            if (view == null) // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.EditMeasurementRow, null);
            

            view.FindViewById<TextView>(Resource.Id.emHeadlineText).Text = item.Heading;
            view.FindViewById<ImageView>(Resource.Id.emRemoveMeasurement).SetColorFilter(new Color(255, 0, 0));
            // The position stored in the tag is how the click handler finds which measurement to
            // delete.
            view.FindViewById<ImageView>(Resource.Id.emRemoveMeasurement).Tag = position;
            // Removing before adding keeps a recycled icon at a single subscription, so one tap
            // sends one delete.
            view.FindViewById<ImageView>(Resource.Id.emRemoveMeasurement).Click -= OnRemoveMeasurementClick;
            view.FindViewById<ImageView>(Resource.Id.emRemoveMeasurement).Click += OnRemoveMeasurementClick;

            return view;
        }

        /// <summary>
        /// Delete a hydration from web service and local database
        /// </summary>
        private void OnRemoveMeasurementClick(object sender, EventArgs e)
        {

            // Without a network only an alert is shown and nothing is changed.
            if (!HelperMethods.IsNetworkConnectionOn(context, false))
            {
                context.RunOnUiThread(() =>
                {
                    var alert = new AlertDialog.Builder(context);
                    alert.SetTitle("No Internet connection");
                    alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    alert.SetMessage("Please check your connection and try again");
                    alert.SetPositiveButton("OK", (ss, ee) =>
                    {
                    });
                    alert.Show();
                });
                
                return;
            }

            // The shared flag is set before the request, so it stays set even if the delete then
            // fails.
            GlobalBundle.shouldBeRefreshed = true;

            int position = (int)(sender as ImageView).Tag;


            List<Measurement> listMeasurements = new List<Measurement>();
            Measurement measurement = new Measurement();

            // The request carries a copy of the stored measurement with its dates formatted for
            // the server; the list holds just this one entry.
            measurement.MeasurementStart = measurements[position].MeasurementStart.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER);
            measurement.MeasurementEnd = measurements[position].MeasurementEnd.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER);
            measurement.ValueMetric = measurements[position].Value;
            measurement.DeviceId = measurements[position].DeviceId;
            measurement.MeasurementTypeId = measurements[position].MeasurementTypeId;
            measurement.MeasurementSubtypeId = measurements[position].MeasurementSubtypeId;
            measurement.SynchronizationTime = measurements[position].SynchronizationTime.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER);
            measurement.GPSLatitude = measurements[position].GPSLatitude;
            measurement.GPSLongitute = measurements[position].GPSLongitute;
            measurement.Timezone = measurements[position].Timezone;

            listMeasurements.Add(measurement);

            // The loading HUD stays up until the pool work below dismisses it on the UI thread.
            AndroidHUD.AndHUD.Shared.Show(context, "Loading...", -1, AndroidHUD.MaskType.Clear);

            ThreadPool.QueueUserWorkItem((v) =>
            {
                try
                {

                    // Local deletion and row removal happen only when the service reports success.
                    // HandleRowRemoved posts to the activity's handler, so the lists are changed
                    // on the UI thread.
                    bool isDeleteHydrationSuccesfull = ServiceHandler.Instance.DeleteHydrations(GlobalBundle.session.SessionId, listMeasurements);
                    if (isDeleteHydrationSuccesfull)
                    {
                        //Remove measurement from database
                        DatabaseHelper.DeleteMeasurement(measurements[position].MeasurementId, (DBEnums.MeasurementType)measurements[position].MeasurementTypeId,
                            measurements[position].MeasurementEnd);
                        
                        (context as EditMeasurementsActivity).HandleRowRemoved(position);
                    }
                }
                catch (Exception)
                {

                }
                // Runs after success, failure or a caught exception alike, so the HUD is closed in
                // every case.
                context.RunOnUiThread(() => AndroidHUD.AndHUD.Shared.Dismiss());

            });
        }

        #endregion
    }
}
