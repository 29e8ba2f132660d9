/*
 * Carries the result of one executed task back from the agent, tagged with a task id, a numeric
 * task type, a completion flag and an error message. Each constructor fills only the payload for
 * its task type and leaves the other payload fields at their defaults. The payload is one of: scan
 * T_Data items, T_DataWithState items, asset, remote execution or remediation arrays, upgrade
 * status, or a topology JSON string. A reader checks getTaskType and then calls the matching
 * getter. GetData and GetDataWithState stamp each item with its delay before returning it, and the
 * dump methods format the scan items as text.
 */
using System;
using System.Text;
using System.Collections.Generic;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework
{
    /// <summary>
    /// This object is sent back by a Scan for execution response
    /// </summary>

    public class DTOResponse
    {
        /// <summary>
        /// One logger shared by every instance, built from the log4net logger for this type.
        /// </summary>
        private static AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(DTOResponse)), null, null);
        /// <summary>
        /// Returned by getId. Constructors set it from an argument, a parsed string, or the first
        /// T_Data's TaskID, and it stays 0 when none of these applies.
        /// </summary>
        private int mTaskId;
        ///<summary>
        ///This member indicates what type of scan results this object is representing.
        ///Here is the detail of the value:
        ///1 - this object represent Scan values (Scan Task)
        ///2 - this object represent Interface values
        ///Default value is 1 - Scan Task
        ///</summary>
        private int mTaskType=TYPE_SCAN_TASK;
        /// <summary>
        /// Defaults to true, so the T_Data and remote execution constructors, which never set it,
        /// report a completed job.
        /// </summary>
        private bool mJobCompleted=true;
        /// <summary>
        /// getTaskType returns one of these codes and each constructor picks one; no constructor in
        /// this class sets 2 or 6.
        /// </summary>
        public static readonly int TYPE_SCAN_TASK = 1;
        public static readonly int TYPE_INTERFACE_TASK = 2;
        public static readonly int TYPE_ASSET_TASK = 3;
        public static readonly int TYPE_REMOTE_EXE_TASK = 4;
        public static readonly int TYPE_REMEDIATION_TASK = 5;
        public static readonly int TYPE_VERITAS_TASK_OBSOLETE = 6;
        public static readonly int TYPE_ASSET_TASK_SIMPLE = 7;
        public static readonly int TYPE_UPGRADE_TASK = 8;
        public static readonly int TYPE_TOPOLOGY_TASK = 9;

        /// <summary>
        /// Filled by the asset and topology constructors from their schedule type argument; null
        /// otherwise unless assigned here.
        /// </summary>
        public string SchedulerType
        {
            get { return mSchedulerType; }
            set { mSchedulerType = value; }
        }
        /// <summary>
        /// Created only by the parameterless, string and T_Data[] constructors. It stays null for
        /// the other constructors, including the copy constructor, and GetData then returns null.
        /// </summary>
        private List<T_Data> dataList;
        private T_AssetData[] mAssetArray;
        private T_RemoteExecutionTaskResult[] mRemoteExeTaskArray;
        private T_ActionReport[] mRemediationTaskArray;
        /// <summary>
        /// Not created by the remote execution, asset, topology, remediation or upgrade
        /// constructors, so GetDataWithState returns null for those.
        /// </summary>
        private List<T_DataWithState> dataListWithState;
        private T_UpgradeStatusInfo mUpgradeStatusInfo;
        private string mSchedulerType;
        /// <summary>
        /// Only the topology constructor fills this.
        /// </summary>
        public string JsonValue { get; set; }

        ///<summary>
        ///constructor - creates DTOResponse instance with default values.
        ///</summary>

        public DTOResponse()
        {
            dataList = new List<T_Data>(); //dataList will always be created initially.
                                           // The items in the list will be added depending on the type of Job request.
            dataListWithState = new List<T_DataWithState>();
        }


        /// <summary>
        /// Builds a single-item scan response, for example taskId "42" gives one T_Data with TaskID
        /// 42 and that scan time, and getId returns 42.
        /// </summary>
        public DTOResponse(string taskId, string localScanTime, string errorString)
        {
            dataList = new List<T_Data>();
            dataListWithState = new List<T_DataWithState>();
            T_Data dataObject = new T_Data();
            // int.Parse throws FormatException for non-numeric text and ArgumentNullException for
            // null, before anything is added to the list.
            mTaskId=int.Parse(taskId);
            dataObject.TaskID = mTaskId;
            dataObject.LocalScanTime = localScanTime;
            // With a null error both the item's and the response's error message stay unset.
            if (errorString != null)
            {
                dataObject.ErrorMessage = errorString;
                mErrorMessage = errorString;
            }
            dataList.Add(dataObject);

        }
        ///<summary>
        ///constructor - creates DTOResponse instance with specified values.
        ///</summary>
        ///<param name="taskDataArray"> - An array of T_Data</param>
        ///

        public DTOResponse(T_Data[] taskDataArray)
        {
            // Copies the array into a new list; a null array makes the List constructor throw
            // ArgumentNullException.
            dataList = new List<T_Data>(taskDataArray);
            dataListWithState = new List<T_DataWithState>();
            // TaskID is nullable, so an empty array or a first item without an id leaves mTaskId
            // at 0; later items' ids are not checked.
            if (dataList.Count > 0 && dataList[0].TaskID != null)
            {
                mTaskId = dataList[0].TaskID.Value;
            }
        }
        /// <summary>
        /// Leaves both data lists null and mJobCompleted at its default of true.
        /// </summary>
        public DTOResponse(T_RemoteExecutionTaskResult[] pRemoteExeTaskArray, int pId)
        {
            mRemoteExeTaskArray = pRemoteExeTaskArray;
            mTaskType = TYPE_REMOTE_EXE_TASK;
            mTaskId = pId;
        }
        /// <summary>
        /// Shorthand for a full scan with no schedule type, which yields TYPE_ASSET_TASK.
        /// </summary>
        public DTOResponse(T_AssetData[] pAssetArray, int pId, bool pJobCompleted, string pErrorMessage)
            : this(pAssetArray, pId, pJobCompleted, pErrorMessage, true, null)
        {
        }

        public DTOResponse(T_AssetData[] pAssetArray, int pId, bool pJobCompleted, string pErrorMessage, bool bFullScan)
            : this(pAssetArray, pId, pJobCompleted, pErrorMessage, bFullScan, null)
        {
        }

        /// <summary>
        /// Topology results travel as a JSON string rather than typed arrays; task type becomes 9.
        /// </summary>
        public DTOResponse(string jsonValue, int taskId, bool pJobCompleted, string pErrorMessage, string taskScheduleType)
        {
            mErrorMessage= pErrorMessage;
            JsonValue = jsonValue;
            mTaskType = TYPE_TOPOLOGY_TASK;
            mTaskId = taskId;
            mJobCompleted = pJobCompleted;
            mSchedulerType = taskScheduleType;
        }

        public DTOResponse(T_AssetData[] pAssetArray, int pId, bool pJobCompleted, string pErrorMessage, bool bFullScan, string TaskScheduleType)
        {
            mErrorMessage = pErrorMessage;
            mAssetArray = pAssetArray;
            // bFullScan true gives task type 3, false gives 7, for example a quick inventory
            // passes false and getTaskType returns 7.
            if (bFullScan)
                mTaskType = TYPE_ASSET_TASK;
            else
                mTaskType = TYPE_ASSET_TASK_SIMPLE;
            mTaskId = pId;
            mJobCompleted = pJobCompleted;
            mSchedulerType = TaskScheduleType;
        }

        public DTOResponse(T_ActionReport[] pRemediationTaskArray, int pId, bool pJobCompleted)
        {
            mRemediationTaskArray = pRemediationTaskArray;
            mTaskType = TYPE_REMEDIATION_TASK;
            mTaskId = pId;
            mJobCompleted = pJobCompleted;
        }

        public DTOResponse(T_UpgradeStatusInfo upgradeStatusInfo, int pId, bool pJobCompleted)
        {
            mUpgradeStatusInfo = upgradeStatusInfo;
            mTaskType = TYPE_UPGRADE_TASK;
            mTaskId = pId;
            mJobCompleted = pJobCompleted;
        }


        ///<summary>
        ///Changes the value of the mErrorMessage member.
        ///<param name="pErrorMessage">new Error Message Value</param>
        ///</summary>
        public void setErrorMessage(string pErrorMessage)
        {
            mErrorMessage = pErrorMessage;
        }

        public int getId()
        {
            return mTaskId;
        }
        /// <summary>
        /// Returns the value of the mTaskType member.
        /// </summary>
        public int getTaskType()
        {
            return mTaskType;
        }
        public bool isJobCompleted()
        {
            return mJobCompleted;
        }
        private string mErrorMessage;

        public string getErrorMessage()
        {
            return mErrorMessage;
        }

        /// <summary>
        /// Returns a list of T_Data[] updated with a new Scan Time (mLocalScanTime) and calculated delay.
        /// </summary>
        public T_Data[] GetData()
        {
            // Stays null when dataList is null, which is the case for the non-scan constructors.
            T_Data[] tDataArray = null;

            if (dataList != null)
            {
                int loop = 0;
                tDataArray = new T_Data[dataList.Count];

                foreach (T_Data tDataInstance in dataList)
                {

                    // "delay" is the time taken for this scan to complete and get its scan results returned from probe to server.
                    long threadQStartTime = System.Convert.ToDateTime(tDataInstance.LocalScanTime).Ticks;
                    // Convert.ToDateTime parses LocalScanTime with the current culture and throws
                    // FormatException on unparseable text; a null string gives DateTime.MinValue.
                    // The ticks go to Utility.getElapsedTime and the result is cast to int.
                    long dataDelay = Utility.getElapsedTime(threadQStartTime);
                    // Writes into the stored item itself, so the returned array shares items with
                    // dataList and each call recomputes the delay as of that call.
                    tDataInstance.DataDelay = (int)dataDelay;

                    tDataArray[loop++] = tDataInstance;
                }
            }
            return tDataArray;
        }

        /// <summary>
        /// Same pattern as GetData, applied to the T_DataWithState items.
        /// </summary>
        public T_DataWithState[] GetDataWithState()
        {
            T_DataWithState[] tDataArray = null;

            if (dataListWithState != null)
            {
                int loop = 0;
                tDataArray = new T_DataWithState[dataListWithState.Count];

                foreach (T_DataWithState tDataInstance in dataListWithState)
                {

                    // "delay" is the time taken for this scan to complete and get its scan results returned from probe to server.
                    long threadQStartTime = System.Convert.ToDateTime(tDataInstance.LocalScanTime).Ticks;
                    long dataDelay = Utility.getElapsedTime(threadQStartTime);
                    tDataInstance.DataDelay = (int)dataDelay;

                    tDataArray[loop++] = tDataInstance;
                }
            }
            return tDataArray;
        }

        /// <summary>
        /// Returns the live list, so additions by the caller change this response's contents.
        /// </summary>
        public List<T_Data> GetDataList()
        {
            return dataList;
        }

        public List<T_DataWithState> GetDataWithStateList()
        {
            return dataListWithState;
        }

        public T_AssetData[] getAssetJobResult()
        {
            return mAssetArray;
        }

        public T_RemoteExecutionTaskResult[] getRemoteExeJobResult()
        {
            return mRemoteExeTaskArray;
        }

        public T_ActionReport[] getRemediationJobResult()
        {
            return mRemediationTaskArray;
        }

        public T_UpgradeStatusInfo getUpgradeStatusInfo()
        {
            return mUpgradeStatusInfo;
        }

        /// <summary>
        /// Returns a formatted string that contains all values in this object.
        /// </summary>
        public string dumpToString()
        {
            // The end marker is appended once after each item whose Cooked array is non-null, and
            // null Cooked entries are skipped.
            StringBuilder dumpString = new StringBuilder("\n--- START RESPONSE OF SCAN DETAIL INFO----\n");

            if (dataList != null)
            {
                foreach (T_Data tDataInstance in dataList)
                {
                    dumpString.Append("Task id: ").Append(tDataInstance.TaskID).Append("\n");
                    dumpString.Append("Scan time: ").Append(tDataInstance.LocalScanTime).Append("\n");
                    dumpString.Append("Error: ").Append(tDataInstance.ErrorMessage).Append("\n");
                    dumpString.Append("Data Delay: ").Append(tDataInstance.DataDelay).Append("\n");

                    T_Cooked[] tCookedArray = tDataInstance.Cooked;

                    if (tCookedArray != null)
                    {
                        foreach (T_Cooked tCookedInstance in tCookedArray)
                        {
                            if (tCookedInstance != null)
                            {
                                dumpString.Append("   Scan Detail: ").Append(tCookedInstance.ScanDetail).Append("\n");
                                dumpString.Append("   Cooked Value: ").Append(tCookedInstance.CookedData).Append("\n");
                            }
                        }

                        dumpString.Append("--- END SCAN DETAIL INFO----");
                    }
                }
            }
            return dumpString.ToString();
        }

        /// <summary>
        /// Same walk as dumpToString, but each cooked entry is written on one line as scan detail
        /// and cooked value with no labels.
        /// </summary>
        public string dumpToString2()
        {
            StringBuilder dumpString = new StringBuilder("\n--- START RESPONSE OF SCAN DETAIL INFO----\n");

            if (dataList != null)
            {
                foreach (T_Data tDataInstance in dataList)
                {
                    dumpString.Append("Task id: ").Append(tDataInstance.TaskID).Append("\n");
                    dumpString.Append("Scan time: ").Append(tDataInstance.LocalScanTime).Append("\n");
                    dumpString.Append("Error: ").Append(tDataInstance.ErrorMessage).Append("\n");
                    dumpString.Append("Data Delay: ").Append(tDataInstance.DataDelay).Append("\n");

                    T_Cooked[] tCookedArray = tDataInstance.Cooked;

                    if (tCookedArray != null)
                    {
                        foreach (T_Cooked tCookedInstance in tCookedArray)
                        {
                            if (tCookedInstance != null)
                            {
                                dumpString.Append("   " + tCookedInstance.ScanDetail);
                                dumpString.Append(" " + tCookedInstance.CookedData).Append("\n");
                            }
                        }

                        dumpString.Append("--- END SCAN DETAIL INFO----");
                    }
                }
            }
            return dumpString.ToString();
        }

        public string getObjectInfo()
        {
            // For example task 42 of type 3 that finished gives "TaskId: 42\r\nTaskType:
            // 3\r\nIsJobCompleted: True".
            string retValue = string.Format("TaskId: {0}\r\nTaskType: {1}\r\nIsJobCompleted: {2}", mTaskId, mTaskType, mJobCompleted);
            return retValue;
        }

        /// <summary>
        /// Empties dataList and replaces the state list with the single given item, so GetData then
        /// returns an empty array and GetDataWithState returns one item.
        /// </summary>
        public void Tdata_2_TdataWithState(T_DataWithState tDataWithState)
        {
            dataList.Clear();
            if (dataListWithState != null)
                dataListWithState.Clear();
            dataListWithState.Add(tDataWithState);
        }

        /// <summary>
        /// Copies only type, id, completion flag and error message. The payload arrays, schedule
        /// type and JSON are left unset, dataList stays null, and the state list starts empty.
        /// </summary>
        public DTOResponse(DTOResponse Copythis)
        {
            mTaskType = Copythis.mTaskType;
            mTaskId = Copythis.mTaskId;
            mJobCompleted = Copythis.mJobCompleted;
            mErrorMessage = Copythis.mErrorMessage;
            dataListWithState = new List<T_DataWithState>();
        }

        /// <summary>
        /// Replaces the state list's contents with the array; a null array makes AddRange throw
        /// ArgumentNullException.
        /// </summary>
        public void setTdataWithState(T_DataWithState[] tDataWithState)
        {
            if (dataListWithState != null)
                dataListWithState.Clear();
            dataListWithState.AddRange(tDataWithState);
        }
    }
}
