using System;
using System.Collections.Generic;
using System.Linq;

namespace AutomationManager.Workflow
{

	/// <summary>
	/// An output of an activity; ReferenceValue is the expression that in-arguments use to
	/// reference it.
	/// </summary>
	public class OutArgumentDescription
	{
		// Valid if not created from design mode
		public string Name { get; internal set; }

		// Valid if not created from design mode
		public string DisplayName { get; internal set; }

		// Valid if not created from design mode
		public string Description { get; internal set; }

		// Valid if not created from design mode
		public Type Type { get; internal set; }

		// Valid if not created from design mode
		public ActivityDescription Parent { get; internal set; }

		// Valid if not created from design mode
		public bool IsInnerScopeArgument { get; internal set; }

		// Valid if not created from design mode
		public IEnumerable<ComplexObjectPropertyDescription> ComplexObjectProperties { get; internal set; }

		// Valid if not created from design mode
		public object DefaultValue { get; internal set; }

		// Valid if not created from design mode
		public string ReferenceValue { get; internal set; }

		// Valid if not created from design mode
		public object SourceObject { get; internal set; }

		internal OutArgumentDescription()
		{
			
		}

		public override string ToString()
		{
			// The reference suffix is omitted when ReferenceValue is null.
			string refValueStr = ReferenceValue != null ? string.Format(" -> [{0}]", ReferenceValue) : string.Empty;
			return string.Format("{0} {1}{2}", Type, Name, refValueStr);
		}
	}
}
