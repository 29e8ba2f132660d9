using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using dradaria.agent.framework.serverproxy;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Created to the peculiar requirement that a TaskID can have some scandetails, but not all of them
    /// Providing a convenient way to initialize all scan details as null allows us to use a large template,
    /// while only setting some of them.
    /// </summary>
    /// <typeparam name="TEnum"></typeparam>
    public class ScanDetailCollection<TEnum>
    {
        /// <summary>
        /// Holds only keys that were assigned. A key set to null stays here but is skipped when
        /// records are generated.
        /// </summary>
        private Dictionary<TEnum, object> scanDetails = new Dictionary<TEnum, object>();

        private int taskId;
        public int TaskId
        {
            get { return taskId; }
            set { taskId = value; }
        }

        public ScanDetailCollection(int TaskID)
        {
            // The generic parameter carries no enum constraint, so the check happens at run time
            // and a non-enum type fails at construction.
            if (!typeof(TEnum).IsEnum)
            {
                throw new ArgumentException("Type provided must be an enum.", "TEnum");
            }

            taskId = TaskID;
        }

        /// <summary>
        /// An unset key reads as null rather than throwing KeyNotFoundException.
        /// </summary>
        public object this[TEnum key]
        {
            get
            {
                if (scanDetails.ContainsKey(key))
                {
                    return scanDetails[key];
                }
                return null;
            }
            set
            {
                scanDetails[key] = value;
            }
        }

        /// <summary>
        /// Returns false instead of throwing. An unset key makes the unboxing below throw
        /// NullReferenceException, which the outer catch turns into false. Examples: 42 or "42"
        /// against 42 give true, and "abc" gives false.
        /// </summary>
        public bool ScanDetailEquals(TEnum scanDetail, int compareToValue)
        {
            try
            {
                object rvalue = this[scanDetail];
                int rvalueInt; //will always be int, so access in try/catch
                try
                {
                    // Unboxing needs an exact int. A boxed long, short or string throws
                    // InvalidCastException and goes on to parsing its text.
                    rvalueInt = (int)rvalue;
                    return rvalueInt == compareToValue;
                }
                catch (InvalidCastException)
                {
                    //some values are initialized as string in some instances. We will  try and accomodate these here
                    int rvalue_int;
                    bool result = int.TryParse(rvalue.ToString(), out rvalue_int);
                    if (result)
                    {
                        return rvalue_int == compareToValue;
                    }
                    return false;
                }
            }
            catch (Exception)
            {
                //parent of InvalidCastException is too general to warrant explicitly catching for
                //non error prone cases. If unpredicatble exceptions occur, catch them here
                return false;
            }
        }

        private string scanDetailPrefix;
        /// <summary>
        /// used for the modeling approach scan types
        /// </summary>
        public string ScanDetailPrefix
        {
            get { return scanDetailPrefix; }
            set { scanDetailPrefix = value; }
        }

        /// <summary>
        /// Builds one T_Cooked per non-null value, named by its key with ScanDetailPrefix in front
        /// when one is set, so prefix "Disk_" and key Free give "Disk_Free". LocalScanTime is the
        /// current time.
        /// </summary>
        public T_Data GenerateTData()
        {
            T_Data tData = new T_Data();
            tData.TaskID = taskId;
            tData.LocalScanTime = Utility.GetCurrentTimeString();

            List<T_Cooked> cookedList = new List<T_Cooked>();
            foreach (KeyValuePair<TEnum, object> kvp in scanDetails)
            {
                //initalization overkill. Only add the ones that had values set
                if (kvp.Value != null)
                {
                    T_Cooked t_cooked = new T_Cooked();
                    t_cooked.ScanDetail = string.IsNullOrEmpty(scanDetailPrefix) ? kvp.Key.ToString() : string.Format("{0}{1}", scanDetailPrefix, kvp.Key.ToString());
                    t_cooked.CookedData = kvp.Value.ToString();
                    cookedList.Add(t_cooked);
                }
            }
            // Cooked is left unassigned when no value was set.
            if (cookedList.Count > 0)
            {
                tData.Cooked = cookedList.ToArray();
            }
            return tData;
        }

        /// <summary>
        /// Replaces LocalScanTime with the date held under the given key, parsed in the current
        /// culture. A missing key or an unparsable value keeps the current time.
        /// </summary>
        public T_Data GenerateTData(TEnum dataDelayScanDetailKey)
        {
            T_Data tData = GenerateTData();

            try
            {
                DateTime dtRetVal = DateTime.Parse(this[dataDelayScanDetailKey].ToString());
                tData.LocalScanTime = dtRetVal.ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch { /*could not find the dataDelayKey, or could not parse the string into a date, don't do anything*/ }
            return tData;
        }

        /// <summary>
        /// As above, but DataDelay is also filled, and only when the date parsed.
        /// </summary>
        public T_Data GenerateTData_ESX(TEnum dataDelayScanDetailKey)
        {
            T_Data tData = GenerateTData();

            try
            {
                DateTime dtRetVal = DateTime.Parse(this[dataDelayScanDetailKey].ToString());
                tData.LocalScanTime = dtRetVal.ToString("yyyy-MM-dd HH:mm:ss");
                tData.DataDelay = GetDataDelay(tData.LocalScanTime);
            }
            catch { /*could not find the dataDelayKey, or could not parse the string into a date, don't do anything*/ }
            return tData;
        }

        /// <summary>
        /// The time is parsed back from its formatted text, so fractions of a second are already
        /// dropped. The result of getElapsedTime is narrowed to int.
        /// </summary>
        private int GetDataDelay(string LocalScanTime)
        {
            Int64 _localScanTime = Convert.ToDateTime(LocalScanTime).Ticks;
            Int64 _channelDelay = Utility.getElapsedTime(_localScanTime);

            return (int)_channelDelay;
        }

        /// <summary>
        /// Used for debugging
        /// </summary>
        /// <returns></returns>
        public string PrintContentsToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<TEnum, object> kvp in scanDetails)
            {
                sb.AppendLine(string.Format("Scan Detail: {0} = {1}", kvp.Key, kvp.Value));
            }
            return sb.ToString();
        }
    }
}
