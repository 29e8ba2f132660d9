/*
 * Produces names and display text for policy items. It makes unique variable names for out
 * arguments, builds the text shown for a linked in-argument, and supplies the moniker and display
 * name of each global activity. It reads the policy through Find and FindLinkSource but never
 * changes it.
 */
using System;
using AutomationManager.Common.Helpers;

namespace AutomationManager.Workflow
{
    using System.Linq;

    /// <summary>
    /// Pairs the moniker of a global activity with the name shown for it.
    /// </summary>
    public class GlobalActivityNamingScheme
    {
        public string Moniker { get; set; }
        public string DispalyName { get; set; }
    }
    public class PolicyNamingScheme
    {
        /// <summary>
        /// Outputs of a global activity keep their own name with no uniqueness check. Any other
        /// output gets "{activity type name}_{argument name}" with spaces removed, checked against
        /// the variables of the whole policy. Example: ForEachLoop with the argument "Current Item"
        /// gives "ForEachLoop_CurrentItem", or "ForEachLoop_CurrentItem_2" when that name and the
        /// "_1" form are both taken.
        /// </summary>
        public string GetNameForVariable(PolicyDescription policyDescription, OutArgumentDescription arg)
        {
            if (arg.Parent.IsGlobal)
            {
                return arg.Name;
            }
            var nameBase = string.Format("{0}_{1}", arg.Parent.Type.Name, arg.Name);
            nameBase = nameBase.Replace(" ", "");
            var existingVariables = policyDescription.Find<VariableDescription>().Select(v => v.Name).ToArray();
            bool nameExists = existingVariables.Contains(nameBase); 
            if (!nameExists)
            {
                return nameBase;
            }
            int index = 1;
            // This ends because the list of existing names is finite, so some suffix is always
            // free.
            while (true)
            {
                var tryName = string.Format("{0}_{1}", nameBase, index);
                if (!existingVariables.Contains(tryName))
                {
                    return tryName;
                }
                index++;
            }
        }

        public string GetDisplayValueForLink(PolicyDescription policyDescription, InArgumentDescription targetArgument)
        {
            var sourceArgument = policyDescription.FindLinkSource(targetArgument);

            return GetDisplayValueForLink(policyDescription, sourceArgument, targetArgument.SourceValuePropertyName);
        }

        /// <summary>
        /// An inner-scope output of a ForEachLoop is shown as a four-part path: loop name,
        /// collection source activity, collection source argument, element property. "Invalid Link"
        /// is returned when the loop's collection is not a reference, has no source, or lacks the
        /// named property. Any other source is shown as "Activity.Argument".
        /// </summary>
        public string GetDisplayValueForLink(PolicyDescription policyDescription, OutArgumentDescription sourceArgument, string sourcePropertyName = "") 
        {
            if (sourceArgument.Parent.Type == typeof(PolicyExecutor.ForEachLoop) && sourceArgument.IsInnerScopeArgument)
            {
                var forEachCollectionArgument = ReflectionHelper.GetPropertyName<PolicyExecutor.ForEachLoop>(_ => _.CollectionName);
                var forEachActivity = sourceArgument.Parent;
                // The loop's collection in-argument is looked up by the name of the CollectionName
                // property, and First throws if the loop has none.
                var forEachCollectionInArgument = forEachActivity.InArguments.First(a => a.Name == forEachCollectionArgument);

                if (!forEachCollectionInArgument.Value.IsReference)
                {
                    return "Invalid Link";
                }

                var collectionSource = policyDescription.FindLinkSource(forEachCollectionInArgument);
                if (collectionSource == null)
                {
                    return "Invalid Link";
                }

                var sourceProperty = collectionSource.ComplexObjectProperties.FirstOrDefault(p => p.Name == sourcePropertyName);
                if (sourceProperty == null)
                {
                    return "Invalid Link";
                }

                return $"{forEachActivity.DisplayName}.{collectionSource.Parent.DisplayName}.{collectionSource.DisplayName}.{sourceProperty.DisplayName}";
            }

            return string.Format("{0}.{1}", sourceArgument.Parent.DisplayName, sourceArgument.DisplayName);
        }

        /// <summary>
        /// Each of the three supported kinds maps to a fixed moniker and display name, and anything
        /// else throws NotSupportedException. "GlobalVariable" is the same moniker that
        /// orphaned-variable removal tests against.
        /// </summary>
        public GlobalActivityNamingScheme GetNamingInfoForGlobalActivity(GlobalActivityType globalActivityType)
        {
            switch (globalActivityType)
            {
                case GlobalActivityType.GlobalVariables:
                    return new GlobalActivityNamingScheme
                    {
                        DispalyName = "Global Variables",
                        Moniker = "GlobalVariable"
                    };
                case GlobalActivityType.InputParameters:
                    {
                        return new GlobalActivityNamingScheme
                        {
                            DispalyName = "Input Parameters",
                            Moniker = "InputParameter"
                        };
                    }
                case GlobalActivityType.OutputParameters:
                    {
                        return new GlobalActivityNamingScheme
                        {
                            DispalyName = "Output Parameters",
                            Moniker = "OutputObject"
                        };
                    }
                default:
                    throw new NotSupportedException(string.Format("Unexpected GlobalActivityType: {0}", globalActivityType));
            }
        }
    }
}
