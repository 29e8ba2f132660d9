/*
 * A template that reads an activity into an ActivityDescription. Subclasses supply the argument
 * name lists, the per-argument readers and the basic data, and Read puts them together and links
 * each argument back to its parent.
 */
using System.Collections.Generic;
using System.Linq;

namespace AutomationManager.Workflow.ActivityAccessors
{
    public abstract class ActivityAccessorBase : IActivityAccessor
    {
        protected abstract IEnumerable<string> GetInArgsList(object activityObj, RawPolicyData data);
        protected abstract InArgumentDescription ReadInArgument(object activityObj, string argName, RawPolicyData data);

        private IEnumerable<InArgumentDescription> ReadInArguments(object activityObj, RawPolicyData data)
        {
            var argsList = GetInArgsList(activityObj, data);
            return argsList.Select(argName => ReadInArgument(activityObj, argName, data));
        }


        protected abstract IEnumerable<string> GetOutArgsList(object activityObj, RawPolicyData data);
        protected abstract OutArgumentDescription ReadOutArgument(object activityObj, string argName, RawPolicyData data);

        private IEnumerable<OutArgumentDescription> ReadOutArguments(object activityObj, RawPolicyData data)
        {
            var argsList = GetOutArgsList(activityObj, data);
            return argsList.Select(argName => ReadOutArgument(activityObj, argName, data));
        }


        protected abstract ActivityDescription ReadBasicData(object activityObj, RawPolicyData data);

        public abstract IEnumerable<object> GetSubSequenceObjects(object activityObj, RawPolicyData data);


        /// <summary>
        /// ToArray materialises both argument lists before Parent is set. Enumerating the lazy
        /// Select again would call the readers again and produce new descriptions without a Parent.
        /// </summary>
        public ActivityDescription Read(object activityObj, RawPolicyData data)
        {
            var inArgs = ReadInArguments(activityObj, data).ToArray();
            var outArgs = ReadOutArguments(activityObj, data).ToArray();
            // Basic data is read after the arguments, so argument readers cannot rely on the
            // description existing yet.
            var description = ReadBasicData(activityObj, data); ;
            description.InArguments = inArgs;
            description.OutArguments = outArgs;
            foreach (var a in inArgs)
                a.Parent = description;

            foreach (var a in outArgs)
                a.Parent = description;

            return description;
        }

        public abstract void WriteInArgument(InArgumentDescription inArg, RawPolicyData data);
        public abstract void WriteOutArgument(OutArgumentDescription outArg, RawPolicyData data);

        /// <summary>
        /// Does nothing by default; overrides such as the for-each accessor recompute data that
        /// depends on other activities in the policy.
        /// </summary>
        public virtual void EnsureConsistencyOfDependentData(ActivityDescription activity)
        {
        }
    }
}
