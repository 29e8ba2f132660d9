/*
 * Walks a policy description tree depth-first, visiting each node before its children. A policy
 * leads to its sequence, a sequence to its activities and then its variables, and an activity to
 * its in arguments, out arguments and sub-sequences. Any other object is a leaf. The typed
 * Traverse filters nodes by type, and Get collects the matching nodes into a list in visiting
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AutomationManager.Workflow.Utilities
{
    public class PolicyVisitor
    {
        /// <summary>
        /// A null collection counts as empty, so descriptions whose collections are unset can still
        /// be walked.
        /// </summary>
        private IEnumerable<object> SafeConcat(params IEnumerable<object>[] enums)
        {
            IEnumerable<object> emptyEnum = Enumerable.Empty<object>();
            IEnumerable<object> seed = emptyEnum;

            return enums.Aggregate(seed, (current, nextEnum) => current.Concat(nextEnum ?? emptyEnum));
        }

        private IEnumerable<object> GetChildren(object root)
        {
            if (root is PolicyDescription)
            {
                return new[] { ((PolicyDescription)root).Sequence };
            }

            if (root is SequenceDescription)
            {
                SequenceDescription seq = (SequenceDescription)root;

                return SafeConcat(seq.Activities, seq.Variables);
            }

            if (root is ActivityDescription)
            {
                ActivityDescription activity = (ActivityDescription) root;

                return SafeConcat(activity.InArguments, activity.OutArguments, activity.SubSequences);
            }

            return Enumerable.Empty<object>();
        }

        /// <summary>
        /// A null child, such as an activity the reader found no accessor for, is passed to call
        /// and then treated as a leaf.
        /// </summary>
        public void Traverse(object root, Action<object> call)
        {
            call(root);

            foreach (var child in GetChildren(root))
            {
                Traverse(child, call);
            }
        }

        public void Traverse<TDescription>(object root, Action<TDescription> action)
        {
            Action<object> call = o =>
            {
                if (o is TDescription)
                {
                    action((TDescription)o);
                }
            };

            Traverse(root, call);
        }

        /// <summary>
        /// A null predicate accepts every node of type TDescription.
        /// </summary>
        public IEnumerable<TDescription> Get<TDescription>(object root,
                Func<TDescription, bool> predicate = null)
        {
            predicate = predicate ?? (o => true);

            List<TDescription> result = new List<TDescription>();

            Action<TDescription> action = o =>
            {
                if (predicate(o))
                {
                    result.Add(o);
                }
            };

            Traverse(root, action);
            return result;
        }
    }
}
