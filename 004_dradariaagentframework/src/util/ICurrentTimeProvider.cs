/*
 * Supplies local and UTC time, so callers can be given a fixed clock.
 */
using System;

namespace dradaria.agent.framework.util
{	
	public interface ICurrentTimeProvider
	{
		DateTime Now();
		DateTime UtcNow();
	}
}
