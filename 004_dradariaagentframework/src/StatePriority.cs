/*
 * Keeps a single shared table that maps integer state codes to priorities, loaded through the
 * inherited Load call when the instance is first built. Callers read priorities with GetOrder or
 * pick the higher-ranked of two codes with GetTopPriority. SetValue changes only the in-memory
 * table, while UpdateStatepriority merges a server-supplied array between Backup and Save calls.
 */
using System.Collections.Generic;
using dradaria.agent.framework.Configuration;
using dradaria.agent.framework.serverproxy;

namespace dradaria.agent.framework
{
    [ConfigurationFile("StatePriorityConfig.xml", "../config")]
    public class StatePriority : ConfigurationFile
    {
        public static StatePriority Instance
        {
            get { return instance; }
        }
        /// <summary>
        /// The static initializer runs the private constructor once, so the first use of Instance
        /// triggers Load.
        /// </summary>
        private static readonly StatePriority instance = new StatePriority();

        private StatePriority()
        {
            this.Load();
        }

        [ConfigurationItem]
        private DictionarySerializable<int, int> StateValues = new DictionarySerializable<int, int>();
        
        public int GetOrder(int StatusCode)
        {
            // A code with no entry yields 0, the same result as a code stored with priority 0.
            int priority=0;
            if (this.StateValues.TryGetValue(StatusCode, out priority))
            {
                return priority;
            }
            return priority;
        }
        public DictionarySerializable<int, int> StateInfo
        {
            get
            {
                return StateValues;

            }
            set 
            {
                StateValues = value;
            }
        }
        /// <summary>
        /// Adds or overwrites one entry without calling Save.
        /// </summary>
        public void SetValue(int StateCode,int Priority)
        {
            if (StateValues.ContainsKey(StateCode))
            {
                if (StateValues[StateCode] != Priority)
                {
                    StateValues[StateCode] = Priority;
                }
            }
            else 
            {
                StateValues.Add(StateCode, Priority);
            }
        }
        public int GetTopPriority(int StateCode1,int StateCode2)
        {
            // Ties go to StateCode2: with both codes unmapped, 0 > 0 is false, so StateCode2 is
            // returned.
            return GetOrder(StateCode1) > GetOrder(StateCode2) ? StateCode1 : StateCode2;
        }
        public void UpdateStatepriority(T_TasksStateStatusPriority[] cfgArray)
        {
            // Entries absent from cfgArray are kept; only listed codes are added or overwritten.
            Backup();
            foreach (T_TasksStateStatusPriority item in cfgArray)
            {
                // int.Parse throws on non-numeric text, which stops the loop before Save and
                // leaves earlier items merged in memory.
                int stateCode = int.Parse(item.TaskState.ToString());
                int priority = int.Parse(item.Priority.ToString());
                if (!StateValues.ContainsKey(stateCode))
                {
                    StateValues.Add(stateCode, priority);
                }
                else if (StateValues[stateCode] != priority)
                {
                    StateValues[stateCode] = priority;
                }
            }
            Save();
        }
    }
}
