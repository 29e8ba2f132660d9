/*
 * Records a link from a source out-argument, optionally one property of it, to a target
 * in-argument.
 */
namespace AutomationManager.Workflow
{
	public class ArgumentLinkDescription
	{
		public OutArgumentDescription SourceArgument;
		public string SourceProperty;

		public InArgumentDescription TargetArgument;

		internal ArgumentLinkDescription()
		{
			
		}

		/// <summary>
		/// Formats as source --&gt; target, each written as parent display name, a dot and the
		/// argument name, with {null} where an argument or its parent is missing.
		/// </summary>
		public override string ToString()
		{
			string sourceStr = "{null}";
			string targetStr = "{null}";

			if (SourceArgument != null && SourceArgument.Parent != null)
			{
				sourceStr = string.Format("{0}.{1}", SourceArgument.Parent.DisplayName, SourceArgument.Name);
			}

			if (TargetArgument != null && TargetArgument.Parent != null)
			{
				targetStr = string.Format("{0}.{1}", TargetArgument.Parent.DisplayName, TargetArgument.Name);
			}

			return string.Format("{0} --> {1}", sourceStr, targetStr);
		}
	}
}
