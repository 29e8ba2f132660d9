/*
 * Operations that change a policy's description model together with the raw workflow data it came
 * from. PolicyEditor implements it, and PolicyReader attaches one to each policy it reads.
 * Argument edits change the description object first and then write it back into the raw data.
 */
using System;

namespace AutomationManager.Workflow
{
    public interface IPolicyEditor
    {
        void Delete(VariableDescription variable);

        VariableDescription AddVariable(SequenceDescription parentSequence, string varName, Type varType, object defaultValue);

        /// <summary>
        /// Adds the parameter to the global variables collection when the type is GlobalVariables,
        /// and to input parameters for any other value. It returns the out argument that describes
        /// the new parameter.
        /// </summary>
        OutArgumentDescription AddStartVariable(string varName, 
            string varDisplayName, 
            Type varType, 
            object defaultValue,
            GlobalActivityType parameterType);

        void SetOutputArgumentToReference(OutArgumentDescription outArg, VariableDescription variable);
        void LinkArguments(OutArgumentDescription sourceArgument, InArgumentDescription targetArgument, string propertyName);
        void CleanValue(InArgumentDescription inArgument);
        void SetDisplayValue(InArgumentDescription inArgument, string displayName);

        void SetLiteralValue(InArgumentDescription argument, string value);

        void Update(InArgumentDescription arg);

        void Edit(OutArgumentDescription editedArgument, string name, string displayName, object defaultValue);
    }
}
