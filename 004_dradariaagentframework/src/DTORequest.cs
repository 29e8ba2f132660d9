using System;
using System.Collections;
using System.Collections.Generic;
using dradaria.agent.framework.serverproxy;

namespace dradaria.agent.framework
{
    /// <summary>
    /// A task request handed to a module's Execute. The request and its parameter table are kept
    /// between runs of the task, so a module can keep state in the table; the thresholds give the
    /// state of each scan detail (ThresholdEngine).
    /// </summary>
    public class DTORequest
    {
        private int mTaskId;
        private int mServiceId;
        private Hashtable mTaskParameter;
        private Dictionary<string, ThresholdParams> mThresholdParamList;
        private bool mFirstScan = true;

        public DTORequest(int taskId, int serviceId, Hashtable taskParameter, Dictionary<string, ThresholdParams> thresholdParamList)
        {
            mTaskId = taskId;
            mServiceId = serviceId;
            mTaskParameter = taskParameter;
            mThresholdParamList = thresholdParamList;
        }

        public int TaskID
        {
            get { return mTaskId; }
        }

        public int ServiceID
        {
            get { return mServiceId; }
        }

        /// <summary>
        /// The task state of the last evaluation (ThresholdEngine); LastState is the one before it.
        /// </summary>
        public int CurrentState { get; set; }
        public int LastState { get; set; }
        public T_SelfHealing SelfhealStatus { get; set; }
        public DTO_Request_Schedule[] Schedules { get; set; }
        public string RemoteExecutionType { get; set; }
        public string TaskStatusSendByDMS { get; set; }
        public DateTime LastUTCScanTime { get; set; }

        public Hashtable getTaskParameter()
        {
            return mTaskParameter;
        }

        public bool isFirstScan()
        {
            return mFirstScan;
        }

        public void setFirstScan(bool firstScan)
        {
            mFirstScan = firstScan;
        }

        public Dictionary<string, ThresholdParams> getThresholdParamList()
        {
            return mThresholdParamList;
        }
    }
}
