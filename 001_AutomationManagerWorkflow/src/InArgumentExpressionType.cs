/*
 * Tells whether an in argument's expression is a literal value or another output's reference.
 */
namespace AutomationManager.Workflow
{
    public enum InArgumentExpressionType
    {
        Literal, Reference
    }
}
