/*
 * Turns a horizontal scroll view into a drag slider that picks a weight, a drink amount or a food
 * portion from how far the finger travels right of where it went down. SetVariables reads the
 * measurement unit and screen width and picks step sizes from the mode flags, so the flags must be
 * set before it runs and before touches arrive. OnTouchEvent branches on IsWeight, then
 * IsHydration, and otherwise treats the view as a food slider handled by AdjustSlider. Each mode
 * arms on Down, shows a live value in TextViewToChange on Move, and on Up either forwards a tap to
 * RootFragment or hands it the chosen value. Fields such as oldX, isActive and toClick carry state
 * from one touch event to the next.
 */
using System;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Support.V4.View;
using DalveTia.Adapters;
using Android.Media;
using Java.IO;
using Java.Security;
using Java.Util.Zip;
using DalveTia.Helpers;
using DalveTia.Activities;

namespace DalveTia
{
    public class MyHorizontalScrollView : HorizontalScrollView
    {
        /// <summary>
        /// Compared against "Metric" and "Imperial"; read from user settings in SetVariables and
        /// null until then.
        /// </summary>
        private string unit;

        /// <summary>
        /// X of the Down event; Move and Up measure the drag as the current X minus this.
        /// </summary>
        float oldX;
        /// <summary>
        /// Stays true while a touch has had no Move, so Up can treat it as a tap; Move sets it
        /// false and the scroll posted after a weight or hydration release sets it back.
        /// </summary>
        private bool toClick = true;
        /// <summary>
        /// Food portion in half steps from 0 to 5, kept from Move to Up and reset to 0 once sent.
        /// </summary>
        private double currentValue;
        /// <summary>
        /// Hydration amount in oz or ml, kept from Move to Up and reset once sent.
        /// </summary>
        private int hydrationValue = 0;
        /// <summary>
        /// Set on Down only when the touch starts inside the left gap; while false, Move events are
        /// refused, so drags that start elsewhere change nothing.
        /// </summary>
        private bool isActive = true;
        /// <summary>
        /// Multiplier per slider step: 29.5735 turns ounce steps into millilitres in metric
        /// hydration mode, 1 otherwise.
        /// </summary>
        private float valueToAdd = 1f;
        private DisplayMetrics screenSize;
        /// <summary>
        /// Display width in pixels, used as the slider's full span; 0 until SetVariables runs.
        /// </summary>
        private int screenWidth;
        /// <summary>
        /// Width in pixels of the start zone at the left; the 120 default is replaced by 60 dp in
        /// SetVariables. Drags shorter than this give no value.
        /// </summary>
        private int leftGap = 120;
        /// <summary>
        /// Half-width of the weight window around the stored weight: 20 kg, or in imperial the
        /// rounded conversion of 20 from MeasurementsHelper.
        /// </summary>
        private int weightRange = 20;
        private decimal currentWeight = 0;
        /// <summary>
        /// Number of steps across the usable width: 24 for hydration, 10 for food after
        /// SetVariables.
        /// </summary>
        private int valueStep = 24;

        public TextView TextViewToChange
        {
            get
            {
                return textViewToChange;
            }
            set
            {
                textViewToChange = value;
            }
        }

        /// <summary>
        /// Cast to ListFragmentWght in weight mode and to ListFragmentHydration in hydration mode,
        /// so it must be that type then; in food mode it only receives values if it implements
        /// ISliderUpdatable.
        /// </summary>
        public Android.App.Fragment RootFragment
        {
            get
            {
                return rootFragment;
            }
            set
            {
                rootFragment = value;
            }
        }

        /// <summary>
        /// Weight picked by the slider, in whole kg or lbs depending on the unit.
        /// </summary>
        public Int32 Counter
        {
            get
            {
                return counter;
            }
            set
            {
                counter = value;
            }
        }

        public bool IsWeight
        {
            get
            {
                return isWeight;
            }
            set
            {
                isWeight = value;
            }
        }

