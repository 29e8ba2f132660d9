/*
 * Brings a policy description back into agreement after edits, covering variables, reference
 * links, same-type arguments and link display names. EnsureConsistency runs the passes in a fixed
 * order. Variables come first so that links can resolve against them, then links are cleared, then
 * same-type arguments are updated, and display names are set last over the links that survived.
 * Every change goes through policy.Editor, and the class keeps no state of its own. GetValidLinks
 * is shared by the link clean-up pass and the display-name pass.
 */
using System;
using AutomationManager.Common.Helpers;

namespace AutomationManager.Workflow
{
    using System.Collections.Generic;
    using System.Linq;
    using PolicyExecutionEngine.Metadata;

    public class PolicyConsistencyMaintainer
    {
        /// <summary>
        /// Deletes variables that no out argument in their own sequence's activities still points
        /// at.
        /// </summary>
        private void RemoveOrphanedVariables(PolicyDescription policy)
        {
            var variablesToRemove = policy.Find<VariableDescription>();

            foreach (var variable in variablesToRemove)
            {
                var outArguments = variable.Parent.Activities.SelectMany(a => a.OutArguments).ToList();

                // && binds tighter than ||, so an out argument keeps the variable only when it
                // references the variable's name and is not a GlobalVariable output whose default
                // differs. Example: the variable "Count" with default 5 and a GlobalVariable
                // output "Count" with default 7 gives true, so the variable is deleted. A sequence
                // with no out arguments at all also gives true.
                var shouldBeRemoved = outArguments.All(a => a.ReferenceValue != variable.Name ||
                                                            a.DefaultValue != variable.DefaultValue &&
                                                            a.Parent.Moniker == "GlobalVariable");
                if (shouldBeRemoved)
                {
                    policy.Editor.Delete(variable);
                }
            }
        }

        /// <summary>
        /// For each out argument whose ReferenceValue matches no variable of its activity's
        /// sequence, adds a variable named by the naming scheme with the argument's type and
        /// default value. It then points the argument at that new variable.
        /// </summary>
        private void CreateMissingVariablesForOutArguments(PolicyDescription policy)
        {
            var argumentsWithoutVariables = policy.Find<OutArgumentDescription>(arg =>
                arg.Parent.ParentSequence.Variables.All(v => v.Name != arg.ReferenceValue));

            foreach (var arg in argumentsWithoutVariables)
            {
                var variableName = policy.NamingScheme.GetNameForVariable(policy, arg);
                var variable = policy.Editor.AddVariable(arg.Parent.ParentSequence, variableName, arg.Type,
                    arg.DefaultValue);
                
                policy.Editor.SetOutputArgumentToReference(arg, variable);
            }
        }
        
        /// <summary>
        /// With removal first, a global variable deleted for a changed default is then recreated
        /// from the out argument's current default, provided the editor's changes are visible to
        /// the second pass.
        /// </summary>
        public void EnsureVariablesConsistency(PolicyDescription policy)
        {
            RemoveOrphanedVariables(policy);
            CreateMissingVariablesForOutArguments(policy);
        }

