/*
 * Exposes the workflow's start parameters as one global activity whose out-arguments are the
 * parameters, each referenced by its own name. Writing an out-argument copies the edits back onto
 * the StartParameterDescription it came from. It then relinks every in-argument that referenced
 * the old name, so a rename keeps existing links.
 */
using System.Collections.Generic;
using System.Linq;

namespace AutomationManager.Workflow.ActivityAccessors
{
	public class StartParametersAccessor : IActivityAccessor
	{
		/// <summary>
		/// A null DefaultValue becomes an empty string; any other value is stored as its string
		/// form.
		/// </summary>
		public OutArgumentDescription Read(StartParameterDescription startParameter, ActivityDescription parent)
		{
			return new OutArgumentDescription
			{
				Name = startParameter.Name,
				DisplayName = startParameter.DisplayName,
				Type = startParameter.Type,
				DefaultValue = startParameter.DefaultValue != null ? startParameter.DefaultValue.ToString() : string.Empty,
				ReferenceValue = startParameter.Name,
				SourceObject = startParameter,
				Parent = parent,
			};
		}

		public ActivityDescription Read(object activityObj, RawPolicyData data)
		{
			ActivityDescription result = new ActivityDescription()
			{
				InArguments = Enumerable.Empty<InArgumentDescription>(),
				OutArguments = Enumerable.Empty<OutArgumentDescription>(),
				SubSequences = Enumerable.Empty<SequenceDescription>(),
				IsGlobal = true,
				Type = typeof(IEnumerable<StartParameterDescription>),
			};

			if (activityObj == null)
			{
				return result;
			}

			IEnumerable<StartParameterDescription> startParameters = (IEnumerable<StartParameterDescription>) activityObj;

			// Each out-argument gets the result as Parent, and ToList keeps those objects stable
			// across enumerations.
			result.OutArguments = startParameters.Select(inputParam => Read(inputParam, result)).ToList();

			return result;
		}

		public IEnumerable<object> GetSubSequenceObjects(object activityObj, RawPolicyData data)
		{
			return Enumerable.Empty<object>();
		}

		public void WriteInArgument(InArgumentDescription inArg, RawPolicyData data)
		{
			throw new System.NotSupportedException("Input Parameters and Global Variables objects cannot contain InArgs.");
		}

		public void WriteOutArgument(OutArgumentDescription outArg, RawPolicyData data)
		{
			PolicyDescription policy = outArg.Parent.Policy;

			StartParameterDescription inputParameter = (StartParameterDescription) outArg.SourceObject;

			// The old name is captured before the rename because in-arguments still hold it as
			// their reference expression. For example, renaming count to total relinks every
			// reference whose expression is count.
			string originalVariableName = inputParameter.Name;

			inputParameter.Name = outArg.Name;
			inputParameter.DisplayName = outArg.DisplayName;
			inputParameter.Type = outArg.Type;
			inputParameter.DefaultValue = outArg.DefaultValue;

			outArg.ReferenceValue = inputParameter.Name;

			IEnumerable<InArgumentDescription> inArgs = policy.Find<InArgumentDescription>(a =>
				a.Value != null &&
				a.Value.IsReference &&
				a.Value.Expression == originalVariableName);

			foreach (InArgumentDescription inArg in inArgs)
			{
				policy.Editor.LinkArguments(outArg, inArg);
			}
		}

		public void EnsureConsistencyOfDependentData(ActivityDescription activityDescription)
		{

		}
    }
}
