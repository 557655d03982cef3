/*
 * Turns raw values into display text for notifications and sleep charts, with nothing stored
 * between calls. Message type codes map to fixed labels. The two chart helpers share the value
 * bands 10, 20, 40, 80 and 160: one works out how many levels a chart needs, and the other places
 * a value on a y axis where each band takes one equal step.
 */
using System;

namespace GalriVel
{
    public static class GlobalConverter
    {
        /// <summary>
        /// Month names and the AM/PM marker come from the current culture; hh is a 12-hour clock
        /// with a leading zero.
        /// </summary>
        public static string FormatDateTimeNotification(DateTime dateTime)
        {
            return $"{dateTime:MMMM dd, yyyy} at {dateTime:hh:mm tt}";
        }

        public static string NotificationTitle()
        {
            return "Brightstride notification";
        }

        /// <summary>
        /// Codes 1 to 33 and -1 each have their own label; any other code falls back to the same
        /// text that NotificationTitle returns.
        /// </summary>
        public static string ConvertMessageType(int messageType)
        {
            switch (messageType)
            {
                case 1:
                    return "System Administrator Message";
                case 2:
                    return "Admin Alert";
                case 3:
                    return "Admin Info";
                case 4:
                    return "Device Alert";
                case 5:
                    return "Device Info";
                case 6:
                    return "User Ignored";
                case 7:
                    return "uGoal Tracking Started";
                case 8:
                    return "pGoal Tracking Started";
                case 9:
                    return "Became Member Of Population";
                case 10:
                    return "Friend Request Sent";
                case 11:
                    return "Friend Request Received";
                case 12:
                    return "Became Friends";
                case 13:
                    return "Created Population";
                case 14:
                    return "Deleted Population";
                case 15:
                    return "Invited To Population";
                case 16:
                    return "Join Population RequestSent";
                case 17:
                    return "Join Population Request Received";
                case 18:
                    return "User Unignored";
                case 19:
                    return "Became Admin Of Population";
                case 20:
                    return "Admin Status Revoked";
                case 21:
                    return "Admin Invite Received";
                case 22:
                    return "Admin Invite Sent";
                case 23:
                    return "Toggled Receive Message Notifications Flag";
                case 24:
                    return "uGoal Tracking Ended";
                case 25:
                    return "pGoal Tracking Ended";
                case 26:
                    return "Population Has New Member";
                case 27:
                    return "Message Posted";
                case 28:
                    return "Sent Invitation To Join Population";
                case 29:
                    return "Owner InviteSent";
                case 30:
                    return "Owner Invite Received";
                case 31:
                    return "No Longer Owner Of Group";
                case 32:
                    return "Became Population Owner";
                case 33:
                    return "Coaching Message";
                case -1:
                    return "Syn And Save Notification";
                default:
                    return "Brightstride notification";
            }
        }

        /// <summary>
        /// Counts how many band thresholds maxValue reaches and then raises the result to at least
        /// 2, so any value from 0 to 19 gives 2 and 50 gives 4.
        /// </summary>
        public static int GetNumberOfLevelSleepChart(int maxValue)
        {
            var num = 6;
            if (maxValue >= 160)
            {
                num = 6;
            }
            else if (maxValue >= 80)
            {
                num = 5;
            }
            else if (maxValue >= 40)
            {
                num = 4;
            }
            else if (maxValue >= 20)
            {
                num = 3;
            }
            else if (maxValue >= 10)
            {
                num = 2;
            }
            else if (maxValue >= 0)
            {
                num = 1;
            }
            return Math.Max(num, 2);
        }

        /// <summary>
        /// Places values piecewise-linearly: the bands [0,10), [10,20), [20,40), [40,80), [80,160)
        /// and 160 up each span one yOffset, so equal screen steps cover doubling ranges. For a
        /// whole maxYLine, addtion cancels maxYLine, so each band's base is its own index times
        /// yOffset whatever the level count.
        /// </summary>
        public static float GetYSleepChartAndroid(float value2, float maxYLine, float yOffset)
        {
            float num = 0.0f;
            int addtion = 6 - (int)maxYLine;
            if (value2 >= 160f)
            {
                // The top band is scaled over 95 units, so a value of 255 lands at 6 * yOffset.
                num = (float)(((value2 - 160) * yOffset) / 95 + (maxYLine - 1 + addtion) * yOffset);
            }
            else if (value2 >= 80f)
            {
                num = (float)(((value2 - 80) * yOffset)/ 80f + (maxYLine - 2 + addtion) * yOffset);
            }
            else if (value2 >= 40f)
            {
                // Example: value2 of 60 with yOffset 10 gives 20 * 10 / 40 + 3 * 10 = 35.
                num = (float) (((value2 - 40) * yOffset)/ 40f + (maxYLine - 3 + addtion) * yOffset);
            }
            else if (value2 >= 20f)
            {
                num = (float)(((value2 - 20) * yOffset)/ 20f + (maxYLine - 4 + addtion) * yOffset);
            }
            else if (value2 >= 10f)
            {
                num = (float) (((value2 - 10) * yOffset)/ 10f + (maxYLine - 5 + addtion) * yOffset);
            }
            else if (value2 >= 0f)
            {
                // The lowest band starts at zero, and 10 maps to exactly yOffset, which meets the
                // next band's base; negative values match no branch and return 0.
                num = ((float)((value2) * yOffset) / 10);
            }
            return num;
        }
    }
}
