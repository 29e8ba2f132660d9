/*
 * Applies edits to a policy in two places at once: the PolicyDescription object graph and the
 * RawPolicyData workflow model it was read from. Argument edits first change the description
 * object, then go through Update. Update looks up the IActivityAccessor for the parent activity's
 * type, writes the argument into the raw data and lets the accessor re-sync data that depends on
 * it. Variable and start-parameter edits change the raw model directly. They then replace the
 * description's collections with new sequences built by Concat or Except. The editor holds no
 * state beyond the three objects passed to its constructor.
 */
using System;
using System.Linq;
using System.Reflection;
using AutomationManager.Workflow.ActivityAccessors;
using PolicyExecutor;

namespace AutomationManager.Workflow
{
    public class PolicyEditor : IPolicyEditor
    {
        private readonly RawPolicyData _rawPolicyData;
        private readonly RawPolicyDataFormat _rawPolicyDataFormat;
        /// <summary>
        /// Used only by AddStartVariable, to find the global activity that owns a new start
        /// parameter.
        /// </summary>
        private readonly PolicyDescription _policyDescription;

        public PolicyEditor(RawPolicyDataFormat rawPolicyDataFormat, RawPolicyData rawPolicyData, PolicyDescription policyDescription)
        {
            _rawPolicyData = rawPolicyData;
            _rawPolicyDataFormat = rawPolicyDataFormat;
            _policyDescription = policyDescription;
        }

        /// <summary>
        /// The argument is written before EnsureConsistencyOfDependentData so the accessor sees the
        /// new value when it re-syncs the parent activity. arg.Parent must be set, since its Type
        /// selects the accessor.
        /// </summary>
        public void Update(InArgumentDescription arg)
        {
            var accessor = _rawPolicyDataFormat.ActivityAccessors.GetAccessorByType(arg.Parent.Type);
            accessor.WriteInArgument(arg, _rawPolicyData);
            accessor.EnsureConsistencyOfDependentData(arg.Parent);
        }

        public void Update(OutArgumentDescription arg)
        {
            var accessor = _rawPolicyDataFormat.ActivityAccessors.GetAccessorByType(arg.Parent.Type);
            accessor.WriteOutArgument(arg, _rawPolicyData);
            accessor.EnsureConsistencyOfDependentData(arg.Parent);
        }

        /// <summary>
        /// The properties change on the description only; they reach the raw data through Update,
        /// so skipping that call would leave the two models out of step.
        /// </summary>
        public void Edit(OutArgumentDescription editedArgument, string name, string displayName, object defaultValue)
        {
            editedArgument.Name = name;
            editedArgument.DisplayName = displayName;
            editedArgument.DefaultValue = defaultValue;

            this.Update(editedArgument);
        }

        /// <summary>
        /// The target's expression becomes the source's ReferenceValue. propertyName records which
        /// property of the source value is read.
        /// </summary>
        public void LinkArguments(OutArgumentDescription sourceArgument, InArgumentDescription targetArgument, string propertyName)
        {
            targetArgument.Value.ExpressionType = InArgumentExpressionType.Reference;
            targetArgument.Value.Expression = sourceArgument.ReferenceValue;
            targetArgument.SourceValuePropertyName = propertyName;

            this.Update(targetArgument);
        }

        /// <summary>
        /// SourceValuePropertyName is cleared because a literal reads no property of another
        /// output.
        /// </summary>
        public void SetLiteralValue(InArgumentDescription argument, string value)
        {
            argument.Value.ExpressionType = InArgumentExpressionType.Literal;
            argument.Value.Expression = value;
            argument.SourceValuePropertyName = null;

            this.Update(argument);
        }

        /// <summary>
        /// Resets the argument to an empty literal and also drops its display value, so no trace of
        /// an earlier link or literal remains.
        /// </summary>
        public void CleanValue(InArgumentDescription argument)
        {
            argument.DisplayValue = null;
            argument.Value.ExpressionType = InArgumentExpressionType.Literal;
            argument.Value.Expression = null;
            argument.SourceValuePropertyName = null;

            this.Update(argument);
        }

