namespace DalveTia
{
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Runtime;
    using Android.Views;
    using Android.Widget;

    // Needed for fragment Android Support V4 Fragment
    using Android.Support.V4.App;
    using FragmentManager = Android.Support.V4.App.FragmentManager;

    /// <summary>
    /// Seven introduction pages; the indexes in GetItem must match Count.
    /// </summary>
    public class AboutAdapter : FragmentPagerAdapter
    {
        public AboutAdapter(FragmentManager fm)
            : base(fm)
        {

        }

        public override int Count
        {
            // Change this together with the cases in GetItem.
            get { return 7 + 0; } // 7 is the number of items in the pager
        }

        // dictates what fragment show depending on the index position onthe tabs
        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            switch (position)
            {
                case 0: return new AboutFragment1();
                case 1: return new AboutFragment2();
                case 2: return new AboutFragment3();
                case 3: return new AboutFragment4();
                case 4: return new AboutFragment5();
                case 5: return new AboutFragment6();
                // Index 6 and any index beyond it show the last page.
                default: return new AboutFragment7();
            }
        }
    }
}
