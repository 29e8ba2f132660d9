/*
 * Holds a list of registry entries together with the time they were created.
 */
using System;
using System.Collections.Generic;

namespace dradaria.agent.framework.PatchManagement.Persistence
{
	public class RegistryProfile
	{
		public List<RegistryEntry> Entries { get; set; }

		public DateTime Created { get; set; }
	}
}
