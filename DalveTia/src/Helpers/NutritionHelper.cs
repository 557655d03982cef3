/*
 * Formats a numeric amount as ounces or cups for display, writing a trailing half as the ½ sign.
 * The half is detected from the text of the number as produced by ToString. A value ending in ".5"
 * gets the whole part followed by ½. Other values keep their plain text.
 */
using System;
using System.Resources;
using Android.Content.Res;
using Android.Util;
using Android.Widget;
using Java.IO;
using GalriVel;
using String = Java.Lang.String;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Views;

namespace DalveTia.Helpers
{
    public static class NutritionHelper
    {
        public static string GetDisplayValueToOz(double currentValue)
        {
            var valueDisp = string.Empty;
            // Examples: 2.5 gives "2½ oz", 0.5 gives "½ oz", and 1.25 does not end in ".5", so it
            // gives "1.25 oz".
            if (currentValue.ToString().EndsWith(".5"))
            {
                if (currentValue.ToString().Equals("0.5"))
                    valueDisp = "½ oz";
                else
                    valueDisp = Math.Floor(currentValue) + "½ oz";
            }
            else
                valueDisp = currentValue + " oz";
            return valueDisp;
        }

        public static string GetDisplayValueToC(double currentValue)
        {
            var valueDisp = string.Empty;

            // The unit word is "cup" only for exactly 0.5. For example, 1.5 gives "1½ cups" and 2
            // gives "2 cups".
            if (currentValue.ToString().EndsWith(".5"))
            {
                if (currentValue.ToString().Equals("0.5"))
                    valueDisp = "½ cup";
                else
                    valueDisp = Math.Floor(currentValue) + "½ cups";
            }
            else
                valueDisp = currentValue + " cups";
            return valueDisp;
        }


    }
}
