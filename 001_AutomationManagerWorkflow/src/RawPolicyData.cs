/*
 * Bundles what the policy code reads and writes: the designer's workflow model service, the policy
 * model, output parameters, a link manager and an object metadata provider. All values are set
 * once in the constructor. A null link manager or null output parameters are replaced with new
 * empty instances, while the other values are stored as given.
 */
namespace AutomationManager.Workflow
{
    using System;
    using System.Collections.Generic;

    using PolicyExecutor;

    public class RawPolicyData
    {
        private readonly PolicyModel _policyModel;

        /// <summary>
        /// SequenceAccessor searches this model service to find where new variables go.
        /// </summary>
        public System.Activities.Presentation.Services.ModelService WorkflowModel { get; private set; }

        public Dictionary<string, Tuple<string, string, object>> OutputParameters { get; private set; }

        public LinkManager LinkManager { get; private set; }

        public PolicyModel PolicyModel { get { return _policyModel; } }

        public PolicyExecutionEngine.Metadata.IObjectMetadataProvider ObjectMetadataProvider
        {
            get;
            private set;
        }

        public RawPolicyData(System.Activities.Presentation.Services.ModelService workflowModel, PolicyModel policyModel, Dictionary<string, Tuple<string, string, object>> outputParameters, LinkManager linkManager, PolicyExecutionEngine.Metadata.IObjectMetadataProvider objectMetadataProvider)
        {
            _policyModel = policyModel;
            this.LinkManager = linkManager ?? new LinkManager();
            this.OutputParameters = outputParameters ?? new Dictionary<string, Tuple<string, string, object>>();
            this.WorkflowModel = workflowModel;
            this.ObjectMetadataProvider = objectMetadataProvider;
        }
    }
}
