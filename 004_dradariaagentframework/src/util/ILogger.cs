/*
 * Reports exceptions with a message and logs formatted text.
 */
using System;

namespace dradaria.agent.framework.util
{
	public interface ILogger
	{
		void Report(string message, Exception ex);
		void Log(string format, params object[] values);
	}
}
