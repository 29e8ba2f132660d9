using System.DirectoryServices;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.AssetDiscovery
{
    public abstract class BaseAssetCollector : IAssetCollector
    {
        /// <summary>
        /// The type is fixed at construction and has no setter, so the value a collector reports
        /// never changes.
        /// </summary>
        private AssetDiscoFactory.AssetCollectorType _CollectorType;

        /// <summary>
        /// abstract method for collecting task entry point.
        /// Returns the results for the specific task.
        /// </summary>
        /// <returns>T_CimHolder</returns>
        public abstract T_CimHolder GetAssetDiscoData();

        /// <summary>
        /// Get static type of the asset collector
        /// </summary>
        public AssetDiscoFactory.AssetCollectorType CollectorType
        {
            get { return _CollectorType; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="collectorType"></param>
        protected BaseAssetCollector(AssetDiscoFactory.AssetCollectorType collectorType)
        {
            _CollectorType = collectorType;
        }
    }
}
