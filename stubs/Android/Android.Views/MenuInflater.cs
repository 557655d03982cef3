// Stands in for Android.Views.MenuInflater: fills an IMenu from the app's menu XML.
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Util;

namespace Android.Views
{
    public class MenuInflater : Java.Lang.Object
    {
        readonly Context context;

        public MenuInflater(Context context)
        {
            this.context = context;
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            Fill(AndroidHost.LoadXml(AndroidHost.ResourceName(menuRes)).Root, menu, 0);
        }

        /// <summary>
        /// Reads only group and item elements; nested submenus and attributes such as checkable or
        /// showAsAction are dropped, though Android's inflater applies them.
        /// </summary>
        void Fill(XElement parent, IMenu menu, int groupId)
        {
            foreach (var el in parent.Elements())
            {
                var a = new AttributeSet(el);
                int id = AttributeSet.ResourceRef(a.GetAttributeValue(AttributeSet.AndroidNs, "id")) ?? 0;
                if (el.Name.LocalName == "group")
                {
                    Fill(el, menu, id);
                }
                else if (el.Name.LocalName == "item")
                {
                    var item = menu.Add(groupId, id, a.GetAttributeIntValue(AttributeSet.AndroidNs, "orderInCategory", 0),
                        AttributeSet.ResolveString(context, a.GetAttributeValue(AttributeSet.AndroidNs, "title")) ?? "");
                    item.SetVisible(a.GetAttributeBooleanValue(AttributeSet.AndroidNs, "visible", true));
                    item.SetEnabled(a.GetAttributeBooleanValue(AttributeSet.AndroidNs, "enabled", true));
                    item.SetIcon(a.GetAttributeResourceValue(AttributeSet.AndroidNs, "icon", 0));
                }
            }
        }
    }
}
