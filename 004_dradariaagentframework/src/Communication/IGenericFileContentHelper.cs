using dradaria.agent.framework.Communication.DataStructures;
using System;

namespace dradaria.agent.framework.Communication
{
    /// <summary>
    /// Lookups of generic-file components; the logger parameter is optional and defaults to null.
    /// </summary>
    public interface IGenericFileContentHelper
    {
        /// <summary>
        /// Gets the generic file component.
        /// </summary>
        /// <param name="fileType">Type of the file.</param>
        /// <param name="architecture">The architecture.</param>
        /// <param name="Expected">The expected.</param>
        /// <param name="logger">The logger.</param>
        /// <returns></returns>
        GenericFileComponent GetGenericFileComponent(string fileType, string architecture, Version Expected, IAgentLog logger = null);

        /// <summary>
        /// Gets the generic file component.
        /// </summary>
        /// <param name="fileType">Type of the file.</param>
        /// <param name="fileId">The file unique identifier.</param>
        /// <param name="architecture">The architecture.</param>
        /// <param name="logger">The logger.</param>
        /// <returns></returns>
        GenericFileComponent GetGenericFileComponent(string fileType, string fileId, string architecture, IAgentLog logger = null);

        /// <summary>
        /// Get all available generic file components
        /// </summary>
        /// <param name="logger"></param>
        /// <returns></returns>
        GenericFileComponent[] GetGenericFileComponents(IAgentLog logger = null, bool isAVD = false);

        /// <summary>
        /// Gets the generic file components.
        /// </summary>
        /// <param name="fileType">Type of the file.</param>
        /// <param name="architecture">The architecture.</param>
        /// <param name="logger">The logger.</param>
        /// <returns></returns>
        GenericFileComponent[] GetGenericFileComponentS(string fileType, string architecture, IAgentLog logger = null);
    }
}
