/*
 * Shortcut that links two arguments without selecting a property of the source value.
 */
namespace AutomationManager.Workflow
{
	public static class PolicyEditorExtensions
	{
		public static void LinkArguments(this IPolicyEditor policyEditor, OutArgumentDescription sourceArgument, InArgumentDescription targetArgument)
		{
			policyEditor.LinkArguments(sourceArgument, targetArgument, null);
		}
	}
}
