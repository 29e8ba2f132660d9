/*
 * Names the three kinds of global activity that a policy exposes.
 */
namespace AutomationManager.Workflow
{
    public enum GlobalActivityType
    {
        InputParameters,
        OutputParameters,
        GlobalVariables
    }
}
