// Stands in for the fragment side of the pager adapters (FragmentPagerAdapter, FragmentStatePagerAdapter):
// a page is a fragment added to the ViewPager's own id; the current page's fragment gets
// SetMenuVisibility(true) and the others false, as Android does.
using System;
using System.Collections.Generic;
using Android.Views;

namespace Android.App
{
    internal sealed class PagerFragments
    {
        readonly FragmentManagerCore fm;
        readonly bool keep;
        readonly List<Action> ops = new List<Action>();
        readonly Dictionary<int, FragmentCore> byPosition = new Dictionary<int, FragmentCore>();
        FragmentCore primary;

        // keep: FragmentPagerAdapter (pages are detached, not removed); otherwise FragmentStatePagerAdapter.
        public PagerFragments(FragmentManagerCore fm, bool keep)
        {
            this.fm = fm;
            this.keep = keep;
        }

        public Java.Lang.Object Instantiate(ViewGroup container, int position, long itemId, Func<int, FragmentCore> getItem)
        {
            string name = "android:switcher:" + container.Id + ":" + itemId;
            FragmentCore f = keep ? fm.FindByTag(name) : byPosition.TryGetValue(position, out var existing) ? existing : null;
            if (f != null)
            {
                if (f.Detached)
                    ops.Add(() => fm.Attach(f));
            }
            else
            {
                var created = getItem(position);
                f = created;
                byPosition[position] = created;
                ops.Add(() => fm.Add(created, container.Id, keep ? name : null));
            }
            if (f != primary)
            {
                f.SetMenuVisibility(false);
                f.SetUserVisibleHint(false);
            }
            return f;
        }

        public void Destroy(int position, Java.Lang.Object obj)
        {
            var f = (FragmentCore)obj;
            if (keep)
                ops.Add(() => fm.Detach(f));
            else
            {
                byPosition.Remove(position);
                // The removed page's state is not kept, unlike FragmentStatePagerAdapter, which
                // saves it with saveFragmentInstanceState and restores it when the page is created
                // again.
                ops.Add(() => fm.Remove(f));
            }
        }

        public void SetPrimary(Java.Lang.Object obj)
        {
            var f = obj as FragmentCore;
            if (f == primary)
                return;
            if (primary != null)
            {
                primary.SetMenuVisibility(false);
                primary.SetUserVisibleHint(false);
            }
            if (f != null)
            {
                f.SetMenuVisibility(true);
                f.SetUserVisibleHint(true);
            }
            primary = f;
        }

        public void Finish()
        {
            var run = ops.ToArray();
            ops.Clear();
            foreach (var op in run)
                AndroidHost.RunSafely(op);
        }

        public static bool IsViewFromObject(View view, Java.Lang.Object obj) => ((FragmentCore)obj).View == view;
    }
}
