/*
 * Forms the root of a policy description, holding the top-level sequence, the naming scheme and
 * the editor, and answers queries over the tree. Each Find call creates a new PolicyVisitor and
 * returns what it yields for the requested type and optional predicate. The lookups by moniker,
 * link source and global activity are built on Find. GetScopeArguments works out which out
 * arguments a given activity can read.
 */
using System;

namespace AutomationManager.Workflow
{
    using System.Collections.Generic;
    using System.Linq;

    using AutomationManager.Workflow.Utilities;

    public class PolicyDescription
    {
        internal PolicyDescription()
        {
        }

        public SequenceDescription Sequence { get; internal set; }

        public PolicyNamingScheme NamingScheme { get; internal set; }

        public IPolicyEditor Editor { get; internal set; }

        public ActivityDescription FindByMoniker(string moniker)
        {
            return this.Find<ActivityDescription>(a => a.Moniker == moniker).FirstOrDefault();
        }

        /// <summary>
        /// Searches the whole policy, not just the argument's scope, and returns the first out
        /// argument whose ReferenceValue equals the reference expression. Non-reference values give
        /// null, and targetArgument.Value must not be null.
        /// </summary>
        public OutArgumentDescription FindLinkSource(InArgumentDescription targetArgument)
        {
            if (!targetArgument.Value.IsReference)
            {
                return null;
            }
            return this.Find<OutArgumentDescription>(a => a.ReferenceValue == targetArgument.Value.Expression).FirstOrDefault();
        }

        /// <summary>
        /// For a root activity, every non-inner-scope output of any top-level activity is in scope,
        /// including outputs of later activities. For a nested activity, scope is the enclosing
        /// activity's scope, then that activity's inner-scope outputs, then earlier siblings.
        /// Example: for B inside a loop body [A, B], scope is root outputs, the loop's inner-scope
        /// outputs, then A's outputs.
        /// </summary>
        private IEnumerable<OutArgumentDescription> GetScopeArgumentsRecursive(ActivityDescription activity)
        {
            if (activity.ParentSequence == null)
            {
                //Activity is a root activity - considering global and input parameters inside sequence where it is defined.
                return this.Find<OutArgumentDescription>(arg => this.Sequence.Activities.Contains(arg.Parent)).Where(arg => !arg.IsInnerScopeArgument);
            }

            // TakeWhile stops at the activity itself, which excludes its own outputs and those of
            // later siblings.
            var arguments = activity.ParentSequence.Activities.TakeWhile(a => a != activity).SelectMany(a => a.OutArguments).Where(arg => !arg.IsInnerScopeArgument);

            // The owning activity is found by searching every activity's SubSequences. If none
            // owns this sequence, only sibling outputs are returned.
            var parentActivity = this.Find<ActivityDescription>(a => a.SubSequences.Contains(activity.ParentSequence)).FirstOrDefault();
            if (parentActivity != null)
            {
                arguments = parentActivity.OutArguments.Where(arg => arg.IsInnerScopeArgument).Concat(arguments);
                arguments = GetScopeArgumentsRecursive(parentActivity).Concat(arguments);
            }

            return arguments.ToArray();
        }

        public IEnumerable<OutArgumentDescription> GetScopeArguments(ActivityDescription activity)
        {
            var result = new List<OutArgumentDescription>();
            result.AddRange(this.GetScopeArgumentsRecursive(activity));
            return result;
        }

        public IEnumerable<T> Find<T>(Func<T, bool> predicate = null)
        {
            var visitor = new PolicyVisitor();
            return visitor.Get<T>(this, predicate);
        }

        /// <summary>
        /// The naming scheme throws NotSupportedException for an unknown kind. The result is null
        /// when no activity carries the moniker.
        /// </summary>
        public ActivityDescription GetGlobalActivity(GlobalActivityType globalActivityType)
        {
            var monikerInfo = NamingScheme.GetNamingInfoForGlobalActivity(globalActivityType);

            return FindByMoniker(monikerInfo.Moniker);
        }
    }
}
