/*
 * Tracks whether downtime is in effect. A process-wide singleton keeps a set of task IDs under one
 * lock, and downtime counts as set when the appliance configuration enables scheduled downtime or
 * at least one task ID is listed.
 */
using System;
using System.Collections.Generic;

namespace dradaria.agent.framework.util
{
    public class DownTimeHandler : IDownTimeHandler
    {
        private DownTimeHandler() { }

        private static readonly DownTimeHandler instance = new DownTimeHandler();

        public static DownTimeHandler Instance
        {
            get { return instance; }
        }

        private object downTimeListLock = new object();

        List<string> downTimeTaskList = new List<string>();

        public void AddTaskToList(string Taskid)
        {
            lock (downTimeListLock)
            {
                // Duplicates are ignored, so one removal clears a task however often it was added.
                if (!(downTimeTaskList.Contains(Taskid)))
                    downTimeTaskList.Add(Taskid);
            }
        }
        public string listTasksInDownTime()
        {
            lock (downTimeListLock)
            {
                // An empty list yields an empty string; ["7","9"] yields "7 , 9".
                return string.Join(" , ", this.downTimeTaskList.ToArray());
            }
        }
        public bool ReomveFromTaskList(string Taskid)
        {
            lock (downTimeListLock)
            {
                return downTimeTaskList.Remove(Taskid);
            }
        }
        public bool IsDownTimeSet()
        {
            // The configuration flag is read outside the lock and short-circuits the list check.
            if (ApplianceConfig.Instance.ScheduledDowntimeEnabled)
            {
                return true;
            }

            lock (downTimeListLock)
            {
                if (this.downTimeTaskList.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
