/*
 * Four actions on a job, numbered 0 to 3 in the declared order.
 */
namespace dradaria.agent.framework.util
{
	public enum JobAction
	{
		CancelJob,
		PauseJob,
		RestartJob,
		ResumeJob
	}


}
