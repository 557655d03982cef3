/*
 * Shows a two-page swipeable overlay with Back, Next and Done buttons, and a title holding the
 * current month and year. The pager's adapter builds one fragment per page. When the pager makes a
 * page the current one, that fragment casts its host activity and changes the visibility of the
 * activity's public buttons. The first page shows Next and Back. The last page shows only Done.
 * Next moves the pager forward one page with a smooth scroll, and both Back and Done close the
 * activity.
 */
using System;
using Android.Widget;
using Android.Content.PM;
using Android.Views;
using Android.Support.V4.App;
using Android.Support.V4.View;

namespace DalveTia.Activities
{
    [Android.App.Activity(Label = "OverlayMainScreenActivity", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/NoActionBar")]
    public class OverlayMainScreenActivity : FragmentActivity
    {
        private ViewPager viewPager;
        /// <summary>
        /// These are public so the page fragments can toggle them. They stay null until OnCreate
        /// assigns them, and the fragments dereference them without a null check.
        /// </summary>
        public Button BackToDashBoardButton, NextButton, DoneButton;
        private TextView title;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            this.SetContentView(Resource.Layout.OverlayMainScreenActivity);

            viewPager = FindViewById<ViewPager>(Resource.Id.myviewpager);
            viewPager.Adapter = new AboutAdapterMain(this.SupportFragmentManager);

            BackToDashBoardButton = FindViewById<Button>(Resource.Id.backToDashBoardButton);
            NextButton = FindViewById<Button>(Resource.Id.nextButton);
            DoneButton = FindViewById<Button>(Resource.Id.doneButton);
            title = FindViewById<TextView>(Resource.Id.title);

            // The format gives the full month name followed by the four-digit year, using the
            // current culture's month names.
            title.Text = string.Format("{0:MMMM yyyy}", DateTime.Today);

            BackToDashBoardButton.Click += OnBackToDashBoardClick;
            NextButton.Click += OnNextClick;
            DoneButton.Click += OnDoneClick;
        }

        /// <summary>
        /// Done and Back both only finish the activity; neither passes a result back.
        /// </summary>
        void OnDoneClick(object sender, EventArgs e)
        {
            this.Finish();
        }

        void OnNextClick(object sender, EventArgs e)
        {
            int currentTab = viewPager.CurrentItem;
            // Nothing checks the upper bound. From the last page (index 1) the target is 2, which
            // ViewPager clamps to its last page, so the pager stays where it is. Next is hidden on
            // that page anyway.
            int nextTab = currentTab + 1;
            viewPager.SetCurrentItem(nextTab, true);
        }

        void OnBackToDashBoardClick(object sender, EventArgs e)
        {
            this.Finish();
        }

    }

    /// <summary>
    /// Supplies exactly two pages. Position 0 gives the first fragment, and any other position
    /// gives the second.
    /// </summary>
    public class AboutAdapterMain : FragmentPagerAdapter
    {
        public AboutAdapterMain(FragmentManager fm) : base(fm)
        {
        }


        public override int Count
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// FragmentPagerAdapter calls this only when it has no fragment for the position yet, so
        /// returning a new instance on each call is expected.
        /// </summary>
        public override Fragment GetItem(int position)
        {

            switch (position)
            {
                case 0: return new OverlayMainScreenFragment1();

                default: return new OverlayMainScreenFragment2();
            }

        }
    }

    public class OverlayMainScreenFragment1 : Android.Support.V4.App.Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {

            View rootView = inflater.Inflate(Resource.Layout.OverlayMainScreenFragment1, container, false);

            return rootView;
        }

        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);

            // The pager passes true for the page becoming current. The Activity check skips the
            // update while the fragment is detached. The cast assumes the host is
            // OverlayMainScreenActivity. On the first page Done becomes Invisible, which keeps its
            // layout space.
            if (menuVisible && Activity != null)
            {
                //Action your new page selection

                ((OverlayMainScreenActivity)this.Activity).NextButton.Visibility = ViewStates.Visible;
                ((OverlayMainScreenActivity)this.Activity).DoneButton.Visibility = ViewStates.Invisible;
                ((OverlayMainScreenActivity)this.Activity).BackToDashBoardButton.Visibility = ViewStates.Visible;
            }
        }
    }

    public class OverlayMainScreenFragment2 : Android.Support.V4.App.Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {

            View rootView = inflater.Inflate(Resource.Layout.OverlayMainScreenFragment2, container, false);

            return rootView;
        }

        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);

            // Swiping back to the first page restores Next and Back through the first fragment's
            // override. Here only Done is left visible.
            if (menuVisible && Activity != null)
            {
                //Action your new page selection

                ((OverlayMainScreenActivity)this.Activity).NextButton.Visibility = ViewStates.Invisible;
                ((OverlayMainScreenActivity)this.Activity).DoneButton.Visibility = ViewStates.Visible;
                ((OverlayMainScreenActivity)this.Activity).BackToDashBoardButton.Visibility = ViewStates.Invisible;
            }
        }
    }
}
