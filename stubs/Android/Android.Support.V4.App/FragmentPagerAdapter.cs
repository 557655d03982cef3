// Stands in for Android.Support.V4.App.FragmentPagerAdapter and FragmentStatePagerAdapter: pages are
// support fragments (see Android.App/PagerFragments.cs).
using Android.Support.V4.View;
using Android.Views;

namespace Android.Support.V4.App
{
    public abstract class FragmentPagerAdapter : PagerAdapter
    {
        readonly Android.App.PagerFragments pages;

        protected FragmentPagerAdapter(FragmentManager fm) : this(fm, true) { }

        internal FragmentPagerAdapter(FragmentManager fm, bool keep) { pages = new Android.App.PagerFragments(fm, keep); }

        public abstract Fragment GetItem(int position);

        public virtual long GetItemId(int position) => position;

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position) =>
            pages.Instantiate(container, position, GetItemId(position), GetItem);

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => pages.Destroy(position, @object);

        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) => pages.SetPrimary(@object);

        public override void FinishUpdate(ViewGroup container) => pages.Finish();

        public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object) => Android.App.PagerFragments.IsViewFromObject(view, @object);
    }

    /// <summary>
    /// FragmentStatePagerAdapter derives from FragmentPagerAdapter in this stub, unlike the support
    /// library, where each derives from PagerAdapter directly.
    /// </summary>
    public abstract class FragmentStatePagerAdapter : FragmentPagerAdapter
    {
        protected FragmentStatePagerAdapter(FragmentManager fm) : base(fm, false) { }
    }
}
