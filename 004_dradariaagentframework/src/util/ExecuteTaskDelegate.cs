/*
 * Delegate type for a task callback that takes one untyped argument.
 */
namespace dradaria.agent.framework.util
{
	public delegate void ExecuteTaskDelegate(object arg);
}
