/*
 * Describes one activity of a policy: its type and display data, its in- and out-arguments, its
 * child sequences and its place in the tree. Instances are created only inside the library. The
 * draft methods build in-arguments for this activity that hold either a reference or a literal
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AutomationManager.Workflow
{
	public class ActivityDescription
	{
		// Valid when not created from design mode
		public Type Type { get; internal set; }

		// Valid when not created from design mode
		public string DisplayName { get; internal set; }

		// Valid when not created from design mode
		public string TypeDescription { get; internal set; }

		// Valid when not created from design mode
		public string Moniker { get; internal set; }

		// Valid when not created from design mode
		public SequenceDescription ParentSequence { get; internal set; }

		public IEnumerable<InArgumentDescription> InArguments { get; internal set; }

		public IEnumerable<OutArgumentDescription> OutArguments { get; internal set; }

		public IEnumerable<SequenceDescription> SubSequences { get; internal set; }

		public bool IsGlobal { get; internal set; }

		public PolicyDescription Policy { get; internal set; }

		internal ActivityDescription()
		{

		}

		public override string ToString()
		{
			return string.Format("{0} ({1})", DisplayName, Type);
		}

		/// <summary>
		/// Walks up through the parent activities of the enclosing sequences and yields the nearest
		/// first. The activity itself is not yielded, and the walk stops at a sequence with no
		/// parent activity.
		/// </summary>
		public IEnumerable<ActivityDescription> GetAncestors()
		{
			for(ActivityDescription a = this; a.ParentSequence != null && a.ParentSequence.Parent != null; )
			{
				a = a.ParentSequence.Parent;
				yield return a;
			}
		}

		/// <summary>
		/// Draft with a reference value: linkSourceVariableName becomes the expression, and
		/// linkSourcePropertyName, which may be null, selects a property of the linked value.
		/// </summary>
		public InArgumentDescription CreateInArgumentDraft(string name, string displayName, Type type, string linkSourceVariableName, string linkSourcePropertyName, string displayValue)
		{
			return new SimpleInArgumentDescription
			{
				Parent = this,
				Name = name,
				DisplayName = displayName,
				DisplayValue = displayValue,
				Type = type,
				Value = new InArgumentValue(InArgumentExpressionType.Reference, linkSourceVariableName),
				SourceValuePropertyName = linkSourcePropertyName
			};
		}

		public InArgumentDescription CreateInArgumentDraft(string name, string displayName, Type type, string value, string displayValue)
		{
			return new SimpleInArgumentDescription
			{
				Parent = this,
				Name = name,
				DisplayName = displayName,
				DisplayValue = displayValue,
				Type = type,
				Value = new InArgumentValue(InArgumentExpressionType.Literal, value)
			};
		}
	}
}
