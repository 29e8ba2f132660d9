/*
 * Describes a case branch like any activity but exposes its ThenOption as its only nested
 * sequence.
 */
using System.Collections.Generic;

namespace AutomationManager.Workflow.ActivityAccessors
{
    public class CaseActivityAccessor : ActivityAccessor
    {
        public override IEnumerable<object> GetSubSequenceObjects(object activityObj, RawPolicyData rawPolicyData)
        {
            var caseActivity = (PolicyExecutor.CaseObject)activityObj;
            yield return caseActivity.ThenOption;
        }
    }
}
