// Stands in for Android.InputMethodServices (the app only imports the namespace): KeyboardView.
using Android.Content;
using Android.Util;

namespace Android.InputMethodServices
{
    public class KeyboardView : Android.Views.View
    {
        public KeyboardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
