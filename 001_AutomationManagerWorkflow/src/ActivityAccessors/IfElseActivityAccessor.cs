/*
 * Describes an if-else activity and exposes IfOption and then ElseOption as its two nested
 * sequences.
 */
using System.Collections.Generic;

namespace AutomationManager.Workflow.ActivityAccessors
{
    public class IfElseActivityAccessor : ActivityAccessor
    {
        public override IEnumerable<object> GetSubSequenceObjects(object activityObj, RawPolicyData rawPolicyData)
        {
            var ifActivity = (PolicyExecutor.IfElse)activityObj;
            return new PolicyExecutor.SequenceActivity[] { ifActivity.IfOption, ifActivity.ElseOption };
        }
    }
}
