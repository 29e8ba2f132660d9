/*
 * Levels run from FATAL at 1 to ALL at 5; 0 has no name.
 */
namespace dradaria.agent.framework.util
{
	internal enum LogLevel
	{
		FATAL = 1,
		ERROR,
		INFO,
		DEBUG,
		ALL
	}
}
