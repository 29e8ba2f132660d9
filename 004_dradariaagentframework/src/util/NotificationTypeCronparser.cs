/*
 * Parses a six-field, space-separated cron string into a minute, an hour and a list of weekday
 * numbers. The constructor only stores the text, and ParseCron fills the properties; until it
 * runs, GetDays is null and the minute and hour are zero. The setters let callers override the
 * results afterward.
 */
using System.Collections.Generic;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// This class is used for parsing the cron responsible for AV task scheduling. 
    /// It parses only numeric values and hence to be used strictly for AV scheduling.
    /// </summary>
    public class NotificationTypeCronparser
    {
        private string m_cronreceived;
        private string m_minute_value;
        private string m_hour_value;
        private string m_days_of_week;

        private int m_minute;
        private int m_hour;
        private int[] m_days;




        public string Days_of_week
        {
            get
            {
                return m_days_of_week;
            }
            set
            {
                m_days_of_week = value;
            }
        }

        public int GetMinute
        {
            get
            {
                return m_minute;
            }
            set
            {
                m_minute = value;
            }
        }

        public int GetHour
        {
            get
            {
                return m_hour;
            }
            set
            {
                m_hour = value;
            }
        }

        public int[] GetDays
        {
            get
            {
                return m_days;
            }
            set
            {
                m_days = value;
            }
        }

        public NotificationTypeCronparser(string strCron)
        {
            m_cronreceived = strCron;
        }

        public bool ParseCron()
        {

            // Fields are split on single spaces, so extra spaces shift positions. With "0 30 22 *
            // * 1,3,5" the minute is 30, the hour 22 and the weekday field "1,3,5"; fields past
            // the sixth are ignored.
            var split_value = m_cronreceived.Split(' ');

            //We should receive the correct value 
            if (split_value.Length < 6)
            {
                return false;
            }
            m_minute_value = split_value[1];
            m_hour_value = split_value[2];
            m_days_of_week = split_value[5];

            // A "*" minute or hour becomes 0, so "*" for the hour reads as hour 0. Any other
            // non-integer text makes the whole parse return false.
            if (m_minute_value == "*")
            {
                m_minute = 0;
            }
            else if (!int.TryParse(m_minute_value, out m_minute))
            {
                return false;
            }
            if (m_hour_value == "*")
            {
                m_hour = 0;
            }
            else if (!int.TryParse(m_hour_value, out m_hour))
            {
                return false;
            }
            var days_split_value = m_days_of_week.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);


            int day;

            List<int> day_list = new List<int>();
            // Non-numeric weekday entries are skipped without failing, so "1,x,5" gives [1, 5]. A
            // range such as "1-5" does not parse as an integer and is dropped; values are not
            // range-checked.
            foreach (string value in days_split_value)
            {
                if (int.TryParse(value, out day))
                {
                    day_list.Add(int.Parse(value));
                }

            }
            m_days = day_list.ToArray();
            return true;
        }



    }
}
