// Stands in for Android.Views.Window: an activity's window holding its content view and soft-input mode.
using System;
using Android.Content;

namespace Android.Views
{
    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateUnchanged = 1,
        StateHidden = 2,
        StateAlwaysHidden = 3,
        StateVisible = 4,
        StateAlwaysVisible = 5,
        AdjustResize = 16,
        AdjustPan = 32
    }

    public enum WindowFeatures
    {
        OptionsPanel = 0,
        NoTitle = 1,
        ActionBar = 8
    }

    public class Window : Java.Lang.Object
    {
        public Window(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        // Set by the activity to its content view.
        public View DecorView { get; set; }
        public SoftInput SoftInputMode { get; private set; }

        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;

        public View FindViewById(int id) => DecorView?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
    }
}
