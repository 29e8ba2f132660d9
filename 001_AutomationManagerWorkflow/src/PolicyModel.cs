/*
 * Holds a policy's global variables and input parameters as lists of start-parameter descriptions.
 * The constructor starts both lists empty, so callers can add items without creating them first.
 */
namespace AutomationManager.Workflow
{
    using System.Activities;
    using System.Collections.Generic;

    using AutomationManager.Common;

    public class PolicyModel
    {
        public PolicyModel()
        {
            GlobalVariables = new List<StartParameterDescription>();
            InputParameters = new List<StartParameterDescription>();
        }

        public IList<StartParameterDescription> GlobalVariables { get; set; }

        public IList<StartParameterDescription> InputParameters { get; set; }
    }
}
