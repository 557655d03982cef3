/*
 * Hosts the seven-page about pager in portrait and owns the navigation controls that the page
 * fragments toggle. OnCreate sets the layout, hides the action bar, looks up and wires the
 * controls, then sends an app view to analytics. Back and next move the pager one page and reset a
 * stored bluetooth restart count, exit finishes the activity, and continue checks the network
 * before opening CreateAccountActivity. OnStart and OnStop report the activity's start and stop to
 * Google Analytics as a pair.
 */
namespace DalveTia
{
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Runtime;
    using Android.Views;
    using Android.Widget;
    using Android.Support.V4.App;
    using Android.Support.V4.View;
    using Android.Gms.Analytics;
    using DalveTia.Activities;

    /// <summary>
    /// Locked to portrait, so the pager and its pages are never rebuilt for a rotation.
    /// </summary>
    [Activity(Label = "AboutObbeTecActivity", ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait)]
    public class AboutObbeTecActivity : FragmentActivity
    {
        private ViewPager viewPager;
        /// <summary>
        /// Public so the page fragments' SetMenuVisibility can change its visibility directly.
        /// </summary>
        public Button continueButton;
        public Button nextPageButton;
        public Button backExitButton;
        public Button backPageButton;
        /// <summary>
        /// Set by each page to its own indicator image when it becomes visible.
        /// </summary>
        public ImageView aboutIndicator;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.AboutLayour);
            ActionBar.Hide();
            // Must run before any page becomes visible, because the pages dereference the button
            // and indicator fields without null checks.
            this.InitializeComponentsAndEvents();
            GoogleAnalyticsHelper.SendAppView(this);
        }

        // initializes components of this activity
        private void InitializeComponentsAndEvents()
        {
            viewPager = FindViewById<ViewPager>(Resource.Id.viewPager);
            viewPager.Adapter = new AboutAdapter(SupportFragmentManager);
            backExitButton = FindViewById<Button>(Resource.Id.exitbutton);
            backExitButton.Click += (sender, e) => Finish();
            backPageButton = FindViewById<Button>(Resource.Id.leftbutton);
            // Starts hidden because position 0 has no previous page; the first page keeps it
            // hidden when shown.
            backPageButton.Visibility = ViewStates.Invisible;
            backPageButton.Click += backPageButton_Click;
            nextPageButton = FindViewById<Button>(Resource.Id.rightbutton);
            nextPageButton.Click += nextPageButton_Click;
            continueButton = FindViewById<Button>(Resource.Id.aboutFinishButton);
            // Hidden until the last page makes it visible.
            continueButton.Visibility = ViewStates.Invisible;
            continueButton.Click += ContinueButtonClickEvent;
            aboutIndicator = FindViewById<ImageView>(Resource.Id.aboutIndicator);
        }

        // next page button event
        void nextPageButton_Click(object sender, System.EventArgs e)
        {
            // From page 2 this moves to 3 with a smooth scroll; ViewPager clamps an index past the
            // last page, so extra presses stay on the last page.
            int current = viewPager.CurrentItem;
            int indexNext = current + 1;
            viewPager.SetCurrentItem(indexNext, true);
            // sets restart bluetooth count to 0
            // This is needed so that when the user has begun the setup on the BLE device, we can start keeping count
            UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(0);
        }

        // back page button event
        void backPageButton_Click(object sender, System.EventArgs e)
        {
            // From page 1 this moves to 0; a negative index is clamped to 0 by ViewPager.
            int current = viewPager.CurrentItem;
            int indexNext = current - 1;
            viewPager.SetCurrentItem(indexNext, true);
            // sets restart bluetooth count to 0
            // This is needed so that when the user has begun the setup on the BLE device, we can start keeping count
            UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(0);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Paired with ReportActivityStop in OnStop so the analytics session follows the
            // activity's visible lifetime.
            GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
        }

        protected override void OnStop()
        {
            base.OnStop();
            GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
        }

        // Continue button in about pivotal life® ( registration page)
        private void ContinueButtonClickEvent(object sender, System.EventArgs e)
        {
            // With no connection the user gets an alert and stays on this page instead of moving
            // on to account creation.
            if (!HelperMethods.IsNetworkConnectionOn(this))
            {
                this.RunOnUiThread(() =>
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("No Internet connection");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please check your connection and try again");
                    builder.SetPositiveButton("OK", delegate { });
                    builder.Show();
                });
                // Stops here so CreateAccountActivity is not started without a connection.
                return;
            }
            // This activity is not finished, so pressing back from account creation returns to the
            // last about page.
            var intent = new Intent(this, typeof(CreateAccountActivity));
            this.StartActivity(intent);
        }

        /// <summary>
        /// Builds the same alert as the continue handler; it creates UI, so it must be called on
        /// the UI thread.
        /// </summary>
        private void ShowNoNetworkDialog()
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle("No Internet connection");
            builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
            builder.SetMessage("Please check your connection and try again");
            builder.SetPositiveButton("OK", delegate { });
            builder.Show();
        }
    }
}
