// Stands in for AndHUD (AndroidHUD component): the progress HUD, shown on the Phone's screen through AndroidHost.Hud.
using System;
using Android.App;
using Android.Content;

namespace AndroidHUD
{
    public enum MaskType
    {
        None = 1,
        Clear,
        Black
    }

    public class AndHUD
    {
        public static AndHUD Shared { get; } = new AndHUD();

        public void Show(Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black,
            TimeSpan? timeout = null, Action clickCallback = null)
        {
            AndroidHost.Hud = status ?? "";
        }

        public void Dismiss(Context context = null)
        {
            AndroidHost.Hud = null;
        }
    }
}
