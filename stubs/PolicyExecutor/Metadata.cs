// Stand-in for the policy engine's activity metadata (outside this tree): only the members AutomationManager.Workflow calls.
using System;
using System.Collections.Generic;

namespace PolicyExecutionEngine.Metadata
{
    public interface IObjectMetadataProvider
    {
        ObjectMetadata GetMetadata(Type activityType);
    }

    public class ObjectMetadata
    {
        public string Description { get; set; }
        public IEnumerable<InputParameterMetadata> InputParameters { get; set; }
        public IEnumerable<OutputParameterMetadata> OutputParameters { get; set; }
    }

    public class InputParameterMetadata
    {
        public string Name { get; set; }
        /// <summary>Null means the one type of the InArgument.</summary>
        public IEnumerable<Type> SupportedTypes { get; set; }
        public string UseSameTypeAs { get; set; }
        public bool IsGlobalVariablesOnly { get; set; }
    }

    public class OutputParameterMetadata
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public IEnumerable<PropertyMetadata> Properties { get; set; }
    }

    public class PropertyMetadata
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public Type Type { get; set; }
    }
}
