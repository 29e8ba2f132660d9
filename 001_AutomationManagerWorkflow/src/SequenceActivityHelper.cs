namespace AutomationManager.Workflow
{
    using System;
    using System.Activities.Presentation.Model;

    using PolicyExecutor;

    public static class SequenceActivityHelper
    {
        /// <summary>
        /// Determines whether an activity should be visible in the Toolbox based on the context policy type activity (sequence).
        /// </summary>
        /// <param name="sequenceActivityType">A type of the sequence.</param>
        /// <param name="modelItem">A sequence's <see cref="ModelItem"/>. Should be used only in case of designing.</param>
        /// <param name="workflowItemType">Sequence's <see cref="Type"/>. Should be used only in case of executing.</param>
        /// <returns>Returns a bool value indicating whether an activity should be visible or not in the Toolbox. Allways returns false for unknown activities.</returns>
        public static bool CanActivityBeAdded(Type sequenceActivityType, ModelItem modelItem, object workflowItemType)
        {
            // The activity counts as a case object if either the designer model item type or the
            // executing type name matches CaseObject.
            var caseObjectType = typeof(CaseObject);
            var isCaseObject = (modelItem != null && modelItem.ItemType == caseObjectType) ||
                               (workflowItemType != null && workflowItemType.ToString() == caseObjectType.AssemblyQualifiedName);
            // Case sequences accept only case objects. Every other sequence type accepts
            // everything except case objects.
            if (sequenceActivityType == typeof(CaseSequenceActivity))
            {
                return isCaseObject;
            }
            else
            {
                return !isCaseObject;
            }
        }
    }
}
