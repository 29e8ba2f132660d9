/*
 * Renders a policy description as indented text. It writes the top-level variables, then each
 * activity with its in arguments marked "->" and its out arguments marked "<-". Activities from
 * sub-sequences are nested beneath their parent. Every item is written with its own ToString.
 */
using System.Linq;
using System.Text;
using AutomationManager.Workflow.ActivityAccessors;
using PolicyExecutor;

namespace AutomationManager.Workflow.Utilities
{
    public static class PolicyDescriptionStringifier
    {
        private static void Write(PolicyDescription policy, StringBuilder builder)
        {
            builder.AppendLine("Policy");

            foreach (var vairableDesc in policy.Sequence.Variables)
            {
                builder.AppendFormat("   var {0}", vairableDesc);
                builder.AppendLine();
            }

            foreach (var activity in policy.Sequence.Activities)
            {
                Write(activity, builder, "   ");
            }

            builder.AppendLine();
            builder.AppendLine("Links");
        }

        /// <summary>
        /// Recurses through the activities of every sub-sequence, adding six spaces per level. A
        /// top-level activity gets 3 spaces, its child 9 and its grandchild 15. A blank line
        /// follows each activity.
        /// </summary>
        private static void Write(ActivityDescription parent, StringBuilder builder, string indent)
        {
            builder.AppendFormat("{0}{1}", indent, parent);
            builder.AppendLine();

            foreach (var inArg in parent.InArguments)
            {
                builder.AppendFormat("{0}{1}", indent + "-> ", inArg);
                builder.AppendLine();
            }

            foreach (var outArg in parent.OutArguments)
            {
                builder.AppendFormat("{0}{1}", indent + "<- ", outArg);
                builder.AppendLine();
            }

            // Sub-activities
            foreach (var act in parent.SubSequences.SelectMany(s => s.Activities))
            {
                Write(act, builder, indent + "      ");
            }

            builder.AppendLine();
        }

        public static string Stringify(PolicyDescription description)
        {
            StringBuilder builder = new StringBuilder();
            
            Write(description, builder);
            
            return builder.ToString();
        }
    }
}
