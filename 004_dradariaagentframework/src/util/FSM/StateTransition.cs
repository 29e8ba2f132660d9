/*
 * The base transition always permits exit. The explicit variant permits exit only when a
 * ComputeExitCondition handler is attached and returns true; with several handlers, only the last
 * handler's result counts.
 */
namespace dradaria.agent.framework.util.FSM
{
    public class StateTransition<TEnum> : IStateTransition<TEnum>
    {
        protected State<TEnum> nextState;

        public State<TEnum> NextState
        {
            get { return nextState; }
            set { nextState = value; }
        }

        internal virtual bool DoComputeExitCondition()
        {
            return true;
        }
    }

    public class ExplicitStateTransition<TEnum> : StateTransition<TEnum>, IStateTransition<TEnum>
    {
        public delegate bool ComputeExitConditionDelegate();
        public event ComputeExitConditionDelegate ComputeExitCondition;

        internal override bool DoComputeExitCondition()
        {
            return ComputeExitCondition != null && ComputeExitCondition();
        }
    }
}
