/*
 * Seven pages for the about pager, each inflating its own layout and updating the host activity's
 * controls when it becomes the visible page. The support FragmentPagerAdapter calls
 * SetMenuVisibility(true) on the page it makes primary and false on the others. On true, each page
 * sets the indicator image and shows or hides four navigation buttons that are public fields of
 * AboutObbeTecActivity. Those fields must already be assigned by the activity's
 * InitializeComponentsAndEvents. The first page shows exit instead of back, the last shows
 * continue instead of next, and pages four to seven reuse the third indicator image.
 */
namespace DalveTia
{
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Runtime;
    using Android.Views;
    using Android.Widget;
    using Android.Media;
    using Android.Views.InputMethods;

    // Needed for fragment Android Support V4 Fragment
    using Android.Support.V4.App;
    using Android.Support.V4.View;

    /// <summary>
    /// Page at pager position 0, the first page AboutAdapter returns.
    /// </summary>
    public class AboutFragment1 : Android.Support.V4.App.Fragment
    {

        // link fragment with layout
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the pager's fragment manager adds the returned view to
            // the container itself; attaching here as well would add it twice.
            var view = inflater.Inflate(Resource.Layout.AboutFragment1_1, container, false);
            return view;
        }

        public override void SetMenuVisibility(bool menuVisible)
        {
            // The base call keeps the framework's own menu-visibility state; the page logic below
            // runs only for the true case.
            base.SetMenuVisibility(menuVisible);

            // Only this page and page 3 check for a missing activity; the others assume the host
            // is an attached AboutObbeTecActivity.
            if (menuVisible && this.Activity != null)
            {
                (this.Activity as AboutObbeTecActivity).aboutIndicator.SetImageResource(Resource.Drawable.ActiveAbout);
                (this.Activity as AboutObbeTecActivity).backPageButton.Visibility = ViewStates.Invisible;
                (this.Activity as AboutObbeTecActivity).backExitButton.Visibility = ViewStates.Visible;
                (this.Activity as AboutObbeTecActivity).nextPageButton.Visibility = ViewStates.Visible;
                (this.Activity as AboutObbeTecActivity).continueButton.Visibility = ViewStates.Invisible;
            }

        }

    }

    /// <summary>
    /// Page at pager position 1. When shown, it swaps exit for back because a previous page now
    /// exists.
    /// </summary>
    public class AboutFragment2 : Android.Support.V4.App.Fragment
    {

        // link fragment with layout
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.AboutFragment1_2, container, false);
            return view;
        }

        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);

            // Needs an attached AboutObbeTecActivity at this point, since each line casts the
            // activity with as and dereferences the result directly.
            if (menuVisible)
            {
                (this.Activity as AboutObbeTecActivity).aboutIndicator.SetImageResource(Resource.Drawable.ActiveAbout2);
                (this.Activity as AboutObbeTecActivity).backPageButton.Visibility = ViewStates.Visible;
                (this.Activity as AboutObbeTecActivity).backExitButton.Visibility = ViewStates.Invisible;
                (this.Activity as AboutObbeTecActivity).nextPageButton.Visibility = ViewStates.Visible;
                (this.Activity as AboutObbeTecActivity).continueButton.Visibility = ViewStates.Invisible;
            }

        }
    }

    /// <summary>
    /// Page at pager position 2. Unlike pages 2 and 4 to 7, it guards against a missing, finishing
    /// or destroyed host before touching any views.
    /// </summary>
    public class AboutFragment3 : Android.Support.V4.App.Fragment
    {

        // link fragment with layout
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.AboutFragment1_3, container, false);
            return view;
        }

        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);

            if (menuVisible)
            {
                // Returns without changes when the host is gone or closing, so no view updates
                // reach an activity that is being torn down.
                if (this != null && (this.Activity == null || this.Activity.IsDestroyed || this.Activity.IsFinishing))
                    return;
                // as gives null for a host of another type, so the block below runs only inside
                // AboutObbeTecActivity.
                AboutObbeTecActivity cast = this.Activity as AboutObbeTecActivity;
                if (cast != null)
                {
                    cast.aboutIndicator.SetImageResource(Resource.Drawable.ActiveAbout3);
                    cast.backPageButton.Visibility = ViewStates.Visible;
                    cast.backExitButton.Visibility = ViewStates.Invisible;
                    cast.nextPageButton.Visibility = ViewStates.Visible;
                    cast.continueButton.Visibility = ViewStates.Invisible;
                }
            }
        }
    }


    /// <summary>
    /// Page at pager position 3; the same button state as the middle pages, with the third
    /// indicator image.
    /// </summary>
    public class AboutFragment4 : Android.Support.V4.App.Fragment
    { 

        // link fragment with layout
         public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.AboutFragment1_4, container, false);
            return view;
        }

        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);

            // Back and next are both visible, as on pages 2 and 3; only the layout differs.
            if (menuVisible)
            {
                (this.Activity as AboutObbeTecActivity).aboutIndicator.SetImageResource(Resource.Drawable.ActiveAbout3);
                (this.Activity as AboutObbeTecActivity).backPageButton.Visibility = ViewStates.Visible;
                (this.Activity as AboutObbeTecActivity).backExitButton.Visibility = ViewStates.Invisible;
                (this.Activity as AboutObbeTecActivity).nextPageButton.Visibility = ViewStates.Visible;
                (this.Activity as AboutObbeTecActivity).continueButton.Visibility = ViewStates.Invisible;
            }

        }
    }

    /// <summary>
    /// Page at pager position 4, a middle page with the same controls state as page 4.
    /// </summary>
    public class AboutFragment5 : Android.Support.V4.App.Fragment
    {

        // link fragment with layout
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.AboutFragment1_5, container, false);
            return view;
        }

        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);

            // The indicator stays on the third image, so pages 3 to 7 look the same in the
            // indicator.
            if (menuVisible)
            {
                (this.Activity as AboutObbeTecActivity).aboutIndicator.SetImageResource(Resource.Drawable.ActiveAbout3);
                (this.Activity as AboutObbeTecActivity).backPageButton.Visibility = ViewStates.Visible;
                (this.Activity as AboutObbeTecActivity).backExitButton.Visibility = ViewStates.Invisible;
                (this.Activity as AboutObbeTecActivity).nextPageButton.Visibility = ViewStates.Visible;
                (this.Activity as AboutObbeTecActivity).continueButton.Visibility = ViewStates.Invisible;
            }

        }



    }

    /// <summary>
    /// Page at pager position 5, the last middle page before the final one.
    /// </summary>
    public class AboutFragment6 : Android.Support.V4.App.Fragment
    {

        // link fragment with layout
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.AboutFragment1_6, container, false);
            return view;
        }

        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);

            // Same button state as pages 2 to 5, so the user can still go forward to the final
            // page.
            if (menuVisible)
            {
                (this.Activity as AboutObbeTecActivity).aboutIndicator.SetImageResource(Resource.Drawable.ActiveAbout3);
                (this.Activity as AboutObbeTecActivity).backPageButton.Visibility = ViewStates.Visible;
                (this.Activity as AboutObbeTecActivity).backExitButton.Visibility = ViewStates.Invisible;
                (this.Activity as AboutObbeTecActivity).nextPageButton.Visibility = ViewStates.Visible;
                (this.Activity as AboutObbeTecActivity).continueButton.Visibility = ViewStates.Invisible;
            }

        }

    }

    /// <summary>
    /// AboutAdapter returns this page for position 6 and for any other index outside 0 to 5.
    /// </summary>
    public class AboutFragment7 : Android.Support.V4.App.Fragment
    {

        // link fragment with layout
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.AboutFragment1_7, container, false);
            return view;
        }

        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);

            // On the final page next is hidden and continue is shown, so the only way forward is
            // ContinueButtonClickEvent, which opens account creation.
            if (menuVisible)
            {
                (this.Activity as AboutObbeTecActivity).aboutIndicator.SetImageResource(Resource.Drawable.ActiveAbout3);
                (this.Activity as AboutObbeTecActivity).backPageButton.Visibility = ViewStates.Visible;
                (this.Activity as AboutObbeTecActivity).backExitButton.Visibility = ViewStates.Invisible;
                (this.Activity as AboutObbeTecActivity).nextPageButton.Visibility = ViewStates.Invisible;
                (this.Activity as AboutObbeTecActivity).continueButton.Visibility = ViewStates.Visible;
            }

        }
    }
}
