/*
 * Shows a four-page swipeable overlay with a close image and a Next button. The adapter maps
 * positions 0–3 to four fragments. Whenever a fragment becomes the pager's current page, it casts
 * its host activity and sets the public NextButton's visibility. The first three pages show Next,
 * and the fourth hides it. Next advances the pager one page with a smooth scroll, and the close
 * image finishes the activity.
 */
using Android.Widget;
using Android.Content.PM;
using Android.Views;
using Android.Support.V4.App;
using Android.Support.V4.View;

namespace DalveTia.Activities
{
    [Android.App.Activity(Label = "OverlayWeightDetailActivity", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/NoActionBar")]
    public class OverlayWeightDetailActivity : FragmentActivity
    {
        private ViewPager viewPager;
        /// <summary>
        /// These are public so the page fragments can reach them through the host activity. They
        /// are null until OnCreate finds them.
        /// </summary>
        public ImageView CloseButton;
        public Button NextButton;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            this.SetContentView(Resource.Layout.OverlayWeightDetailActivity);


            viewPager = FindViewById<ViewPager>(Resource.Id.myviewpager);
            viewPager.Adapter = new AboutAdapter(this.SupportFragmentManager);
            // The close control is an ImageView found by the cancelButton id. An ImageView's Click
            // event fires without extra setup because adding a click handler makes the view
            // clickable.
            CloseButton = FindViewById<ImageView>(Resource.Id.cancelButton);
            NextButton = FindViewById<Button>(Resource.Id.nextButton);


            CloseButton.Click += OnCancelButtonClick;
            NextButton.Click += OnNextButtonClick;
        }

        void OnNextButtonClick(object sender, System.EventArgs e)
        {
            int currentTab = viewPager.CurrentItem;
            // From the last page (index 3) the target is 4, which ViewPager clamps to index 3, so
            // nothing moves. The fourth page also hides Next.
            int nextTab = currentTab + 1;
            viewPager.SetCurrentItem(nextTab, true);
        }

        void OnCancelButtonClick(object sender, System.EventArgs e)
        {
            this.Finish();
        }


    }

    /// <summary>
    /// Supplies exactly four pages. Positions 0, 1 and 2 map to the first three fragments, and
    /// position 3 or any other value falls to the fourth.
    /// </summary>
    public class AboutAdapter : FragmentPagerAdapter
    {
        public AboutAdapter(FragmentManager fm) : base(fm)
        {
        }


        public override int Count
        {
            get
            {
                return 4;
            }
        }

        public override Fragment GetItem(int position)
        {

            switch (position)
            {
                case 0: return new OverlayWeightDetailFragment1();

                case 1: return new OverlayWeightDetailFragment2();

                case 2: return new OverlayWeightDetailFragment3();

                default: return new OverlayWeightDetailFragment4();
            }

        }
    }

    public class OverlayWeightDetailFragment1 : Android.Support.V4.App.Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {

            View rootView = inflater.Inflate(Resource.Layout.OverlayWeightDetailFragment1, container, false);

            return rootView;
        }

        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);

            // The pager passes true only for the page becoming current. The null check skips
            // detached fragments, and the cast requires OverlayWeightDetailActivity as the host.
            // Setting Visible matters when the user swipes back from the fourth page, which had
            // hidden the button.
            if (menuVisible && Activity != null)
            {
                //Action your new page selection
                ((OverlayWeightDetailActivity)this.Activity).NextButton.Visibility = ViewStates.Visible;

            }
        }


    }

    public class OverlayWeightDetailFragment2 : Android.Support.V4.App.Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {

            View rootView = inflater.Inflate(Resource.Layout.OverlayWeightDetailFragment2, container, false);

            return rootView;
        }

        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);

            // Same rule as the first page: Next is visible, so a swipe back from the last page
            // brings it back.
            if (menuVisible && Activity != null)
            {
                //Action your new page selection
                ((OverlayWeightDetailActivity)this.Activity).NextButton.Visibility = ViewStates.Visible;
            }
        }


    }

    public class OverlayWeightDetailFragment3 : Android.Support.V4.App.Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {

            View rootView = inflater.Inflate(Resource.Layout.OverlayWeightDetailFragment3, container, false);

            return rootView;
        }

        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);

            // The third page also shows Next, so the user can step on to the final page.
            if (menuVisible && Activity != null)
            {
                //Action your new page selection
                ((OverlayWeightDetailActivity)this.Activity).NextButton.Visibility = ViewStates.Visible;
            }
        }


    }

    public class OverlayWeightDetailFragment4 : Android.Support.V4.App.Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {

            View rootView = inflater.Inflate(Resource.Layout.OverlayWeightDetailFragment4, container, false);

            return rootView;
        }

        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);

            // On the final page Next becomes Invisible rather than Gone, so the layout keeps its
            // space. The close image stays the only way out.
            if (menuVisible && Activity != null)
            {
                //Action your new page selection
                ((OverlayWeightDetailActivity)this.Activity).NextButton.Visibility = ViewStates.Invisible;
            }
        }


    }
}
