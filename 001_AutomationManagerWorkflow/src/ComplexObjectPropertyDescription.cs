/*
 * Describes one named, typed property of a complex out-argument value.
 */
using System;

namespace AutomationManager.Workflow
{
	public class ComplexObjectPropertyDescription
	{
		public string Name { get; internal set; }
		public string DisplayName { get; internal set; }
		public string Description { get; internal set; }
		public Type Type { get; internal set; }
	}
}
