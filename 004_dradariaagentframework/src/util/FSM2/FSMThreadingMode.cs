/*
 * Repeats the two threading modes as a separate type from the one in util.FSM.
 */
using System.Windows.Forms;

namespace dradaria.agent.framework.util.FSM2
{
	public enum FSMThreadingMode
	{
		NewThread,
		SameThread
	}
}
