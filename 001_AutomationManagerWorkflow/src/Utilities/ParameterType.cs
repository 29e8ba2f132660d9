/*
 * Holds a mutable pair of a name and a type, which the DebuggerDisplay attribute shows in the
 * debugger as "Name, Type".
 */
namespace AutomationManager.Workflow.Utilities
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("{Name}, {Type}")]
    public class ParameterType
    {
        public ParameterType(string name, Type type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; set; }
        
        public Type Type { get; set; }
        
    }
}
