// Stands in for Android.Support.V13.App.FragmentStatePagerAdapter: pages are Android.App fragments
// (see Android.App/PagerFragments.cs).
using Android.App;
using Android.Support.V4.View;
using Android.Views;

namespace Android.Support.V13.App
{
    public abstract class FragmentStatePagerAdapter : PagerAdapter
    {
        readonly PagerFragments pages;

        protected FragmentStatePagerAdapter(FragmentManager fm) { pages = new PagerFragments(fm, false); }

        public abstract Fragment GetItem(int position);

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position) =>
            pages.Instantiate(container, position, position, GetItem);

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => pages.Destroy(position, @object);

        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) => pages.SetPrimary(@object);

        public override void FinishUpdate(ViewGroup container) => pages.Finish();

        public override bool IsViewFromObject(View view, Java.Lang.Object @object) => PagerFragments.IsViewFromObject(view, @object);
    }
}
