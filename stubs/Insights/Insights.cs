// Stands in for Xamarin.Insights (crash and event reporting): records nothing, sends nothing.
using System;
using Android.Content;

namespace Xamarin
{
    public static class Insights
    {
        public enum Severity
        {
            Warning,
            Error,
            Critical
        }

        public static void Initialize(string apiKey, Context appContext)
        {
        }

        public static void Report(Exception exception, Severity warningLevel = Severity.Warning)
        {
        }
    }
}
