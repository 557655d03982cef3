/*
 * Holds the text of one row in the edit-measurement list, set through either the constructor or
 * the settable Heading property.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using GalriVel;
using DalvaNix.SwipeListView;
using DalveTia.Helpers;

namespace DalveTia
{
    public class EditMeasurementTableItem
    {
        public string Heading { get; set; }


        public EditMeasurementTableItem() { }

        public EditMeasurementTableItem(string heading)
        {
            Heading = heading;

        }
    }
}
