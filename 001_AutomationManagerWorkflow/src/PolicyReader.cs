/*
 * Builds a PolicyDescription tree from RawPolicyData. Read finds the PolicySequence at the
 * workflow root. ReadSequence and ReadActivity then call each other recursively: each activity
 * object becomes a description through its matching accessor, and its sub-sequence objects become
 * SequenceDescriptions in turn. Parent links are set on the way back up. Afterwards the global
 * variables, input parameters and output parameters are read as extra activities placed at the
 * start and end of the top sequence. Finally a PolicyEditor is attached, and every activity gets
 * its policy reference and a consistency pass.
 */
using System;
using System.Activities.Presentation.Model;
using System.Linq;
using AutomationManager.Common;
using AutomationManager.Workflow.ActivityAccessors;
using AutomationManager.Workflow.Utilities;
using PolicyExecutor;

namespace AutomationManager.Workflow
{
    public class PolicyReader
    {
        private readonly RawPolicyDataFormat _rawPolicyDataFormat;

        public PolicyReader(RawPolicyDataFormat rawPolicyDataFormat)
        {
            _rawPolicyDataFormat = rawPolicyDataFormat;
        }

        /// <summary>
        /// Throws NullReferenceException for null data. A root that is not a PolicySequence but has
        /// content is replaced by its content's value. The result is then cast to PolicySequence,
        /// so any other type throws InvalidCastException.
        /// </summary>
        public PolicyDescription Read(RawPolicyData rawPolicyData)
        {
            if (rawPolicyData == null)
            {
                throw new NullReferenceException("Raw policy data is null");
            }

            var root = rawPolicyData.WorkflowModel.Root;
            if (root.ItemType != typeof(PolicySequence) && root.Content != null)
            {
                root = root.Content.Value;
            }

            PolicySequence policySequence = (PolicySequence)root.GetCurrentValue();

            PolicyDescription policy = ReadPolicy(policySequence, rawPolicyData);


            // Global parameters are read after the main sequence so they can be added to its ends.
            // The editor is created after that, because AddStartVariable looks up these global
            // activities on the policy.
            ReadAllGlobalParameters(policy, rawPolicyData);
            policy.Editor = new PolicyEditor(_rawPolicyDataFormat, rawPolicyData, policy);

            
            // Runs after the global activities are added, so they also get Policy set and go
            // through their accessor's EnsureConsistencyOfDependentData.
            foreach (var activity in policy.Find<ActivityDescription>())
            {
                activity.Policy = policy;
                _rawPolicyDataFormat.ActivityAccessors.GetAccessorByType(activity.Type).EnsureConsistencyOfDependentData(activity);
            }
            
            return policy;
        }

        /// <summary>
        /// ReadActivity returns null for objects with no accessor. Those nulls stay in the
        /// Activities list and are skipped only when parent links are set.
        /// </summary>
        private SequenceDescription ReadSequence(object sequence, RawPolicyData rawPolicyData)
        {
            SequenceDescription acquiredSequenceDescription = _rawPolicyDataFormat.SequenceAccessor.Read(sequence);

            // ToList reads every activity now, so the loop below sets ParentSequence on the same
            // objects that are stored; a lazy Select would build new descriptions on each
            // enumeration.
            acquiredSequenceDescription.Activities = _rawPolicyDataFormat.SequenceAccessor.GetActivityObjects(sequence)
                                                        .Select(activity => ReadActivity(activity, rawPolicyData))
                                                        .ToList();

            foreach (var activity in acquiredSequenceDescription.Activities)
            {
                if (activity != null)
                {
                    activity.ParentSequence = acquiredSequenceDescription;
                }
            }

            return acquiredSequenceDescription;
        }

