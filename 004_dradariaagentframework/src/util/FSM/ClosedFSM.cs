/*
 * Calls the subclass's Setup from the base constructor, so states exist before Start; state-change
 * notifications are ignored.
 */
namespace dradaria.agent.framework.util.FSM
{
    public abstract class ClosedFSM<TEnum> : AbstractFSM<TEnum>
    {
        public ClosedFSM()
            : base()
        {
            Setup();
        }

        protected abstract void Setup();

        protected override void OnStateChanged(TEnum newState)
        {
            
        }
    }
}