        public bool IsHydration
        {
            get
            {
                return isHydration;
            }
            set
            {
                isHydration = value;
            }
        }

        public bool IsGrain
        {
            get
            {
                return isGrain;
            }
            set
            {
                isGrain = value;
            }
        }

        public bool IsFruit
        {
            get
            {
                return isFruit;
            }
            set
            {
                isFruit = value;
            }
        }

        public bool IsDairy
        {
            get
            {
                return isDairy;
            }
            set
            {
                isDairy = value;
            }
        }

        public bool IsVeggy
        {
            get
            {
                return isVeggy;
            }
            set
            {
                isVeggy = value;
            }
        }

        public bool IsProtein
        {
            get
            {
                return isProtein;
            }
            set
            {
                isProtein = value;
            }
        }

        /// <summary>
        /// When false, Down and Move leave the value alone and OnTouchEvent returns false without
        /// passing the event to the scroll view.
        /// </summary>
        public bool IsToday
        {
            get
            {
                return isToday;
            }
            set
            {
                isToday = value;
            }
        }

        TextView textViewToChange;
        Android.App.Fragment rootFragment;
        int counter;
        bool isWeight;
        bool isHydration;
        bool isGrain;
        bool isFruit;
        bool isDairy;
        bool isVeggy;
        bool isProtein;
        bool isToday;

        public MyHorizontalScrollView(Context context) : base(context)
        {
            Initialize();
        }

        public MyHorizontalScrollView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public MyHorizontalScrollView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize();
        }


        private void Initialize()
        {
        }


        public bool GetIsToday()
        {
            return isToday;
        }

        /// <summary>
        /// Picks the step settings from IsWeight and IsHydration as they are at call time, so call
        /// it after setting the mode flags; screenWidth stays 0 until it runs.
        /// </summary>
        public void SetVariables()
        {

           unit = UserDefaultsHelper.GetMeasurementUnit();

           if (IsWeight)
           {
               if (unit == "Imperial")
               {
                  weightRange = (int)Math.Round(MeasurementsHelper.GetImperialWeightNumber(20));
               }
               else
               {
                  weightRange = 20;
               }
           }
           else if (IsHydration)
           {
               if (unit == "Metric")
               {
                   valueToAdd = 29.5735f;
               }
               else
               {
                   valueToAdd = 1f;
               }
           }
           else
           {
                valueStep = 20;
                valueToAdd = 1f;

                // Food: ten steps across the usable width, each halved later in AdjustSlider, so
                // portions run from 0 to 5 in halves.
                valueStep = 10;
           }

           // Example: at density 3 the gap becomes 180 px.
           leftGap = (int)ConvertDpToPixels(60);
           screenSize = this.Resources.DisplayMetrics;
           screenWidth = screenSize.WidthPixels;
        }

