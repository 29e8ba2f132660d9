/*
 * Threading-mode choice and the transition contract for the state machine.
 */
namespace dradaria.agent.framework.util.FSM
{
	public enum FSMThreadingMode
	{
		NewThread,
		SameThread
	}

	internal interface IStateTransition<TEnum>
	{
		State<TEnum> NextState
		{
			get;
		}
	}
}
