using System;

namespace dradaria.agent.framework.PatchManagement.PMEWrapper
{
    /// <summary>
    /// Base for coded patch-engine errors; each subclass supplies a fixed PmeCode shown alongside
    /// its message.
    /// </summary>
    public abstract class PmeException : ApplicationException
    {
        /// <summary>
        /// Human readable code that will be seen in the GUI and activity log of the appliance.
        /// Example: "PME405: Service Did not Start in Time"
        /// </summary>
        public abstract string PmeCode { get; }

        protected PmeException(String message) : base(message)
        {
        }
    }
}
