// Stands in for Android.Support.V4.View.PagerAdapter: the pages a ViewPager asks for.
using System;
using Android.Views;

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;

        // Raised by NotifyDataSetChanged; the ViewPager updates its pages.
        internal event Action DataSetChanged;

        public abstract int Count { get; }

        /// <summary>
        /// This stub throws NotSupportedException directly, unlike the support library, which
        /// forwards to the deprecated View overload that throws UnsupportedOperationException.
        /// </summary>
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            throw new NotSupportedException("Required method InstantiateItem was not overridden");
        }

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            throw new NotSupportedException("Required method DestroyItem was not overridden");
        }

        public virtual void StartUpdate(ViewGroup container) { }

        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }

        public virtual void FinishUpdate(ViewGroup container) { }

        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);

        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;

        public virtual void NotifyDataSetChanged() => DataSetChanged?.Invoke();
    }
}
