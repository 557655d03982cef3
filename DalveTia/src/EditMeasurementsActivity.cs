using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DalveTia.Helpers;
using DalveTia.Activities;

namespace DalveTia
{
    /// <summary>
    /// Lists one day's hydration entries; each row can be deleted on the server and in the local
    /// database, then removed from the list on the UI thread.
    /// </summary>
    [Activity(Label = "EditMeasurementsActivity")]
    public class EditMeasurementsActivity : BaseActivity, Android.OS.Handler.ICallback
    {
        #region Views

        private ListView editMeasurementsListView;

        #endregion

        #region Vars


        /// <summary>
        /// It contains the list of items to build a table on MeasurementsActivity or EditMeasurementsActivity
        /// </summary>
        private List<EditMeasurementTableItem> editMeasurementTableItemList;

        
        /// <summary>
        /// Measurement = Hydration
        /// </summary>
        private List<DbMeasurement> measurements;
        private DateTime date;

        /// <summary>
        /// The message code HandleMessage reacts to; any other code is ignored.
        /// </summary>
        private const int MSG_ON_ROW_REMOVED = 1000;
        private Android.OS.Handler handler;
        #endregion

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Create your application here
            handler = new Handler(this);
            // The layout must be set before FindViewById is called below, or the lookups return
            // null.
            SetContentView(Resource.Layout.EditMeasurementsActivity);

            ActionBar.SetCustomView(Resource.Layout.actionbar_layout);
            ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
            

            ActionBar.SetDisplayHomeAsUpEnabled(true);

            FindViewById<TextView>(Resource.Id.emTitle).Text = "Edit Hydration";

            editMeasurementsListView = FindViewById<ListView>(Resource.Id.emListView);
            // When the extra is missing or empty, date keeps its default DateTime value, and that
            // value is what the database query uses.
            String clickedDate = Intent.GetStringExtra("clickedDate");

            if (clickedDate != null && clickedDate != String.Empty)
                date = Convert.ToDateTime(clickedDate);

            // Runs once per activity creation, so the list reflects the database only as of this
            // point.
            SetListViewAdapter();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The HUD may still be showing if the activity closes while a delete is running.
            AndroidHUD.AndHUD.Shared.Dismiss();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.MeasurementListMenu, menu);
            return true;
        }

        /// <summary>
        /// Every menu item, including the home/up arrow, just closes the screen.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Finish();
            return true;
        }

        /// <summary>
        ///  It initializes editMeasurementTableItemList with all hydrations available
        /// </summary>
        private void SetListViewAdapter()
        {
            editMeasurementTableItemList = new List<EditMeasurementTableItem>();
            
            // Any unit string other than "Imperial" is shown in millilitres.
            String measureUnit = UserDefaultsHelper.GetMeasurementUnit();

            measurements = DatabaseHelper.GetDailyHydration(date);

            foreach (var measurement in measurements)
            {
                editMeasurementTableItemList.Add(new EditMeasurementTableItem
                {
                    Heading =
                        (measureUnit == "Imperial"
                            ? Math.Round(MeasurementsHelper.GetImperialHydrationNumber((float) measurement.Value)) +
                              " oz"
                            : Math.Round(measurement.Value) + " ml")
                });
            }
            
            // The adapter keeps these same list instances, so row positions stay aligned with the
            // measurements by index.
            editMeasurementsListView.Adapter = new EditMeasurementAdapter(this, editMeasurementTableItemList, measurements);
        }

        /// <summary>
        /// It removes a row in the table
        /// <param name="position">position of the row</param>
        /// </summary>
        private void RemoveRow(int position)
        {
            // Both lists must be shortened at the same index so that row N keeps matching
            // measurement N. The adapter is then rebuilt so every row gets its tag re-set to its
            // new position.
            editMeasurementTableItemList.RemoveAt(position);
            measurements.RemoveAt(position);
            editMeasurementsListView.Adapter = new EditMeasurementAdapter(this, editMeasurementTableItemList, measurements);

        }

        /// <summary>
        /// It is called from a background thread
        /// </summary>
        /// <param name="position">Position of the rows that has been deleted from web service</param>
        internal void HandleRowRemoved(int position)
        {
            // The int is wrapped because Message.Obj needs a Java object.
            ObjectWrapper<int> value = new ObjectWrapper<int>(position);
            // Posting through the handler moves the list change onto the UI thread that owns the
            // ListView.
            handler.ObtainMessage(MSG_ON_ROW_REMOVED, value).SendToTarget();
        }

        /// <summary>
        /// It is called from UI thread to remove a row of the table when a deletion has been made
        /// </summary>
        /// <param name="msg">position of the row removed</param>
        public bool HandleMessage(Message msg)
        {
            int msgWhat = msg.What;
            if (msgWhat == MSG_ON_ROW_REMOVED)
            {
                try
                {
                    // An out-of-range position throws inside RemoveRow, and that exception is
                    // dropped here.
                    ObjectWrapper<int> value = (ObjectWrapper<int>)msg.Obj;
                    RemoveRow(value.Value);
                }
                catch (Exception)
                {

                }
            }

            // Returning false lets the Handler's own HandleMessage run as well.
            return false;
        }
    }
}
