/*
 * Shows a list of DbDevice items in the platform's two-line list item, and adds a reflection-based
 * Cast extension for Java objects.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using Java.Interop;
using Java.Lang;
using Object = Java.Lang.Object;


namespace DalveTia
{
    public class DevicesAdapter : GenericAdapterBase<DbDevice>
    {
        public DevicesAdapter(Activity context, IList<DbDevice> items) : base(context, Android.Resource.Layout.SimpleListItem2, items)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Reuses the recycled row when one is given. A null root means the inflated row takes
            // no layout parameters from the parent.
            View view = convertView ?? context.LayoutInflater.Inflate(resource, null);

            view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = "Device number: " + items[position].DeviceId;
            // Any DeviceTypeId other than Band is labelled Other.
            view.FindViewById<TextView>(Android.Resource.Id.Text2).Text = "Device type: " + (items[position].DeviceTypeId == (int)DBEnums.DeviceType.Band ? "Band" : "Other");

            view.FindViewById<TextView>(Android.Resource.Id.Text1).Gravity = GravityFlags.CenterHorizontal;
            view.FindViewById<TextView>(Android.Resource.Id.Text2).Gravity = GravityFlags.CenterHorizontal;
            return view;
        }
    }

    public static class ObjectTypeHelper
    {
        public static T Cast<T>(this Java.Lang.Object obj) where T : class
        {
            // Reads a property named Instance from the object's runtime type, and returns null if
            // there is no such property or its value is not a T.
            var propInfo = obj.GetType().GetProperty("Instance");
            return propInfo == null ? null : propInfo.GetValue(obj, null) as T;
        }
    }
}
