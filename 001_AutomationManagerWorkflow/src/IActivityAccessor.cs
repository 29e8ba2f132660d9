/*
 * Contract for adapters, one for each activity type. PolicyReader calls Read and
 * GetSubSequenceObjects to build descriptions. PolicyEditor calls a Write method and then
 * EnsureConsistencyOfDependentData after each argument edit.
 */
using System.Collections.Generic;

namespace AutomationManager.Workflow
{
    public interface IActivityAccessor
    {
        ActivityDescription Read(object activityObj, RawPolicyData data);

        IEnumerable<object> GetSubSequenceObjects(object activityObj, RawPolicyData data);

        void EnsureConsistencyOfDependentData(ActivityDescription activity);

        void WriteInArgument(InArgumentDescription inArg, RawPolicyData data);

        void WriteOutArgument(OutArgumentDescription outArg, RawPolicyData data);
    }
}
