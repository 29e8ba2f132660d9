/*
 * Reads a for-each loop like any activity but marks its ItemValue output as scoped to the loop
 * body and exposes the Each sequence as nested content. When asked to keep data consistent, it
 * copies the nested property list of the output that feeds the CollectionName input onto the
 * ItemValue output. The loop item then shows the same fields as the collection's source.
 */
using AutomationManager.Common.Helpers;
using AutomationManager.Workflow.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace AutomationManager.Workflow.ActivityAccessors
{
    public class ForEachActivityAccessor : ActivityAccessor
    {
        /// <summary>
        /// Both names are taken from ForEachLoop members by expression, so they match the property
        /// names the base reader reports.
        /// </summary>
        private static readonly string _collectionValuePropertyName = ReflectionHelper.GetPropertyName<PolicyExecutor.ForEachLoop>(f => f.CollectionName);
        private static readonly string _iteratorValuePropertyName = ReflectionHelper.GetPropertyName<PolicyExecutor.ForEachLoop>(f => f.ItemValue);

        protected override OutArgumentDescription ReadOutArgument(object activityObj, string argName, RawPolicyData rawPolicyData)
        {
            var outArg = base.ReadOutArgument(activityObj, argName, rawPolicyData);
            if (outArg.Name == _iteratorValuePropertyName)
                outArg.IsInnerScopeArgument = true;
            return outArg;
        }

        public override IEnumerable<object> GetSubSequenceObjects(object activityObj, RawPolicyData rawPolicyData)
        {
            var foreachActivity = (PolicyExecutor.ForEachLoop)activityObj;
            yield return foreachActivity.Each;
        }
        
        private IEnumerable<ComplexObjectPropertyDescription> GetComplexObjectPropertiesFromLinkedSource(ActivityDescription activityDescription, PolicyDescription policyDescription)
        {
            // First throws if the description lacks the CollectionName input. Only a reference
            // value can have a link source, so a literal collection gives null.
            var collectionArgument = activityDescription.InArguments.First(a => a.Name == _collectionValuePropertyName);

            if (!collectionArgument.Value.IsReference)
                return null;
            var sourceArgument = policyDescription.FindLinkSource(collectionArgument);
            if (sourceArgument == null)
                return null;
            // ToList takes a snapshot of the source's properties. A source with null
            // ComplexObjectProperties yields null.
            return sourceArgument.ComplexObjectProperties?.ToList();

        }

        public override void EnsureConsistencyOfDependentData(ActivityDescription activityDescription)
        {
            // The result replaces any earlier list, so when no link source is found, the ItemValue
            // output's nested properties are cleared to null.
            var outArg = activityDescription.OutArguments.First(a => a.Name == _iteratorValuePropertyName);
            outArg.ComplexObjectProperties = GetComplexObjectPropertiesFromLinkedSource(activityDescription, activityDescription.Policy);
        }
    }
}
