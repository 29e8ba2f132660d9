/*
 * Describes an if activity and exposes only its IfOption as a nested sequence.
 */
using System.Collections.Generic;

namespace AutomationManager.Workflow.ActivityAccessors
{
    public class IfActivityAccessor : ActivityAccessor
    {
        public override IEnumerable<object> GetSubSequenceObjects(object activityObj, RawPolicyData rawPolicyData)
        {
            var ifActivity = (PolicyExecutor.IfObject)activityObj;
            yield return ifActivity.IfOption;
        }
    }
}
