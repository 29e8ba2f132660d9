/*
 * Represents a named sequence in the policy tree, holding its activities, its variables and the
 * activity given as its Parent. Find runs a new PolicyVisitor over this sequence alone, in the
 * same way that PolicyDescription.Find runs one over the whole policy.
 */
namespace AutomationManager.Workflow
{
    using System;
    using System.Collections.Generic;
    using AutomationManager.Workflow.Utilities;

    public class SequenceDescription
    {
        internal SequenceDescription()
        {
        }

        public string Name { get; internal set; }

        public IEnumerable<ActivityDescription> Activities { get; internal set; }

        public IEnumerable<VariableDescription> Variables { get; internal set; }

        public ActivityDescription Parent { get; internal set; }
        
        internal IEnumerable<TDescription> Find<TDescription>(Func<TDescription, bool> predicate = null)
        {
            var visitor = new PolicyVisitor();
            return visitor.Get(this, predicate);
        }
    }
}
