/*
 * Converts between workflow sequence objects and SequenceDescription. Read uses reflection to take
 * DisplayName and Variables from any object that exposes them, and it leaves Activities unset for
 * separate reading through GetActivityObjects. AddVariable works the other way, building a typed
 * Variable<T> and adding it to the Variables collection of the sequence's designer model item,
 * which it finds through RawPolicyData.WorkflowModel.
 */
namespace AutomationManager.Workflow
{
    using System;
    using System.Activities;
    using System.Collections.Generic;
    using System.Linq;

    using AutomationManager.Common.Helpers;
    using AutomationManager.Workflow.Utilities;

    public class SequenceAccessor
    {
        public SequenceDescription Read(object policySequenceObject)
        {
            var type = policySequenceObject.GetType();

            var name = type.GetPropertyValue<string>(policySequenceObject, "DisplayName");
            var variables = type.GetPropertyValue<IEnumerable<Variable>>(policySequenceObject, "Variables");

            var sequence = new SequenceDescription
            {
                Name = name,
                Variables = new List<VariableDescription>(variables.Select(this.ReadVariable))
            };

            // Back-references are set after the list is built, so each variable's Parent is the
            // very sequence being returned.
            foreach (var variable in sequence.Variables)
            {
                variable.Parent = sequence;
            }

            return sequence;
        }

        /// <summary>
        /// Gets activities from a sequence object.
        /// </summary>
        /// <param name="policySequenceObject">A sequence object of type <see cref="Sequence"/>. Used object type should be defined by consuming <see cref="AutomationManager.Workflow.PolicyReaderWriter"/>.</param>
        /// <returns>A collection of activity object instances. Used object types should be defined by consuming <see cref="AutomationManager.Workflow.PolicyReaderWriter"/>.</returns>
        public IEnumerable<object> GetActivityObjects(object policySequenceObject)
        {
            var type = policySequenceObject.GetType();
            return type.GetPropertyValue<IEnumerable<Activity>>(policySequenceObject, "Activities");
        }

        public void AddVariable(SequenceDescription sequence, string variableName, Type variableType, RawPolicyData rawPolicyData, object defaultValue)
        {
            // For example, typeof(int) gives Variable<int>.
            var genericVariableType = typeof(Variable<>).MakeGenericType(variableType);

            // An empty string counts as no default, so it never reaches Convert.ChangeType, which
            // would throw when converting it to a type such as int.
            if (defaultValue is string && defaultValue.ToString() == string.Empty)
            {
                defaultValue = null;
            }

            // The constructor arguments are either the name alone or the name followed by the
            // typed default, matching the two Variable<T> constructors.
            var typeArgumentsDefinition = new List<object>{ variableName };
                
            if (defaultValue != null)
            {
                // ChangeType turns a value such as "5" into 5 for int and throws when the value
                // cannot be converted.
                defaultValue = Convert.ChangeType(defaultValue, variableType);
                typeArgumentsDefinition = typeArgumentsDefinition.Concat(new[] { defaultValue }).ToList();
            }

            var variable = (Variable)Activator.CreateInstance(genericVariableType, typeArgumentsDefinition.ToArray());
            
            var sequenceModelItem = this.FindSequenceModelItem(sequence, rawPolicyData);
            sequenceModelItem.Properties["Variables"].Collection.Add(variable);
        }

        private VariableDescription ReadVariable(Variable variable)
        {
            object defaultValue = null;
            if (variable.Default != null)
            {
                // The default is read through the expression's Value property by reflection, which
                // gives the literal value stored there.
                defaultValue = ReflectionHelper.GetPropertyValue<object>(variable.Default, "Value");
            }

            return new VariableDescription(variable.Name, variable.Type, defaultValue);
        }

        /// <summary>
        /// The sequence item is the grandparent of its first ordinary activity: that activity's
        /// parent is the Activities collection, and the collection's parent is the sequence. Global
        /// activities and those shown as "ErrorActivity" are skipped. When no activity qualifies,
        /// the item held in the root's Content is used.
        /// </summary>
        private System.Activities.Presentation.Model.ModelItem FindSequenceModelItem(SequenceDescription sequence, RawPolicyData rawPolicyData)
        {
            var firstActivity = sequence.Activities.FirstOrDefault(activityDescription => !activityDescription.IsGlobal && activityDescription.DisplayName != "ErrorActivity");
            if (firstActivity == null)
            {
                return rawPolicyData.WorkflowModel.Root.Content.Value;
            }

            var activityModelItem = rawPolicyData.WorkflowModel.FindByMoniker(firstActivity.Moniker);
            return activityModelItem.Parent.Parent;
        }
    }
}
