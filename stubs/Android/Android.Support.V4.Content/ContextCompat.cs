// Stands in for Android.Support.V4.Content (the app imports the namespace; ContextCompat reads colours).
using Android.Content;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Android.Graphics.Color GetColor(Context context, int id) => context.Resources.GetColor(id);
    }
}
