/*
 * Decides whether the local current time falls inside a window that opens at hour:minute on a
 * listed weekday and lasts duration hours, including windows that run past midnight into the next
 * day.
 */
using System;

namespace dradaria.agent.framework.util
{
    public class NotificationTypeScheduleHelper
    {

        public static bool IsScheduleOn(string days, int hour, int minute, int duration)
        {
            var current_time = DateTime.Now;
            var result_time = DateTime.Now;
            var date = DateTime.Now;

            var day = (int)current_time.DayOfWeek;
            // Weekdays are matched as substrings, Sunday 0 through Saturday 6, so days "1,3,5"
            // match a Wednesday (3). Both bounds are inclusive.
            if (days.IndexOf(day.ToString("g")) != -1)
            {


                date = new System.DateTime(current_time.Year, current_time.Month, current_time.Day, hour, minute, 0);
                result_time = date.AddHours(duration);

                if (current_time >= date && current_time <= result_time)
                {
                    return true;
                }
            }

            //Check for the period between days - For example if schedule starts at 11 pm 
            //and run for 3 hours , then it should ends in the next day
            var previous_day_time = current_time.AddHours(-duration);
            // Example: at Thursday 01:00 with hour 23 and duration 3, now minus 3 hours is
            // Wednesday. Its 23:00 window ends Thursday 02:00, so the result is true.
            day = (int)previous_day_time.DayOfWeek;

            if (days.IndexOf(day.ToString("g")) != -1)
            {
                date = new System.DateTime(previous_day_time.Year, previous_day_time.Month, previous_day_time.Day, hour, minute, 0);

                result_time = date.AddHours(duration);
			

                if (current_time >= date && current_time <= result_time)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