        public void SetDisplayValue(InArgumentDescription argument, string newDisplayValue)
        {
            argument.DisplayValue = newDisplayValue;

            this.Update(argument);
        }

        /// <summary>
        /// Searches the whole workflow model for Variable items and removes the first one whose
        /// Name equals variable.Name. Type and parent sequence are not compared, so when two
        /// sequences share a name the first one found is removed. If nothing matches, the method
        /// returns and the description is left untouched as well.
        /// </summary>
        public void Delete(VariableDescription variable)
        {
            var variables = _rawPolicyData.WorkflowModel.Find
                                (_rawPolicyData.WorkflowModel.Root, typeof (System.Activities.Variable));

            var variableItem = variables
                                .FirstOrDefault(vi => ((System.Activities.Variable)vi.GetCurrentValue()).Name == variable.Name);

            if (variableItem == null)
            {
                return;
            }

            // The variable object is removed from its parent model item through that item's
            // Remove(object) method, which is found by reflection.
            var parenRemoveMethod = variableItem.Parent.GetType().GetMethod("Remove", new[] {typeof (object)});
            parenRemoveMethod.Invoke(variableItem.Parent, new[] {variableItem.GetCurrentValue()});

            // Except uses VariableDescription.Equals, so the entry that is dropped is the one with
            // the same name and type.
            variable.Parent.Variables = variable.Parent.Variables.Except(new[] {variable});
        }

        /// <summary>
        /// Writes the variable into the raw sequence through the sequence accessor. It then creates
        /// the matching description, appends it to the parent's Variables and returns it.
        /// </summary>
        public VariableDescription AddVariable(SequenceDescription parentSequence, string varName, Type varType, object defaultValue)
        {
            var sequenceAccessor = _rawPolicyDataFormat.SequenceAccessor;
            sequenceAccessor.AddVariable(parentSequence, varName, varType, _rawPolicyData, defaultValue);

            var newVariable = new VariableDescription(varName, varType, defaultValue, parentSequence);

            parentSequence.Variables = parentSequence.Variables.Concat(new[] {newVariable});

            return newVariable;
        }

        public OutArgumentDescription AddStartVariable(string varName,
            string varDisplayName,
            Type varType, object defaultValue,
            GlobalActivityType parameterType)
        {
            StartParameterDescription newStartVariable = new StartParameterDescription(varName, varDisplayName, varType, defaultValue);

            if (parameterType == GlobalActivityType.GlobalVariables)
            {
                _rawPolicyData.PolicyModel.GlobalVariables.Add(newStartVariable);
            }
            else
            {
                _rawPolicyData.PolicyModel.InputParameters.Add(newStartVariable);
            }

            // The parent activity is the one of the collection just written to, so the output
            // parameters, which hold no out arguments, are never the parent.
            ActivityDescription parentActivity = _policyDescription.GetGlobalActivity(
                parameterType == GlobalActivityType.GlobalVariables ? GlobalActivityType.GlobalVariables : GlobalActivityType.InputParameters);

            // StartParametersAccessor builds the out argument from the new parameter. The argument
            // is appended to the global activity, so the description shows it without reading the
            // policy again.
            StartParametersAccessor accessor = new StartParametersAccessor();
            OutArgumentDescription outArgument = accessor.Read(newStartVariable, parentActivity);

            parentActivity.OutArguments = parentActivity.OutArguments.Concat(new[] { outArgument });

            return outArgument;
        }

        /// <summary>
        /// Points the output at the variable by its name and writes the change back through Update.
        /// </summary>
        public void SetOutputArgumentToReference(OutArgumentDescription outArg, VariableDescription variable)
        {
            outArg.ReferenceValue = variable.Name;
            this.Update(outArg);
        }
    }
}
