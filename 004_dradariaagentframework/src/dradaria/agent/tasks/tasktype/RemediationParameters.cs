using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework;

namespace dradaria.agent.tasks.tasktype
{
    public class RemediationParameters
    {
        private T_ActivityResult mActivityResult;
        private DTORequest mDtoRequest;
        private int executionTimeOutInHours;
        private int resultsOutputFileUncompressedLimitSize;
        private int resultsOutputLimitSize;
        private ExecutionType m_executionTypeSelection;
        public ExecutionType ExecutionTypeSelection
        {
            get { return m_executionTypeSelection; }
            set { m_executionTypeSelection = value; }
        }
        /// <summary>
        /// SelfHealing is 0, so a new instance defaults to it until set.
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
        /// The backing field is named in hours but the property is named in minutes; the value
        /// passes through unchanged.
        /// </summary>
        public int ExecutionTimeOutInMinutes
        {
            get {
                    return executionTimeOutInHours;
            }
            set {
                    executionTimeOutInHours = value;                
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
