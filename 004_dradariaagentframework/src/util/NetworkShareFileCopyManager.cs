/*
 * Counts how many distinct tasks use each network path, keeping a static map from path to task IDs
 * that lives as long as the process. None of the methods takes nsfcmLock, so serializing
 * concurrent callers is left to them.
 */
using System;
using System.Collections.Generic;

namespace dradaria.agent.framework.util
{
    public class NetworkShareFileCopyManager
    {
        static Dictionary<string, List<int>> m_refList = new Dictionary<string, List<int>>();

        public static object nsfcmLock = new object();

        public static void incrementFileReference(string UNCPATH, int taskID)
        {
            if (m_refList.ContainsKey(UNCPATH))
            {
                // A task is recorded once per path, so adding task 5 twice still gives a count of
                // 1.
                if (!m_refList[UNCPATH].Contains(taskID))
                {
                    m_refList[UNCPATH].Add(taskID);
                }
            }
            else
            {
                List<int> taskIds = new List<int>();
                taskIds.Add(taskID);
                m_refList.Add(UNCPATH, taskIds);
            }
        }

        public static void decrementFileReference(string UNCPATH, int taskID)
        {
            if (m_refList.ContainsKey(UNCPATH))
            {
                if (m_refList[UNCPATH].Contains(taskID))
                {
                    m_refList[UNCPATH].Remove(taskID);
                }
                // The entry is dropped once its last task leaves, so unknown and released paths
                // both report 0. Keys compare case-sensitively.
                if (m_refList[UNCPATH].Count == 0)
                {
                    m_refList.Remove(UNCPATH);
                }
            }
        }

        public static long getFileReferenceCount(string UNCPath)
        {
            if ((m_refList.ContainsKey(UNCPath)) && (m_refList[UNCPath] != null))
            {
                return m_refList[UNCPath].Count;
            }

            return 0;
        }

    }
}