        /// <summary>
        /// A link is valid when some in-argument's reference expression equals a variable name and
        /// an out argument in that in-argument's scope references the same name. When the
        /// in-argument names a source property, the out argument must also list that property among
        /// its complex properties.
        /// </summary>
        private IEnumerable<ArgumentLinkDescription> GetValidLinks(PolicyDescription policy)
        {
            var links = new List<ArgumentLinkDescription>();

            var variables = policy.Find<VariableDescription>().ToArray();
            var arguments = policy.Find<InArgumentDescription>().ToArray();

            foreach (var variable in variables)
            {
                var v = variable;
                var linkedArguments = arguments.Where(arg => arg.Value != null &&
                                                             arg.Value.IsReference &&
                                                             arg.Value.Expression == v.Name);

                foreach (var linkedArgument in linkedArguments)
                {
                    // Scope means the out arguments the linked argument's activity can read:
                    // earlier siblings, then enclosing inner-scope outputs, then outer scopes, as
                    // built by GetScopeArgumentsRecursive.
                    var scopeArguments = policy.GetScopeArguments(linkedArgument.Parent);

                    // The scope list puts outer scopes first, so the outermost matching out
                    // argument becomes the link source.
                    var outArgument = scopeArguments.FirstOrDefault(arg => arg.ReferenceValue == v.Name);
                    if (outArgument == null)
                    {
                        continue;
                    }
                    // An empty property name is treated the same as none, so no property check is
                    // made.
                    var hasSourceValuePropertyName = !string.IsNullOrEmpty(linkedArgument.SourceValuePropertyName);
                    if (hasSourceValuePropertyName)
                    {
                        if (outArgument.ComplexObjectProperties == null)
                        {
                            continue;
                        }
                        if (outArgument.ComplexObjectProperties.All(p => p.Name != linkedArgument.SourceValuePropertyName))
                        {
                            continue;
                        }
                    }
                    links.Add(new ArgumentLinkDescription { SourceArgument = outArgument, TargetArgument = linkedArgument });
                }
            }
           
            return links;
        }
        
        /// <summary>
        /// Clears every reference in-argument that is not the target of a valid, type-supported
        /// link. It repeats because each clean-up can change what the next pass sees, and it stops
        /// after a pass that clears nothing. More than 1000 passes throws
        /// InvalidOperationException.
        /// </summary>
        public void EnsureLinksConsistency(PolicyDescription policy)
        {
            var noLinksCleared = false;
            var iterationsNumber = 0;
            while (!noLinksCleared)
            {
                var validLinks = GetValidLinks(policy);

                var links = policy.Find<InArgumentDescription>(a => a.Value != null && a.Value.IsReference);
                // A valid link is kept only when its target lists its own ActualValueType among
                // its SupportedTypes. For example, a simple int argument passes, while a
                // multityped target whose reference resolves to no source gives null and fails.
                var validLinkTargets = validLinks.Select(l => l.TargetArgument).Where(a => a.SupportedTypes.Contains(a.ActualValueType));
                // Except compares by default equality and removes duplicates, so each stale
                // reference argument is cleaned once per pass.
                var invalidLinks = links.Except(validLinkTargets).ToArray();

                foreach (var invalidLink in invalidLinks)
                {
                    policy.Editor.CleanValue(invalidLink);
                }
                
                noLinksCleared = !invalidLinks.Any();
                iterationsNumber++;
                if (iterationsNumber > 1000)
                {
                    throw new InvalidOperationException("Too many iterations of the links clean-up. Potential endless loop, because of an invalid state.");
                }
            }
        }

        /// <summary>
        /// Recomputes the display text of each valid link target and writes it through the editor
        /// only when the stored text differs.
        /// </summary>
        public void EnsureDisplayNamesConsistency(PolicyDescription policy)
        {
            var validLinks = GetValidLinks(policy);
            foreach (var link in validLinks)
            {
                var actualDisplayName = policy.NamingScheme.GetDisplayValueForLink(policy, link.TargetArgument);
                if (link.TargetArgument.DisplayValue != actualDisplayName)
                {
                    policy.Editor.SetDisplayValue(link.TargetArgument, actualDisplayName);
                }
            }
        }

        /// <summary>
        /// Passes every SameTypeInArgumentDescription in the policy to the editor's Update, which
        /// decides what changes.
        /// </summary>
        public void EnsureSameTypeInArgumentsConsistency(PolicyDescription policy)
        {
            var sameTypeInArguments = policy.Find<SameTypeInArgumentDescription>();
            foreach (var sameTypeInArgument in sameTypeInArguments)
            {
                policy.Editor.Update(sameTypeInArgument);
            }
        }
        
        public void EnsureConsistency(PolicyDescription policy)
        {
            this.EnsureVariablesConsistency(policy);
            this.EnsureLinksConsistency(policy);
            this.EnsureSameTypeInArgumentsConsistency(policy);
            this.EnsureDisplayNamesConsistency(policy);
        }
    }
}
