/*
 * Answers one yes/no query: whether downtime is set.
 */
namespace dradaria.agent.framework.util
{
	public interface IDownTimeHandler
	{
		bool IsDownTimeSet();
	}
}
