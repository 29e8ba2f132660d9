/*
 * Groups what one remediation run needs (its result and request objects, a time limit, output size
 * limits and which kind of execution it is) into a mutable holder passed between callers. Each
 * property reads or writes its backing field directly with no checks, so zero, negative or null
 * values pass through unchanged.
 */
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework;

namespace dradaria.agent.tasks.tasktype
{
    public class RemediationParameters
    {
        private T_ActivityResult mActivityResult;
        private DTORequest mDtoRequest;
        private int executionTimeOutInMinutes;
        private int resultsOutputFileUncompressedLimitSize;
        private int resultsOutputLimitSize;
        private ExecutionType m_executionTypeSelection;
        public ExecutionType ExecutionTypeSelection
        {
            get { return m_executionTypeSelection; }
            set { m_executionTypeSelection = value; }
        }
        /// <summary>
        /// Because SelfHealing is 0 and fields start zeroed, a new instance selects SelfHealing
        /// until set otherwise.
        /// </summary>
        public enum ExecutionType
        {
            SelfHealing = 0,
            ServicePreExecution = 1,
        }

        public int ResultsOutputLimitSize
        {
            get { return resultsOutputLimitSize; }
            set { resultsOutputLimitSize = value; }
        }

        public int ResultsOutputFileUncompressedLimitSize
        {
            get { return resultsOutputFileUncompressedLimitSize; }
            set { resultsOutputFileUncompressedLimitSize = value; }
        }
        /// <summary>
        /// The unit is minutes; until assigned it stays 0.
        /// </summary>
        public int ExecutionTimeOutInMinutes
        {
            get {
                    return executionTimeOutInMinutes;
            }
            set {
                    executionTimeOutInMinutes = value;                
            }
        }        
        public T_ActivityResult ActivityResult
        {
            get { return mActivityResult; }
            set { mActivityResult = value; }
        }
        public DTORequest DtoRequest
        {
            get { return mDtoRequest; }
            set { mDtoRequest = value; }
        }
    }
}