        /// <summary>
        /// Returns false when not today, so the view does not scroll then; otherwise the base class
        /// still scrolls the view after the slider logic.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (IsWeight)
            {
                // Distance from the Down point; the runnable posted below captures this local, so
                // it keeps the value from this event.
                float currentScrollX = e.GetX() - oldX;

                if (!isActive && e.Action == MotionEventActions.Move)
                {
                    return false;
                }

                if (e.Action == MotionEventActions.Up)
                {
                    // A touch with no Move counts as a tap and is forwarded as a list click.
                    if (toClick) ((ListFragmentWght)(RootFragment)).ListFragmentClick(null, null);
                    else if (!toClick && IsToday)
                    {
                        currentWeight = DatabaseHelper.GetLastWeightForDate(DateTime.Now).Value;

                        // Despite its name this is the lower bound of the window (today's stored
                        // weight minus weightRange), floored at 1 kg or 3 lbs; a released value
                        // below it is raised to it.
                        int maxWeight;
                        if(unit == "Metric")
                        {
                            maxWeight = (int)Math.Floor(currentWeight - weightRange);
                            if(maxWeight < 1) maxWeight = 1;
                        }
                        else
                        {
                            maxWeight = (int)Math.Floor(MeasurementsHelper.GetImperialWeightNumber((float)currentWeight) - weightRange);
                            if (maxWeight < 3) maxWeight = 3;
                        }

                        if (Counter < maxWeight) Counter = maxWeight;

                        if(unit == "Metric")
                        {
                            TextViewToChange.Text = Counter.ToString() + " kg";
                        }
                        else
                        {
                            TextViewToChange.Text = Counter.ToString() + " lbs";
                        } 

                        // Runs after the current touch handling: the view jumps back to its right
                        // end, the fragment gets the weight only if the finger ended right of the
                        // Down point, and toClick is re-armed for the next touch.
                        this.Post(new Java.Lang.Runnable(() => 
                        {
                            FullScroll(Android.Views.FocusSearchDirection.Right);
                            if (currentScrollX > 0)
                            {
                                if(unit == "Metric")
                                    ((ListFragmentWght)(RootFragment)).SetNewWeightValue(Counter);
                                else
                                    ((ListFragmentWght)(RootFragment)).SetNewWeightValue(Counter);
                            }
                            toClick = true;
                        }));
                    }

                    // Re-arms so the next gesture is judged afresh by its own Down.
                    isActive = true;
                }
                else if (e.Action == MotionEventActions.Move && IsToday && isActive)
                {
                    currentWeight = DatabaseHelper.GetLastWeightForDate(DateTime.Now).Value;

                    int minWeight; int maxWeight;
                    if (unit == "Metric")
                    {
                        // Window is today's stored weight plus or minus weightRange, clipped to at
                        // least 1 kg (3 lbs) and at most the helper's maximum; imperial converts
                        // the stored weight first.
                        minWeight = (int)Math.Floor(currentWeight - weightRange);
                        if (minWeight < 1) minWeight = 1;
                        maxWeight = (int)Math.Floor(currentWeight + weightRange);
                        if (maxWeight > MeasurementsHelper.MAX_METRIC_WEIGHT)
                        {
                            maxWeight = MeasurementsHelper.MAX_METRIC_WEIGHT;
                        }
                    }
                    else
                    {
                        minWeight = (int)Math.Floor(MeasurementsHelper.GetImperialWeightNumber((float)currentWeight) - weightRange);
                        if (minWeight < 3) minWeight = 3;
                        maxWeight = (int)Math.Floor(MeasurementsHelper.GetImperialWeightNumber((float)currentWeight) + weightRange);
                        if (maxWeight > MeasurementsHelper.MAX_IMPERIAL_WEIGHT)
                        {
                            maxWeight = MeasurementsHelper.MAX_IMPERIAL_WEIGHT;
                        }
                    }

                    // Pixels per weight unit across the usable width (screen minus the left gap
                    // and a 40 dp right margin). Example at 1080 px and density 3 with a 50–90 kg
                    // window: (1080 − 180 − 120) / 40 = 19.5, floored to 19.
                    int weightRangeWithGaps = (int)Math.Floor((double)(screenWidth - leftGap - ConvertDpToPixels(40)) / (double)(maxWeight - minWeight));

                    // Not dragged past the start zone: the label is cleared and Counter falls back
                    // to the stored weight.
                    if (currentScrollX < leftGap)
                    {
                        TextViewToChange.Text = "";
                        Counter = (int)currentWeight;
                    }
                    else
                    {
                        // Counts whole units past the gap from the window minimum. Example: a 370
                        // px drag with a 180 px gap and 19 px per unit gives floor(190 / 19) = 10,
                        // so Counter = 50 + 10 = 60 kg, then clamped into the window.
                        uint counterWeight = (uint)Math.Floor((double)((currentScrollX - leftGap) / weightRangeWithGaps));
                        Counter = minWeight + (int)counterWeight;

                        if (Counter > maxWeight)
                        {
                            Counter = maxWeight;
                        }

                        if (Counter < minWeight) Counter = minWeight;

                        if(unit == "Metric")
                        {
                            TextViewToChange.Text = Counter.ToString() + " kg";
                        }
                        else
                        {
                            TextViewToChange.Text = Counter.ToString() + " lbs";
                        } 
                    }

                    toClick = false;
                }
                else if (e.Action == MotionEventActions.Down && IsToday)
                {
                    // Arms only if the touch starts between 0 and the gap; the weight mode
                    // excludes X equal to the gap, the other modes include it.
                    if (e.GetX() < 0 || e.GetX() >= leftGap)
                    {
                        isActive = false;
                    }
                    else
                    {
                        isActive = true;
                    }

                    oldX = e.GetX();
                }
            }
            else if (IsHydration)
            {
                float currentScrollX = e.GetX() - oldX;

                if (!isActive && e.Action == MotionEventActions.Move)
                {
                    return false;
                }

                if (e.Action == MotionEventActions.Move && IsToday && isActive)
                {

                    if (currentScrollX < leftGap)
                    {
                        hydrationValue = 0;
                    }
                    else
                    {
                        // Fraction of the usable width times 24 steps, rounded, then scaled by
                        // valueToAdd and truncated. Example: half the usable width gives 12 steps,
                        // so 12 oz, or 12 × 29.5735 = 354.88, shown as 354 ml.
                        hydrationValue = (int)
                                         (
                                           (int)Math.Round((double)((currentScrollX - leftGap) / (screenWidth - leftGap - ConvertDpToPixels(40)) * valueStep))
                                           * valueToAdd
                                         );

                        // Caps at 24 oz or the helper's metric equivalent of 24, since a drag
                        // beyond the usable width would exceed the step count.
                        if (unit == "Imperial")
                        {
                            if (hydrationValue > 24) hydrationValue = 24;
                        }
                        else
                        {
                            if (hydrationValue > MeasurementsHelper.GetMetricHydrationNumber(24))
                                hydrationValue = (int)Math.Round(MeasurementsHelper.GetMetricHydrationNumber(24));
                        }

                        TextViewToChange.Text = unit == "Metric" ? hydrationValue.ToString() + " ml" : hydrationValue.ToString() + " oz";
                    }

                    toClick = false;
                }
                else if (e.Action == MotionEventActions.Up)
                {
                    if (toClick)
                    {
                        ((ListFragmentHydration)(RootFragment)).ListFragmentClick(null, null);
                    }
                    else if (!toClick && IsToday)
                    {

                        // Only the scroll-back is posted; the value below is sent at once, during
                        // this event.
                        this.Post(new Java.Lang.Runnable(() =>
                        {
                            FullScroll(Android.Views.FocusSearchDirection.Right);
                            toClick = true;
                        }));
  
                        // Only a drag that ended right of its start with a non-zero amount is
                        // saved, and the amount is cleared so a later tap cannot resend it.
                        if (currentScrollX > 0 && hydrationValue > 0)
                        {
                            ((ListFragmentHydration)(RootFragment)).SetCurrentHydrationValue(hydrationValue);

                            hydrationValue = 0;
                        }
                    }

                    isActive = true;
                }
                else if (e.Action == MotionEventActions.Down && IsToday)
                {
                    if (e.GetX() < 0 || e.GetX() > leftGap)
                    {
                        isActive = false;
                    }
                    else
                    {
                        isActive = true;
                    }

                    oldX = e.GetX();
                }

            }
            else // Food journal
            {
                if (!isActive && e.Action == MotionEventActions.Move)
                {
                    return false;
                }

                // The isGrain field chooses ounces over cups for the label.
                AdjustSlider(e, isGrain);
            }