        /// <summary>
        /// Any exception while reading the activity or its sub-sequences is wrapped in
        /// AutomationObjectNotSupportedException. The type name it carries is a ScriptActivity's
        /// TypeName, or otherwise the object's ToString. Nested reads happen inside this try, so an
        /// error deep in a sub-sequence is wrapped again by each enclosing activity.
        /// </summary>
        private ActivityDescription ReadActivity(object activity, RawPolicyData rawPolicyData)
        {
            try
            {
                IActivityAccessor accessor = _rawPolicyDataFormat.ActivityAccessors.GetAccessor(activity);

                if (accessor == null)
                {
                    return null;
                }

                ActivityDescription description = accessor.Read(activity, rawPolicyData);

                // ToArray reads sub-sequences eagerly inside the try, so their failures are caught
                // here and the parent links below land on the stored objects.
                description.SubSequences = accessor.GetSubSequenceObjects(activity, rawPolicyData)
                                                    .Select(sequence => ReadSequence(sequence, rawPolicyData)).ToArray();

                foreach (var subSequence in description.SubSequences)
                {
                    subSequence.Parent = description;
                }
                
                return description;
            }
            catch (Exception ex)
            {
                var scriptActivity = activity as ScriptActivity;

                var activityType = scriptActivity != null
                    ? scriptActivity.TypeName
                    : activity.ToString();

                throw new AutomationObjectNotSupportedException(
                    "Cannot read an automation object", ex, activityType);
            }
        }
        
        /// <summary>
        /// The top sequence is the PolicySequence itself, read like any other sequence.
        /// </summary>
        private PolicyDescription ReadPolicy(PolicySequence policy, RawPolicyData rawPolicyData)
        {
            return new PolicyDescription
            {
                NamingScheme = new PolicyNamingScheme(),
                Sequence = ReadSequence(policy, rawPolicyData)
            };
        }

        /// <summary>
        /// Reads one global collection through the accessor chosen for that object. It places the
        /// result under the top sequence and takes its display name and moniker from the naming
        /// scheme for the given kind.
        /// </summary>
        private ActivityDescription ReadGlobalParameters(object paramsObject, 
            GlobalActivityType globalActivityType, PolicyDescription policy, RawPolicyData rawPolicyData)
        {
            GlobalActivityNamingScheme namingInfo = policy.NamingScheme.GetNamingInfoForGlobalActivity(globalActivityType);


            ActivityDescription globalParameters = _rawPolicyDataFormat.ActivityAccessors.GetAccessor(paramsObject)
                                                                        .Read(paramsObject, rawPolicyData);
            globalParameters.ParentSequence = policy.Sequence;
            globalParameters.DisplayName = namingInfo.DispalyName;
            globalParameters.Moniker = namingInfo.Moniker;

            return globalParameters;
        }

        /// <summary>
        /// Resulting order in the top sequence: global variables, input parameters, the original
        /// activities, then output parameters.
        /// </summary>
        private void ReadAllGlobalParameters(PolicyDescription policy, RawPolicyData rawPolicyData)
        {
            ActivityDescription globalVarsDesc = ReadGlobalParameters(rawPolicyData.PolicyModel.GlobalVariables,
                                                                    GlobalActivityType.GlobalVariables,
                                                                    policy, rawPolicyData);

            ActivityDescription startParametersDesc = ReadGlobalParameters(rawPolicyData.PolicyModel.InputParameters,
                                                                    GlobalActivityType.InputParameters,
                                                                    policy, rawPolicyData);

            policy.Sequence.Activities = new[] { globalVarsDesc, startParametersDesc }.Concat(policy.Sequence.Activities);

            // Output parameters are passed as one tuple of the raw outputs, the link manager and
            // the policy, so the accessor chosen for that object gets all three.
            var outputParametersData = Tuple.Create(rawPolicyData.OutputParameters, rawPolicyData.LinkManager, policy);

            ActivityDescription endParametersDesc = ReadGlobalParameters(outputParametersData,
                                                                    GlobalActivityType.OutputParameters,
                                                                    policy, rawPolicyData);

            policy.Sequence.Activities = policy.Sequence.Activities.Concat(new[] { endParametersDesc });
        }
    }
}
