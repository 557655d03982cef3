// Stands in for Android.Views.Animations.AnimationUtils: loads an animation from the app's anim XML.
using System;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Util;

namespace Android.Views.Animations
{
    public static class AnimationUtils
    {
        // A <set> lasts as long as its longest child (offset included); the kind of animation
        // (alpha, scale, rotate, translate) is not drawn, so only its timing is kept.
        public static Animation LoadAnimation(Context context, int id)
        {
            XElement root = AndroidHost.LoadXml(AndroidHost.ResourceName(id)).Root;
            var anim = new Animation();
            foreach (var el in root.DescendantsAndSelf())
            {
                var a = new AttributeSet(el);
                long offset = a.GetAttributeIntValue(AttributeSet.AndroidNs, "startOffset", 0);
                long duration = a.GetAttributeIntValue(AttributeSet.AndroidNs, "duration", 0);
                string repeat = a.GetAttributeValue(AttributeSet.AndroidNs, "repeatCount");
                anim.Duration = Math.Max(anim.Duration, offset + duration);
                if (repeat != null)
                {
                    int r = repeat == "infinite" ? Animation.Infinite : int.Parse(repeat);
                    anim.RepeatCount = r < 0 || anim.RepeatCount < 0 ? Animation.Infinite : Math.Max(anim.RepeatCount, r);
                }
            }
            anim.FillAfter = root.Attribute(XName.Get("fillAfter", AttributeSet.AndroidNs))?.Value == "true";
            return anim;
        }
    }
}