            return IsToday ? base.OnTouchEvent(e) : false;
        }

        /// <summary>
        /// Food slider: the same Down, Move and Up pattern as hydration but with half-step
        /// portions; unlike the other modes Up does not check toClick, so a tap is never forwarded
        /// as a click.
        /// </summary>
        void AdjustSlider(MotionEvent e, bool isGrain)
        {
            float currentScrollX = e.GetX() - oldX;

            if (e.Action == MotionEventActions.Move && IsToday && isActive)
            {
                

                if (currentScrollX < leftGap)
                {
                    currentValue = 0;
                }
                else
                {
                    // Example: dragging 30% of the usable width gives round(3.0) = 3 steps, and 3
                    // × 1 / 2 = 1.5. Math.Round defaults to banker's rounding, so exactly 3.5
                    // steps becomes 4 and 2.5 becomes 2.
                    currentValue = (int)Math.Round((double)((currentScrollX - leftGap) / (screenWidth - leftGap - ConvertDpToPixels(40)) * valueStep)) * valueToAdd / 2;
                    if (currentValue > 5) currentValue = 5;

                    if(isGrain)
                        TextViewToChange.Text = GetDisplayValueToOz(currentValue);
                    else
                    {
                        TextViewToChange.Text = GetDisplayValueToC(currentValue);
                    }
                }

                toClick = false;
            }
            else if (e.Action == MotionEventActions.Up)
            {
                this.Post(new Java.Lang.Runnable(() => 
                {
                    FullScroll(Android.Views.FocusSearchDirection.Right);
                }));

                if (currentScrollX > 0 && currentValue > 0)
                {
                    // The value reaches the fragment only if it implements ISliderUpdatable;
                    // either way currentValue is reset.
                    if (RootFragment is DalveTia.Fragments.ISliderUpdatable) (RootFragment as DalveTia.Fragments.ISliderUpdatable).SetCurrentValue(currentValue);
                    currentValue = 0;
                }

                isActive = true;
            }
            else if (e.Action == MotionEventActions.Down && IsToday)
            {
                if (e.GetX() < 0 || e.GetX() > leftGap)
                {
                    isActive = false;
                }
                else
                {
                    isActive = true;
                }

                oldX = e.GetX();
            }
        }

        /// <summary>
        /// Shows a half as the ½ glyph: 0.5 gives "½ oz", 1.5 gives "1½ oz", 2 gives "2 oz". Taking
        /// one leading character works because values are capped at 5, so the whole part is a
        /// single digit; the ".5" test relies on ToString writing a dot.
        /// </summary>
        string GetDisplayValueToOz(double currentValue)
        {
            string result = string.Empty;

            if (currentValue.ToString().EndsWith(".5"))
            {
                if (currentValue.ToString().Substring(0, 1).Equals("0"))
                {
                    result = "½ oz";
                }
                else
                {
                    result = currentValue.ToString().Substring(0, 1) + "½ oz";
                }
            }
            else
            {
                result = currentValue.ToString() + " oz";
            }

            return result;
        }

        /// <summary>
        /// Same formatting as GetDisplayValueToOz, with " c" as the unit.
        /// </summary>
        string GetDisplayValueToC(double currentValue)
        {
            string result = string.Empty;

            if (currentValue.ToString().EndsWith(".5"))
            {
                if (currentValue.ToString().Substring(0, 1).Equals("0"))
                {
                    result = "½ c";
                }
                else
                {
                    result = currentValue.ToString().Substring(0, 1) + "½ c";
                }
            }
            else
            {
                result = currentValue.ToString() + " c";
            }

            return result;
        }

        private int ConvertPixelsToDp(float pixelValue)
        {
            var metrics = this.Resources.DisplayMetrics;
            int dp = (int)((pixelValue) / (this.Resources.DisplayMetrics.Density));
            return dp;
        }

        /// <summary>
        /// Multiplies by display density and truncates to whole pixels before returning; 60 dp at
        /// density 2.75 gives 165.
        /// </summary>
        private float ConvertDpToPixels(int dpValue)
        {
            float dp = (int)(dpValue * (this.Resources.DisplayMetrics.Density));
            return dp;
        }
    }
}
